/*
 * Reloads the stored bin behind a fill bin through a record-type service, scales its quantity by a
 * transaction-dependent factor, and passes it to the other overload, which computes the shortfall.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public partial class FillLineItem : LineItem
    {
        internal decimal VerifyQuantity(SessionInfo session, IDoc doc, dynamic fb, DBConn db = null)
        {
            var fbType = fb is FillBin ? RecordTypeEnum.FillBin : RecordTypeEnum.TempFillBin;
            dynamic service = DataServiceHelper.GetService(fbType, session);
            
            // Set before Load so the load runs on the caller's connection.
            service.DB = db;
            var bin = service.Load(fb.Id);


            var fillBinFactor = ConversionsHelper.GetFillBinFactor(doc.TranType, GetIsComponent(doc.TranType, fb.IsFrom));

            // For adjustments the factor is the sign of fb.Quantity, so -5 gives -1.
            if (this.TranType == RecordTypeEnum.Adjustment)
                fillBinFactor = fb.Quantity / Math.Abs(fb.Quantity);

            // Lets bin.BinRef.Id be read below when the loaded bin has no reference.
            if (bin.BinRef == null) bin.BinRef = new EntityRef();

            decimal shortfall = VerifyQuantity(session, doc, fb, bin.Quantity * fillBinFactor, bin is FillBin ? "" : bin.LotOrSerialNo, bin.BinRef.Id, db);
            // Any positive shortfall throws, so a returned value is never above zero.
            if (shortfall > 0)
                throw new UIException(ErrorCodeEnum.InsufficientInventory);   // more than the bin holds, where the company allows no negative stock (AllowNegInv)
            return shortfall;
        }

    }
}
