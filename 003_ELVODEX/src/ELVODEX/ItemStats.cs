/*
 * Loads stock figures for one item by running a stored procedure and copying its columns into
 * display properties. The constructor takes the item whose Id is sent, and Load must be called
 * before the quantity and date properties hold anything but their defaults. Load works out a
 * period date from the month-end preference, reads from the session's database context, and logs
 * any failure rather than rethrowing it.
 */
using System;
using System.Data.SqlClient;

namespace ELVODEX
{
    public class ItemStats
    {
        public ItemStats(FenneNix.Item item)
        {
            Data = item;
        }


        [System.ComponentModel.DataAnnotations.UIHint("Quantity")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public decimal Available
        {
            get; set;
        }

        [System.ComponentModel.DataAnnotations.UIHint("Quantity")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public decimal OnOrder
        {
            get; set;
        }

        [System.ComponentModel.DataAnnotations.UIHint("Quantity")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public decimal Required
        {
            get; set;
        }

        [System.ComponentModel.DataAnnotations.UIHint("Date")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public DateTime ETA
        {
            get; set;
        }

        [System.ComponentModel.DataAnnotations.UIHint("Quantity")]
        [System.ComponentModel.DataAnnotations.DisplayAttribute(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public decimal CanMake
        {
            get; set;
        }

        public FenneNix.Item Data { get; set; }

        public void Load()
        {
            var ses = ELVODEX.SessionHelper.GetSessionInfo();
            try
            {
                // The month-end month comes from preferences and is 12 when unset; it must be 1 to
                // 12 for the DateTime below. If the current month is past it, the next year is
                // used: with 6 in August of year Y, the date is built from June 1 of Y+1.
                var my = ELVODEX.SessionHelper.GetPrefValue("MonthEndYear", typeof(int), 12, null);
                var y = ses.GetDisplayDateTime(DateTime.Now).Year;                                
                if(DateTime.Now.Month > my)
                    y++;
                var d = FenneNix.DateTimeHelper.GetBeginingOfPeriod(new DateTime(y, my, 1), FenneNix.DisplayDateIntervalEnum.ThisMonthEnd);
                var ctx = ses.GetDBContext();
                // Disposing the connection closes it once the reader is done.
                using (ctx.Connection)
                {
                    using (SqlDataReader sl = FenneNix.DBFunc.GetSP(ctx, String.Format("sp_LoadItemInfo_ELVODEX {0},{1}", Data.Id, FenneNix.DBFunc.FixDate(d)), null))
                    {
                        // Each row overwrites the properties, so only the last row's values
                        // remain; if no row comes back, the properties keep their earlier values.
                        while (sl.Read())
                        {
                            Available = FenneNix.DBFunc.DBDecimalValue(sl, "Available", 0);
                            OnOrder = FenneNix.DBFunc.DBDecimalValue(sl, "OnOrder", 0);
                            CanMake = FenneNix.DBFunc.DBDecimalValue(sl, "CanMake", 0);
                            ETA = FenneNix.DBFunc.DBDateValue(sl, "ETA", DateTime.MinValue);
                            Required = FenneNix.DBFunc.DBDecimalValue(sl, "Required", 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers get no exception and the properties may be
                // partly filled.
                FenneNix.Loggers.LogTenantError(ex, ses);
            }
        }
    }
}
