// Date format converter of the recurring engine, written from its callers: lq reads a date in one pattern, lo writes
// it in another. Patterns use the gateway-table letters (YYYY/YY year, MM month, DD day, hh/mm/ss time).
using System;
using System.Globalization;

namespace PaymentGateway {
	internal sealed class DateConverter {
		private DateTime value;

		private static string ToNet(string pattern) {
			return (pattern ?? "").Replace("YYYY", "yyyy").Replace("YY", "yy").Replace("DD", "dd");
		}

		/// <summary>Reads a date written in the given pattern.</summary>
		public int lq(string text, string pattern) {
			if (!DateTime.TryParseExact((text ?? "").Trim(), ToNet(pattern), CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				throw new EngineException(676, "The date '" + text + "' does not match the format " + pattern + ".");
			return 0;
		}

		/// <summary>Writes the date read last in the given pattern.</summary>
		public int lo(TextBuilder output, string pattern) {
			return output.Set(value.ToString(ToNet(pattern), CultureInfo.InvariantCulture));
		}
	}
}
