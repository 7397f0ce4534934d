/*
 * Builds an address-validation request from an AddressData value, sends it, and turns the returned
 * candidates into AddressRecord entries. Each step picks one of three layouts: SOAP (UseSoap), XML
 * where Lv of the first address line is nonzero, and XML where it is zero. GetRawPayload runs the
 * whole exchange in order: write the request, process it, parse errors, copy matching elements
 * into matchList, then call BuildMatches. BuildMatches and the label getters read fields under the
 * root path from GetCredentials, so they need the response from a prior exchange. Resolve exposes
 * RequestType and each match's XML fragment by name.
 */
namespace MimeCore
{
    internal sealed class AddressValidator : UpsRequest
    {
        /// <summary>
        /// Chooses the RequestOption value sent in the request; Reset sets it back to 0.
        /// </summary>
        private int requestType;
        internal IAddressErrorNotifier context;
        /// <summary>
        /// Maps requestType to the RequestOption text: 1 gives "2", 2 gives "3", and 0 or any other
        /// value gives "1".
        /// </summary>
        private static string GetRequestOption(int requestType)
        {
            switch (requestType)
            {
                case 1:
                    return "2";
                case 2:
                    return "3";
                default:
                    return "1";
            }
        }
        /// <summary>
        /// An owner that implements IAddressErrorNotifier is kept as context; an EngineException
        /// thrown by Reset is swallowed, so construction does not fail on it.
        /// </summary>
        public AddressValidator(object owner, object state) : base(owner, state)
        {
            if (owner is IAddressErrorNotifier) context = (IAddressErrorNotifier)owner;
            try
            {
                this.Reset();
            }
            catch (EngineException)
            {
            }
        }
        /// <summary>
        /// Holds the ListOfMatches XML that CollectMatches builds or SetRequestText stores.
        /// </summary>
        private TextBuffer matchList = new TextBuffer();
        private AddressData address = new AddressData();
        /// <summary>
        /// AddressRecord entries from BuildMatches, cleared on each rebuild.
        /// </summary>
        private ObjectList matches = new ObjectList();
        private HttpSession session = new HttpSession(null, new object());
        public ObjectList GetPackages()
        {
            return matches;
        }
        public int GetBillToAddress()
        {
            return this.requestType;
        }
        public AddressData GetShipFromAddress()
        {
            return address;
        }
        public void SetRequest(AddressData value)
        {
            address = value;
        }
        public string GetShipToAddress()
        {
            return matchList.q();
        }
        /// <summary>
        /// Stores the text and rebuilds matches only when the text is non-null and Lv gives a
        /// positive value for it; null or non-positive text is stored without a rebuild.
        /// </summary>
        public void SetRequestText(string text)
        {
            matchList.SetText(text);
            if (!(text == null || ((LicenseChecker)this).Lv(text) <= 0))
            {
                this.BuildMatches();
            }
        }
        /// <summary>
        /// Root path of the response for the current layout; every later lookup is built on it.
        /// </summary>
        public string GetCredentials()
        {
            if (UseSoap)
            {
                return "/Envelope/Body/XAVResponse/";
            }
            else
            {
                return "/AddressValidationResponse/";
            }
        }
        /// <summary>
        /// Its result is the candidate count in BuildMatches. The element name follows the layout:
        /// Candidate for SOAP, AddressKeyFormat when Lv of the first address line is positive,
        /// AddressValidationResult otherwise.
        /// </summary>
        public int IsCertified()
        {
            if (UseSoap)
            {
                return this.MM(this.GetCredentials(), "Candidate");
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                return this.MM(this.GetCredentials(), "AddressKeyFormat");
            }
            else
            {
                return this.MM(this.GetCredentials(), "AddressValidationResult");
            }
        }
        /// <summary>
        /// The three indicator checks come first and ignore index, so any indicator present gives
        /// the same text for every candidate. Valid is checked before ambiguous, and ambiguous
        /// before no-candidates. Only when none is found is the candidate's own Quality value read.
        /// </summary>
        public string GetContainerLabel(int index)
        {
            if (TraceLog.LK("ValidAddressIndicator/")) return "Valid Street Address";
            if (TraceLog.LK("AmbiguousAddressIndicator/")) return "Ambiguous Street Address";
            if (TraceLog.LK("NoCandidatesIndicator/")) return "No Matches Found";
            return this.GetMatchValue("/Quality", index);
        }
        /// <summary>
        /// City of a candidate: PoliticalDivision2 in the key-format layouts, City under Address in
        /// the other XML layout.
        /// </summary>
        public string GetPackageLabel(int index)
        {
            if (UseSoap)
            {
                return this.GetMatchValue("/AddressKeyFormat/PoliticalDivision2", index);
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                return this.GetMatchValue("/PoliticalDivision2", index);
            }
            else
            {
                return this.GetMatchValue("/Address/City", index);
            }
        }
        /// <summary>
        /// State or province of a candidate, read from PoliticalDivision1 or StateProvinceCode
        /// depending on the layout.
        /// </summary>
        public string GetCountryLabel(int index)
        {
            if (UseSoap)
            {
                return this.GetMatchValue("/AddressKeyFormat/PoliticalDivision1", index);
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                return this.GetMatchValue("/PoliticalDivision1", index);
            }
            else
            {
                return this.GetMatchValue("/Address/StateProvinceCode", index);
            }
        }
        /// <summary>
        /// First postcode part: primary low in the key-format layouts, low end of the range in the
        /// other XML layout.
        /// </summary>
        public string GetRegionLabel(int index)
        {
            if (UseSoap)
            {
                return this.GetMatchValue("/AddressKeyFormat/PostcodePrimaryLow", index);
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                return this.GetMatchValue("/PostcodePrimaryLow", index);
            }
            else
            {
                return this.GetMatchValue("/PostalCodeLowEnd", index);
            }
        }
        /// <summary>
        /// Second postcode part: the extended postcode, or the high end of the range in the other
        /// XML layout.
        /// </summary>
        public string GetTypeLabel(int index)
        {
            if (UseSoap)
            {
                return this.GetMatchValue("/AddressKeyFormat/PostcodeExtendedLow", index);
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                return this.GetMatchValue("/PostcodeExtendedLow", index);
            }
            else
            {
                return this.GetMatchValue("/PostalCodeHighEnd", index);
            }
        }
        /// <summary>
        /// Rebuilds matches from the current response. A count of zero throws error 593 after the
        /// list has already been cleared, so callers see an empty list.
        /// </summary>
        public void BuildMatches()
        {
            matches.Clear();
            int count = this.IsCertified();
            if (count == 0) throw new EngineException(593, "Address Not Validated. The Address Matching System was not able to match this address from any other one in the database.");
            for (int i = 0; i < count; i++)
            {
                AddressRecord record = new AddressRecord();
                TextBuffer postcode = new TextBuffer();
                TextBuffer match = new TextBuffer();
                record.SetCountry(this.GetContainerLabel(i));
                record.SetReference(this.GetMatchValue("/AddressClassification/Description", i));
                // Each SOAP path has an extra AddressKeyFormat step, because SOAP candidates nest
                // their address one level deeper.
                record.SetCounty(this.GetMatchValue(UseSoap ? "/AddressKeyFormat/ConsigneeName" : "/ConsigneeName", i));
                record.SetLine1(this.GetMatchValue(UseSoap ? "/AddressKeyFormat/AddressLine[1]" : "/AddressLine[1]", i));
                record.SetLine2(this.GetMatchValue(UseSoap ? "/AddressKeyFormat/AddressLine[2]" : "/AddressLine[2]", i));
                record.SetCity(this.GetPackageLabel(i));
                record.SetNotes(this.GetCountryLabel(i));
                // The joined postcode uses " - " only in the XML layout where Lv is zero. Postal
                // ends 10001 and 10099 give "10001 - 10099". Key-format parts 10001 and 1234 give
                // "10001-1234".
                postcode.SetText(this.GetRegionLabel(i));
                if (!UseSoap && ((LicenseChecker)this).Lv(address.Lw()) == 0)
                {
                    postcode.Append(" - ");
                }
                else
                {
                    postcode.Append("-");
                }
                postcode.Append(this.GetTypeLabel(i));
                record.SetCode(postcode.q());
                record.SetPostcode(this.GetMatchValue("/CountryCode", i));
                // Wraps the candidate's XML in an index-tagged element, e.g.
                // "<Match#0>…</Match#0>" for the first candidate. Indices here are zero-based
                // while element positions passed to T are one-based (i + 1).
                match.SetText("<Match#");
                match.AppendNumber(i);
                match.Append(">");
                if (UseSoap)
                {
                    int candidate = this.T(this.GetCredentials(), "Candidate", i + 1);
                    this.I(this.GetCredentials(), match, candidate, this.d(this.GetCredentials(), candidate, "AddressKeyFormat", 1));
                }
                else if (((LicenseChecker)this).Lv(address.Lw()) == 0)
                {
                    this.j(this.GetCredentials(), match, this.T(this.GetCredentials(), "AddressValidationResult", i + 1));
                }
                else
                {
                    this.j(this.GetCredentials(), match, this.T(this.GetCredentials(), "AddressKeyFormat", i + 1));
                }
                match.Append("</Match#");
                match.AppendNumber(i);
                match.Append(">");
                record.SetLabel(match.q());
                matches.Add(record);
            }
        }
        /// <summary>
        /// Local state is cleared before base.Reset runs.
        /// </summary>
        public override void Reset()
        {
            this.requestType = 0;
            address.Fq();
            matchList.Clear();
            base.Reset();
        }
        /// <summary>
        /// Runs one full request/response cycle and then rebuilds matches.
        /// </summary>
        public void GetRawPayload()
        {
            XmlRequestWriter request = new XmlRequestWriter();
            // Only the non-SOAP street-level layout rewrites the endpoint, turning the AV path of
            // either known endpoint into its XAV path. Other cookie paths are left as they are.
            if (!UseSoap && ((LicenseChecker)this).Lv(address.Lw()) > 0)
            {
                if (this.I(base.Credentials.GetCookiePath(), "https://wwwcie.ups.com/ups.app/xml/AV") == 0) base.Credentials.SetCookiePath("https://wwwcie.ups.com/ups.app/xml/XAV");
                else if (this.I(base.Credentials.GetCookiePath(), "https://onlinetools.ups.com/ups.app/xml/AV") == 0) base.Credentials.SetCookiePath("https://onlinetools.ups.com/ups.app/xml/XAV");
            }
            this.WriteRequestHeader(request, UseSoap ? "XAVRequest" : "AddressValidationRequest", "http://www.ups.com/XMLSchema/XOLTWS/xav/v1.0");
            // The key-format request body is written when Lv is nonzero or SOAP is on; the simple
            // body with city, state and postal code is written otherwise.
            if (((LicenseChecker)this).Lv(address.Lw()) != 0 || UseSoap)
            {
                request.n(UseSoap ? "" : "<RequestAction>XAV</RequestAction>\r\n");
                request.Ev("RequestOption", AddressValidator.GetRequestOption(this.GetBillToAddress()));
                request.n("</Request>\r\n");
                // Asks for at most 50 candidates.
                request.n("<MaximumListSize>50</MaximumListSize>\r\n");
                request.n("<AddressKeyFormat>\r\n");
                request.Ev("AddressLine", address.Lw());
                request.Ev("AddressLine", address.LZ());
                request.Ev("PoliticalDivision2", address.FM());
                request.Ev("PoliticalDivision1", address.FL());
                request.Ev("PostcodePrimaryLow", address.Fx());
                request.Ev("PostcodeExtendedLow", address.FC());
                request.Ev("CountryCode", address.FE());
                request.n("</AddressKeyFormat>\r\n");
            }
            else
            {
                request.n("<RequestAction>AV</RequestAction>\r\n");
                request.n("</Request>\r\n");
                request.n("<Address>\r\n");
                request.Ev("City", address.FM());
                request.Ev("StateProvinceCode", address.FL());
                request.Ev("PostalCode", address.FF());
                request.n("</Address>\r\n");
            }
            this.WriteRequestFooter(request, UseSoap ? "XAVRequest" : "AddressValidationRequest");
            // ProcessRequest must come before ParseErrors and CollectMatches, since both read
            // paths of the response.
            this.ProcessRequest(request.q());
            this.ParseErrors(UseSoap ? "/Envelope/Body/Fault/detail/Errors/" : "/AddressValidationResponse/Response/");
            if (UseSoap)
            {
                this.CollectMatches(this.GetCredentials(), "Candidate");
            }
            else if (((LicenseChecker)this).Lv(address.Lw()) == 0)
            {
                this.CollectMatches(this.GetCredentials(), "AddressValidationResult");
            }
            else
            {
                this.CollectMatches(this.GetCredentials(), "AddressKeyFormat");
            }
            this.BuildMatches();
        }
        /// <summary>
        /// Reads path under one candidate. The zero-based index becomes a one-based position for T,
        /// and T's result less one is passed to S.
        /// </summary>
        private string GetMatchValue(string path, int index)
        {
            if (((LicenseChecker)this).Lv(address.Lw()) != 0)
            {
                if (UseSoap)
                {
                    return this.S(this.GetCredentials(), this.T(this.GetCredentials(), "Candidate", index + 1) - 1, path);
                }
                else
                {
                    return this.S(this.GetCredentials(), this.T(this.GetCredentials(), "AddressKeyFormat", index + 1) - 1, path);
                }
            }
            else
            {
                return this.S(this.GetCredentials(), this.T(this.GetCredentials(), "AddressValidationResult", index + 1) - 1, path);
            }
        }
        /// <summary>
        /// Restarts matchList with the opening tag and walks each child of root by one-based
        /// position. Each child whose name equals elementName is copied into the list; for any
        /// other child, LT("..") is called.
        /// </summary>
        private void CollectMatches(string root, string elementName)
        {
            matchList.SetText("<ListOfMatches>");
            TraceLog.LT(root);
            int count = TraceLog.LH();
            TextBuffer content = new TextBuffer();
            TextBuffer step = new TextBuffer();
            for (int i = 1; i <= count; i++)
            {
                content.SetText("");
                step.SetText("[");
                step.AppendNumber(i);
                step.Append("]");
                TraceLog.LT(step.q());
                if (this.I(TraceLog.Lq(), elementName) == 0)
                {
                    if (UseSoap)
                    {
                        // SOAP candidates copy only their nested AddressKeyFormat.
                        step.Append("/AddressKeyFormat");
                    }
                    this.MF(this.GetCredentials() + step.q(), content);
                    matchList.Append(content.q());
                }
                else TraceLog.LT("..");
            }
            matchList.Append("</ListOfMatches>");
        }
        /// <summary>
        /// RequestType is read or set as a number. MatchAggregate only returns the label (match
        /// XML) of the record at field.v(); a set on it is ignored. Any other name goes to the base
        /// class.
        /// </summary>
        protected internal override string Resolve(FieldReader field)
        {
            if (field.A("RequestType"))
            {
                if (field.y())
                {
                    return "" + this.requestType;
                }
                // Stores field.K() when field.y() is false, and then falls through to return an
                // empty string.
                this.requestType = field.K();
            }
            else if (field.A("MatchAggregate"))
            {
                if (field.y())
                {
                    return ((AddressRecord)matches.Z(field.v())).GetLabel();
                }
            }
            else
            {
                return base.Resolve(field);
            }
            return "";
        }
    }
}
