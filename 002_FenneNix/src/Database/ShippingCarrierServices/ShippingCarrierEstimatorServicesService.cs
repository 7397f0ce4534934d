/*
 * Reads carrier service rows from the ShippingCarrierEstimatorServices table through the session's
 * database context. One method builds an IN query from a list of IDs and returns only the service
 * names, creating the context lazily and closing the connection afterwards. The other fetches the
 * rows for one carrier through the base class's filtered List.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
   public class ShippingCarrierEstimatorServicesService : DataServiceNonFields<ShippingCarrierEstimatorServices>
    {
        public ShippingCarrierEstimatorServicesService(SessionInfo session) : base(session, "ShippingCarrierEstimatorServices", "ID") { }


        public List<string>GetCarrierServicesNames(List<int> ids)
        {

            // Creates the context on first use, so this method works even when nothing else has
            // set DB yet.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            List<string> modes = new List<string>();

            try
            {
                var sqlClause = string.Format("Select ServiceName from [{0}] WHERE [{0}].ID IN (", TableName);

                // Comma-joined IDs; for ids [3, 7] this becomes "3,7" and the query ends in IN
                // (3,7).
                var ad = string.Empty;
                if (ids != null && ids.Count > 0)
                {
                    foreach (var i in ids.ToArray())
                    {
                        if (ad.Length > 0)
                        {
                            ad += ",";
                        }
                        ad += i;
                    }
                }
                // Null or empty ids return an empty list without running a query, because IN () is
                // not valid SQL; the finally block still closes the connection.
                if (ad.Length == 0)
                {
                    return modes;
                }
                sqlClause += ad + ")";
                using (var r = DB.ExecReader(sqlClause))
                {
                    while (r.Read())
                    {
                        modes.Add(r.DBStringValue("ServiceName"));
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success, on an exception and on the early return alike.
                DB.HandleCloseConnection();
            }
            return modes;
        }


        public List<ShippingCarrierEstimatorServices>GetServicesCarrier(int carrierId)
        {
            var filterFields = new List<FilterField>();

            filterFields.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "CarrierID",

                FieldName = "CarrierID",
                FilterValueArray = carrierId.ToString(),
                Operator = FilterOpEnum.ncEqualTo,
            });
            // The only filter is CarrierID equality; IsActive is not filtered here.
            return List(filterFields);
        }
    }
}
