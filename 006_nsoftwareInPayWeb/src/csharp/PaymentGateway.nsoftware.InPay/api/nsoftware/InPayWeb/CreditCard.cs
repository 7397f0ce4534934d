using System;

namespace PaymentGateway
{
	/// <summary>
	/// Internal Card.
	/// </summary>
	internal class CardEntry : LicenseChecker, ICloneable
	{
        /// <summary>
        /// Entry data source.
        /// </summary>
		protected internal int EntryDataSource;

        /// <summary>
        /// Cvv presence option.
        /// </summary>
		protected internal int CvvPresence;

        /// <summary>
        /// Month.
        /// </summary>
		protected internal int ExpirationMonth;

        /// <summary>
        /// Year.
        /// </summary>
		protected internal int ExpirationYear;

        /// <summary>
        /// Whether sentinel characters are removed from track data.
        /// </summary>
		protected internal bool IncludeSentinels;

        /// <summary>
        /// Whether spaces before the field separator are removed from track data.
        /// </summary>
		protected internal bool StripSpaces;

        /// <summary>
        /// Whether the entry string is known to hold track data.
        /// </summary>
        private bool trackDataPresent;

        /// <summary>
        /// Clone is unavailable so forward that to MemberwiseClone().
        /// </summary>
        public object Clone()
		{
			// MemberwiseClone copies only references for the TextBuilder fields, so each buffer is
			// rebuilt from its text to keep the copy from sharing buffers with the original; the
			// remaining fields are value types and are copied as is.
			CardEntry copy = (CardEntry)MemberwiseClone();
			copy.RawAccountData = new TextBuilder(this.RawAccountData.q());
			copy.trackData = new TextBuilder(this.trackData.q());
			copy.AccountNumber = new TextBuilder(this.AccountNumber.q());
			copy.ExpirationBuffer = new TextBuilder(this.ExpirationBuffer.q());
			copy.ScratchBuffer = new TextBuilder(this.ScratchBuffer.q());
			return copy;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CardEntry() : this("", 1, 0)
		{
		}

		/// <summary>
		/// Raw account data.
		/// </summary>
		protected internal TextBuilder RawAccountData = new TextBuilder();

		/// <summary>
		/// Track data.
		/// </summary>
		private TextBuilder trackData = new TextBuilder();

        /// <summary>
        /// Card number string builder.
        /// </summary>
		protected internal TextBuilder AccountNumber = new TextBuilder();

        /// <summary>
        /// Buffer for the formatted expiration date.
        /// </summary>
		internal TextBuilder ExpirationBuffer = new TextBuilder();

        /// <summary>
        /// Scratch buffer.
        /// </summary>
		internal TextBuilder ScratchBuffer = new TextBuilder();

        /// <summary>
        /// Constructor that Sets the Card Number and the Expiration Date attributes.
        /// </summary>
        /// <param name="accountNumber">Card number.</param>
        /// <param name="month">Expiration month, or -1 for none.</param>
        /// <param name="year">Expiration year, or -1 for none.</param>
		public CardEntry(string accountNumber, int month, int year) : base(new object())
		{
			// Runs while EntryDataSource still holds its default 0, which is not keyed, so this
			// sets the source to 4; the number is cleaned and limited to 22 characters because the
			// track-data flag is still false.
			this.SetAccountNumber(accountNumber);
			// -1 is written directly because the setters would reject it.
			if (month == -1) ExpirationMonth = -1;
			else this.SetExpirationMonth(month);
			if (year == -1) this.ExpirationYear = -1;
			else this.SetExpirationYear(year);
            this.SetEntryDataSource(4);
			this.SetTrackData("");
			this.SetRawAccountData("");
            // Set last, since SetRawAccountData can change the CVV presence.
            this.SetCvvPresence(0);
		}

        /// <summary>
        /// Constructor that Sets the Entry Data Source and the track data.
        /// </summary>
        /// <param name="entry">Track data.</param>
        /// <param name="entryDataSource">Entry data source; keyed sources are rejected.</param>
        public CardEntry(string entry, int entryDataSource) : base(new object())
        {
			// SetAccountNumber sets the source to 4 here; the check below rejects the argument
			// before it replaces that value.
			this.SetAccountNumber("");
			this.SetExpirationMonth(1);
			this.SetExpirationYear(0);
			// Every value other than 0, 1, 5, 6 and 9 counts as keyed, so out-of-range values also
			// end here with code 503.
			if (IsKeyedSource(entryDataSource)) throw new EngineException(503, "Invalid Entry Data Source for this constructor.");
            this.SetEntryDataSource(entryDataSource);
			// The source must be set first, because SetTrackData uses it to choose which track to
			// keep and whether to strip spaces.
			this.SetTrackData(entry);
			this.SetRawAccountData("");
            this.SetCvvPresence(0);
        }

        /// <summary>
        /// Returns the raw account data.
        /// </summary>
        /// <returns>Raw account data.</returns>
		public string GetRawAccountData()
		{
			return this.RawAccountData.q();
		}

        /// <summary>
        /// Returns the CVV presence option.
        /// </summary>
        /// <returns>Cvv presence.</returns>
		public int GetCvvPresence()
		{
			return CvvPresence;
		}

        /// <summary>
        /// Returns the entry data source.
        /// </summary>
        /// <returns>Entry data source.</returns>
		public int GetEntryDataSource()
		{
			return EntryDataSource;
		}

        /// <summary>
        /// Returns the expiration month, or -1 if it was not set.
        /// </summary>
        /// <returns>Expiration month.</returns>
		public int GetExpirationMonth()
		{
			return ExpirationMonth;
		}

        /// <summary>
        /// Returns the two-digit expiration year, or -1 if it was not set.
        /// </summary>
        /// <returns>Expiration year.</returns>
		public int GetExpirationYear()
		{
			return this.ExpirationYear;
		}

        /// <summary>
        /// Returns the stored track data.
        /// </summary>
        /// <returns>Track data.</returns>
		public string GetTrackData()
		{
			return this.trackData.q();
		}

        /// <summary>
        /// Returns the card number.
        /// </summary>
        /// <returns>Card number.</returns>
		public string GetAccountNumber()
		{
			return this.AccountNumber.q();
		}

        /// <summary>
        /// Returns whether the entry string is known to hold track data.
        /// </summary>
        /// <returns>Whether track data is present.</returns>
		protected internal bool HasTrackData()
		{
			return trackDataPresent;
		}

        /// <summary>
        /// Sets the raw account data. A non-empty value sets the CVV presence to 1;
        /// an empty value resets a CVV presence of 1 to 0.
        /// </summary>
        /// <param name="value">Raw account data.</param>
        /// <returns>Result of storing the value.</returns>
        public int SetRawAccountData(string value)
		{
			// CVV presence is updated before the value is stored; in the other branch only a
			// presence of 1 is reset, and 2 or 3 are kept.
			if (this.dt(value) > 0) this.SetCvvPresence(1);
			else if (this.GetCvvPresence() == 1) this.SetCvvPresence(0);
			return this.RawAccountData.Set(value);
		}

        /// <summary>
        /// Sets the CVV presence option. Only the values 0 to 3 are accepted.
        /// </summary>
        /// <param name="value">Card presence option.</param>
        /// <returns>Always 0.</returns>
		public int SetCvvPresence(int value)
		{
			// Values outside 0 to 3 throw code 503 and leave the field unchanged.
			switch (value)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				CvvPresence = value;
                break;
				default:
        		throw new EngineException(503, "Invalid CVV Presence.");
			}
			return 0;
		}

        /// <summary>
        /// Sets the entry data source. Only the values 0 to 9 are accepted.
        /// </summary>
        /// <param name="value">Entry data source.</param>
        /// <returns>Always 0.</returns>
		public int SetEntryDataSource(int value)
		{
			if (value < 0 || value >= 10) throw new EngineException(503, "Invalid EntryDataSource value.");
			EntryDataSource = value;
			return 0;
		}

        /// <summary>
        /// Sets the expiration year. Four-digit years from 2000 to 2099 are stored as two digits.
        /// </summary>
        /// <param name="year">Expiration year.</param>
        /// <returns>Always 0.</returns>
		public int SetExpirationYear(int year)
		{
			// Examples: 2025 is stored as 25 and 25 as 25; 2100, 1999 and 100 throw code 505.
			if (year >= 2000 && year <= 2099) year -= 2000;
			if (year < 0 || year > 99) throw new EngineException(505, "Invalid Expiration Year (must be between 00 and 99 or 2000 and 2099).");
			this.ExpirationYear = year;
			return 0;
		}

        /// <summary>
        /// Sets the expiration month (1 to 12).
        /// </summary>
        /// <param name="month">Expiration month.</param>
        /// <returns>Always 0.</returns>
		public int SetExpirationMonth(int month)
		{
			if (month < 1 || month > 12) throw new EngineException(505, "Invalid Expiration Month (must be between 1 and 12).");
			ExpirationMonth = month;
			return 0;
		}

        /// <summary>
        /// Cleans and stores an entry string. Unless the string is known to hold track data,
        /// the track portion is isolated, trailing data is cut off, spaces and sentinels are
        /// removed as configured, and the length is checked. For keyed entry data sources the
        /// entry data source is then set from the presence of a field separator.
        /// </summary>
        /// <param name="value">Entry string.</param>
        /// <returns>Result of storing the value.</returns>
		public int SetTrackData(string value)
		{
			if (this.dt(value) == 0) return this.trackData.Set("");
			TextBuilder data = new TextBuilder();
			data.Set(value);
			data.Trim();
			// With the flag set, the value is only trimmed: no track isolation, sentinel removal
			// or length limit.
			if (!this.HasTrackData())
			{
				// "?" ends one track and ";" starts the next, so this finds where a second track
				// follows the first.
				int position = data.IndexOf("?;");
				if (position >= 0)
				{
					int source = this.GetEntryDataSource();
					// Chip sources 1 and 6 keep only the text after "?;" up to the next "?"; other
					// sources keep the first track.
					if (data.Length() > position + 2 && (source == 1 || source == 6))
					{
						int start = position + 2;
						int end = data.IndexOf("?", start);
						// start is at least 2, so a match never gives 0; any value up to 0 means
						// no closing "?" and the crop runs to the end.
						if (end <= 0) end = data.Length();
						data.Crop(start, end);
					}
					else
					{
						data.Truncate(position + 1);
						// A keyed source that reaches this branch becomes swiped source 0.
						if (this.IsKeyedEntry()) this.SetEntryDataSource(0);
					}
				}
				position = data.IndexOf("?+");
				if (position > 0)
				{
					data.Truncate(position);
				}
				data.Trim();
				// For source 9 this tests the previously stored track data, since the new value is
				// stored only at the end.
				if (this.IsSwipedEntry())
				{
					// Only spaces before the first '^' are dropped, and only when StripSpaces is
					// set; everything from the '^' on is kept.
					int separator = data.IndexOf('^');
					if (separator != -1)
					{
						TextBuilder cleaned = new TextBuilder();
						for (int index = 0; index < separator; index++)
						{
							if (!(data.CharAt(index) == ' ' && StripSpaces))
							{
								cleaned.AppendChar(data.CharAt(index));
							}
						}
						cleaned.e(data.SliceFrom(separator));
						data.CopyFrom(cleaned);
					}
				}
				// When set, every '%', ';' and '?' is removed from the whole string, not just at
				// the ends.
				if (IncludeSentinels)
				{
					data.RemoveAll('%');
					data.RemoveAll(';');
					data.RemoveAll('?');
				}
				// The 78-character limit applies after cleaning, so longer input with sentinels or
				// spaces can still pass.
				if (data.Length() > 78) throw new EngineException(501, "Track data cannot exceed 78 characters in length.");
			}
			// Runs even when the track-data flag is set, so a keyed source never survives: 0 with
			// a '^' separator, 1 without.
			if (this.IsKeyedEntry())
			{
				if (data.Contains("^")) this.SetEntryDataSource(0);
				else this.SetEntryDataSource(1);
			}
			return this.trackData.Set(data.q());
		}

        /// <summary>
        /// Parses and stores the card number. Unless track data is present, the number
        /// may be at most 22 characters long. If the entry data source is not a keyed
        /// source it is set to 4.
        /// </summary>
        /// <param name="value">Card number.</param>
        /// <returns>Always 0.</returns>
        public int SetAccountNumber(string value)
		{
			int result = 0;
			CardNumberParser parser = new CardNumberParser();
			parser.SetNumber(value);
			// With the track-data flag set, the number is stored uncleaned and without the
			// 22-character limit.
			if (!this.HasTrackData())
			{
				parser.CleanNumber();
				if (this.dt(parser.GetNumber()) > 22) throw new EngineException(501, "Card number invalid length.");
			}
			this.AccountNumber.Set(parser.GetNumber());
			// Keyed sources are kept; any other source, swiped or chip, becomes keyed source 4.
			if (!this.IsKeyedEntry()) this.SetEntryDataSource(4);
			return result;
		}

        /// <summary>
        /// Sets whether the entry string is known to hold track data.
        /// </summary>
        /// <param name="value">Whether track data is present.</param>
        /// <returns>Always 0.</returns>
        protected internal int SetHasTrackData(bool value)
		{
			trackDataPresent = value;
			return 0;
		}

        /// <summary>
        /// Returns whether the current entry data source is a keyed source.
        /// </summary>
        /// <returns>Whether the entry is keyed.</returns>
		protected internal bool IsKeyedEntry()
		{
			return IsKeyedSource(this.GetEntryDataSource());
		}

        /// <summary>
        /// Returns whether the entry data source is a keyed source; 0, 1, 5, 6 and 9 are not.
        /// </summary>
        /// <param name="source">Entry data source.</param>
        /// <returns>Whether the source is keyed.</returns>
		protected internal static bool IsKeyedSource(int source)
		{
			// Only 0, 1, 5, 6 and 9 return false; any other value, including negatives and values
			// above 9, counts as keyed.
			switch (source)
			{
				case 0:
				case 1:
				case 5:
				case 6:
				case 9:
					return false;
				case 2:
				break;
				case 3:
				break;
				case 4:
				break;
			}
			return true;
		}

        /// <summary>
        /// Returns whether the entry is swiped. For source 9 this depends on
        /// whether the track data holds a field separator.
        /// </summary>
        /// <returns>Whether the entry is swiped.</returns>
		protected internal bool IsSwipedEntry()
		{
			bool result = IsSwipedSource(this.GetEntryDataSource());
			// For source 9 the stored track data decides: a '^' means swiped and none means chip,
			// as in IsChipEntry, so exactly one of the two holds.
			if (this.GetEntryDataSource() == 9)
			{
				result = this.trackData.Contains("^");
			}
			return result;
		}

        /// <summary>
        /// Returns whether the entry data source is a swiped source (0 or 5).
        /// </summary>
        /// <param name="source">Entry data source to check.</param>
        /// <returns>Whether the source is swiped.</returns>
		protected internal static bool IsSwipedSource(int source)
		{
			switch (source)
			{
				case 0:
				case 5:
				return true;
			}
			return false;
		}

        /// <summary>
        /// Returns whether the entry comes from a chip. For source 9 this holds
        /// when the track data has no field separator.
        /// </summary>
        /// <returns>Whether the entry comes from a chip.</returns>
        protected internal bool IsChipEntry()
        {
			bool result = IsChipSource(this.GetEntryDataSource());
			if (this.GetEntryDataSource() == 9)
			{
				result = !this.trackData.Contains("^");
			}
			return result;
		}

        /// <summary>
        /// Returns whether the entry data source is a chip source (1 or 6).
        /// </summary>
        /// <param name="source">Entry data source value to check.</param>
        /// <returns>Whether the source is a chip source.</returns>
        protected internal static bool IsChipSource(int source)
		{
			switch (source)
			{
				case 1:
				case 6:
				return true;
			}
			return false;
		}

        /// <summary>
		/// Reads the card number and expiration date from the stored track data.
        /// </summary>
        /// <returns>Always 0.</returns>
        public int ParseTrackData()
		{
			int result = 0;
			CardNumberParser parser = new CardNumberParser();
			parser.SetTrackData(this.GetTrackData());
			parser.ParseTrack();
			parser.CleanNumber();
			this.AccountNumber.Set(parser.GetNumber());
			// Values are written directly, bypassing the range checks of SetExpirationMonth and
			// SetExpirationYear; the number is cleaned here regardless of the track-data flag.
			ExpirationMonth = parser.GetExpMonth();
			this.ExpirationYear = parser.GetExpYear();
			return result;
		}

        /// <summary>
        /// Resets the card data with space stripping enabled.
        /// </summary>
        /// <param name="includeSentinels">Whether sentinels are removed from track data.</param>
        /// <returns>Always 0.</returns>
        protected internal int ResetWithSentinels(bool includeSentinels)
		{
			return this.ResetState(includeSentinels, true);
		}

        /// <summary>
        /// Resets all card data to its defaults.
        /// </summary>
        /// <param name="includeSentinels">Whether sentinels are removed from track data.</param>
        /// <param name="stripSpaces">Whether spaces are removed from track data.</param>
        /// <returns>Always 0.</returns>
        protected internal int ResetState(bool includeSentinels, bool stripSpaces)
		{
			int result = 0;
			// Order matters: SetAccountNumber may switch a non-keyed source to 4 and
			// SetRawAccountData may change the CVV presence, so both are followed by explicit
			// resets.
			this.SetExpirationYear(0);
			this.SetExpirationMonth(1);
			this.SetAccountNumber("");
			this.SetRawAccountData("");
            this.SetCvvPresence(0);
			this.SetTrackData("");
			this.SetEntryDataSource(0);
			this.SetHasTrackData(false);
			IncludeSentinels = includeSentinels;
            StripSpaces = stripSpaces;
			return result;
		}

        /// <summary>
        /// Returns the expiration date as MMYY.
        /// </summary>
        /// <returns>Expiration date.</returns>
		public string FormatExpiration()
		{
			ExpirationBuffer.X();
			// Month and year are zero-padded to two digits each: month 3 and year 7 give "0307",
			// month 12 and year 25 give "1225".
			if (ExpirationMonth < 10) ExpirationBuffer.AppendChar('0');
			ExpirationBuffer.AppendNumber(ExpirationMonth);
			if (this.ExpirationYear < 10) ExpirationBuffer.AppendChar('0');
			ExpirationBuffer.AppendNumber(this.ExpirationYear);
			return ExpirationBuffer.q();
		}
	
		// roles the card builders call under other names: brand, number, track data, CVV indicator, validation flag, reset
		private bool validationDisabled;
		private int explicitCardType;
		/// <summary>
		/// An explicit type above 0 wins; 0 or a negative value falls back to FieldFormatter.
		/// </summary>
		public int GetCardType() { return explicitCardType > 0 ? explicitCardType : new FieldFormatter().GetNumberLength(this); } public int hv() { return GetCardType(); }
		public int SetCardType(int value) { explicitCardType = value; return 0; } public int c(int value) { return SetCardType(value); } public int GetCardTypeIndex() { return GetCardType(); }
		/// <summary>
		/// Prepare parses only when the track-data flag is set and otherwise returns 0.
		/// </summary>
		public bool hy() { return validationDisabled; } public void GM(bool value) { validationDisabled = value; } public int Prepare() { return HasTrackData() ? ParseTrackData() : 0; }
		public string GetCardNumber() { return GetAccountNumber(); } public string he() { return GetAccountNumber(); } public string hW() { return GetTrackData(); }
		public bool hR() { return IsKeyedEntry(); } public bool hp() { return HasTrackData() && GetTrackData().IndexOf('^') >= 0; } public bool hj() { return HasTrackData() && GetTrackData().IndexOf('^') < 0; }
		public int hp(int value) { return SetCvvPresence(value); } public int hf() { return Reset(); }
		public bool IsValidationDisabled() { return validationDisabled; } public void SetValidationDisabled(bool value) { validationDisabled = value; }
		/// <summary>
		/// Writes fields directly without the setters, so the entry data source and expiration stay
		/// as they were.
		/// </summary>
		public int ClearAccountData() { AccountNumber.X(); trackData.X(); RawAccountData.X(); CvvPresence = 0; return 0; }
		/// <summary>
		/// Unlike ResetState, this sets the source to 1 rather than 0 and leaves the track-data
		/// flag, IncludeSentinels and StripSpaces untouched.
		/// </summary>
		public int Reset() { ClearAccountData(); ExpirationMonth = 1; ExpirationYear = 0; EntryDataSource = 1; return 0; } public int Clear() { return Reset(); }
}
}
