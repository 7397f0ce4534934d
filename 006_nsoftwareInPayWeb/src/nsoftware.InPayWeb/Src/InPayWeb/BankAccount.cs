/*
 * Holds one bank account as four text fields (owner, label, note and identifier) plus two integer
 * codes, class and type, each limited to 0 or 1. Every constructor leads into the six-argument
 * one. That constructor sends each value through the same setters used later, so the range checks
 * also apply at construction. Clone and Reset also rebuild the state through those setters.
 */
using System;

namespace PaymentGateway {
	internal sealed class BankAccount : LicenseChecker, System.ICloneable {
		private int accountClass;
		private int accountType;
		public object Clone() {
			// MemberwiseClone leaves the copy pointing at this object's TextBuilder instances.
			// Each one is therefore replaced by a new TextBuilder and refilled from the original's
			// getters, so later edits to one object do not reach the other.
			BankAccount copy = (BankAccount)this.MemberwiseClone();
			copy.identifier = new TextBuilder();
			copy.label = new TextBuilder();
			copy.note = new TextBuilder();
			copy.owner = new TextBuilder();
			copy.SetIdentifier(this.GetIdentifier());
			copy.SetLabel(this.GetLabel());
			copy.SetNote(this.GetNote());
			copy.SetOwner(this.GetOwner());
			return copy;
		}

		/// <summary>
		/// Defaults are empty strings and code 0 for both class and type, and 0 passes the range
		/// checks.
		/// </summary>
		public BankAccount() : this("","",0,0,"","") {
		}

		public BankAccount(string owner, string label, int accountClass, int accountType) : this(owner,label,accountClass,accountType,"","") {
		}

		private TextBuilder identifier = new TextBuilder();
		private TextBuilder label = new TextBuilder();
		private TextBuilder note = new TextBuilder();
		private TextBuilder owner = new TextBuilder();
		public BankAccount(string owner, string label, int accountClass, int accountType, string note, string identifier) : base(new object()) {
			this.SetOwner(owner);
			this.SetLabel(label);
			this.SetAccountClass(accountClass);
			this.SetAccountType(accountType);
			this.SetNote(note);
			this.SetIdentifier(identifier);
		}

		public int SetIdentifier(string value) {
			return this.identifier.Set(value);
		}

		public int SetLabel(string value) {
			return this.label.Set(value);
		}

		public int SetAccountClass(int value) {
			// Only 0 and 1 pass. SetAccountClass(2) or SetAccountClass(-1) throws EngineException
			// 503 before the assignment, so the old value stays.
			if (!((value >= 0) && (value < 2))) {
				throw new EngineException(503, "Invalid AccountClass.");
			}
			accountClass = value;
			return 0;
		}

		public int SetAccountType(int value) {
			if (!((value >= 0) && (value < 2))) {
				throw new EngineException(503, "Invalid AccountType.");
			}
			accountType = value;
			return 0;
		}

		public int SetNote(string value) {
			return this.note.Set(value);
		}

		public int SetOwner(string value) {
			return this.owner.Set(value);
		}

		public string GetIdentifier() {
			return this.identifier.q();
		}

		public string GetLabel() {
			return this.label.q();
		}

		public int GetAccountClass() {
			return accountClass;
		}

		public int GetAccountType() {
			return accountType;
		}

		public string GetNote() {
			return this.note.q();
		}

		public string GetOwner() {
			return this.owner.q();
		}

		public int Reset() {
			int result = 0;
			this.SetIdentifier("");
			this.SetLabel("");
			this.SetAccountClass(0);
			this.SetAccountType(0);
			this.SetNote("");
			this.SetOwner("");
			return result;
		}
	}
}
