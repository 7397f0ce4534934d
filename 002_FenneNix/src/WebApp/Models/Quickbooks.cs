/*
 * Defines shipping carrier accounts and their data service. An account holds a nickname, a carrier
 * join, login and key fields, default and residential flags, and the carrier's active delivery
 * services, which are read through a SQL function. The service's Save runs in one transaction on a
 * reused or new context. If DeliveryServices is given, it replaces the carrier's active estimator
 * services. If the account is the default, IsDefault is cleared on every other row. The record is
 * then saved and committed. On any exception it rolls back and rethrows, and in every case the
 * connection is handed to DBFunc to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Web;
using FenneNix.Resources;
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class ShippingCarrierAccount : AOEntity
    {
 
        /// <summary>
        /// New accounts start as non-default and non-residential, with an empty carrier reference
        /// rather than null.
        /// </summary>
        public ShippingCarrierAccount()
        {
            IsDefault = false;
            IsResidential = false;
            ShippingCarrierRef = new EntityRef();
        }

        [NCColumn(Name = "ID")]
        public override int Id { get; set; }

        [NCColumn(Name = "Nickname")]
        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedBy = "CreatedBy", CreatedDate = "CreatedDate",
            ModifiedBy = "ModifiedBy", ModifiedDate = "ModifiedDate")]
        public override RecordInfoDetail RecordInfo { get; set; }

        [Required(AllowEmptyStrings = false,
               ErrorMessageResourceName = "Required",
               ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "ShippingCarrier",
                        ForeignKey = "ShippingCarrierID", PrimaryKey = "ID",
                        PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ShippingCarrierRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Username { get; set; }

        public string Password { get; set; }

        public string AccessKey { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string DeveloperKey { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string AccountNumber { get; set; }

        public string MeterNumber { get; set; }

        public bool IsDefault { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsResidential { get; set; }

        /// <summary>
        /// Computed on load from fn_GetActiveCarrierDeliveryServices for the carrier and never
        /// written back. Save reads it as a comma-separated list of estimator service IDs.
        /// </summary>
        [NCExcludeFromSave]
        [NCCalculatedField("dbo.fn_GetActiveCarrierDeliveryServices(ShippingCarrierID)")]
        public string DeliveryServices { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<string> DeliveryServicesNames { get; set; }
    }

    public class ShippingCarrierAccountService : DataServiceAttributes<ShippingCarrierAccount>
    {
        private SessionInfo _session;
        public ShippingCarrierAccountService(SessionInfo session) : base(session, "ShippingCarrierAccount", "ID", RecordTypeEnum.ShippingCarrierAccount, true)
        {
            this._session = session;
        }

        public override ShippingCarrierAccount Load(int Id)
        {   
            return base.Load(Id);
        }
        public override ShippingCarrierAccount Save(ShippingCarrierAccount data)
        {
            try
            {
                // Reuses a context the caller already set on DB, otherwise gets one from the
                // session.
                if (DB == null)
                {
                    DB = AppSession.GetDBContext();
                }

                DB.OpenConnection();

                DB.StartTransaction();

                // With null, the estimator services are left unchanged. Otherwise, all services of
                // the carrier are deactivated and only the listed IDs are reactivated.
                if (data.DeliveryServices != null)
                {
                    DB.ExecNonQuery("Update ShippingCarrierEstimatorServices set isActive = 0 where CarrierID = " + data.ShippingCarrierRef.Id);
                    foreach (string i in data.DeliveryServices.Split(','))
                    {
                        // For example, "4,9" activates rows 4 and 9. An empty or non-numeric entry
                        // makes int.Parse throw, and the catch below rolls back.
                        int ID_ShippingCarrierEstimatorServices = int.Parse(i);

                        DB.ExecNonQuery("Update ShippingCarrierEstimatorServices set isActive = 1 where ID = " + ID_ShippingCarrierEstimatorServices);
                    }
                }

                // ensure that IsDefault is applied to this row while being set to false for any others
                if (data.IsDefault)
                {
                    // The row being saved is excluded by its Id. For a new account, Id is 0, so
                    // every existing row loses IsDefault before the insert.
                    var cmd = string.Format("UPDATE [{0}] SET IsDefault = 0 where ID <> {1}", TableName, data.Id);
                    DB.ExecNonQuery(cmd);

                }

                data = base.Save(data);
                // Commits only if a transaction is still open after base.Save.
                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }

                return data;
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                // Runs on both the success and the failure path.
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }


}
