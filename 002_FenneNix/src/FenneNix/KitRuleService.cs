/*
 * Maintains rows of KitVariableRule, keyed by CntrID. Each row links a kit component item to a
 * chosen item of a preceding component, identified by the triple KitComponentID, PreComponentID
 * and PreComponentItemID. SaveRules makes the rules stored for one triple match a given list of
 * kit component item ids: it deletes rules whose item is not in the list, creates the missing
 * ones, numbers DisplayOrder by list position and saves each rule. The two DeleteRules overloads
 * remove rules by component alone, or by triple optionally limited to some kit component items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class KitRuleService : DataServiceAttributes<KitRule>
    {
        public KitRuleService(SessionInfo sesion) : base(sesion, "KitVariableRule", "CntrID", RecordTypeEnum.None, true)
        {
        }

        public bool DeleteRules(int componentId)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                // Removes every rule where the component appears on either side, as the kit
                // component or as the preceding component.
                string sql = string.Format("DELETE  FROM [{0}] WHERE KitComponentID = {1} OR PreComponentID = {1}",
                    TableName, componentId);
                DB.ExecNonQuery(sql);
                return true;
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

    

        public bool DeleteRules(int kitComponentId, int preComponentId, int preComponentItemId,List<int> kitComponentItemIds=null)
        {
            if (DB == null) { DB = AppSession.GetDBContext(); }
            // Any id that is not positive returns false without running a delete; DB has already
            // been assigned by then.
            if (kitComponentId <= 0 || preComponentId <= 0 || preComponentItemId <= 0)
                return false;

            try
            {
                string sql =
                    string.Format(
                        "DELETE  FROM [{0}] WHERE KitComponentID = {1} AND PreComponentID = {2} AND PreComponentItemID = {3}",
                        TableName, kitComponentId, preComponentId, preComponentItemId);

                //if specific kit items are mentioned in varibale conditions
                if (kitComponentItemIds != null && kitComponentItemIds.Count > 0)
                {
                    string where = string.Empty;
                    // Example: ids 3, 4, 5 with items [8, 9] append AND
                    // [KitVariableRule].KitComponentItemID IN (8,9). A null or empty list deletes
                    // every rule of the triple.
                    sql += string.Format(" AND [{0}].KitComponentItemID IN (", TableName);

                    foreach (int itemId in kitComponentItemIds.ToArray())
                    {
                        if (where.Length > 0)
                        {
                            where += ",";
                        }
                        where += itemId.ToString();
                    }
                    sql = sql + where + ")";
                }

                DB.ExecNonQuery(sql);
                return true;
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

        public List<KitRule> SaveRules(int kitComponentId, int preComponentId, int preComponentItemId,
            List<int> kitComponentItemIds)
        {
            // Ids that are not positive raise RecordCannotBeFound, with the three ids joined by
            // slashes and the table name.
            if (kitComponentId <= 0 || preComponentId <= 0 || preComponentItemId <= 0)
                throw new Exception(string.Format(Resources.ValidationErrors.RecordCannotBeFound, kitComponentId + "/" + preComponentId + "/" + preComponentItemId, TableName));

            // An empty or null selection clears all rules for the triple and returns an empty
            // list.
            if (kitComponentItemIds == null || kitComponentItemIds.Count == 0)
            {
                DeleteRules(kitComponentId, preComponentId, preComponentItemId, null);
                return new List<KitRule>();
            }

            var filters = new List<FilterField>();

            // The three hidden filters restrict List to the rules already stored for this triple.
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ComponentEntityRef.Id",
                FieldName = "KitComponentId",
                FilterValueArray = kitComponentId.ToString(),
            });

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "PreComponentEntityRef.Id",
                FieldName = "PreComponentId",
                FilterValueArray = preComponentId.ToString()
            });
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "PreComponentItemEntityRef.Id",
                FieldName = "PreComponentItemId",
                FilterValueArray = preComponentItemId.ToString()
            });
            var kitVariableRules = List(filters);
            // Stored rules whose kit component item is no longer selected are removed in one
            // statement through the IN-list overload.
            var deleteItems = kitVariableRules.Where(i => !(kitComponentItemIds.Contains(i.ComponentItemEntityRef.Id))).ToList().Select(i => i.ComponentItemEntityRef.Id).ToList();
            if (deleteItems.Count > 0)
            {
                DeleteRules(kitComponentId, preComponentId, preComponentItemId, deleteItems);
            }

            var kitRules = kitVariableRules.Where(i => (kitComponentItemIds.Contains(i.ComponentItemEntityRef.Id))).ToList();

            // DisplayOrder follows the position in kitComponentItemIds, starting at 1. Example:
            // with a stored rule for item 9 and the list [8, 9], a new rule for 8 gets 1 and the
            // existing rule for 9 gets 2. New rules are appended after the kept ones in the
            // returned list.
            int newOrder = 1;
            foreach (var compItemId in kitComponentItemIds)
            {
                // A new rule is added to kitRules, so a repeated item id in the list finds it and
                // takes the later position as its DisplayOrder.
                var rule = kitRules.FirstOrDefault(i => i.ComponentItemEntityRef.Id == compItemId);
                if (rule == null)
                {
                    rule = new KitRule();
                    rule.ComponentEntityRef = new EntityRef() { Id = kitComponentId };
                    rule.ComponentItemEntityRef = new EntityRef() { Id = compItemId };
                    rule.PreComponentEntityRef = new EntityRef() { Id = preComponentId };
                    rule.PreComponentItemEntityRef = new EntityRef() { Id = preComponentItemId };
                    rule.DisplayOrder = (short)(newOrder++);
                    kitRules.Add(rule);
                }
                else
                {
                    rule.DisplayOrder = (short)(newOrder++);
                }
            }
            // Kept and new rules are saved one at a time; no transaction is opened here.
            kitRules.ForEach(i => Save(i));

            return kitRules;
        }

    }
}
