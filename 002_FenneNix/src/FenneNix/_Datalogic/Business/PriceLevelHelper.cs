/*
 * Looks up item prices for a session by running stored procedures and reading their rows. It then
 * scales amounts through ConversionsHelper.GetDisplayAmount with a unit-of-measure conversion rate
 * and an exchange factor. Each query method opens the session's database context and releases it
 * afterwards, in a finally block or a using block, even when reading throws. RoundValue is pure
 * arithmetic used to snap prices to a step.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FenneNix
{
    public class PriceLevelHelper
    {
        private SessionInfo _session;

        public PriceLevelHelper(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>
        /// Customer-specific price, which sp_GetPrice decides from the item, quantity, customer,
        /// currency and exchange rate. convRate is not sent to the procedure; it is applied only
        /// afterwards, to the value returned.
        /// </summary>
        public decimal GetPrice(int itemId, decimal qty, int customerId, decimal convRate = decimal.One, int currencyId = 0, decimal exchRate = decimal.One)
        {
            var db = _session.GetDBContext();
            decimal tmpPrice = decimal.Zero;
            decimal price = decimal.Zero;
            try
            {
                using (var dr = db.ExecReader("exec sp_GetPrice " + itemId + "," + DBFunc.FixNonString(qty) + " ," + customerId + "," + currencyId.ToString() + "," + DBFunc.FixNonString(exchRate)))
                {
                    // Only the first row's Price is used, and the break stops the loop there. With
                    // no rows the price stays zero, so zero is also what gets converted and
                    // returned.
                    while (dr.Read())
                    {
                        tmpPrice = DBFunc.DBDecimalValue(dr, "Price", decimal.Zero);
                        break;
                    }
                }
                // The exchange factor passed here is one, so only convRate scales the amount
                // returned by the procedure.
                price = ConversionsHelper.GetDisplayAmount(convRate, tmpPrice, decimal.One);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
            return price; ;
        }

        /// <summary>
        /// Price for one price level. sp_GetItemPrices_AOW returns a standard-price row (PriceID 0)
        /// and level rows. A currencyId of 0 is sent as SQL null.
        /// </summary>
        public decimal GetPrice(int priceLevelId, int itemId, decimal qty, decimal convRate, int currencyId = 0, decimal exchRate = decimal.One)
        {
            var db = _session.GetDBContext();
            decimal? tmpPrice = null;
            decimal stdPrice = decimal.Zero;
            decimal price = decimal.Zero;
            try
            {
                using (var dr = db.ExecReader("exec sp_GetItemPrices_AOW " + itemId + "," + DBFunc.FixNonString(qty) + " ," + (currencyId == 0 ? "null" : currencyId.ToString()) + "," + DBFunc.FixNonString(exchRate) + "," + priceLevelId.ToString()))
                {
                    while (dr.Read())
                    {
                        // The PriceID 0 row sets the standard price. Any other row overwrites
                        // tmpPrice, so the last level row read is the one kept.
                        if (DBFunc.DBInt32Value(dr, "PriceID") == 0)
                        {
                            stdPrice = DBFunc.DBDecimalValue(dr, "Price", decimal.Zero);
                        }
                        else
                        {
                            tmpPrice = DBFunc.DBDecimalValueN(dr, "Price");
                        }
                    }
                }
                // A level price, when present, wins over the standard price. The standard price is
                // the fallback, and it stays zero if no PriceID 0 row came back.
                if (tmpPrice.HasValue)
                {
                    price = tmpPrice.Value;
                }
                else
                {
                    price = stdPrice;
                }
                // A level price is converted with an exchange factor of one, and a standard price
                // with exchRate. For example, with no level row, a standard price of 10 and
                // exchRate 1.5, GetDisplayAmount receives (convRate, 10, 1.5).
                return price = ConversionsHelper.GetDisplayAmount(convRate, price, tmpPrice.HasValue ? decimal.One : exchRate);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// Lists every price row for an item, standard price included, as PriceLevel objects in the
        /// order the procedure returns them. The price-level argument is sent as null, and
        /// customerId is passed last.
        /// </summary>
        public List<PriceLevel> GetItemPrices(int itemId, decimal qty, decimal convRate, int currencyId = 0, decimal exchRate = decimal.One, int customerId = 0)
        {
            var db = _session.GetDBContext();
            List<PriceLevel> priceLevels = new List<PriceLevel>();
            try
            {
                // currencyId 0 becomes SQL null. Otherwise it goes through DBFunc.FixNonString,
                // unlike the other GetPrice overload, which uses ToString.
                string clause = "exec sp_GetItemPrices_AOW " + itemId + "," + DBFunc.FixNonString(qty) + " ," + (currencyId == 0 ? "null" : DBFunc.FixNonString(currencyId)) + "," + DBFunc.FixNonString(exchRate) + ",null," + customerId.ToString();
                using (SqlDataReader dr = db.ExecReader(clause))
                {
                    while (dr.Read())
                    {
                        PriceLevel priceLevel = new PriceLevel();
                        priceLevel.Id = DBFunc.DBInt32Value(dr, "PriceID");
                        // The standard row takes its display name from resources and is scaled by
                        // exchRate. Level rows keep their stored PriceName and use an exchange
                        // factor of one, which mirrors the choice made in GetPrice.
                        if (priceLevel.Id == 0)
                        {
                            priceLevel.Name = Resources.PropertyNames.StdPrice;
                            priceLevel.Rate = ConversionsHelper.GetDisplayAmount(convRate, DBFunc.DBDecimalValue(dr, "Price", decimal.Zero), exchRate);
                        }
                        else
                        {
                            priceLevel.Name = DBFunc.DBStringValue(dr, "PriceName", "");
                            priceLevel.Rate = ConversionsHelper.GetDisplayAmount(convRate, DBFunc.DBDecimalValue(dr, "Price", decimal.Zero), decimal.One);
                        }

                        priceLevels.Add(priceLevel);
                    }
                    // Returning from inside the using block still runs the finally block, so the
                    // connection is released.
                    return priceLevels;
                }

            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// True when the item's price level is a volume-discount type. The using block disposes the
        /// connection itself rather than calling HandleCloseConnection.
        /// </summary>
        public bool ItemHasVolumeDiscount(int itemId)
        {
            var db = _session.GetDBContext();
            using (db.Connection)
            {
                var clause = "SELECT  COUNT(tblPriceLevel.PriceLevelTypeID) AS Expr " +
                            "FROM ItemInventory " +
                            "INNER JOIN tblPriceLevel ON ItemInventory.PriceLevelID = tblPriceLevel.PriceLevelID " +
                            "WHERE tblPriceLevel.PriceLevelTypeID = "+(int)PriceLevelTypeEnum.VolumeDiscount+" AND " +
                            " ItemInventory.NCItemInventoryID = "+itemId;
                // COUNT yields one row. Any nonzero count means a matching volume-discount price
                // level exists.
                return Convert.ToInt32( db.ExecScalar(clause))!=0;
            }
        }

        /// <summary>
        /// Rounds to a multiple of upTo. Take value 1.234 and upTo 0.05: value / upTo is 24.68, so
        /// Up gives 25 × 0.05 = 1.25, Down gives 24 × 0.05 = 1.20, and Nearest gives 1.25. Decimal
        /// Math.Round sends exact halves to the even multiple.
        /// </summary>
        public decimal RoundValue(decimal value, RoundingOptionsEnum direction, decimal upTo)
        {
            /// How do the options work?  the Upto number is the .001 for example of how far to round up.  Rounding down  up
            /// or to nearest of that value.
            if (upTo > decimal.Zero)
            {
                switch (direction)
                {
                    case RoundingOptionsEnum.Up:
                        value = (System.Math.Ceiling(value / upTo)) * upTo;
                        break;

                    case RoundingOptionsEnum.Down:
                        value = (System.Math.Floor(value / upTo)) * upTo;
                        break;

                    case RoundingOptionsEnum.Nearest:
                        value = (System.Math.Round(value / upTo)) * upTo;
                        break;
                }
            }
            // The result is never negative: -3 comes back as 0. That clamp also applies when upTo
            // is zero or negative and no rounding is done.
            return value <  decimal.Zero? decimal.Zero: value;
        }
    }
}
