using FenneNix.Resources;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace FenneNix {
	public class ItemToAdd {
		/// <summary>
		/// The item id to add
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The ID of the parent — if this is a matrix child item
		/// </summary>
		public int ParentId { get; set; }

		/// <summary>
		/// The full name (as seen in the list)
		/// </summary>
		public string FullName { get; set; }

		/// <summary>
		/// Description — to override default description supplied in the description box

		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Quantity to add
		/// </summary>
		[CustomRange(PropertyName = "MinQuantity", Maximum = double.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
		[UIHint("Quantity")]
		public decimal Quantity { get; set; }

		/// <summary>
		/// THe price change
		/// </summary>
		[Range(minimum: 0d, maximum: double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		[Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
		[UIHint("Price")]
		public decimal? Price { get; set; }

		/// <summary>
		/// The cost of the item (in the UOM of the transaction)
		/// </summary>
		[ConditionalRequired(PropertyName = "TransactionType")]
		[Range(minimum: 0d, maximum: double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		[UIHint("Cost")]
		public decimal Cost { get; set; }

		public RecordTypeEnum TransactionType { get; set; }

		public ItemTypeEnum Type { get; set; }

		///<summary>
		/// Track lot or serial
		///</summary>
		public bool TrackLotOrSerial { get; set; }

		///<summary>
		/// Default storage bin — for serial numbered
		///</summary>
		public int DefaultBinId { get; set; }

		public EntityRef UomRef { get; set; }
		public decimal UomConversionRate { get; set; }
		[Range(minimum: 0d, maximum: int.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal NewPrice { get; set; }

		[UIHint("Percent")]
		public decimal Rate { get; set; }

		public double MinQuantity { get; set; }

		public EntityRef LocationRef { get; set; }

		[Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
		public string LotOrSerialNo { get; set; }

		[Range(minimum: double.MinValue, maximum: double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		[Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
		public decimal? Amount { get; set; }

		/// <summary>
		/// Estimated quantity (for PO's from cust orders)
		/// </summary>
		[Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
		[UIHint("Quantity")]
		[Range(minimum: 0.0001, maximum: double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal EstQuantity { get; set; }
	}
}
