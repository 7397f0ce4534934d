// The engine's list types, written from their callers: CsvBuilder is the ordered string list (also called StringList
// by some files), BundleList the ordered object list, CloneableBase the base of the small value records.
using System;
using System.Collections.Generic;

namespace PaymentGateway {
	internal sealed class CsvBuilder {
		private readonly List<string> items = new List<string>();

		// add / count / get / clear
		public int dp(string value) { items.Add(value ?? ""); return items.Count - 1; }
		public int Add(string value) { return dp(value); }
		public int Add(int value) { return dp(value.ToString()); }
		/// <summary>The item at <paramref name="index"/> read as an integer.</summary>
		public int GetInt(int index) { return new PropertyReader().ParseInt(Get(index).Trim()); }
		public int Count() { return items.Count; }
		public int GetCount() { return Count(); }
		/// <summary>The item at <paramref name="index"/>; "" for an index outside the list (a field the answer lacks).</summary>
		public string Get(int index) {
			return index < 0 || index >= items.Count ? "" : items[index];
		}
		public string GetAt(int index) { return Get(index); }
		public string GetItem(int index) { return Get(index); }
		public int Clear() { items.Clear(); return 0; }

		/// <summary>Replaces the item at <paramref name="index"/>.</summary>
		public int SetAt(int index, string value) {
			if (index < 0 || index >= items.Count) throw new EngineException(432, "Invalid array index.");
			items[index] = value ?? "";
			return 0;
		}
		public int SetItem(int index, string value) { return SetAt(index, value); }
		public int Set(int index, string value) { return SetAt(index, value); }

		/// <summary>Sets the list to <paramref name="count"/> items, padding with empty strings.</summary>
		public int SetSize(int count) {
			if (count < 0) throw new EngineException(432, "Invalid array size.");
			while (items.Count > count) items.RemoveAt(items.Count - 1);
			while (items.Count < count) items.Add("");
			return 0;
		}

		/// <summary>Index of an item, -1 when absent.</summary>
		public int IndexOf(string value) { return items.IndexOf(value); }
		public int LengthAt(int index) { return Get(index).Length; }
		/// <summary>Appends text to the last item.</summary>
		public int AppendToLast(string value) { if (items.Count == 0) items.Add(""); items[items.Count - 1] += value ?? ""; return 0; }
	}

	internal sealed class BundleList {
		private readonly List<object> items = new List<object>();

		public int Add(object item) { items.Add(item); return items.Count - 1; }
		public int Count() { return items.Count; }
		public object Get(int index) { return items[index]; }
		public object GetItem(int index) { return Get(index); }
		/// <summary>Replaces the item at <paramref name="index"/>.</summary>
		public int Replace(object item, int index) { items[index] = item; return 0; }
		/// <summary>Index of the first item equal to <paramref name="item"/> (records compare by name).</summary>
		public int IndexOf(object item) {
			for (int index = 0; index < items.Count; index++) if (item.Equals(items[index])) return index;
			return -1;
		}
		public void Clear() { items.Clear(); }
		public void SetSize(int count) {
			while (items.Count > count) items.RemoveAt(items.Count - 1);
			while (items.Count < count) items.Add(null);
		}
		public Array ToArray(Type type) {
			Array result = Array.CreateInstance(type, items.Count);
			for (int index = 0; index < items.Count; index++) result.SetValue(items[index], index);
			return result;
		}
	}

	internal abstract class CloneableBase : ICloneable {
		public virtual object Clone() {
			return MemberwiseClone();
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
