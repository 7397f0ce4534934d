/*
 * Sends one of three address requests as XML text and turns the reply into an address record.
 * HasFlagAud is the public trigger. It picks ValidateAddress, LookupZipCode or LookupCityState
 * depending on which address fields are filled. Each of these builds its request in an
 * XmlRequestWriter and hands it to SendXmlRequest under a different call name. The base-class
 * override OnCompleted reads the reply from RequestXml and replaces the contents of results, which
 * GetSettings exposes. All three builders read the shared address and firm name, and ResetState
 * blanks them.
 */
using System;

namespace MimeCore
{
    internal sealed class AddressValidator2 : PostageApiClient
    {
        /// <summary>
        /// Address fields read by all three request builders; SetAddress replaces the whole object.
        /// </summary>
        private AddressData address = new AddressData();
        /// <summary>
        /// Records parsed from a reply; OnCompleted clears the list before adding the single record
        /// it builds.
        /// </summary>
        private ObjectList results = new ObjectList();
        /// <summary>
        /// Sent as FirmName in the verify and ZIP lookup requests but not in the city/state lookup;
        /// GetResponseText reads it back.
        /// </summary>
        private TextBuffer firmName = new TextBuffer();

        /// <summary>
        /// ResetState runs here so the fields start blank; an EngineException from it is dropped,
        /// so construction does not fail on it.
        /// </summary>
        public AddressValidator2(object host, object parent) : base(host, parent)
        {
            try
            {
                ResetState();
            }
            catch (EngineException)
            {}
        }


        public ObjectList GetSettings()
        {
            return results;
        }


        public AddressData GetCertify()
        {
            return address;
        }


        public void SetAddress(AddressData value)
        {
            address = value;
        }


        public string GetResponseText()
        {
            return firmName.q();
        }


        public string GetRequestText()
        {
            // With an empty prefix the path is /[1]/ReturnText from the parse root, unlike
            // OnCompleted, which puts the root element path in front of each field.
            return GetXmlText("", "/[1]/ReturnText");
        }


        public void SetFirmName(string value)
        {
            firmName.SetText(value);
        }


        private void ValidateAddress()
        {
	        //If testMode, set up canned address
	        if (TestMode)
	        {
		        // In test mode the endpoint in Settings is switched to the test service and four
		        // address fields are overwritten with canned values, replacing what the caller
		        // set.
		        Settings.Fv("http://testing.shippingapis.com/ShippingAPITest.dll");
		        address.FC("6406 Ivy Lane");
		        address.FO("");
		        address.Fr("Greenbelt");
		        address.Fv("MD");
	        }

            XmlRequestWriter request = new XmlRequestWriter();

            // Settings.FC() is written as the USERID attribute and Settings.FF() as PASSWORD on
            // the root element.
            request.n("<AddressValidateRequest USERID=\"");
            request.n(Settings.FC());
            request.n("\" PASSWORD=\"");
            request.n(Settings.FF());
            request.n("\">" + "\r" + "\n");

            // "" + 0 + "" yields the text 0, so the single address always carries ID="0".
            request.n("<Address ID=\"" + "" + 0 + "" + "\">" + "\r" + "\n");
            // Elements appear in the request in the order of these K calls, each given its name,
            // value and true.
            request.K("FirmName", firmName.q(), true);
            request.K("Address1", address.LZ(), true);
            request.K("Address2", address.Lw(), true);
            request.K("City", address.FM(), true);
            request.K("State", address.FL(), true);
            request.K("Zip5", address.Fx(), true);
            request.K("Zip4", address.FC(), true);
            request.n("</Address>" + "\r" + "\n");

            request.n("</" + "AddressValidateRequest" + ">");

            // Verify is the call name; the reply is parsed later in OnCompleted.
            SendXmlRequest(request.q(), "Verify");
        }


        /// <summary>
        /// Same request shape as ValidateAddress minus the Zip5 and Zip4 elements, sent as
        /// ZipCodeLookup.
        /// </summary>
        private void LookupZipCode()
        {
        //If testMode, set up canned address
	        if (TestMode)
	        {
                Settings.Fv("http://testing.shippingapis.com/ShippingAPITest.dll");
                address.FC("6406 Ivy Lane");
                address.FO("");
                address.Fr("Greenbelt");
                address.Fv("MD");
	        }

            XmlRequestWriter request = new XmlRequestWriter();

            request.n("<ZipCodeLookupRequest USERID=\"");
            request.n(Settings.FC());
            request.n("\" PASSWORD=\"");
            request.n(Settings.FF());
            request.n("\">" + "\r" + "\n");

            request.n("<Address ID=\"" + "" + 0 + "" + "\">" + "\r" + "\n");
            request.K("FirmName", firmName.q(), true);
            request.K("Address1", address.LZ(), true);
            request.K("Address2", address.Lw(), true);
            request.K("City", address.FM(), true);
            request.K("State", address.FL(), true);
            request.n("</Address>" + "\r" + "\n");

            request.n("</" + "ZipCodeLookupRequest" + ">");

            SendXmlRequest(request.q(), "ZipCodeLookup");
        }


        private void LookupCityState(string zipCode)
        {
            // The argument is stored through address.Fy first; test mode then overwrites it with a
            // canned value.
            address.Fy(zipCode);
        //If testMode, set up canned city state lookup
	        if (TestMode)
	        {
		        Settings.Fv("http://testing.shippingapis.com/ShippingAPITest.dll");
		        address.Fy("90210");
	        }

            XmlRequestWriter request = new XmlRequestWriter();

            request.n("<CityStateLookupRequest USERID=\"");
            request.n(Settings.FC());
            request.n("\" PASSWORD=\"");
            request.n(Settings.FF());
            request.n("\">" + "\r" + "\n");

            request.n("<ZipCode ID=\"" + "" + 0 + "" + "\">" + "\r" + "\n");
            // Zip5 is taken from address.Fx(), not straight from the zipCode argument.
            request.K("Zip5", address.Fx(), true);
            request.n("</ZipCode>" + "\r" + "\n");

            request.n("</" + "CityStateLookupRequest" + ">");

            SendXmlRequest(request.q(), "CityStateLookup");
        }


        /// <summary>
        /// A non-empty address.Lw(), sent as Address2, selects full validation. Otherwise an empty
        /// address.FF() selects the ZIP lookup, and a non-empty FF() is passed as the argument of
        /// the city/state lookup.
        /// </summary>
        public void HasFlagAud()
        {
	        if (address.Lw().Length > 0)
	        {
	            ValidateAddress();
	        }
           else if (address.FF().Length == 0)
            {
                LookupZipCode();
            }
            else
            {
                LookupCityState(address.FF());
            }
        }
        /// <summary>
        /// Blanks five address fields and the firm name on the held objects before the base reset.
        /// </summary>
        public override void ResetState()
        {
        address.FC("");
	        address.FO("");
	        address.Fr("");
	        address.Fv("");
            address.Fy("");
	        SetFirmName("");
            base.ResetState();
        }


        public override void OnCompleted()
        {
            RequestBuilder xXPath = new RequestBuilder();

	        // Cleared first, so a reply that fails the error check leaves results empty rather
	        // than holding the previous record.
	        results.Clear();

            //Set parse path to root
            RequestXml.LT("/");

            // Create the full path to the first Error element
            //  depending on which response type we're dealing with
            xXPath.A("/");
            // xXPath becomes "/" followed by RequestXml.Lr(); every field path below is relative
            // to it, e.g. that prefix plus "/[1]/City".
            xXPath.A(RequestXml.Lr());
            RequestBuilder xError = new RequestBuilder();
            // The error path is built in its own builder so xXPath stays unchanged for the field
            // reads.
            xError.A(xXPath.K());
            xError.A("/[1]/Error");

            //See if there's an error
            ThrowOnErrorAt(xError.K());

            //Parse valid address fields
            AddressRecord record = new AddressRecord();
            // Reply fields are copied as follows: FirmName to SetCounty, Address2 to SetLine1,
            // Address1 to SetLine2, City to SetCity and State to SetNotes.
            record.SetCounty(GetXmlText(xXPath.K(), "/[1]/FirmName"));
            record.SetLine1(GetXmlText(xXPath.K(), "/[1]/Address2"));
            record.SetLine2(GetXmlText(xXPath.K(), "/[1]/Address1"));
            record.SetCity(GetXmlText(xXPath.K(), "/[1]/City"));
            record.SetNotes(GetXmlText(xXPath.K(), "/[1]/State"));

            TextBuffer zip = new TextBuffer();
            // The ZIP joins Zip5 and Zip4 with a hyphen only when Zip4 is non-empty: Zip5 12345
            // with Zip4 6789 gives 12345-6789, while an empty Zip4 gives 12345.
            zip.SetText(GetXmlText(xXPath.K(), "/[1]/Zip5"));
            String ZipCode = GetXmlText(xXPath.K(), "/[1]/Zip4");
            if (ZipCode.Length > 0)
            {
                zip.Append("-");
                zip.Append(ZipCode);
            }
            record.SetCode(zip.q());

            // Exactly one record is added per parsed reply.
            results.Add(record);
        }
    }
}
