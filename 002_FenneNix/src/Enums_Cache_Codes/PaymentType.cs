/*
 * Maps refPaymentType rows to an id and a name and exposes them through a service keyed on
 * PaymentTypeID.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
    public class PaymentTypeRef
    {
        public  int PaymentTypeID { get; set; }

        public  string PaymentType { get; set; }
    }

    public class PaymentTypeService : DataServiceNonFields<PaymentTypeRef>
    {
        public PaymentTypeService(SessionInfo session) : base(session, "refPaymentType", "PaymentTypeID", false){}
    }

}
