/*
 * Handles style matrix rows. It fetches a batch by id through an IN filter, and it checks that an
 * item is not tied to another matrix row before returning a reference to it for association.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class StyleItemService : DataServiceAttributes<StyleItem>
    {
        public StyleItemService(SessionInfo session) : base(session, "tblStyleMatrix", "StyleMatrixID", FenneNix.RecordTypeEnum.StyleItem)
        {
        }

        public List<StyleItem> GetBySetOfIds(List<int> ids)
        {
            List<FilterField> filters = new List<FilterField>();
            // Ids are joined into text such as "3,8,15" for the ncIn operator on StyleMatrixID.
            filters.Add(new FilterField() { IsHidden = true, FilterValueArray = string.Join(",", ids.ToArray()), PropertyName = "Id", FieldName = "StyleMatrixID", Operator = FenneNix.FilterOpEnum.ncIn });
            return List(filters);
        }
        public EntityRef ValidateBeforeAssociateItem(int styleId, int matrixId, int associateditemId)
        {
            DB = AppSession.GetDBContext();
            int count = 0;
            using (DB.Connection)
            {
                // Counts other matrix rows that already point at the item, leaving out the row
                // being edited; for example, matrix 5 and item 20 with item 20 already on matrix 9
                // gives 1, so the call throws.
                string sqlt = $"SELECT  COUNT(*) FROM  tblStyleMatrix WHERE StyleMatrixID <> {matrixId} AND ItemID = {associateditemId}";
                count = Convert.ToInt32(DB.ExecScalar(sqlt));
            }
            if (count == 0)//No Alternate or No item associated
            {
                // The item is loaded only when no other row uses it, so the returned reference
                // carries its full name.
                var item = new ItemService(AppSession).Load(associateditemId);
                return new EntityRef() { Id = associateditemId, Name = item.FullName };
            }

            throw new Exception(Resources.ValidationErrors.AttemptToAssociateSytleItemFailed);
        }
    }
}
