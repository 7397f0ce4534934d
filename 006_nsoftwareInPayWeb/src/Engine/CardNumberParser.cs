// Card number / magnetic-stripe checker behind Cardvalidator and CardEntry, written from its callers
// (GatewayWrapper maps Cardvalidator's properties to these members; CardEntry uses it to clean numbers and
// split track data). Brand detection uses the engine's own CardBrandTable.
using System;
using System.Text;

namespace PaymentGateway {
	internal sealed class CardNumberParser {
		private string number = "";
		private string trackData = "";
		private string nameOnCard = "";
		private int expMonth;
		private int expYear;
		private int cardType;
		private string description = "";
		private bool digitCheckPassed;
		private bool dateCheckPassed;
		private int trackType;

		/// <summary>Reset: clears the inputs and the results.</summary>
		public void Reset() {
			number = ""; trackData = ""; nameOnCard = ""; expMonth = 1; expYear = 0;
			ClearResults();
		}

		private void ClearResults() {
			cardType = 0; description = ""; digitCheckPassed = false; dateCheckPassed = false; trackType = 0;
		}

		// inputs: card number, expiry month and year, track data
		public void SetNumber(string value) { number = value ?? ""; }
		public void SetExpMonth(int month) { expMonth = month; }
		public void SetExpYear(int year) { expYear = year; }
		public void SetTrackData(string track) { trackData = track ?? ""; }

		// results and inputs read back
		public string GetNumber() { return number; }
		public int GetExpMonth() { return expMonth; }
		public int GetExpYear() { return expYear; }
		public string GetTrackData() { return trackData; }
		public string GetNameOnCard() { return nameOnCard; }
		public int GetCardType() { return cardType; }
		public string GetDescription() { return description; }
		public bool GetDigitCheckPassed() { return digitCheckPassed; }
		public bool GetDateCheckPassed() { return dateCheckPassed; }
		public int GetTrackType() { return trackType; }

		/// <summary>Brand of a card number (CardBrandTable id, 0 when unknown).</summary>
		public static int GetBrand(string value) {
			string digits = Digits(value);
			foreach (CardBrand brand in CardBrandTable.Brands) if (Matches(brand, digits)) return brand.Id;
			return 0;
		}

		private static string Digits(string value) {
			StringBuilder digits = new StringBuilder();
			foreach (char c in value ?? "") {
				if (c >= '0' && c <= '9') digits.Append(c);
				else if (c != ' ' && c != '-') throw new EngineException(501, "Card number contains an invalid character: '" + c + "'.");
			}
			return digits.ToString();
		}

		/// <summary>Cleans the card number down to its digits.</summary>
		public void CleanNumber() {
			number = Digits(number);
		}

		/// <summary>Splits the track data into number, expiry and (track 1) name.</summary>
		public void ParseTrack() {
			string data = trackData.Trim();
			if (data.Length == 0) throw new EngineException(520, "No track data was given.");
			if (data[0] == '%') data = data.Substring(1);
			if (data[0] == ';') data = data.Substring(1);
			data = data.TrimEnd('?');
			string expiry;
			if (data.Length > 0 && (data[0] == 'B' || data[0] == 'b')) {
				string[] parts = data.Substring(1).Split('^');
				if (parts.Length < 3 || parts[2].Length < 4) throw new EngineException(521, "Track 1 data is not formatted correctly.");
				number = parts[0].Trim();
				nameOnCard = parts[1].Trim();
				expiry = parts[2].Substring(0, 4);
				trackType = 1;
			}
			else {
				int separator = data.IndexOfAny(new char[] { '=', 'D', 'd' });
				if (separator <= 0 || data.Length < separator + 5) throw new EngineException(522, "Track 2 data is not formatted correctly.");
				number = data.Substring(0, separator);
				nameOnCard = "";
				expiry = data.Substring(separator + 1, 4);
				trackType = 2;
			}
			int year, month;
			if (!int.TryParse(expiry.Substring(0, 2), out year) || !int.TryParse(expiry.Substring(2, 2), out month))
				throw new EngineException(523, "The expiration date in the track data is not numeric.");
			expYear = year;
			expMonth = month;
		}

		/// <summary>Validates the card: brand and length, Luhn digit check, expiry date.</summary>
		public void Validate() {
			ClearResults();
			int type = trackType;
			if (trackData.Length > 0) {
				ParseTrack();
				type = trackType;
			}
			string digits = Digits(number);
			if (digits.Length == 0) throw new EngineException(524, "No card number was given.");
			number = digits;
			trackType = type;
			digitCheckPassed = Luhn(digits);
			foreach (CardBrand brand in CardBrandTable.Brands) {
				if (!Matches(brand, digits)) continue;
				cardType = brand.Id;
				description = brand.Name;
				break;
			}
			if (cardType == 0) description = "Unknown";
			dateCheckPassed = DateValid(expMonth, expYear);
		}

		private static bool Matches(CardBrand brand, string digits) {
			bool prefix = false;
			foreach (string start in brand.Prefixes) if (digits.StartsWith(start, StringComparison.Ordinal)) { prefix = true; break; }
			if (!prefix) return false;
			foreach (int length in brand.Lengths) if (length == digits.Length) return true;
			return false;
		}

		private static bool Luhn(string digits) {
			int sum = 0;
			bool twice = false;
			for (int index = digits.Length - 1; index >= 0; index--) {
				int digit = digits[index] - '0';
				if (twice) { digit *= 2; if (digit > 9) digit -= 9; }
				sum += digit;
				twice = !twice;
			}
			return digits.Length > 1 && sum % 10 == 0;
		}

		private static bool DateValid(int month, int year) {
			if (month < 1 || month > 12 || year < 0) return false;
			if (year < 100) year += 2000;
			DateTime now = DateTime.Now;
			return year > now.Year || (year == now.Year && month >= now.Month);
		}
	}
}
