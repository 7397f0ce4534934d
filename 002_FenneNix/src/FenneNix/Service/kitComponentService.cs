/*
 * Maintains kit components (KitComponent rows belonging to a kit item) and their KitSelection
 * children. Save rejects a duplicate name within the same kit and sets the display order. When the
 * stored type differs from the incoming one, ChangeType rewrites the selections'
 * IsOptional/IsDefault flags and, for assembly kits, their BOM components. Delete removes the
 * component, closes the gap in display order, then removes its selections. Every method works
 * through the shared DB field, and helper services are given the same DB so their SQL joins the
 * open transaction. Save and KitSelectionService.Save treat a DB already set by the caller as an
 * outer transaction and neither commit nor roll it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace FenneNix
{
    public class KitComponentService : DataServiceAttributes<KitComponent>
    {
        public KitComponentService(SessionInfo session)
            : base(session, "KitComponent", "KitComponentID", RecordTypeEnum.KitComponent, true)
        {
        }

        public override KitComponent Save(KitComponent data)
        {
            // newType is the type the caller wants. currentType starts equal to it and is replaced
            // by the stored type for existing rows, so a difference between the two signals a type
            // change.
            KitCompTypeEnum newType = data.Type;
            var currentType = newType;
            bool hasDB = false;
            try
            {
                // A DB already assigned means the caller owns the connection and transaction.
                // hasDB records this so that commit and rollback below are skipped.
                if (DB == null)
                    DB = AppSession.GetDBContext();//should on external connection
                else
                    hasDB = true; //db on connection should on external transaction  
                // The row's own id is excluded, so re-saving a component under its unchanged name
                // passes. A new row has Id 0, which matches no existing component.
                string sqlStatement = string.Format("SELECT count(*) FROM [{1}] WHERE ComponentName = {0} AND KitItemID = {2} AND KitComponentID <> {3}",
                    DBFunc.FixString(data.Name), this.TableName, data.ItemRef.Id, data.Id);
                var number = Convert.ToInt32(DB.ExecScalar(sqlStatement));
                if (number > 0)
                    throw new Exception(FenneNix.Resources.ValidationErrors.DuplicateItem);

                // A new component's display order is the count of components the kit already has;
                // for example, with 3 existing components it gets 3.
                if (data.Id == 0)
                    data.DisplayOrder = Convert.ToInt16(DB.ExecScalar(string.Format("select count(*) from [{0}] where KitItemID = {1}", this.TableName, data.ItemRef.Id)));
                else
                {
                    // The stored type is read before saving so it can be compared with the
                    // requested type.
                    currentType = (KitCompTypeEnum)Convert.ToInt16(DB.ExecScalar(string.Format("select ComponentType from [{0}] where KitComponentID = {1}", this.TableName, data.Id)));
                    // An existing component keeps its stored display order. forceZeroDisplayOrder
                    // true means a missing value yields 0 instead of an error.
                    data.DisplayOrder = getDisplayOrder(data.Id, true);
                }
                // A transaction is opened only when this call created the context. Otherwise the
                // caller's transaction already covers these writes.
                if (!hasDB)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }

                // ChangeType treats component.Type as the old type and its argument as the new
                // one. Type is therefore set back to the stored value for the call and restored
                // before base.Save writes it.
                if (currentType != newType)
                {
                    data.Type = currentType;
                    this.ChangeType(data, newType);
                    data.Type = newType;
                }
                data = base.Save(data);

                // Commit happens only for a transaction this method started. A caller-supplied
                // transaction is left for the caller to finish.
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
        /// Saves a component and one selection as a single unit. Because DB is already set when
        /// Save runs, Save joins this transaction, and the selection is written in it too. A
        /// failure in either step rolls both back.
        /// </summary>
        public void SaveComponentAndSelection(KitComponent component, KitSelection selection)
        {
            // Any DB left on the service is replaced, so this method always owns the connection
            // and the transaction.
            DB = AppSession.GetDBContext();

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                component = Save(component);

                KitSelectionService selectionService = new KitSelectionService(this.AppSession);
                selectionService.DB = DB;
                // The selection is linked only after Save, because a new component receives its id
                // there.
                selection.KitComponentRef = new EntityRef { Id = component.Id };
                selectionService.Save(selection);

                if (DB.HasTransaction)
                    DB.CommitTransaction();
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

        /// <summary>
        /// The component is loaded before the transaction to find its kit item, which is needed to
        /// renumber the kit's remaining components. Inside the transaction the order is: read the
        /// display order, delete the row and shift the later components down, then delete the
        /// component's selections.
        /// </summary>
        public override bool Delete(int id)
        {
            var itemId = Load(id).ItemRef.Id;
            short dispOrder = 0;
            try
            {
                if (DB == null)
                    DB = AppSession.GetDBContext();//should on external connection
                DB.OpenConnection();
                DB.StartTransaction();

                dispOrder = getDisplayOrder(id, true);
                deleteAndUpdateDisplayOrder(id, dispOrder, itemId);
                deleteSelections(id);

                if (DB.HasTransaction)
                    DB.CommitTransaction();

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

            return true;
        }


        /// <summary>
        /// Switches a component's type and adapts its selections. component.Type holds the old type
        /// here. The kit is loaded to learn whether it is an assembly, and the current selections
        /// are loaded for the Variable-to-YesNo fix-up, which iterates over them.
        /// </summary>
        private bool ChangeType(KitComponent component, KitCompTypeEnum newType)
        {
            KitSelectionService kitSelectionService = new KitSelectionService(this.AppSession);
            kitSelectionService.DB = DB;
            var kitItemService = new ItemService(this.AppSession) { DB = DB };
            var kit = kitItemService.Load(component.ItemRef.Id);
            var oldfilters = new List<FilterField>();
            oldfilters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "KitComponentRef.Id",
                FilterValueArray = component.Id.ToString()
            });
            component.Selections = kitSelectionService.List(oldfilters, null);
            try
            { 
                if ((component.Type == KitCompTypeEnum.Variable && newType == KitCompTypeEnum.YesNo)
                || (component.Type == KitCompTypeEnum.YesNo && newType == KitCompTypeEnum.Variable))
                {
                    // Moving between Variable and YesNo is refused once any sales-order BOM
                    // configuration row refers to this component. The query returns a row only
                    // when such rows exist, and null otherwise.
                    string sqlStatement = string.Format("SELECT top 1 count(*) " +
                          " FROM  tblSalesOrderItemBOMConfig WHERE KitCompID = {0} " +
                          "GROUP BY SOISOID, SOISOTranTypeID, SOIItemID, SOIDisplayOrder " +
                          "having count(*) > 0", component.Id);
                    if (DB.ExecScalar(sqlStatement) != null)
                        throw new Exception(FenneNix.Resources.ValidationErrors.CannotChangeComponentType);
                }

                // The type column is updated first. The branches below then adjust the selection
                // flags for the specific transition. Any transition not listed changes only this
                // column.
                DB.ExecNonQuery(string.Format("UPDATE {0} SET ComponentType = {1} WHERE {2}={3}",
                       TableName, (int)newType, IdCol, component.Id));

                // Variable to YesNo makes the default selection required and the others optional.
                // Variable or YesNo to Fixed clears both flags. Fixed to YesNo clears only
                // IsOptional. Fixed or YesNo to Variable resets the flags and picks a single
                // default.
                if ((component.Type == KitCompTypeEnum.Variable && newType == KitCompTypeEnum.YesNo))
                    FixChangingFromVariableToYesNo(component, kitSelectionService, kit.Type == ItemTypeEnum.Assembly, DB);
                else if ((component.Type == KitCompTypeEnum.Variable || component.Type == KitCompTypeEnum.YesNo) && newType == KitCompTypeEnum.Fixed)
                    DB.ExecNonQuery(string.Format("UPDATE KitSelection SET IsOptional = 0 , IsDefault=0 WHERE KitComponentID={0}", component.Id));
                else if ((component.Type == KitCompTypeEnum.Fixed) && newType == KitCompTypeEnum.YesNo)
                    DB.ExecNonQuery(string.Format("UPDATE KitSelection SET IsOptional = 0 WHERE KitComponentID={0}", component.Id));
                else if ((component.Type == KitCompTypeEnum.Fixed || component.Type == KitCompTypeEnum.YesNo) && newType == KitCompTypeEnum.Variable)
                {
                    // The BOM stored procedure runs only for an assembly kit moving from YesNo.
                    // Fixed to Variable never triggers it.
                    FixChangingFromYesNotToVariable(component, kit.Type == ItemTypeEnum.Assembly
                        && component.Type == KitCompTypeEnum.YesNo && newType == KitCompTypeEnum.Variable);
                }
              
            }
            catch
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Saves newComp and the selection in one transaction. If newComp is a different record
        /// from oldCompId, every selection, sales-order item and sales-order BOM configuration row
        /// is repointed from the old id to the new one. If the type also differs, the selection
        /// flags are fixed with the kit treated as an assembly in both branches.
        /// </summary>
        public void MoveConfigSelectionsAndSave(KitComponent newComp, KitSelection selection, int oldCompId)
        {
            // The old component is loaded before anything is written, so its type can be compared
            // afterwards.
            var oldComponent = this.Load(oldCompId);
            if (DB == null)
                DB = AppSession.GetDBContext();
             KitSelectionService kitSelectionService = new KitSelectionService(this.AppSession);
            kitSelectionService.DB = DB;
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                // base.Save is called directly. The duplicate-name check, display-order assignment
                // and ChangeType in this class's Save are therefore not applied.
                base.Save(newComp);
                                
                selection.KitComponentRef = new EntityRef { Id = newComp.Id };
                kitSelectionService.Save(selection);
                if (newComp.Id != oldCompId)
                {                    
                    
                    DB.ExecNonQuery(string.Format("UPDATE [dbo].[KitSelection] SET [KitComponentID] = {0}" +
                    " WHERE  [KitComponentID] ={1}", newComp.Id, oldCompId));
                    DB.ExecNonQuery(string.Format("UPDATE [tblSalesOrderItem]  SET [KitComponentID] = {0}" +
                    " WHERE [KitComponentID] = {1} ", newComp.Id, oldCompId));
                    DB.ExecNonQuery(string.Format("UPDATE [tblSalesOrderItemBOMConfig] SET [KitCompID] = {0}" +
                    " WHERE [KitCompID] = {1}", newComp.Id, oldCompId));                    
                }

                if (oldComponent.Type != newComp.Type)
                {
                    // Any type other than Variable takes the YesNo path. The selections are listed
                    // under the new id because the UPDATE above has already moved them there.
                    if (newComp.Type == KitCompTypeEnum.Variable)
                    {
                      FixChangingFromYesNotToVariable(newComp,true);
                    }
                    else {
                        var oldfilters = new List<FilterField>();
                        oldfilters.Add(new FilterField()
                        {
                            IsHidden = true,
                            PropertyName = "KitComponentRef.Id",
                            FilterValueArray = newComp.Id.ToString()
                        });
                        newComp.Selections = kitSelectionService.List(oldfilters, null);
                        FixChangingFromVariableToYesNo(newComp, kitSelectionService, true, DB);
                    }             
                   
                }
                  

                if (DB.HasTransaction)
                    DB.CommitTransaction();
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

        /// <summary>
        /// Sets IsOptional to 0 for the default selection and to 1 for every other selection. For
        /// an assembly kit with linked selections, each selection not yet linked is tied to a BOM
        /// component, and the BOM's cost is then recalculated. The passed DB is used, or a fresh
        /// context when none is given.
        /// </summary>
        private void FixChangingFromVariableToYesNo(KitComponent component, KitSelectionService selectionservice, bool isAssembly, DBConn DB = null)
        {
            if(DB == null)
                DB = AppSession.GetDBContext();

            DB.ExecNonQuery(string.Format("UPDATE KitSelection SET IsOptional = CASE WHEN IsDefault=1 THEN 0 ELSE 1 END WHERE KitComponentID={0}", component.Id));
            if (isAssembly && component.HasLinkedSelections)
            {
                // The BOM component of the first linked selection identifies which BOM to work on.
                var bomCompId = component.Selections.Where(s => s.BOMComponentId != null).FirstOrDefault().BOMComponentId.Value;
                var bomSercive = new BOMService(this.AppSession);
                bomSercive.DB = DB;
                var bomComponentSercive = new BOMComponentService(this.AppSession);
                bomComponentSercive.DB = DB;
                var oldBom = bomSercive.LoadAllByBomCompId(bomCompId);
                // bomComponentId is reassigned for each unlinked selection, either from a match
                // found in the BOM or from a newly created component.
                int bomComponentId = 0;
                foreach (var selection in component.Selections)
                {
                    if (selection.BOMComponentId == null)
                    { 
                        bool bomComponentFound = false;
                        // The break leaves only the inner loop and the search continues through
                        // later steps. If the item appears in several steps, the last match is
                        // used.
                        foreach (var step in oldBom.Steps)
                            foreach (var compo in step.Components)
                                if (compo.ItemRef.Id == selection.ItemRef.Id)
                                {
                                    bomComponentFound = true;
                                    bomComponentId = compo.Id;
                                    break;
                                }
                        if (!bomComponentFound)
                        {
                            // An item not found in the BOM is added to the first active step.
                            var newStep = oldBom.Steps.Where(s => s.IsActive == true).FirstOrDefault();
                                
                            // The new component's display order is the total number of components
                            // across all steps plus one; for example, steps holding 3 and 4
                            // components give 8. IsCosted follows the selection's IsDefault.
                            var newComp = new BOMComponent
                            {
                                BOMStepId = newStep.Id,
                                IsCosted = selection.IsDefault,
                                ItemRef = selection.ItemRef,
                                QuantityPer = selection.QuantityPer,
                                DisplayOrder = Convert.ToInt16(oldBom.Steps.SelectMany(a => a.Components, (a, b) => b).Count() + 1),
                                IsActive = true,
                                IsOneTime = selection.IsOneTime
                            };
                            newComp = bomComponentSercive.Save(newComp);
                            bomComponentId = newComp.Id;
                        }
                        selectionservice.UpdateSingle(selection.Id, bomComponentId, "BOMComponentId");
                    }
                }
                // The cost is recalculated once, after all selections have been linked.
                DB.ExecScalar("exec sp_Update_BOMCost_AOW " + oldBom.Id);
            }
        }

        /// <summary>
        /// Clears IsOptional and IsDefault on every selection, then marks the one with the lowest
        /// KitSelectionID as default. This leaves exactly one default whenever the component has
        /// selections. It uses the DB field directly, so the caller must have set it.
        /// </summary>
        private void FixChangingFromYesNotToVariable(KitComponent component, bool isAssembly)
        {
            DB.ExecNonQuery(string.Format("UPDATE KitSelection SET IsOptional = 0, IsDefault = 0 WHERE KitComponentID={0}",
                                                 component.Id));
            string sqlStatement = "update KitSelection set IsDefault = 1 where KitSelection.KitSelectionID " +
                                 "in (select top 1 KitSelectionID from  KitSelection where " +
      string.Format(" KitSelection.KitComponentID = {0} ", component.Id) +
      " order by  KitSelectionID)";
            DB.ExecNonQuery(sqlStatement);
            
            if (isAssembly)
            {
                DB.ExecScalar("sp_FixKitSelectionAndBomComponentForChangeType " + component.Id); 
            }
        }

        /// <summary>
        /// If other BOM-linked selections of this component remain, only the selection tied to
        /// bomComponentId is deleted and its result is returned. Otherwise the whole component is
        /// deleted, its kit's display orders are shifted and its selections removed, with no
        /// transaction started here.
        /// </summary>
        public bool DeleteConfigBOMComponent(int id, int itemId, int bomComponentId)
        {
            //deletin the Kit selection
            int remainingComponentCount = getRemainingComponentCount(id, bomComponentId);
            if (remainingComponentCount != 0)
            {
                var kitSelectionService = new KitSelectionService(this.AppSession);
                // GetIdFromBomComponentId returns 0 when no selection is linked to the BOM
                // component.
                int kitSelectionId = kitSelectionService.GetIdFromBomComponentId(bomComponentId);
                kitSelectionService.DB = DB;
                return kitSelectionService.Delete(kitSelectionId);
            }

            if (DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                using (DB.Connection)
                {
                    short dispOrder = 0;
                    dispOrder = getDisplayOrder(id, true);
                    deleteAndUpdateDisplayOrder(id, dispOrder, itemId);
                    deleteSelections(id);

                }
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

            return true;
        }

        /// <summary>
        /// Returns the stored display order of one component. With forceZeroDisplayOrder false, a
        /// value of 0 raises IdCannotBeFound. Every caller in this class passes true.
        /// </summary>
        private short getDisplayOrder(int id, bool forceZeroDisplayOrder)
        {
            short dispOrder = 0;
            string sqlStatement = "SELECT MAX(DisplayOrder) FROM [KitComponent] WHERE  KitComponentID =" + id.ToString();
            try
            {
                object dispOrderObj = DB.ExecScalar(sqlStatement);
                if (dispOrderObj != null)
                    dispOrder = Convert.ToInt16(dispOrderObj);
            }
            catch
            {
                throw;
            }
            if (dispOrder == 0 && !forceZeroDisplayOrder)
                throw new Exception(string.Format(FenneNix.Resources.ValidationErrors.IdCannotBeFound, id));

            return dispOrder;
        }
        /// <summary>
        /// After the row is deleted, every component of the kit ordered above it moves down by one;
        /// for example, deleting order 2 from 1,2,3,4 leaves 1,2,3.
        /// </summary>
        private void deleteAndUpdateDisplayOrder(int id, short dispOrder, int itemId)
        {
            DB.OpenConnection();
            base.Delete(id);

            string deleteSqlStatement = string.Format("UPDATE [KitComponent] SET  DisplayOrder = (CASE WHEN DisplayOrder > {0} " +
                                                      "then DisplayOrder-1 else DisplayOrder END) WHERE KitItemID = {1}", dispOrder, itemId);
            DB.ExecNonQuery(deleteSqlStatement);
        }

        private bool deleteSelections(int id)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                string sqlStatement = "DELETE  FROM KitSelection WHERE KitComponentID = " + id;
                DB.ExecNonQuery(sqlStatement);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return true;
        }

        /// <summary>
        /// Counts this component's selections linked to BOM components other than the given one.
        /// The count is kept only when ComponentType equals 3 and is 0 otherwise. When no row
        /// matches, ExecScalar yields null and Convert.ToInt32 turns that into 0.
        /// </summary>
        private int getRemainingComponentCount(int id, int bomComponentsId)
        {
            int remainingComponentCount = 0;
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                string sqlStatement = string.Format(" SELECT case when [ComponentType] = 3 then COUNT(*) else 0 end AS TheCount "
                            + " FROM  KitComponent INNER JOIN KitSelection ON KitComponent.KitComponentID = KitSelection.KitComponentID INNER JOIN "
                            + " tblBOMComponents ON KitSelection.BOMCompID = tblBOMComponents.BOMComponentID "
                            + " WHERE (KitComponent.KitComponentID = {0}) AND (KitSelection.BOMCompID <> {1}) "
                            + " GROUP BY KitComponent.KitComponentID, ComponentType ", id, bomComponentsId);
                remainingComponentCount = Convert.ToInt32(DB.ExecScalar(sqlStatement));
            }

            return remainingComponentCount;
        }
    }
}
