/*
 * Groups the selections of one style on a purchase order into a single line whose values are
 * derived from those selections. Quantity is their sum, and Cost is their quantity-weighted
 * average. Id, LineNo and UomRef come from the first selection. Setters write to the base class,
 * but the getters never read it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;

namespace FenneNix
{	
	public class StylePurchaseOrderLineItem : LineItem
	{
		public StylePurchaseOrderLineItem()
		{
			Selections = new List<StylePurchaseOrderSelection>();
		}

		public EntityRef StyleRef { get; set; }
		public List<StylePurchaseOrderSelection> Selections { get; set; }

		/// <summary>
		/// For example, selections of 2 and 3 give a Quantity of 5 whatever value was last
		/// assigned. An empty list gives 0.
		/// </summary>
		public override decimal Quantity
		{
			get
			{
				return this.Selections.Select(q => q.Quantity).Sum();
			}
			set
			{
				base.Quantity = value;
			}
		}

		public EntityRef UomRef
		{
			get
			{
				var uoms = this.Selections.Select(s=>s.UomRef);
				return uoms.Count() != 0 ? uoms.First():null;
			}
		}

		public override short LineNo
		{
			get
			{
				var linenos=Selections.Select(s=>s.LineNo);
				return linenos.Count() != 0 ? linenos.First() : (short)0;
			}
			set
			{
				base.LineNo = value;
			}
		}

		public override int Id 
		{
			get
			{
				var ids = Selections.Select(s => s.Id);
				return ids.Count() != 0 ? ids.First() : 0;
			}
			set
			{
				base.Id = value;
			}
		}

		[UIHint("Price")]
		public decimal Cost 
		{
			get
			{
				decimal qty = Quantity;
				if (qty != 0)
				{
					return this.Selections.Select(q => q.Quantity * q.Cost).Sum() / qty;
				}
				return 0;
			} 
		}

		[UIHint("Amount")]
		public decimal CostExt { get { return this.Cost * this.Quantity; } }
		#region internal doc linking

		public int DocNo { get; set; }

		public RecordTypeEnum TranType { get; set; }

		#endregion
	}

	/// <summary>
	/// A purchase order line that also maps the style matrix id and SKU columns.
	/// </summary>
	public class StylePurchaseOrderSelection : PurchaseOrderLineItem
	{
		[NCColumn("POIMatrixID")]
		public int StyleMatrixId { get; set; }

		[NCColumn("StyleSKU")]
		public string Sku { get; set; }
	}

}
