
/*
 * Loads and saves unit-of-measure sets with their detail rows. Load attaches details by UomSetId.
 * Save deletes stored details whose unit is missing from the incoming list, saves the set and each
 * detail, then runs a stored procedure with the set's Id. Save does all of this in one transaction
 * on a DB context shared with the detail service. Enable turns on UOM sets through a stored
 * procedure unless the company preference already reads true.
 */
using FenneNix.Resources;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.Data;

using System.Linq;



namespace FenneNix

{

    public class UomSetService : DataServiceAttributes<UomSet>

    {

        public UomSetService(SessionInfo session) : base(session, "tblUomSet", "Id", RecordTypeEnum.UOMSet, true)

        {



        }

        public override UomSet Load(int id)

        {

            UomSet data = base.Load(id);

            UomSetDetailService _service = new UomSetDetailService(AppSession);

            // Details use the detail service's own load SQL, with a where clause on the set's id
            // appended.
            data.Details = _service.List(_service.BuildLoadSQL(new UomSetDetail()) + " where tblUomSetDetail.UomSetId =  " + id);

            return data;

        }



        public override String LoadSelectionsJson(UomSet data)

        {

            return JsonConvert.SerializeObject(data.Details);

        }



        public override UomSet Save(UomSet data)

        {

            DB = AppSession.GetDBContext();

            UomSetDetailService _service = new UomSetDetailService(AppSession);

            // The detail service shares this DB context, so its deletes and saves run in the
            // transaction opened below.
            _service.DB = DB;



            try

            {

                UomSet currentData = null;

                if (data.Id != 0)

                {

                    currentData = Load(data.Id);

                    foreach (UomSetDetail det in currentData.Details)

                    {

                        // Stored details whose unit is no longer in the incoming list get
                        // UomRef.Id -1. For example, stored units 1, 2, 3 against incoming 1, 3
                        // marks unit 2.
                        if (data.Details.Where(u => u.UomRef.Id == det.UomRef.Id).Count() == 0)

                            det.UomRef.Id = -1;

                    }

                }

                DB.OpenConnection();

                DB.StartTransaction();

                if (currentData != null)

                {

                    // Marked rows are deleted after the transaction starts, so they roll back with
                    // the rest on failure.
                    foreach (UomSetDetail det in currentData.Details.Where(u => u.UomRef.Id == -1))

                    {

                        _service.Delete(det.Id);

                    }

                }

                data = base.Save(data);

                foreach (UomSetDetail det in data.Details)

                {

                    // Each detail takes its UomSetId from the set returned by base.Save.
                    det.UomSetId = data.Id;

                    _service.Save(det);

                }

                // The procedure runs last, after every detail row has been written, within the
                // same transaction.
                DB.ExecNonQuery("EXEC sp_UpdateItemForUOMSet_ELVODEX " + data.Id.ToString());



                if (DB.HasTransaction)

                    DB.CommitTransaction();



                return data;

            }

            catch

            {

                if (DB.HasTransaction)

                    DB.RollBackTransaction();

                throw;

            }

            finally

            {

                DBFunc.HandleCloseConnection(DB);

            }

        }



        public bool Enable()

        {

            CompanyPrefService _companyprefservice = new CompanyPrefService(AppSession);

            // When the EnableUOMSets preference already reads true, the method returns without
            // running the procedure.
            if (_companyprefservice.GetPrefValue("EnableUOMSets", typeof(bool), false))

                return true;

            DB = AppSession.GetDBContext();

            // The using block disposes the connection once the procedure has run.
            using (DB.Connection)

            {

                DB.ExecNonQuery("exec sp_enabledisable_uomset 1");

            }



            return true;

        }

    }

}
