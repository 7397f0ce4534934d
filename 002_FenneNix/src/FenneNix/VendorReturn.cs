/*
 * Defines a vendor return record on ReceiverBase, reusing the bill columns that Receiver maps.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public class VendorReturn : ReceiverBase
	{
		#region Constructors
		/// <summary>
		/// Starts unreturned, whereas Receiver starts received; both flags share the BillIsShipped
		/// column.
		/// </summary>
		public VendorReturn() : base(null, RecordTypeEnum.VendorReturn) { IsReturned = false; }


		#endregion

		#region Properties
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn(Name = "BillIsShipped")][NCReadOnly]
		public bool IsReturned { get; set; }

		[StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn(Name = "BillVendorRef")]
		public string DebitMemoNo { get; set; }

		#endregion
	}
}
