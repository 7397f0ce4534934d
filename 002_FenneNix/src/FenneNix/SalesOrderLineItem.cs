using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
	/// <summary>
	/// Sales order line item whose quantities are totaled from its ship dates
	/// </summary>
	public class RegularSalesOrderLineItem : SalesOrderLineItem
	{
		/// <summary>
		/// Constructs the RegularSalesOrderLineItem class, making sure that the Dates array is initialized
		/// </summary>
		public RegularSalesOrderLineItem()
		{
			// make sure dates are initialized
			Dates = new List<SalesOrderLineItemDate>();
		}

		/// <summary>
		/// Item detail's ship dates
		/// </summary>
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		public List<SalesOrderLineItemDate> Dates { get; set; }

		[UIHint("Quantity")]
		[NCExcludeFromSave]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[Range(0, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public override decimal Quantity
		{
			// The line quantity is the sum of its dates. Example: dates with 2 and 3 give 5. The
			// setter writes to base, but this getter never reads it.
			get { return Dates.Select(q => q.Quantity).Sum(); }
			set { base.Quantity = value; }
		}


		[UIHint("Quantity")]
		[NCExcludeFromSave]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public override decimal QuantityFilled
		{
			// The filled quantity is likewise summed from the dates. Values assigned here are
			// dropped.
			get { return Dates.Select(q => q.QuantityFilled).Sum(); }
			internal set { }
		}

		/// <summary>
		/// Item detail's line has more than one ship date combo
		/// </summary>
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[Newtonsoft.Json.JsonIgnore]
		public bool HasMultipleShipDates
		{
			get { return (Dates.Count > 1); }
		}

		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override bool QuantityIsEditable
		{
			get
			{
				if (HasMultipleShipDates)
					return false;
				// The quantity is editable only with at most one date, and only if no date has
				// more than one ship-to.
				return Dates.Where(dt => dt.HasMultipleShipTos).Count() == 0;
			}
		}
	}

	public class SalesOrderLineItemDate : OrderLineItemDate
	{
		/// <summary>
		/// Contructor
		/// </summary>
		public SalesOrderLineItemDate()
		{
			// An empty list makes Quantity and QuantityFilled sum to 0 and keeps
			// HasMultipleShipTos false.
			ShipTos = new List<SalesOrderLineItemShipTo>();
		}

		/// <summary>
		/// Item detail's ShipTo combos
		/// </summary>
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		public List<SalesOrderLineItemShipTo> ShipTos { get; set; }

		[UIHint("Quantity")]
		[NCExcludeFromSave]
		[Range(0, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		[NCColumn("SOIDQuantity")]
		public override decimal Quantity
		{
			// A date's quantity is the sum of its ship-tos, so totals roll up from ship-to to date
			// to line. Assignments are ignored.
			get { return ShipTos.Select(q => q.Quantity).Sum(); }
			set { }
		}

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[UIHint("Quantity")]
		[Display(ResourceType = typeof(Resources.PropertyNames))]
		public override decimal QuantityFilled
		{
			// The filled quantity also rolls up from the ship-tos. Assignments are ignored.
			get { return ShipTos.Select(q => q.QuantityFilled).Sum(); }
			internal set { }
		}

		/// <summary>
		/// Is there more than one shipto combos
		/// </summary>
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public bool HasMultipleShipTos
		{
			get { return (ShipTos.Count > 1); }
		}

		/// <summary>
		/// Line item can be edited.  If more than one ShipTo combo, it is not able to edit
		/// </summary>
		[NCExcludeFromLayout]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public override bool QuantityIsEditable
		{
			get { return (!HasMultipleShipTos); }
		}

		public override List<CustomFieldData> CustomFields { get; set; }
	}

	/// <summary>
	/// ShipTo combo for an item ship date.
	/// </summary>
	public class SalesOrderLineItemShipTo : LineItemShipTo
	{
		/// <summary>
		/// CustomerId for location
		/// </summary>
		[NCExcludeFromLayout]
		public int SOILCustomerID { get; set; }

		/// <summary>
		/// Kit Quantity
		/// </summary>
		[NCExcludeFromLayout]
		public int SOILKitQuantity { get; set; }

		/// <summary>
		/// Parameterless constructor
		/// </summary>
		public SalesOrderLineItemShipTo()
		{
		}
	}
}
