/*
 * Persists value adjustment lines in tblValAdjItem, keyed by VAICntr, and finds which adjustment
 * document a given line belongs to.
 */
using System;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix
{
    public class ValueAdjustmentLineItemService : DataServiceAttributes<ValueAdjustmentLineItem>
    {


        public ValueAdjustmentLineItemService(SessionInfo session)
       : base(session, "tblValAdjItem", "VAICntr", RecordTypeEnum.ValueAdjustmentLineItem, true)
        {

        }

        public int GetDocNo(int lineId)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                // Reads VAIValAdjID for the line inside a using block on the connection; when no
                // row comes back, it throws with the RecordDeleted message naming the record type
                // and id.
                var docno = DB.ExecScalar(string.Format("select top 1 VAIValAdjID from {0} where {1}={2}", this.TableName, this.IdCol, lineId));
                if (docno == null)
                    throw new Exception(string.Format(ValidationErrors.RecordDeleted, ReflectionHelper.GetResourceString(this.RecordType.ToString(), typeof(EnumNames)), lineId));
                return Convert.ToInt32(docno);
            }
        }

    }
}
