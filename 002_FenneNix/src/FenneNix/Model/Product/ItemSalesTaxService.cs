/*
 * Loads and saves sales tax items together with their group membership rows, and keeps each
 * group's rate equal to the sum of its members' rates. Load attaches members to group taxes. Save
 * matches stored members against the submitted ones, writes the tax and its members, and then
 * recomputes the groups that contain this tax, all in one transaction. Delete recomputes those
 * groups without the deleted tax before removing it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    public class ItemSalesTaxService : DataServiceAttributes<ItemSalesTax>
    {
        #region Constructors
        public ItemSalesTaxService(SessionInfo session) : base(session, "ItemSalesTax", "NCItemSalesTaxID", RecordTypeEnum.ItemSalesTax, true) { }
        #endregion

        #region Methods

        /// <summary>
        /// Fills lightweight items that carry only Id and Name from the sp_ItemTaxDropDown
        /// procedure. The using block disposes the connection once reading ends.
        /// </summary>
        public List<ItemSalesTax> GetSubTypeOfItemSalesTax()
        {
            DBConn dbcon = AppSession.GetDBContext();
            var list = new List<ItemSalesTax>();
            using (dbcon.Connection)
            {
                string strSql = "EXEC sp_ItemTaxDropDown ";
                using (SqlDataReader dr = dbcon.ExecReader(strSql))
                {
                    while (dr.Read())
                    {
                        ItemSalesTax pTerm = new ItemSalesTax();
                        pTerm.Id = DBFunc.DBInt32Value(dr, "NCItemSalesTaxID");
                        pTerm.Name = DBFunc.DBStringValue(dr, "Name");
                        list.Add(pTerm);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// After Load, a group holds the rows filtered on GroupItemSalesTaxRef.Id, and any other
        /// type holds an empty list, so Members is not null.
        /// </summary>
        public override ItemSalesTax Load(int id)
        {
            var par = base.Load(id);
            if (par.Type == ItemSalesTaxTypeEnum.Group)
            {
                ItemSalesTaxGroupMemberService service = new ItemSalesTaxGroupMemberService(this.AppSession);
                List<FilterField> filter = new List<FilterField>();
                filter.Add(new FilterField() { IsHidden = true, PropertyName = "GroupItemSalesTaxRef.Id", FieldType = DataTypeEnum.ncInt, FilterValueArray = par.Id.ToString() });
                par.Members = service.List(filter);
            }
            else
            {
                par.Members = new List<ItemSalesTaxGroupMember>();
            }
            return par;
        }

        /// <summary>
        /// A null Members list is serialized as an empty list.
        /// </summary>
        public override string LoadSelectionsJson(ItemSalesTax Data)
        {
            if (Data.Members == null)
            {
                return JsonHelper.ToJSON<List<ItemSalesTaxGroupMember>>(new List<ItemSalesTaxGroupMember>());
            }
            else
            {
                return JsonHelper.ToJSONAuto<List<ItemSalesTaxGroupMember>>(Data.Members);
            }
        }

        public override ItemSalesTax Save(ItemSalesTax data)
        {
            // The member service is given this same DB context object, which holds the transaction
            // started below.
            DB = AppSession.GetDBContext();
            ItemSalesTaxGroupMemberService service = new ItemSalesTaxGroupMemberService(this.AppSession);
            service.DB = DB;
            try
            {
                ItemSalesTax dataFromDatabase = null;
                // Matches stored members to submitted ones by member tax id. Example: stored rows
                // 10 (member 3) and 11 (member 4), and submitted members 4 and 7, both with Id 0.
                // Row 10 is marked -1 for deletion, submitted member 4 takes Id 11 and the stored
                // TaxRate, and member 7 stays new with Id 0.
                if (data.Id != 0)
                {
                    dataFromDatabase = this.Load(data.Id);
                    foreach (var detail in dataFromDatabase.Members)
                    {
                        var detailFromUI = data.Members
                            .Where(u => u.MemberItemSalesTaxRef.Id == detail.MemberItemSalesTaxRef.Id)
                            .FirstOrDefault();
                        if (detailFromUI == null)
                        {
                            detail.MemberItemSalesTaxRef.Id = -1;
                        }
                        else
                        {
                            if (detailFromUI.Id == 0)
                            {
                                detailFromUI.Id = detail.Id;
                                detailFromUI.TaxRate = detail.TaxRate;
                            }
                        }
                    }
                }

                // The stored version is read before the transaction opens. Everything after this
                // point commits or rolls back together.
                DB.OpenConnection();
                DB.StartTransaction();

                if (dataFromDatabase != null)
                {
                    var deteleItems = dataFromDatabase.Members.Where(u => u.MemberItemSalesTaxRef.Id == -1);
                    foreach (var item in deteleItems)
                    {
                        service.Delete(item.Id);
                    }
                }
                // A group's own rate is the sum of its submitted members' rates; for example, 2.5
                // and 4 give 6.5.
                if (data.Type == ItemSalesTaxTypeEnum.Group)
                {
                    data.TaxRate = data.Members.Sum(x => x.TaxRate);
                }
                // The tax is saved first so that a new group has its Id before its members are
                // pointed at it.
                data = base.Save(data);
                if (data.Members != null)
                {
                    foreach (var item in data.Members)
                    {
                        item.GroupItemSalesTaxRef = new EntityRef() { Id = data.Id };
                        service.Save(item);
                    }
                }

                // Recomputes every group that lists this tax as a member, so a changed member rate
                // reaches its groups.
                this.UpdateGroupIfNecessary(data.Id, false);

                if (DB.HasTransaction)
                    DB.CommitTransaction();

                return data;
            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                // Groups that contain this tax are recomputed without it before the row is
                // deleted.
                this.UpdateGroupIfNecessary(id, true);

                var isSuccess = base.Delete(id);

                if (DB.HasTransaction)
                    DB.CommitTransaction();

                return isSuccess;
            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// A single UPDATE: for each group that has tax {0} as a member, it sums its members'
        /// TaxRate and writes the total to the group's row. With forDelete set, tax {0} is left out
        /// of the sum, so a group of X at 5 and Y at 2 becomes 2 when X is deleted. A group whose
        /// only member is X gets no row from the inner join, so its rate is left unchanged.
        /// </summary>
        private void UpdateGroupIfNecessary(int id, bool forDelete)
        {
            string strSql = " update itemSalesTax Set TaxRate = SUB.Combined " +
                    " from itemSalesTax  inner join  " +
                    " ( SELECT ItemSalesTaxGroup.GroupItemSalesTaxID, SUM(ItemSalesTax.TaxRate) AS Combined " +
                    " FROM ItemSalesTaxGroup INNER JOIN ItemSalesTax ON ItemSalesTaxGroup.MemberItemSalesTaxID = ItemSalesTax.NCItemSalesTaxID " +
                    " WHERE ItemSalesTaxGroup.GroupItemSalesTaxID IN " +
                    "  (SELECT ItemSalesTaxGroup_1.GroupItemSalesTaxID FROM  ItemSalesTax AS ItemSalesTax_1 INNER JOIN " +
                    "   ItemSalesTaxGroup AS ItemSalesTaxGroup_1 ON ItemSalesTax_1.NCItemSalesTaxID = ItemSalesTaxGroup_1.MemberItemSalesTaxID WHERE ItemSalesTaxGroup_1.MemberItemSalesTaxID = {0}) ";
            if (forDelete)
            {
                strSql += " and ItemSalesTaxGroup.MemberItemSalesTaxID <> {0} ";
            }
            strSql +=   " GROUP BY ItemSalesTaxGroup.GroupItemSalesTaxID) SUB on Sub.GroupItemSalesTaxID = itemSalesTax.[NCItemSalesTaxID] ";
            
            DB.ExecNonQuery(string.Format(strSql, id));
        }
        #endregion
    }
}
