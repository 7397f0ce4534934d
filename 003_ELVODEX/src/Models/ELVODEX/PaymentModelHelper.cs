/*
 * Recomputes the payment totals of a document held in session state and writes them back to
 * session. The first overload builds SalesDocPayments for a sales order or ship document and
 * copies its paid-or-refund amount onto the document. It copies the status too, but only when one
 * is set. The second overload sets a customer return's refund amount from a return credit wrapper.
 */
using System.Web;
using FenneNix;

namespace ELVODEX
{
    using DataServiceHelper = FenneNix.DataServiceHelper;

    public class PaymentModelHelper
    {
        public static SalesDocPayments UpdateDocInSessionState(int docNo, RecordTypeEnum tranType, SessionInfo session)
        {
            SalesDoc order = (SalesDoc)SessionHelper.GetDocFromSessionState(docNo, tranType);
            var service = DataServiceHelper.GetService(tranType, session);
            SalesDocPayments sdp = new SalesDocPayments(session, order, null, true);

            // Any type other than SalesOrder is cast to ShipDoc, so a session document of a
            // different class throws InvalidCastException here.
            if (tranType == RecordTypeEnum.SalesOrder)
            {
                SalesOrder salesOrder = (SalesOrder)order;
                salesOrder.PaidAmount = sdp.PaidOrRefundAmount;
                // When the computed status reference is null or zero, the document keeps its
                // current status.
                if (!sdp.StatusRef.IsNullOrZero())
                {
                    salesOrder.StatusType = sdp.StatusType;
                    salesOrder.StatusRef = sdp.StatusRef;
                }
            }
            else
            {
                ShipDoc shipDoc = (ShipDoc)order;
                shipDoc.PaidAmount = sdp.PaidOrRefundAmount;
                if (!sdp.StatusRef.IsNullOrZero())
                {
                    shipDoc.StatusType = sdp.StatusType;
                    shipDoc.StatusRef = sdp.StatusRef;
                }
            }
            // saves the updated order to session state
            SessionHelper.SaveDocInSessionState(order);

            return sdp;
        }
        public static ReturnCreditWrapper UpdateDocInSessionState(ReturnCreditWrapper wrapper)
        {
            CustomerReturn cr = (CustomerReturn)SessionHelper.GetDocFromSessionState(wrapper.DocNo, wrapper.TranType);

            // The sign is flipped: a wrapper PaidOrRefundAmount of -40 becomes a RefundAmount of
            // 40.
            cr.RefundAmount = -1 * wrapper.PaidOrRefundAmount;

            // saves the updated order to session state
            SessionHelper.SaveDocInSessionState(cr);

            return wrapper;
        }
    }
}
