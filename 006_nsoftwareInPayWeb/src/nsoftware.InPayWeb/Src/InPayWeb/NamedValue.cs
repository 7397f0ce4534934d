/*
 * A name and value pair whose equality depends only on the name.
 */
using System;

namespace PaymentGateway {
	internal sealed class NamedValue : CloneableBase {
		public NamedValue() : this("", "") {
		}

		private string name = "";
		private string value = "";
		public NamedValue(string name, string value) {
			this.SetName(name);
			this.SetValue(value);
		}

		public void SetName(string name) {
			this.name = name;
		}

		public void SetValue(string value) {
			this.value = value;
		}

		public string GetName() {
			return this.name;
		}

		public string GetValue() {
			return this.value;
		}

		/// <summary>
		/// Matches a string or another NamedValue by a case-sensitive name comparison and ignores
		/// the value; any other type is unequal. Example: A=1 equals "A" and also equals A=2.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is string) {
				return this.GetName().Equals((string)obj);
			}
			if (obj is NamedValue) {
				return this.GetName().Equals(((NamedValue)obj).GetName());
			}
			return false;
		}

		public object Copy() {
			return this.MemberwiseClone();
		}
	}
}
