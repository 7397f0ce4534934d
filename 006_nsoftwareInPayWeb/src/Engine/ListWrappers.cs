// Public list wrappers over the engine's BundleList (special fields, Level 3 line items), written from the
// components' SpecialFields / LineItems properties. Changes made through a wrapper go to the engine list.
using System;
using System.Collections.ObjectModel;
using PaymentGateway;

namespace nsoftware.InPay {
	/// <summary>Base of the public lists: keeps the engine list in step with the public items.</summary>
	public abstract class EPListBase<T> : Collection<T> {
		internal BundleList engine;
		private readonly bool readOnly;
		private bool loading;

		internal EPListBase(BundleList engine, bool readOnly) {
			this.engine = engine ?? new BundleList();
			this.readOnly = readOnly;
			loading = true;
			for (int index = 0; index < this.engine.Count(); index++) Add(Wrap(this.engine.Get(index)));
			loading = false;
		}

		internal abstract T Wrap(object item);
		internal abstract object Unwrap(T item);

		private void Check() {
			if (readOnly && !loading) throw new NotSupportedException("This list is read-only.");
		}

		private void Sync() {
			if (loading) return;
			engine.Clear();
			foreach (T item in this) engine.Add(Unwrap(item));
		}

		protected override void InsertItem(int index, T item) { Check(); base.InsertItem(index, item); Sync(); }
		protected override void SetItem(int index, T item) { Check(); base.SetItem(index, item); Sync(); }
		protected override void RemoveItem(int index) { Check(); base.RemoveItem(index); Sync(); }
		protected override void ClearItems() { Check(); base.ClearItems(); Sync(); }
	}

	/// <summary>A name/value pair sent with the request.</summary>
	public class EPSpecialField {
		internal NamedValue field;

		public EPSpecialField() : this("", "") {
		}

		public EPSpecialField(string name, string value) {
			field = new NamedValue(name, value);
		}

		internal EPSpecialField(NamedValue field) {
			this.field = field;
		}

		public string Name { get { return field.GetName(); } set { field.SetName(value); } }
		public string Value { get { return field.GetValue(); } set { field.SetValue(value); } }
	}

	public class EPSpecialFieldList : EPListBase<EPSpecialField> {
		internal EPSpecialFieldList(BundleList engine, bool readOnly) : base(engine, readOnly) {
		}

		internal override EPSpecialField Wrap(object item) { return new EPSpecialField((NamedValue)item); }
		internal override object Unwrap(EPSpecialField item) { return item.field; }
	}

	/// <summary>One Level 3 line item.</summary>
	public class EPLineItem {
		internal CustomerRecord item;

		public EPLineItem() {
			item = new CustomerRecord();
		}

		internal EPLineItem(CustomerRecord item) {
			this.item = item;
		}

		public string CommodityCode { get { return item.hC(); } set { item.he(value); } }
		public string Description { get { return item.hu(); } set { item.hW(value); } }
		public string DiscountAmount { get { return item.hv(); } set { item.hy(value); } }
		public string DiscountRate { get { return item.hf(); } set { item.hR(value); } }
		public string Name { get { return item.ht(); } set { item.hp(value); } }
		public string ProductCode { get { return item.he(); } set { item.hj(value); } }
		public int Quantity { get { return item.GetCount(); } set { item.SetCount(value); } }
		public bool Taxable { get { return item.GetFlag(); } set { item.SetFlag(value); } }
		public string TaxAmount { get { return item.hR(); } set { item.GK(value); } }
		public string TaxRate { get { return item.hp(); } set { item.Gl(value); } }
		public string TaxType { get { return item.hj(); } set { item.GM(value); } }
		public string Total { get { return item.hI(); } set { item.Gd(value); } }
		public string UnitCost { get { return item.hZ(); } set { item.Gh(value); } }
		public string Units { get { return item.GK(); } set { item.GG(value); } }
	}

	public class EPLineItemList : EPListBase<EPLineItem> {
		internal EPLineItemList(BundleList engine, bool readOnly) : base(engine, readOnly) {
		}

		internal override EPLineItem Wrap(object item) { return new EPLineItem((CustomerRecord)item); }
		internal override object Unwrap(EPLineItem item) { return item.item; }
	}
}
