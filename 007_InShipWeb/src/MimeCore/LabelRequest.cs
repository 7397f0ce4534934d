/*
 * Holds the settings and reply data for a label request and turns a completed reply into recipient
 * details and a saved label image. Callers fill the protected fields through the setters and
 * through ProcessRequest, which reads or writes values by property name and passes unknown names
 * to the base class. The Get*Name methods translate the integer codes kept in fields such as
 * ImageType, LabelSize and SortType into text codes. AddDateAdvance adds a day offset to a request
 * being built. OnCompleted parses the reply into Recipient and ToAddress and, when ImageData holds
 * anything, writes it with SaveFile, which honours the Overwrite flag.
 */
using System;

namespace MimeCore
{
    internal class LabelRequest : PostageApiClient
    {
        /// <summary>
        /// Resolution, rotation and label size codes are stored from ProcessRequest without range
        /// checks; GetResolutionName, GetRotationName and GetLabelSizeName return a fallback for
        /// codes they do not know.
        /// </summary>
        protected internal int ImageResolution;
        protected internal int ImageRotation;
        /// <summary>
        /// SetImageType keeps this within 0 to 7, the same range GetImageTypeName covers.
        /// </summary>
        protected internal int ImageType;
        protected internal int LabelSize;
        protected internal int SortType;
        protected internal int EntryFacility;
        protected internal bool CommercialPrice;
        /// <summary>
        /// ResetState sets IncludePostage, UseStealth and Overwrite to true and Enabled to false.
        /// </summary>
        protected internal bool IncludePostage;
        protected internal bool UseStealth;
        protected internal bool ExtraFlag;
        /// <summary>
        /// When false, SaveFile throws error 8 for a file that already exists instead of replacing
        /// it.
        /// </summary>
        protected internal bool Overwrite;
        protected internal bool Enabled;
        protected internal AddressData ToAddress = new AddressData();
        protected internal Address2 Recipient = new Address2();
        protected internal AddressData FromAddress = new AddressData();
        protected internal Address2 FromName = new Address2();
        /// <summary>
        /// Errors and Warnings are cleared by ResetState and exposed through GetCertify and
        /// GetSettings.
        /// </summary>
        protected internal ObjectList Errors = new ObjectList();
        protected internal ObjectList Warnings = new ObjectList();
        protected internal TextBuffer Note = new TextBuffer();
        /// <summary>
        /// Label image content. ThrowOnErrorAt stores text here and runs DecodeIfBase64 on it.
        /// OnCompleted writes it to the file named by CustomText.
        /// </summary>
        protected internal TextBuffer ImageData = new TextBuffer();
        protected internal TextBuffer CustomText = new TextBuffer();
        protected internal TextBuffer ImageParameters = new TextBuffer();
        protected internal TextBuffer Description = new TextBuffer();
        protected internal TextBuffer ShipTime = new TextBuffer();
        /// <summary>
        /// ProcessRequest only reads this; a write to the PostageBalance key is ignored.
        /// </summary>
        protected internal TextBuffer PostageBalance = new TextBuffer();
        /// <summary>
        /// The three rubber stamp texts are set and read only through ProcessRequest and are
        /// cleared by ResetState.
        /// </summary>
        protected internal TextBuffer RubberStamp1 = new TextBuffer();
        protected internal TextBuffer RubberStamp2 = new TextBuffer();
        protected internal TextBuffer RubberStamp3 = new TextBuffer();
        protected internal TextBuffer SenderUrbanization = new TextBuffer();
        protected internal TextBuffer ShipDate = new TextBuffer();
        protected internal TextBuffer Comment = new TextBuffer();

        public LabelRequest(object host, object parent) : base(host, parent) {}

        /// <summary>
        /// The getters below pair by field, not by name: GetSettings returns Warnings, GetCertify
        /// returns Errors, GetResponseText ToAddress, GetRequestText Recipient, GetPostageProvider
        /// FromAddress and GetFlags FromName.
        /// </summary>
        public ObjectList GetSettings()
        {
            return Warnings;
        }


        public ObjectList GetCertify()
        {
            return Errors;
        }


        public AddressData GetResponseText()
        {
            return ToAddress;
        }


        public Address2 GetRequestText()
        {
            return Recipient;
        }


        public AddressData GetPostageProvider()
        {
            return FromAddress;
        }


        public Address2 GetFlags()
        {
            return FromName;
        }


        /// <summary>
        /// The Set* methods replace the held object; ResetState later clears whichever object is
        /// held at that time.
        /// </summary>
        public void SetToAddress(AddressData value)
        {
            ToAddress = value;
        }


        public void SetRecipient(Address2 value)
        {
            Recipient = value;
        }


        public void SetFromAddress(AddressData value)
        {
            FromAddress = value;
        }


        public void SetFromName(Address2 value)
        {
            FromName = value;
        }


        /// <summary>
        /// The HasFlag* methods read fields back: Aud gives Note, Cnc CustomText, Bnd
        /// ImageParameters, Bne ImageType, Bms Description, Mo ShipTime, Mu SenderUrbanization, Mr
        /// Enabled, My ShipDate and Mq Comment.
        /// </summary>
        public string HasFlagAud()
        {
            return Note.q();
        }


        public string HasFlagCnc()
        {
            return CustomText.q();
        }


        public string HasFlagBnd()
        {
            return ImageParameters.q();
        }


        public int HasFlagBne()
        {
            return ImageType;
        }


        public string HasFlagBms()
        {
            return Description.q();
        }


        public string HasFlagMo()
        {
            return ShipTime.q();
        }


        public string HasFlagMu()
        {
            return SenderUrbanization.q();
        }


        public bool HasFlagMr()
        {
            return Enabled;
        }


        public string HasFlagMy()
        {
            return ShipDate.q();
        }


        public string HasFlagMq()
        {
            return Comment.q();
        }


        /// <summary>
        /// Several setters carry Get or ThrowOn names: GetCountryName stores Note, ThrowOnErrorAt
        /// ImageData, GetXmlValue CustomText, GetWeightPounds ShipTime and GetTotalOunces
        /// SenderUrbanization.
        /// </summary>
        public void GetCountryName(string value)
        {
            Note.SetText(value);
        }


        public void ThrowOnErrorAt(string value)
        {
            ImageData.SetText(value);
            // DecodeIfBase64 runs on the stored text, so ImageData may end up holding decoded
            // content rather than the text passed in.
            ImageData.DecodeIfBase64();
        }


        public void GetXmlValue(string value)
        {
            // CustomText doubles as the output file name that OnCompleted passes to SaveFile.
            CustomText.SetText(value);
        }


        public void SetImageParameters(string value)
        {
            ImageParameters.SetText(value);
        }


        public void SetImageType(int value)
        {
            // -1 + 8 is 7, so 0 through 7 are accepted; 8 or -1 throws error 528 and leaves
            // ImageType unchanged.
            if ((value < 0) || (value > (-1 + 8)))
            throw new EngineException(528, "Invalid Image Type");

            ImageType = value;
        }


        public void SetDescription(string value)
        {
            Description.SetText(value);
        }


        public void GetWeightPounds(string value)
        {
            ShipTime.SetText(value);
        }


        public void GetTotalOunces(string value)
        {
            SenderUrbanization.SetText(value);
        }


        public void SetEnabled(bool value)
        {
            Enabled = value;
        }


        public void SetShipDate(string value)
        {
            ShipDate.SetText(value);
        }


        public void SetComment(string value)
        {
            Comment.SetText(value);
        }


        /// <summary>
        /// Returns the bytes of ImageData after any decoding done when it was set.
        /// </summary>
        public byte[] HasFlagMv()
        {
            return ImageData.GetBytes();
        }
        /// <summary>
        /// Resets the held objects in place. ImageData is emptied through ThrowOnErrorAt("") and
        /// ImageType through SetImageType(0), which passes its range check. LabelSize, resolution,
        /// rotation, CommercialPrice and PostageBalance are not touched here.
        /// </summary>
        public override void ResetState()
        {

            Note.Clear();

            IncludePostage = true;
            UseStealth = true;

            Comment.Clear();

            ToAddress.Fq();
            Recipient.ClearAll();

            FromAddress.Fq();
            FromName.ClearAll();

            SortType = 0;
            EntryFacility = 0;

            ThrowOnErrorAt("");
            GetXmlValue("");
            GetTotalOunces("");
            SetImageParameters("");
            SetImageType(0);

            RubberStamp1.Clear();
            RubberStamp2.Clear();
            RubberStamp3.Clear();

            SetShipDate("");

            SetDescription("");
            GetWeightPounds("");

            SetEnabled(false);

            Errors.Clear();
            Warnings.Clear();

            Overwrite = true;

            // The base reset runs after this class's fields are reset.
            base.ResetState();
        }

        public override void OnCompleted()
        {
            TextBuffer path = new TextBuffer();

            //Set parse path to root
            RequestXml.LT("/");

            //Build XPath to data
            path.AppendChar('/');
            // path is "/" plus RequestXml.Lr(); every field below is read relative to it, e.g.
            // path plus "/ToCity".
            path.Append(RequestXml.Lr());

            //Parse "ToAddress" data
            Recipient.SetFirstName(GetXmlText(path.q(), "/ToFirstName"));
            Recipient.SetLastName(GetXmlText(path.q(), "/ToLastName"));
            // A non-empty ToName replaces the first and last names just read from ToFirstName and
            // ToLastName.
            String ToName = GetXmlText(path.q(), "/ToName");
            if (ToName.Length > 0)
            {
                TextBuffer FieldData1 = new TextBuffer();
                TextBuffer FieldData2 = new TextBuffer();
                FieldData1.SetText(ToName);
                // The split point is the first space. When it is above 0, FieldData1 is cut with
                // Crop(0, pos - 1) and FieldData2 takes ToName with RemoveFirst(pos) applied. For
                // a name with no space, or one starting with a space, FieldData1 keeps all of
                // ToName, and the untouched FieldData2 becomes the last name.
                int pos = FieldData1.IndexOf(" ");
                if (pos > 0)
                {
                    FieldData1.Crop(0, pos - 1);
                    FieldData2.SetText(ToName);
                    FieldData2.RemoveFirst(pos);
                }
                Recipient.SetFirstName(FieldData1.q());
                Recipient.SetLastName(FieldData2.q());
            }
            // ToFirm is stored through Recipient.SetPhone; ToAddress1 goes to ToAddress.FO and
            // ToAddress2 to ToAddress.FC.
            Recipient.SetPhone(GetXmlText(path.q(), "/ToFirm"));
            ToAddress.FO(GetXmlText(path.q(), "/ToAddress1"));
            ToAddress.FC(GetXmlText(path.q(), "/ToAddress2"));
            ToAddress.Fr(GetXmlText(path.q(), "/ToCity"));
            ToAddress.Fv(GetXmlText(path.q(), "/ToState"));
            TextBuffer FieldData3 = new TextBuffer();
            // Same joining rule as the ZIP elsewhere: ToZip5 12345 and ToZip4 6789 give
            // 12345-6789, and an empty ToZip4 leaves just 12345.
            FieldData3.SetText(GetXmlText(path.q(), "/ToZip5"));
            String ZipPlus4 = GetXmlText(path.q(), "/ToZip4");
            if (ZipPlus4.Length > 0)
            {
                FieldData3.Append("-");
                FieldData3.Append(ZipPlus4);
            }
            ToAddress.Fy(FieldData3.q());

            //If we have any image data, save it
            if (ImageData.Length() > 0)
            {
                // SaveFile returns without writing when CustomText is empty; with Overwrite false,
                // an existing file makes it throw.
                SaveFile(HasFlagCnc(), this.ImageData);
            }
        }


        /// <summary>
        /// Adds DateAdvance only when ShipDate is set; with an empty ShipDate the request is left
        /// unchanged.
        /// </summary>
        protected internal void AddDateAdvance(XmlRequestWriter request)
        {
            //If we have a valid ship date, figure out the advance and add it to the request
            //Limit the advance to 0-99 days.
            if (HasFlagMy().Length > 0)
            {
                // Today is formatted MMddyyyy while ShipDate must be yyyyMMdd, so the two are
                // sliced at different offsets below. Today's month is at 0, day at 2 and year at
                // 4; the ship year is at 0, month at 4 and day at 6.
                string TodayDate = System.DateTime.Now.ToString("MMddyyyy");
                TextBuffer today = new TextBuffer();
                TextBuffer ship = new TextBuffer();
                TextBuffer digits = new TextBuffer();

                today.SetText(TodayDate);
                ship.SetText(ShipDate.q());
                // Length 8 is the only shape check made before slicing.
                if ((today.Length() != 8) || (ship.Length() != 8))
                {
                    throw new EngineException(528, "Invalid ShipDate specified.  Please use the format \"yyyyMMdd\".");
                }

                digits.SetLimited(today.SubstringFrom(0), 2);
                int TodayMonth = digits.ToInt();
                digits.SetLimited(today.SubstringFrom(2), 2);
                int TodayDay = digits.ToInt();
                digits.SetLimited(today.SubstringFrom(4), 4);
                int TodayYear = digits.ToInt();
                digits.SetLimited(ship.SubstringFrom(0), 4);
                int ShipYear = digits.ToInt();
                digits.SetLimited(ship.SubstringFrom(4), 2);
                int ShipMonth = digits.ToInt();
                digits.SetLimited(ship.SubstringFrom(6), 2);
                int ShipDay = digits.ToInt();

   	            //Check for valid month and day
 	            if ((ShipMonth < 1) || (ShipMonth > 12) || (ShipDay < 1) || (ShipDay > 31) || (ShipYear < 2010))
 	            {
 	                throw new EngineException(528, "Invalid ShipDate specified.  Please use the format \"yyyyMMdd\".");
 	            }

                System.DateTime Today = new System.DateTime(TodayYear, TodayMonth, TodayDay, 0, 0, 0);
                // The range checks above look at each field alone; a day past the end of its month
                // still reaches this constructor, which rejects it with
                // ArgumentOutOfRangeException rather than EngineException.
                System.DateTime Ship = new System.DateTime(ShipYear, ShipMonth, ShipDay, 0, 0, 0);
                // Both dates are set to midnight, so Days counts whole calendar days. A ship date
                // nine days ahead gives 9; yesterday gives -1, which becomes 0; 150 days ahead is
                // capped at 99.
                int d = Ship.Subtract(Today).Days;

                //The advance is 0 unless the Ship Date is later than Today
                if (d < 0)
                    d = 0;

                //Advance must not be greater than 99
                if (d > 99)
                    d = 99;

                // The clamped count is handed to request.EH under the name DateAdvance.
                request.EH("DateAdvance", d);
            }
        }


        /// <summary>
        /// Package codes are not contiguous; any code not listed, 0 included, maps to an empty
        /// string.
        /// </summary>
        public string GetPackageTypeName(int value)
        {
            switch (value)
            {
                case (31):
                    return "VARIABLE";
                case (4):
                    return "FLAT RATE ENVELOPE";
                case (5):
                    return "LEGAL FLAT RATE ENVELOPE";
                case (6):
                    return "PADDED FLAT RATE ENVELOPE";
                case (7):
                    return "GIFT CARD FLAT RATE ENVELOPE";
                case (10):
                    return "SM FLAT RATE ENVELOPE";
                case (8):
                    return "WINDOW FLAT RATE ENVELOPE";
                case (18):
                    return "FLAT RATE BOX";
                case (19):
                    return "SM FLAT RATE BOX";
                case (20):
                    return "MD FLAT RATE BOX";
                case (21):
                    return "LG FLAT RATE BOX";
                case (24):
                    return "REGIONALRATEBOXA";
                case (25):
                    return "REGIONALRATEBOXB";
                case (26):
                    return "RECTANGULAR";
                case (27):
                    return "NONRECTANGULAR";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Covers the 0 to 7 range that SetImageType allows; code 2 gives JPEG when PostageProvider
        /// is 1 and JPG otherwise.
        /// </summary>
        public string GetImageTypeName(int value)
        {
            switch (value)
            {
                case (0):
                    return "None";
                case (1):
                    return "TIF";
                case (2):
                    return (PostageProvider == 1 ? "JPEG" : "JPG");
                case (3):
                    return "PDF";
                case (4):
                    return "GIF";
                case (5):
                    return "EPL2";
                case (6):
                    return "PNG";
                case (7):
                    return "ZPLII";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Codes 1 to 3 give 150, 203 or 300; 0 and any other code give an empty string.
        /// </summary>
        public string GetResolutionName(int value)
        {
            switch (value)
            {
                case (1):
                    return "150";
                case (2):
                    return "203";
                case (3):
                    return "300";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Unlike the other lookups, 0 and unknown codes give None rather than an empty string.
        /// </summary>
        public string GetRotationName(int value)
        {
            switch (value)
            {
                case (1):
                    return "Rotate90";
                case (2):
                    return "Rotate180";
                case (3):
                    return "Rotate270";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Codes 0 to 12, so an int field left at 0 gives 4X6; other codes give an empty string.
        /// </summary>
        public string GetLabelSizeName(int value)
        {
            switch (value)
            {
                case (0):
                    return "4X6";
                case (1):
                    return "4X5";
                case (2):
                    return "4X4.5";
                case (3):
                    return "DocTab";
                case (4):
                    return "6x4";
                case (5):
                    return "7x3";
                case (6):
                    return "Dymo30384";
                case (7):
                    return "EnvelopeSize10";
                case (8):
                    return "Mailer7x5";
                case (9):
                    return "7X4";
                case (10):
                    return "8X3";
                case (11):
                    return "Booklet";
                case (12):
                    return "4x6c";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Codes 0 to 3 map to the four provider names; others give an empty string.
        /// </summary>
        public string GetProviderName(int value)
        {
            switch (value)
            {
                case (0):
                    return "OFF";
                case (1):
                    return "ON";
                case (2):
                    return "ENDICIA";
                case (3):
                    return "USPSONLINE";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Codes start at 1, so 0 maps to an empty string, as does anything above 8.
        /// </summary>
        public string GetPresortName(int value)
        {
            switch (value)
            {
                case (1):
                    return "BMC";
                case (2):
                    return "FiveDigit";
                case (3):
                    return "MixedBMC";
                case (4):
                    return "Nonpresorted";
                case (5):
                    return "Presorted";
                case (6):
                    return "SCF";
                case (7):
                    return "SinglePiece";
                case (8):
                    return "ThreeDigit";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Codes 1 to 5 map to names; 0 and others give an empty string.
        /// </summary>
        public string GetDestinationCodeName(int value)
        {
            switch (value)
            {
                case (1):
                    return "DBMC";
                case (2):
                    return "DDU";
                case (3):
                    return "DSCF";
                case (4):
                    return "OBMC";
                case (5):
                    return "Other";
                default:
                    return "";
            }
        }

        // a request document written to a file (the DAZzle file Endicia's desktop client reads)
        public void SaveFile(string fileName, XmlRequestWriter text) { SaveFile(fileName, new TextBuffer(text.q())); }

        /// <summary>
        /// Returns quietly for an empty file name or null data. Failures are collected rather than
        /// thrown at once, so the file is closed before the error leaves. Error 3 means creation
        /// failed, 4 that an existing file could not be opened, and 6 that writing failed. The
        /// collected error is rethrown wrapped in a new EngineException.
        /// </summary>
        public void SaveFile(string fileName, TextBuffer data)
        {
	        if (fileName.Length == 0 || data == null)
		        return;

	        ByteSource writer = null;
	        EngineException error = null;
	        // Existence is checked once; the result decides between error 8 here and error 4 or 3
	        // when opening fails.
	        bool exists = (new FileContent(fileName)).d();
	        if (!Overwrite && exists)
	        {
		        throw new EngineException(8, "File \"" + fileName + "\" exists and Overwrite is set to false.");
	        }

	        // open file for writing
	        try
	        {
		        // The Overwrite check above must come first, because this open replaces an
		        // existing file.
		        writer = new FileWriter(fileName); //opens file for writing (overwrites)
	        }
	        catch (System.IO.IOException)
	        {
		        if (exists)
			        error = new EngineException(4, "Cannot open file \"" + fileName + "\".");
		        else
			        error = new EngineException(3, "Cannot create file \"" + fileName + "\".");
	        }

	        // then write the bytes to the file
	        if (error == null)
	        {
		        try
		        {
			        // Reached only when opening succeeded, so writer is set here.
			        writer.w(data.GetBytes());
		        }
		        catch (System.IO.IOException)
		        {
			        error = new EngineException(6, "Cannot write to file \"" + fileName + "\".");
		        }
	        }

	        // close the file
	        if (writer != null)
	        {
		        try
		        {
			        // Close is attempted whenever the file was opened, even after a failed write,
			        // and a failure to close is dropped.
			        writer.n();
		        }
		        catch (System.IO.IOException)
		        {}
	        }
	        writer = null;

	        // throw the error if one occured
	        if (error != null)
		        throw new EngineException(error);
        }


    /// <summary>
    /// Matches the property name with ctl.A. For a matched name, a true ctl.y() returns the current
    /// value as text. Otherwise the new value is stored: ctl.d() feeds text fields, ctl.I() bool
    /// fields and ctl.K() int fields. The method then returns an empty string. Names not listed go
    /// to the base class.
    /// </summary>
    protected internal override string ProcessRequest(FieldReader ctl)
        {
            if (ctl.A("ImageParameters"))
            {
            if (ctl.y())
            {
                return HasFlagBnd();
            }
            SetImageParameters(ctl.d());
            }
            else
            if (ctl.A("Overwrite"))
            {
            if (ctl.y())
            {
                // Booleans come back as True or False here, but CommercialPrice below returns
                // lower-case true or false.
                return (Overwrite ? "True" : "False");
            }
            Overwrite = ctl.I();
            }
            else
            if (ctl.A("SenderUrbanization"))
            {
            if (ctl.y())
            {
                return HasFlagMu();
            }
            // SenderUrbanization is stored through GetTotalOunces.
            GetTotalOunces(ctl.d());
            }
            else
            if (ctl.A("PostageBalance"))
            {
            // Read-only: when ctl.y() is false nothing is stored and the empty string at the end
            // is returned.
            if (ctl.y())
            {
                return PostageBalance.q();
            }
            }
            else
            if (ctl.A("LabelSize"))
            {
            if (ctl.y())
            {
                // Numbers come back as decimal text, e.g. LabelSize 3 gives "3"; written values
                // are not range-checked.
                return "" + LabelSize;
            }
            LabelSize = ctl.K();
            }
            else
            if (ctl.A("LabelImageResolution"))
            {
            if (ctl.y())
            {
                return "" + ImageResolution;
            }
            ImageResolution = ctl.K();
            }
            else
            if (ctl.A("LabelImageRotation"))
            {
            if (ctl.y())
            {
                return "" + ImageRotation;
            }
            ImageRotation = ctl.K();
            }
            else
            if (ctl.A("IncludePostage"))
            {
            if (ctl.y())
            {
                return (IncludePostage ? "True" : "False");
            }
            IncludePostage = ctl.I();
            }
            else
            if (ctl.A("UseStealth"))
            {
            if (ctl.y())
            {
                return (UseStealth ? "True" : "False");
            }
            UseStealth = ctl.I();
            }
            else
            if (ctl.A("EndiciaInsuranceType"))
            {
            if (ctl.y())
            {
                // This key reads and writes the inherited RetryCount field.
                return "" + RetryCount;
            }
            RetryCount = ctl.K();
            }
            else
            if (ctl.A("SortType"))
            {
            if (ctl.y())
            {
                return "" + SortType;
            }
            SortType = ctl.K();
            }
            else
            if (ctl.A("EntryFacility"))
            {
            if (ctl.y())
            {
                return "" + EntryFacility;
            }
            EntryFacility = ctl.K();
            }
            else
            if (ctl.A("RubberStamp1"))
            {
            if (ctl.y())
            {
                return RubberStamp1.q();
            }
            RubberStamp1.SetText(ctl.d());
            }
            else
            if (ctl.A("RubberStamp2"))
            {
            if (ctl.y())
            {
                return RubberStamp2.q();
            }
            RubberStamp2.SetText(ctl.d());
            }
            else
            if (ctl.A("RubberStamp3"))
            {
            if (ctl.y())
            {
                return RubberStamp3.q();
            }
            RubberStamp3.SetText(ctl.d());
            }
            else
            if (ctl.A("CommercialPrice"))
            {
            if (ctl.y())
            {
                return (CommercialPrice ? "true" : "false");
            }
            CommercialPrice = ctl.I();
            }
            else
            return base.ProcessRequest(ctl);

            // Reached after any stored value and after a write to a read-only key such as
            // PostageBalance.
            return "";
        }

    }
}
