/*
 * Defines a receiver record built on ReceiverBase with the receiver record type, mapping its
 * received flag, invoice number and purchase order number to bill columns.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class Receiver : ReceiverBase
    {
        /// <summary>
        /// Set through SetChargesHaveChanged; internal so other code in the assembly can read it.
        /// </summary>
        internal bool _ChargesChanged = false;

        #region Constructors
        public Receiver() : base(null, RecordTypeEnum.Receiver) { IsReceived = true; } 
        #endregion
        
        #region Properties
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn(Name = "BillIsShipped")][NCReadOnly]
		public bool IsReceived { get; set; }

		[StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn(Name = "BillVendorRef")]
		public string InvoiceNo { get; set; }

		/// <summary>
		/// Filled by a subquery returning one BItemPOID from this bill's items with BItemPOTranID
		/// 6, null when none match; never saved.
		/// </summary>
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCCalculatedField(" (select top 1 [BItemPOID] from [tblBillItem] where [BItemPOTranID]= 6 and BItemBillID = tblBill.BillID and BItemBillTranID = tblBill.BillTranID  ) ")]
		[NCExcludeFromSave][NCReadOnly]
		public int? PONo { get; set; }

		#endregion

		public void SetChargesHaveChanged(bool changed)
		{
			_ChargesChanged = changed;
		}

	}
}
