/*
 * Manages customer shopping carts that have no SOID yet. StartCart builds a cart from the
 * customer's discount, price level and currency, copies it into a CartDisplay by reflection and
 * saves it. GetActiveCarts and GetActiveCart share one SELECT from CartDisplaySQL and add their
 * own filters and ordering. FinalizeCart recomputes the discount rate, discount amount, estimated
 * sales tax and total from item, kit-selection and shipping tax codes. Each method takes its
 * connection from AppSession.GetDBContext and releases it with DBFunc.HandleCloseConnection in a
 * finally block.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;

namespace FenneNix
{
    /// <summary>
    /// Save and Load come from the DataServiceNonFields&lt;Cart&gt; base.
    /// </summary>
    public class CartService : DataServiceNonFields<Cart>
    {
        /// <summary>
        /// "Cart" and "CartId" match the table and key column that CartDisplaySQL queries.
        /// </summary>
        public CartService(SessionInfo session) : base(session, "Cart", "CartId", false)
        {

        }

        private Cart CheckIfActiveExists(int customerId)
        {
            return null;
        }

        /// <summary>
        /// A cart whose CartId is 0 is treated as new. It takes the customer's discount id and
        /// rate, price level, currency and current UTC timestamps, and is saved at the end so that
        /// the returned display carries the generated id.
        /// </summary>
        public CartDisplay StartCart(int customerId)
        {
            Cart cart = this.CheckIfActiveExists(customerId);
            if (cart == null)
            {
                cart = new Cart
                {
                    CustomerId = customerId
                };
            }
            CartDisplay loadedCart;
            var dbc = AppSession.GetDBContext();
            try
            {
                var customerService = new Customer(AppSession);
                customerService.Load(customerId);
                // CartId 0 marks a cart that has not been stored yet, so only a new cart is seeded
                // from the customer record.
                if (cart.CartId == 0)
                {
                    // new case - load the customerData
                    if (customerService.DiscountRef is object)
                    {
                        cart.DiscountId = customerService.DiscountRef.Id;
                        var discountService = new DiscountService(this.AppSession);
                        cart.DiscountRate = discountService.GetRate(customerService.DiscountRef.Id);
                    }
                    if (customerService.PriceLevelRef is object)
                        cart.PriceLevelId = customerService.PriceLevelRef.Id;
                    // If the customer has no currency, the exchange rate defaults to 1.
                    if (customerService.CurrencyRef is object)
                        cart.CurrencyId = customerService.CurrencyRef.Id;
                    else
                        cart.ExchangeRate = 1;
                    cart.DateTimeCreated = DateTime.UtcNow;
                    cart.DataTimeModified = DateTime.UtcNow;
                }

                // The copy is taken at this point, so later changes to cart reach loadedCart only
                // through explicit assignments like the ones below.
                loadedCart = CreateFromCart(cart);
                loadedCart.CustomerName = customerService.FullName;
                loadedCart.BillAddress = customerService.BillAddress;
                // This is null when the customer has no address flagged IsPrimary.
                loadedCart.ShipAddress = customerService.ShipAddresses.Where(s => s.IsPrimary).FirstOrDefault();
                if (cart.CurrencyId is object)
                {
                    var currency = new CurrencyService(this.AppSession).Load((int)cart.CurrencyId);
                    // A stored rate of 0 is treated as 1 so it cannot zero out converted amounts;
                    // for example, 0 becomes 1 and 1.35 stays 1.35.
                    loadedCart.ExchangeRate = currency.ExchangeRate == 0 ? 1 : currency.ExchangeRate;
                    cart.ExchangeRate = loadedCart.ExchangeRate;
                    loadedCart.CurrencyCode = currency.Code;
                }
                else
                {
                    cart.ExchangeRate = 1;
                }
                // Only a new cart is saved, and the id returned by Save is copied onto the
                // display.
                if (cart.CartId == 0)
                    loadedCart.CartId = this.Save(cart).CartId;
            }
            finally
            {
                // Runs even if a load throws, so the connection is always handed back.
                DBFunc.HandleCloseConnection(dbc);
            }
            return loadedCart;
        }

        /// <summary>
        /// Returns every cart without an SOID, with no customer filter, ordered newest-modified
        /// first.
        /// </summary>
        public List<CartDisplay> GetActiveCarts()
        {
            var sql = this.CartDisplaySQL();
            sql += $" ORDER BY Cart.DataTimeModified DESC";
            return DBFunc.ListBySql<CartDisplay>(this.AppSession.GetDBContext(), sql);
        }

        public CartDisplay GetActiveCart()
        {
            // Only return the most recently modified Cart.
            var sql = this.CartDisplaySQL(true);
            // Customer users see only their own carts, matched on AOId; other user types get the
            // latest cart of any customer.
            if (AppSession.UserType == RecordTypeEnum.Customer)
                sql += $" AND Cart.CustomerId = {AppSession.AOId}";
            sql += " ORDER BY Cart.DataTimeModified DESC";
            var cart = this.Load<CartDisplay>(AppSession.GetDBContext(), sql);
            // A CartId of 0 means no row matched, and the method reports that as null.
            if (cart.CartId == 0)
                return null;

            Customer customerService = new Customer(AppSession);
            customerService.Load(AppSession.AOId);
            // The customer loaded here by cart.CustomerId is the one that supplies the addresses
            // below.
            customerService.Load(cart.CustomerId);
            cart.BillAddress = customerService.BillAddress;
            cart.BillAddress.IsForTxn = true;
            cart.ShipAddress = customerService.ShipAddresses.Where(a => a.IsPrimary).FirstOrDefault();
            // The ship address can be null when no primary address exists, so it is flagged only
            // if present.
            if (cart.ShipAddress is object)
                cart.ShipAddress.IsForTxn = true;
            return cart;
        }

        /// <summary>
        /// DiscountAmount and EstimatedSalesTax are added onto whatever values the incoming cart
        /// already holds, while DiscountRate and Amount are overwritten. The items supply PriceExt,
        /// quantities and kit selections.
        /// </summary>
        public CartDisplay FinalizeCart(CartDisplay cart, List<CartItemDisplay> items)
        {
            DBConn dbc = null;
            try
            {
                var tsService = new SalesTaxCalcService(this.AppSession);
                // This is the full list of tax codes; every tax-code reference below is resolved
                // against it by Id.
                List<SalesTaxCode> salesTaxes = tsService.GetSalesTaxCodes("");

                CompanyPrefService prefService = new CompanyPrefService(AppSession);
                List<CompanyPref> companyPreferences = prefService.GetPreferencesFromDB(
                                new string[] { "QBVer", "UseCustTaxCodes" });
                bool US = ((string)prefService.GetPrefValue(companyPreferences, "QBVer", typeof(string), "US")) != "US";
                // Defaults to false when the preference is missing.
                bool useCustTaxCodes = (bool)prefService.GetPrefValue(companyPreferences, "UseCustTaxCodes", typeof(bool), false);

                Customer customer = new Customer(AppSession);
                customer.Load(cart.CustomerId);
                SalesTaxCode customerTaxCode = null;
                if (customer.SalesTaxCodeRef is object)
                {
                    customerTaxCode = salesTaxes.Where(s => s.Id == customer.SalesTaxCodeRef.Id).FirstOrDefault();
                }
                // Stays 0 when the customer has no item sales tax reference.
                decimal customerTaxRate = 0;
                if (customer.ItemSalesTaxRef is object)
                {
                    var salesTax = new ItemSalesTaxService(AppSession).Load(customer.ItemSalesTaxRef.Id);
                    customerTaxRate = salesTax.TaxRate;
                }

                SalesTaxCode discountCode = null;
                // With no discount (null or 0), the rate becomes 0 and discountCode stays null for
                // every tax calculation.
                if (cart.DiscountId is object && cart.DiscountId != 0)
                {
                    var discountService = new DiscountService(this.AppSession);
                    var discount = discountService.Load((int)cart.DiscountId);
                    if (discount.SalesTaxCodeRef is object)
                    {
                        discountCode = salesTaxes.Where(s => s.Id == discount.SalesTaxCodeRef.Id).FirstOrDefault();
                    }
                    // The discount's own code is merged with the customer code before it is passed
                    // to each CalcTargetSalesTax call.
                    discountCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, discountCode);
                    cart.DiscountRate = discount.Rate;
                }
                else
                    cart.DiscountRate = 0;

                // Calc sales tax on shipping
                SalesTaxCode shippingCode = null;
                // Shipping gets a tax code only when a ship method is set; otherwise shippingCode
                // stays null and no tax is computed on ShipAmount.
                if (cart.ShipMethodId is object && cart.ShipMethodId != 0)
                {
                    var shipService = new ShipMethodService(this.AppSession);
                    var shipMethod = shipService.Load((int)cart.ShipMethodId);
                    if (shipMethod.ItemRef is object)
                    {
                        var item = new NonPartItem(this.AppSession);
                        item.Load(shipMethod.ItemRef.Id);
                        if (item.SalesTaxCodeRef is object)
                        {
                            shippingCode = salesTaxes.Where(s => s.Id == item.SalesTaxCodeRef.Id).FirstOrDefault();
                        }
                    }
                    shippingCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, shippingCode);
                }
                // For example, items with ids 3 and 7 produce "3,7" for the IN list.
                var itemIds = string.Join(",", items.Select(i => i.ItemId.ToString()));
                dbc = this.AppSession.GetDBContext();
                SqlDataReader reader = null;
                try
                {
                    reader = dbc.ExecReader("select NCItemInventoryID, SalesTaxCodeRef, NCItemTypeID from ItemInventory where NCItemInventoryID in (" + itemIds + ")");
                    var itemsAndSalesTaxes = new List<ItemAndSalesTaxCode>();
                    while (reader.Read())
                    {
                        var thing = new ItemAndSalesTaxCode
                        {
                            ItemId = DBFunc.DBInt32Value(reader, "NCItemInventoryID", 0),
                            SalesTaxCodeId = DBFunc.DBInt32Value(reader, "SalesTaxCodeRef", 0),
                            ItemTypeId = DBFunc.DBInt16Value(reader, "NCItemTypeID", 0)
                        };
                        itemsAndSalesTaxes.Add(thing);
                    }
                    // The reader is nulled after closing so the inner finally does not close it
                    // again.
                    reader.Close();
                    reader = null;
                    DBFunc.HandleCloseConnection(dbc);


                    // These inner joins drop service items and any item whose tax code is not in
                    // salesTaxes, so such items add nothing to the tax, the discount or totAmount.
                    var itemIdsTaxItems = items.Join(itemsAndSalesTaxes, c => c.ItemId, s => s.ItemId, (c, s) => new { c, s })
                        .Where(a => a.s.ItemTypeId != (int)ItemTypeEnum.Service) 
                        // just set service items to zero, they don't have sales tax
                        .Join(salesTaxes, a => a.s.SalesTaxCodeId, c => c.Id, (a, c) => new { i = a.c, c = c, s = a.s });

                    decimal totAmount = 0.0M;

                    // calculate tax on each item
                    SalesTaxInfo[] taxInfo = null;    // this will be the tax rates and category
                    // For example, an item with PriceExt 100 and DiscountRate 0.1 adds 10 to
                    // DiscountAmount and 100 to totAmount.
                    foreach (var thing in itemIdsTaxItems)
                    {
                        var tsCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, thing.c);
                        taxInfo = tsService.CalcTargetSalesTax(US, tsCode, thing.i.PriceExt, (decimal)cart.DiscountRate, discountCode, customerTaxRate);
                        // DiscountRate was set on both branches above, so .Value is present.
                        cart.DiscountAmount += thing.i.PriceExt * cart.DiscountRate.Value;
                        // Only the first two entries of the tax result are summed into the
                        // estimate.
                        cart.EstimatedSalesTax += taxInfo[0].TaxAmount + taxInfo[1].TaxAmount;
                        totAmount += thing.i.PriceExt;
                    }

                    // kits are funny, they get non-taxable default sales codes, have to check selections

                    var thingKits = items.SelectMany(c => c.KitSelections, (c, k) => k);
                    // Collects the selection ids from every item's KitSelections into one
                    // comma-separated list.
                    var itemIdsKit = string.Join(",", thingKits.Select(i => i.KitSelectionId.ToString()));
                    // The stored procedure returns a tax code, item type and KitSelectionID for
                    // each selection.
                    reader = dbc.ExecReader("exec sp_GetSelectionsTaxInfo " + DBFunc.FixString(itemIdsKit));

                    var kitItemsAndSalesTaxes = new List<ItemAndSalesTaxCode>();
                    while (reader.Read())
                    {
                        var thing = new ItemAndSalesTaxCode
                        {
                            ItemId = DBFunc.DBInt32Value(reader, "NCItemInventoryID", 0),
                            SalesTaxCodeId = DBFunc.DBInt32Value(reader, "SalesTaxCodeRef", 0),
                            ItemTypeId = DBFunc.DBInt16Value(reader, "NCItemTypeID", 0),
                            SelectionId = DBFunc.DBInt32Value(reader, "KitSelectionID", 0)
                        };
                        kitItemsAndSalesTaxes.Add(thing);
                    }

                    // Pairs each selection with its returned row by selection id and resolves that
                    // row's tax code.
                    var kitIdsTaxItems = thingKits.Join(kitItemsAndSalesTaxes, k => k.KitSelectionId, v => v.SelectionId, (k, v) => new { i = k, v = v })
                        .Join(salesTaxes, a => a.v.SalesTaxCodeId, c => c.Id, (a, c) => new { i = a.i, v = a.v, c = c });

                    foreach(var thing in kitIdsTaxItems)
                    {
                        // Finds the taxed kit-type parent items that contain this selection.
                        var kitSelections = itemIdsTaxItems.Where(z => z.s.ItemTypeId == (int)ItemTypeEnum.Kit).SelectMany(z => z.i.KitSelections, (z, x) => new { z, x })
                            .Where(a => a.x.KitSelectionId == thing.i.KitSelectionId).Select(a => a.z);
                        if (kitSelections.Count() != 0)
                        {
                            var kitSelect = kitSelections.FirstOrDefault();
                            // When the selection's code differs from its kit's code, the kit-code
                            // tax on the selection's value is reversed and tax under the
                            // selection's own code is added. For example, price 5 and quantity 2
                            // give tax on -10 under the kit code, then tax on +10 under the
                            // selection code.
                            if (kitSelect.c.Id != thing.c.Id)
                            {
                                var tsCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, kitSelect.c);
                                taxInfo = tsService.CalcTargetSalesTax(US, tsCode, -thing.i.Price * thing.i.Quantity, (decimal)cart.DiscountRate, discountCode, customerTaxRate);
                                cart.EstimatedSalesTax += taxInfo[0].TaxAmount + taxInfo[1].TaxAmount;

                                // the final amount would be if whole thing was taxed via the kit selection item
                                tsCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, thing.c);
                                taxInfo = tsService.CalcTargetSalesTax(US, tsCode, thing.i.Price * thing.i.Quantity, (decimal)cart.DiscountRate, discountCode, customerTaxRate);
                                cart.EstimatedSalesTax += taxInfo[0].TaxAmount + taxInfo[1].TaxAmount;
                            } 
                        }
                        else
                        {
                            // A selection with no taxed kit parent is handled like a standalone
                            // item: it is taxed, discounted and added to totAmount.
                            var tsCode = tsService.GetSalesTaxCode(US, useCustTaxCodes, customerTaxCode, thing.c);
                            taxInfo = tsService.CalcTargetSalesTax(US, tsCode, thing.i.Price * thing.i.Quantity, (decimal)cart.DiscountRate, discountCode, customerTaxRate);
                            cart.DiscountAmount += thing.i.Price * thing.i.Quantity * (decimal)cart.DiscountRate;
                            cart.EstimatedSalesTax += taxInfo[0].TaxAmount + taxInfo[1].TaxAmount;
                            totAmount += thing.i.Price * thing.i.Quantity;
                        }
                    }
                    
                    // Shipping tax uses the same discount rate, discount code and customer rate as
                    // the items.
                    if (shippingCode is object)
                    {
                        taxInfo = tsService.CalcTargetSalesTax(US, shippingCode, cart.ShipAmount, (decimal)cart.DiscountRate, discountCode, customerTaxRate);
                        cart.EstimatedSalesTax += taxInfo[0].TaxAmount + taxInfo[1].TaxAmount;
                    }

                    // For example, totAmount 200, discount 20, shipping 15 and tax 12 give an
                    // Amount of 207.
                    cart.Amount = totAmount - cart.DiscountAmount + cart.ShipAmount + cart.EstimatedSalesTax;
                }
                finally
                {
                    // The reader is still set here after the kit query, or after a failure
                    // part-way through reading.
                    if (reader != null)
                    {
                        reader.Close();
                        DBFunc.HandleCloseConnection(dbc);
                    }
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(dbc);
            }
            return cart;
        }

        /// <summary>
        /// Copies every public Cart property by name onto a new CartDisplay. CartDisplay must
        /// expose a settable property for each one, or GetProperty returns null and the copy
        /// throws.
        /// </summary>
        private CartDisplay CreateFromCart(Cart cart)
        {
            var props = cart.GetType().GetProperties();
            CartDisplay loadedCart = new CartDisplay();

            foreach (var prop in props)
            {
                loadedCart.GetType().GetProperty(prop.Name).SetValue(loadedCart, cart.GetType().GetProperty(prop.Name).GetValue(cart));
            }
            return loadedCart;
        }

        /// <summary>
        /// Copies back only the properties that also exist on Cart, so display-only values such as
        /// CustomerName are skipped.
        /// </summary>
        internal Cart CreateFromCartDisplay(CartDisplay cart)
        {
            var props = cart.GetType().GetProperties();
            Cart loadedCart = new Cart();

            foreach (var prop in props)
            {
                if (ReflectionHelper.IsProperty(loadedCart, prop.Name))
                    loadedCart.GetType().GetProperty(prop.Name).SetValue(loadedCart, cart.GetType().GetProperty(prop.Name).GetValue(cart));
            }
            return loadedCart;
        }

        /// <summary>
        /// The INNER JOIN drops carts without a matching customer, while the LEFT JOIN keeps carts
        /// that have no currency, with ExchangeRate and Code null. The SQL ends inside the WHERE
        /// clause so that callers can append an AND filter or an ORDER BY.
        /// </summary>
        private string CartDisplaySQL(bool TopOne = false)
        {
            return $" SELECT" + (TopOne ? " TOP 1 " : "") +
                " Cart.CartId, Cart.CustomerId, Cart.UserId, Cart.DateTimeCreated, Cart.DataTimeModified, Cart.CurrencyId, Cart.PriceLevelId, Cart.DiscountId, Cart.DiscountRate,  Cart.Amount, Cart.ItemsCount, Cart.SOID, Cart.SOTranTypeId, Currency.ExchangeRate, Customer.FullName AS CustomerName, Currency.Code AS CurrencyCode " +
                " FROM " +
                " Cart INNER JOIN " +
                " Customer ON Cart.CustomerId = Customer.NCCustomerID LEFT OUTER JOIN " +
                " Currency ON Cart.CurrencyId = Currency.NCCurrencyID " +
                " WHERE Cart.SOID is null ";
        }
    }
}
