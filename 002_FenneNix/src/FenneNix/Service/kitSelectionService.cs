/*
 * Maintains kit selections, the KitSelection rows listing the items offered inside a kit
 * component. Save keeps one active default for Variable components: it clears other defaults when
 * a default is saved and promotes the saved row when no active default remains. It also passes
 * IsIncluded to the linked BOM component. Delete refuses to remove the default of a Variable
 * component that has other selections. Other members find selections by BOM component, enforce one
 * selection per item within a component, and price imported rows from company preferences. A DB
 * assigned by the caller marks an outer transaction that Save joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class KitSelectionService : DataServiceAttributes<KitSelection>
    {
        public KitSelectionService(SessionInfo session)
            : base(session, "KitSelection", "KitSelectionID", RecordTypeEnum.KitSelection, true)
        {
        }

        /// <summary>
        /// Matches on the BOMCompID column and returns the first selection found, or null when none
        /// is found.
        /// </summary>
        public KitSelection GetByBomComponentId(int bomComponentId)
        {
            var filters = new List<FilterField>();
            filters.Add(new FilterField
            {
                IsHidden = true,
                Operator = FilterOpEnum.ncEqualTo,
                PropertyName = "BOMComponentId",
                FieldName = "BOMCompID",
                FilterValueArray = bomComponentId.ToString()
            });
            return List(filters, null).FirstOrDefault();
        }

        /// <summary>
        /// Looks for another selection in the same component with the same item, excluding
        /// kitSelectionId. This makes it usable as a duplicate check while editing.
        /// </summary>
        public KitSelection Load(int componentId, int itemId, int kitSelectionId)
        {
            string t = "[" + this.TableName + "]";
            string whereStatement = " WHERE " + t + ".KitComponentID = " +
                componentId +
                 " AND " + t + ".KitSelectionItemID = " + itemId +
                " AND " + t + ".KitSelectionID <> " + kitSelectionId;

            return Load(whereStatement);
        }

        public int GetSelectionCountOfKitComponent(int kitComponentId)
        {
            if (DB == null)
                DB = this.AppSession.GetDBContext();

            int kitSelectionCount = 0;
            try
            {
                DB.OpenConnection();
                string sqlStatement = string.Format("SELECT COUNT(*) FROM [{0}] WHERE KitComponentID = {1}", TableName, kitComponentId);

                kitSelectionCount = Convert.ToInt32(DB.ExecScalar(sqlStatement));
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return kitSelectionCount;
        }

        /// <summary>
        /// Unlike Save, this sets IsDefault on one row without clearing it on the component's other
        /// selections.
        /// </summary>
        public void UpdateIsDefault(int kitSelectionId)
        {
            if (DB == null)
                DB = this.AppSession.GetDBContext();

            try
            {
                DB.OpenConnection();
                string sqlStatement = string.Format("UPDATE [{0}] SET IsDefault = 1 WHERE KitSelectionID = {1}", TableName, kitSelectionId);
                DB.ExecNonQuery(sqlStatement);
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


        public override bool Delete(int id)
        {
            // A fresh context is taken each time, replacing any DB set by a caller.
            DB = this.AppSession.GetDBContext();
            try
            {
                string sqlStatement
                  = "SELECT  KitComponent.KitComponentID, KitComponent.ComponentType , KitSelection.IsDefault " +
                  " FROM KitSelection inner join KitComponent ON KitComponent.KitComponentID = KitSelection.KitComponentID " +
                   string.Format("WHERE KitSelection.KitSelectionID={0}", id);

                // Reads the first row, so the selection is expected to exist. The columns are, in
                // order, component id, component type and IsDefault.
                var reader = DB.GetDataSet(sqlStatement).Tables[0];
                var componentType = (KitCompTypeEnum)Convert.ToInt16(reader.Rows[0][1]);
                int kitComponentId = Convert.ToInt32(reader.Rows[0][0]);

                // For example, deleting the default of a Variable component with 3 selections is
                // refused, while deleting its only selection is allowed.
                if (Convert.ToInt16(reader.Rows[0][2]) == 1
                    && componentType == KitCompTypeEnum.Variable
                    && this.GetSelectionCountOfKitComponent(kitComponentId) > 1)
                    throw new Exception(FenneNix.Resources.ValidationErrors.AttemptToDeleteDefault);
                return base.Delete(id);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override KitSelection Save(KitSelection data)
        {
            bool hasDB = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                hasDB = true;
            try
            {
                // A default selection may not be inactive when its component is Variable. This is
                // checked before any transaction is opened.
                if (data.IsDefault && !data.IsActive && Convert.ToInt16(DB.ExecScalar("select top 1 ComponentType "
                    + " from KitComponent where KitComponentID=" + data.KitComponentRef.Id)) == (int)KitCompTypeEnum.Variable)
                    throw new Exception(FenneNix.Resources.ValidationErrors.KitSelectiontDefaultInActive);

                string sqlStatement = "";
                if (!hasDB)
                {

                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                data = base.Save(data);

                // The join limits the reset to Variable components. Other component types can keep
                // several defaults.
                if (data.IsDefault)
                {
                    //Update all other selections to not have default any more
                    sqlStatement = string.Format("UPDATE KitSelection SET  IsDefault = 0 "
                         + " FROM KitSelection INNER JOIN  KitComponent ON KitSelection.KitComponentID = KitComponent.KitComponentID "
                        + " WHERE  (KitComponent.KitComponentID = {0}) AND (KitComponent.ComponentType = {1}) AND (KitSelection.KitSelectionID <> {2})", 
                        data.KitComponentRef.Id, (int)KitCompTypeEnum.Variable, data.Id);
                    DB.ExecNonQuery(sqlStatement);
                }

                // This is a single SQL batch. If the Variable component has no active default
                // left, the saved row becomes the default. For example, the first selection saved
                // for a new Variable component becomes the default even when IsDefault was false.
                sqlStatement = "if (SELECT COUNT(*) "
                            +" FROM KitSelection INNER JOIN "
                          + " KitComponent ON KitSelection.KitComponentID = KitComponent.KitComponentID "
                         + string.Format(" WHERE KitSelection.IsActive<> 0 and  KitSelection.KitComponentID = {0} and  KitComponent.ComponentType={1} and IsDefault = 1) = 0", 
                         data.KitComponentRef.Id, (int)KitCompTypeEnum.Variable) +
                        string.Format(" update KitSelection set IsDefault = 1 where KitSelection.KitSelectionID  = {0} ", data.Id);
                DB.ExecNonQuery(sqlStatement);

                // The BOM component's costed flag is set from the negation of IsIncluded.
                if (data.BOMComponentId.HasValue)
                {
                    DB.ExecNonQuery(string.Format(" exec sp_UpdateBomComponentIsCosted_ELVODEX {0},{1}",
                        data.BOMComponentId.Value,
                        DBFunc.FixBool(!data.IsIncluded)));
                }

                if (DB.HasTransaction && !hasDB)
                    DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction && !hasDB)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }

        /// <summary>
        /// Returns the lowest-sorted matching KitSelectionID as the server returns it, or 0 when no
        /// selection references the BOM component.
        /// </summary>
        internal int GetIdFromBomComponentId(int bomCompId)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                object result = DB.ExecScalar(" SELECT TOP 1 [KitSelectionID] FROM [KitSelection] where [BOMCompID] ="
                                 + bomCompId);
                if (result != null)
                    return Convert.ToInt32(result);
                else return 0;
            }

        }

        /// <summary>
        /// The price is filled in only for new rows or when the UpdateKitPrice preference is true,
        /// and only if the CSV does not map PricePer itself. New rows are linked to their component
        /// through KitComponentId.
        /// </summary>
        public override void PrepareDataBeforeSaveOnImport(KitSelection data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            CompanyPrefService companyPrefService = new CompanyPrefService(this.AppSession);
            var UpdateKitPrice = companyPrefService.GetPrefValue("UpdateKitPrice", typeof(bool), false);
            if (data.Id == 0 || UpdateKitPrice){

                //get kit selection price
                if (!CSVHelper.CheckIfPropertyIsIsMapped(csvcolumnmaps, csvcolumns, "PricePer"))
                {
                    companyPrefService.GetPrefValue("KitPricing", typeof(bool), false);
                    var itemBuyorSellservice = new ItemBuyOrSellService(this.AppSession);
                    itemBuyorSellservice.Load(data.ItemRef.Id);
                    data.PricePer = GetKitSelectionPrice(data.ItemRef.Id);
                }
            }     

            if (data.Id == 0)
            {
                data.KitComponentRef = new EntityRef() { Id = data.KitComponentId };
            }
        }
        /// <summary>
        /// With the KitPricing preference on, the price comes from ItemService.GetPrice. Otherwise
        /// it comes from the loaded ItemBuyOrSell record's Price. The import path passes an item id
        /// as selectionId.
        /// </summary>
        public decimal GetKitSelectionPrice(int selectionId)
        {
            CompanyPrefService companyPrefService = new CompanyPrefService(this.AppSession);
            var KitPricing = companyPrefService.GetPrefValue("KitPricing", typeof(bool), false);
            if (KitPricing)
            {
                ItemService itemservice = new ItemService(this.AppSession);
               return itemservice.GetPrice(selectionId);
            }
            else
            {
                var itemBuyorSellservice = new ItemBuyOrSellService(this.AppSession);
                var kitSelection = itemBuyorSellservice.Load(selectionId);
                return kitSelection.Price;
            }
        }

        /// <summary>
        /// The same item may appear only once within a component, and the row's own id is excluded.
        /// Any failure, including UniqueEntityException, is rethrown as a plain Exception that
        /// carries only the message.
        /// </summary>
        public override void Unique(KitSelection data, int id, string dataText = "")
        {
            if (DB == null)
                DB = this.AppSession.GetDBContext();

            try
            {
                int number = Convert.ToInt32(DB.ExecScalar(string.Format("select count(*) from {0} where {1}<>{2} and " +
                    "KitComponentID={3} and KitSelectionItemID={4}", TableName, IdCol, id,
                     data.KitComponentRef.Id, data.ItemRef.Id)));
                if (number > 0)
                    throw new UniqueEntityException(string.Format(FenneNix.Resources.ValidationErrors.Unique,
                            FenneNix.Resources.PropertyNames.ItemRef));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

    }
}
