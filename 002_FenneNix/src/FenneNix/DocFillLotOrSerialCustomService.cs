/*
 * Data service for the custom document lot or serial records in tblItemLotNumbers, keyed by
 * ILNoID. Delete throws InvalidOperationException and Save throws NotImplementedException.
 * PrepareListForDisplay adjusts each row's quantity before the list is serialized for the UI.
 */
using System;

namespace FenneNix
{
    public class DocFillLotOrSerialCustomService : DataServiceAttributes<DocFillLotOrSerialCustom>
    {
        public DocFillLotOrSerialCustomService(SessionInfo session)
            : base(session, "tblItemLotNumbers", "ILNoID", RecordTypeEnum.DocFillLotOrSerialCustom, true)
        {
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }

        public override DocFillLotOrSerialCustom Save(DocFillLotOrSerialCustom data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Prepare the lots for json serialization so it can be displayed in the UI accordingly.
        /// </summary>
        public void PrepareListForDisplay(System.Collections.Generic.List<DocFillLotOrSerialCustom> lots)
        {
            lots.ForEach(i =>
            {
                // A row counts as the from side when it is a transfer flagged IsFrom, or a work
                // order or disassembly row with a nonzero Ref1. This flag and the transaction type
                // decide how FixFillBinQuantity adjusts the quantity.
                bool isTransferFrom = ((i.TranType == RecordTypeEnum.Transfer && i.IsFrom)
                                         || (i.TranType == RecordTypeEnum.WorkOrder || i.TranType == RecordTypeEnum.Disassembly) && i.Ref1 != 0);
                i.Quantity = ConversionsHelper.FixFillBinQuantity(i, i.TranType, isTransferFrom);
            });
        }
    }
}
