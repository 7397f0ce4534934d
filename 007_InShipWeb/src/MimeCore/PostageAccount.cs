/*
 * Builds account requests as XML text for a pass-phrase change, a recredit, a refund and an
 * account status query. Each goes through SendFormRequest, and the balances and account details
 * read from the replies are kept in text buffers. The pass-phrase, recredit and status requests
 * share one pattern: a RequesterID from Settings or RequesterId, a fresh RequestID from
 * GenerateRequestId, and a CertifiedIntermediary block with the account ID and pass phrase.
 * Request IDs come from a Random seeded by a class-wide counter that NextSequence advances under a
 * lock. Errors and refund messages reach the host only when it implements IPaymentErrorNotifier.
 */
using System;

namespace MimeCore
{
    internal sealed class PostageAccount : PostageApiClient
    {
        /// <summary>
        /// Set only when the host implements IPaymentErrorNotifier; while it is null, ReportError
        /// and GetCountryName do nothing.
        /// </summary>
        internal IPaymentErrorNotifier Listener;
        private TextBuffer postageBalance = new TextBuffer();
        private TextBuffer ascendingBalance = new TextBuffer();
        private TextBuffer serialNumber = new TextBuffer();
        private TextBuffer accountStatus = new TextBuffer();
        private TextBuffer deviceId = new TextBuffer();

        public PostageAccount(object host, object parent) : base(host, parent)
        {
        if (host is IPaymentErrorNotifier)
        {
            Listener = (IPaymentErrorNotifier)(host);
        }

            // Reset failures are dropped so construction does not fail on them.
            try
            {
                ResetState();
            }
            catch (EngineException)
            {}
        }


        /// <summary>
        /// Gives SequenceNumber its starting value from Clock.H() when the class is first
        /// initialized.
        /// </summary>
        internal static long GetSettings()
        {

              return Clock.H();
        }

 

        /// <summary>
        /// Increments and returns the counter under sequenceLock, so concurrent callers get
        /// distinct values; the first call returns the starting value plus one.
        /// </summary>
        private static long NextSequence()
        {

              lock (sequenceLock)
                {

                return (SequenceNumber = SequenceNumber + 1);

            }

        }


        /// <summary>
        /// Postage balance text from the latest recredit or status reply; empty after ResetState.
        /// </summary>
        public string GetResponseText()
        {
            return postageBalance.q();
        }


        public void ChangePassPhrase(string newPassPhrase)
        {
            XmlRequestWriter request = new XmlRequestWriter();

            // Every request in this class passes EscapeXml to request.xd before any element is
            // written.
            request.xd(EscapeXml);

            TextBuffer requestId = new TextBuffer();
            if (Settings.FC().Length != 0)
            {
                requestId.SetText(Settings.FC());
            }
            else
            {
                requestId.SetText(RequesterId.q());
            }
            // GenerateRequestId fills requestId with a fresh 36-character ID, sent below as
            // RequestID.
            GenerateRequestId(requestId);

            request.A("<ChangePassPhraseRequest>" + "\r" + "\n");
            // A non-empty Settings.FC() is sent as RequesterID through Ev; otherwise the
            // RequesterId buffer is sent through Ey.
            if (Settings.FC().Length != 0)
            {
                request.Ev("RequesterID", Settings.FC());
            }
            else
            {
                request.Ey("RequesterID", RequesterId);
            }

            request.Ey("RequestID", requestId);

            // The account ID comes from Settings.FL() and the pass phrase from Settings.FF().
            request.n("<CertifiedIntermediary>" + "\r" + "\n");
            request.Ev("AccountID", Settings.FL());
            request.Ev("PassPhrase", Settings.FF());
            request.n("</CertifiedIntermediary>" + "\r" + "\n");

            request.Ev("NewPassPhrase", newPassPhrase);

            request.n("</ChangePassPhraseRequest>" + "\r" + "\n");

            // The last two arguments are the reply paths /Status and /ErrorMessage, shared by the
            // pass-phrase, recredit and status calls.
            SendFormRequest("changePassPhraseRequestXML", request.q(), "ChangePassPhraseXML", false,
                "/Status", "/ErrorMessage");
        }


        public void RecreditAccount(string amount)
        {
            XmlRequestWriter request = new XmlRequestWriter();

            request.xd(EscapeXml);

            TextBuffer requestId = new TextBuffer();
            if (Settings.FC().Length != 0)
            {
                requestId.SetText(Settings.FC());
            }
            else
            {
                requestId.SetText(RequesterId.q());
            }
            GenerateRequestId(requestId);

            request.A("<RecreditRequest>" + "\r" + "\n");
            if (Settings.FC().Length != 0)
            {
                request.Ev("RequesterID", Settings.FC());
            }
            else
            {
                request.Ey("RequesterID", RequesterId);
            }

            request.Ey("RequestID", requestId);

            request.n("<CertifiedIntermediary>" + "\r" + "\n");
            request.Ev("AccountID", Settings.FL());
            request.Ev("PassPhrase", Settings.FF());
            request.n("</CertifiedIntermediary>" + "\r" + "\n");

            request.Ev("RecreditAmount", amount);

            request.n("</RecreditRequest>" + "\r" + "\n");

            SendFormRequest("recreditRequestXML", request.q(), "BuyPostageXML", false,
                "/Status", "/ErrorMessage");

            // Balances are read only after SendFormRequest returns. A recredit updates these two
            // buffers and leaves the serial number, status and device ID as they were.
            postageBalance.SetText(GetXmlText("", "/CertifiedIntermediary/PostageBalance"));
            ascendingBalance.SetText(GetXmlText("", "/CertifiedIntermediary/AscendingBalance"));
        }


        /// <summary>
        /// Sends one refund entry and returns true when the reply marks it approved. The ID element
        /// is named by idType: for example, 1 gives CustomsID, so the reply is read at
        /// /RefundList/CustomsID/IsApproved and /RefundList/CustomsID/ErrorMsg.
        /// </summary>
        public bool RequestRefund(string pieceId, int idType)
        {
	        bool result = false;
	        //Build Req Container XML
	        XmlRequestWriter request = new XmlRequestWriter();

	        request.xd(EscapeXml);
	        request.A("<RefundRequest>" + "\r" + "\n");
	        request.Ev("AccountID", Settings.FL());
	        request.Ev("PassPhrase", Settings.FF());
	        // Test is Y in test mode and N otherwise.
	        request.Ev("Test", TestMode ? "Y" : "N");
	        request.n("<RefundList>" + "\r" + "\n");

	        //Determine our pid element name (PICNumber, CustomsID, PieceID)
	        //and add it to the request XML
	        string ElementName = GetRefundElementName(idType);
	        TextBuffer RefundNumberList = new TextBuffer();
	        TextBuffer RefundStatusList = new TextBuffer();
	        request.Ev(ElementName, pieceId);

	        request.n("</RefundList>" + "\r" + "\n");
	        request.n("</RefundRequest>" + "\r" + "\n");

	        // Unlike the other calls, this one passes true, an empty status path and /ErrorMsg.
	        SendFormRequest("XMLInput", request.q(), "RefundRequest", true, "", "/ErrorMsg");

	        RefundNumberList.SetText("/RefundList/");
	        RefundNumberList.Append(ElementName);
	        RefundNumberList.Append("/IsApproved");

	        RefundStatusList.SetText("/RefundList/");
	        RefundStatusList.Append(ElementName);
	        RefundStatusList.Append("/ErrorMsg");

	        // Approval requires K to return 0 when comparing the IsApproved text with YES; any
	        // other result takes the refusal branch.
	        if (K(GetXmlText("", RefundNumberList.q()), "YES") == 0)
	        {
		        result = true;
                // On approval the ErrorMsg text is passed on as a notification through
                // GetCountryName.
                GetCountryName(GetXmlText("", RefundStatusList.q()));
	        }
	        else
	        {
		        result = false;
                // On refusal the ErrorMsg text is reported as error 601. ReportError here only
                // notifies the listener, so the method returns false rather than throwing.
                ReportError(601, GetXmlText("", RefundStatusList.q()));
	        }
	return result;
        }


        /// <summary>
        /// Fetches the account status and refreshes all five buffers from the reply;
        /// GetResponseText and ProcessRequest expose them.
        /// </summary>
        public void GetRequestText()
        {
	        XmlRequestWriter request = new XmlRequestWriter();

	        request.xd(EscapeXml);

	        TextBuffer requestId = new TextBuffer();
	        if (Settings.FC().Length != 0)
	        {
		        requestId.SetText(Settings.FC());
	        }
	        else
	        {
		        requestId.SetText(RequesterId.q());
	        }
	        GenerateRequestId(requestId);
	
            request.A("<AccountStatusRequest>" + "\r" + "\n");
	        if (Settings.FC().Length != 0)
	        {
		        request.Ev("RequesterID", Settings.FC());
	        }
	        else
	        {
		        request.Ey("RequesterID", RequesterId);
	        }

	        request.Ey("RequestID", requestId);

	        request.n("<CertifiedIntermediary>" + "\r" + "\n");
	        request.Ev("AccountID", Settings.FL());
	        request.Ev("PassPhrase", Settings.FF());
	        request.n("</CertifiedIntermediary>" + "\r" + "\n");

	        request.n("</AccountStatusRequest>" + "\r" + "\n");

            SendFormRequest("accountStatusRequestXML", request.q(), "GetAccountStatusXML", false,
	                        "/Status", "/ErrorMessage");

	        postageBalance.SetText(GetXmlText("", "/CertifiedIntermediary/PostageBalance"));
            ascendingBalance.SetText(GetXmlText("", "/CertifiedIntermediary/AscendingBalance"));
	        serialNumber.SetText(GetXmlText("", "/CertifiedIntermediary/SerialNumber"));
	        accountStatus.SetText(GetXmlText("", "/CertifiedIntermediary/AccountStatus"));
            deviceId.SetText(GetXmlText("", "/CertifiedIntermediary/DeviceID"));
        }


        public override void ResetState()
        {

            postageBalance.Clear();
            ascendingBalance.Clear();
            serialNumber.Clear();
            accountStatus.Clear();
            deviceId.Clear();

            base.ResetState();
        }


        /// <summary>
        /// 0 gives PICNumber, 1 CustomsID and 2 PieceID; any other value falls back to PICNumber.
        /// </summary>
        private string GetRefundElementName(int idType)
        {
	        switch (idType)
	        {
                case (0):
                    return "PICNumber";
                case (1):
                    return "CustomsID";
                case (2):
                    return "PieceID";
                default:
                    return "PICNumber";
	        }
        }


        /// <summary>
        /// Writes byte groups of 4, 2, 2, 2 and 2 plus 4 as hex with hyphens between them, giving
        /// the 8-4-4-4-12 layout of 36 characters. Each call seeds a new Random with the next
        /// sequence value; the cast to int keeps the low 32 bits unless overflow checking is on.
        /// The return value is always 0.
        /// </summary>
        public int GenerateRequestId(TextBuffer id)
        {
	        int result = 0;

	        id.Clear();

	        System.Random random = new System.Random((int) NextSequence());

	        AppendHex(id, random.Next(2147483647), 4);
	        id.AppendChar('-');
	        // Next(32767) yields 0 to 32766, so the second hex pair written for each 2-byte group
	        // is at most 7f.
	        AppendHex(id, random.Next(32767), 2);
	        id.AppendChar('-');
	        AppendHex(id, random.Next(32767), 2);
	        id.AppendChar('-');
	        AppendHex(id, random.Next(32767), 2);
	        id.AppendChar('-');
	        AppendHex(id, random.Next(32767), 2);
	        AppendHex(id, random.Next(2147483647), 4);

   	        return result;
        }


        /// <summary>
        /// Writes the low count bytes of value, least significant byte first, each as two
        /// lower-case hex digits with the high nibble first. For example, 0x1234 with count 2 gives
        /// 3412. Masking with 15 keeps indexes in range even for negative values, and the return is
        /// always 0.
        /// </summary>
        public static int AppendHex(TextBuffer buffer, int value, int count)
        {
	        for (int i=0;i<count;i++, value >>= 8)
	        {
		        buffer.AppendChar(HexDigits[(value >> 4) & 15]);
		        buffer.AppendChar(HexDigits[value & 15]);
	        }

	        return 0;
        }


        /// <summary>
        /// Only forwards to the listener; with no listener the error is dropped and nothing is
        /// thrown.
        /// </summary>
        public override void ReportError(int code, string description)
        {
            if (Listener != null)

            Listener.FireError(code, description);
        }


        /// <summary>
        /// Forwards the message only when mt is null and a listener exists.
        /// </summary>
        public void GetCountryName(string message)
        {
            if (mt == null && Listener != null )

            Listener.FireNotification(message);
        }


        /// <summary>
        /// DeviceID, AccountStatus, SerialNumber and AscendingBalance can only be read. A write to
        /// one of them changes nothing and returns an empty string, and other names go to the base
        /// class.
        /// </summary>
        protected internal override string ProcessRequest(FieldReader ctl)
        {
            if (ctl.A("DeviceID"))
            {
            if (ctl.y())
            {
                return deviceId.q();
            }
            }
            else
            if (ctl.A("AccountStatus"))
            {
            if (ctl.y())
            {
                return accountStatus.q();
            }
            }
            else
            if (ctl.A("SerialNumber"))
            {
            if (ctl.y())
            {
                return serialNumber.q();
            }
            }
            else
            if (ctl.A("AscendingBalance"))
            {
            if (ctl.y())
            {
                return ascendingBalance.q();
            }
            }
            else
            return base.ProcessRequest(ctl);

            return "";
        }


        /// <summary>
        /// Guards SequenceNumber inside NextSequence.
        /// </summary>
        private static object sequenceLock = new object();
        /// <summary>
        /// Set once at class initialization through GetSettings; NextSequence advances it under
        /// sequenceLock.
        /// </summary>
        public static long SequenceNumber = GetSettings();
        /// <summary>
        /// Lower-case hex digits indexed by nibble value, used by AppendHex.
        /// </summary>
        private static char[] HexDigits = new char[] {
                        '0',
                        '1',
                        '2',
                        '3',
                        '4',
                        '5',
                        '6',
                        '7',
                        '8',
                        '9',
                        'a',
                        'b',
                        'c',
                        'd',
                        'e',
                        'f'};

    }
}
