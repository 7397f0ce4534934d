/*
 * Builds the request bodies and URLs for several recurring-billing and customer-profile
 * transaction styles, submits them, and turns each response into numbered field notifications or
 * stored response values. Each private builder follows the same order: copy the configured field
 * values into the request, add the request-specific elements or parameters, submit with
 * SubmitRequest or SubmitWithFallback, then parse the returned body. They share inherited state
 * such as response, cardData, bankAccount, box, inputValues, RequestFields and ResponsePaths, and
 * they branch mostly on TransactionType() and IsAmountInvalid(). RetailAwareGateway layers
 * card-present properties and error forwarding to an IRetailHost owner on top of the request
 * builder, and PassThroughGateway only adds a constructor to HttpClient.
 */
namespace PaymentGateway {
    internal sealed partial class GatewayRequest : GatewayAdapter {
        /// <summary>
        /// Parses a flat reply made of NAME~VALUE pairs, each ended by '|', and reports the
        /// recognised pairs through OnFieldParsed; it returns 0 on every path, so callers learn of
        /// failures only through the fields it reports.
        /// </summary>
        private int ParseResponse(string text) {
            TextBuilder buffer = new TextBuilder();
            buffer.SetValue(text);
            // Text must be non-empty and contain at least one '|' and one '~'; otherwise field 9
            // gets "-1", field 10 gets a fixed message, and no pairs are read.
            if (!(buffer.Length() > 0 && buffer.IndexOf('|') >= 0 && buffer.IndexOf('~') >= 0)) {
                this.OnFieldParsed(9, "-1");
                this.OnFieldParsed(10, "The response from the PayTrace API was null.");
                return 0;
            }
            CsvBuilder names = new CsvBuilder();
            CsvBuilder values = new CsvBuilder();
            int start;
            // Starting end at -1 makes the first pass begin at index 0, because each pass starts
            // one past the previous '|'.
            int end = -1;
            int separator;
            TextBuilder part = new TextBuilder();
            // For "A~1|B~22|" the first pass has start 0, end 3 and separator 1, giving name "A"
            // and value "1"; the second has start 4, end 8 and separator 5, giving "B" and "22";
            // the third finds no further '|' and breaks, so any text after the last '|' is
            // ignored.
            while (end < buffer.Length()) {
                start = end + 1;
                end = buffer.IndexOf('|', start);
                if (end == -1) break;
                // The '~' is searched from the start of the current pair, so the first tilde after
                // the previous '|' splits name from value and any later tildes stay inside the
                // value.
                separator = buffer.IndexOf('~', start);
                // Slice trims part in place, so part is reloaded from the whole buffer before each
                // cut.
                part.SetValue(buffer.GetText());
                part.Slice(start, separator);
                names.Add(part.GetText());
                part.SetValue(buffer.GetText());
                part.Slice(separator + 1, end);
                values.Add(part.GetText());
            }
            int dot;
            // Pairs are handled in reply order, and each occurrence of a repeated name is reported
            // again; names that match none of the branches are dropped.
            for (int i = 0; i < names.Count(); i++) {
                if (this.CompareText("ERROR", names.Get(i)) == 0) {
                    part.SetValue(values.Get(i));
                    // Only a dot after the first character counts, so a value with no dot or a
                    // leading dot is reported whole.
                    dot = part.IndexOf('.');
                    // For "E12. Bad card" the text before the first dot, "E12", goes to both field
                    // 9 and field 0, and the trimmed rest, "Bad card", goes to field 10.
                    if (dot > 0) {
                        part.SetValue(values.Get(i));
                        part.Slice(0, dot);
                        this.OnFieldParsed(9, part.GetText());
                        part.SetValue(values.Get(i));
                        part.Slice(0, dot);
                        this.OnFieldParsed(0, part.GetText());
                        part.SetValue(values.Get(i));
                        part.CutBefore(dot + 1);
                        part.Trim();
                        this.OnFieldParsed(10, part.GetText());
                    } else {
                        // Without a usable dot the whole error value fills fields 9 and 0, and
                        // field 10 is left unset.
                        this.OnFieldParsed(9, values.Get(i));
                        this.OnFieldParsed(0, values.Get(i));
                    }
                } else if (this.CompareText("RESPONSE", names.Get(i)) == 0) {
                    part.SetValue(values.Get(i));
                    dot = part.IndexOf('.');
                    // Field 0 is set to "0" for every RESPONSE pair before its text is split, so a
                    // later ERROR pair in the same reply can still overwrite it.
                    this.OnFieldParsed(0, "0");
                    if (dot > 0) {
                        part.SetValue(values.Get(i));
                        part.Slice(0, dot);
                        // For "101. Approved" the prefix "101" goes to field 8 and the trimmed
                        // remainder "Approved" goes to field 1; with no dot the whole value goes
                        // to field 8 and field 1 is not touched.
                        this.OnFieldParsed(8, part.GetText());
                        part.SetValue(values.Get(i));
                        part.CutBefore(dot + 1);
                        part.Trim();
                        this.OnFieldParsed(1, part.GetText());
                    } else {
                        this.OnFieldParsed(8, values.Get(i));
                    }
                } else if (this.CompareText(base.ResponsePaths.Get(2), names.Get(i)) == 0) {
                    this.OnFieldParsed(2, values.Get(i));
                } else if (this.CompareText(base.ResponsePaths.Get(5), names.Get(i)) == 0) {
                    this.OnFieldParsed(5, values.Get(i));
                } else if (this.CompareText(base.ResponsePaths.Get(3), names.Get(i)) == 0) {
                    this.OnFieldParsed(3, values.Get(i));
                } else if (this.CompareText(base.ResponsePaths.Get(12), names.Get(i)) == 0) {
                    this.OnFieldParsed(12, values.Get(i));
                } else if (this.CompareText(base.ResponsePaths.Get(4), names.Get(i)) == 0) {
                    this.OnFieldParsed(4, values.Get(i));
                } else if (this.CompareText(base.ResponsePaths.Get(7), names.Get(i)) == 0) {
                    this.OnFieldParsed(7, values.Get(i));
                }
            }
            return 0;
        }
        /// <summary>
        /// Assembles an XML request wrapped in REQUEST/TRANSACTION/FIELDS, with the authorisation
        /// code as the KEY attribute, submits it, and appends the raw reply body through
        /// AppendWithSlash rather than parsing individual fields.
        /// </summary>
        private int BuildRecurringRequest() {
            TextBuilder request = new TextBuilder();
            request.Append("<REQUEST KEY=\"");
            request.Append(base.GetAuthorisationCode());
            request.Append("\" PROTOCOL=\"1\" FMT=\"1\" ENCODING=\"0\">\r\n");
            request.Append("<TRANSACTION>\r\n");
            request.Append("<FIELDS>\r\n");
            XmlFieldWriter.AppendElement(request, "TERMINAL_ID", base.GetTerminalId());
            XmlFieldWriter.AppendElement(request, "VERBOSE_RESPONSE", "1");
            XmlFieldWriter.AppendElement(request, "SERVICE_TYPE", "CLIENT");
            // IsValidRequest() selects both the service format here and the entry-mode rules
            // below, so the two always agree.
            XmlFieldWriter.AppendElement(request, "SERVICE_FORMAT", this.IsValidRequest() ? "1020" : "1010");
            XmlFieldWriter.AppendElement(request, "SERVICE", "RECUR");
            TextBuilder entryMode = new TextBuilder();
            // When IsValidRequest() holds, entry mode is "2" for keyed card data and "1"
            // otherwise; when it does not, the mode is "3".
            if (this.IsValidRequest()) {
                if (cardData.IsKeyedEntry()) {
                    entryMode.SetValue("2");
                } else {
                    entryMode.SetValue("1");
                }
            } else {
                entryMode.SetValue("3");
            }
            // ENTRY_MODE is written only for transaction types 0 and 1; other types send no entry
            // mode.
            if (this.TransactionType() == 0 || this.TransactionType() == 1) {
                this.AppendField(request, "ENTRY_MODE", entryMode.GetText());
            }
            // Walks every configured request field by index, skipping index 0 and any field whose
            // value is empty, and writes each remaining field under its configured element name.
            for (int i = 0; i < base.RequestFields.Count(); i++) {
                if (this.LengthOf(this.GetFieldValue(i)) == 0 || i == 0) continue;
                if (i == 2) {
                    // Index 2 is not sent raw; FormatExpirationDate(2) supplies the text.
                    this.AppendField(request, this.GetConfigValue(i), this.FormatExpirationDate(2));
                } else if (i == 9 || i == 10) {
                    if (this.LengthOf(this.GetFieldValue(i)) > 0) {
                        HashBuilder encoder = new HashBuilder();
                        // IncludeSentinels is set only while the track data is loaded into
                        // cardData and is cleared again afterwards, so other callers of cardData
                        // see it off.
                        cardData.IncludeSentinels = true;
                        cardData.SetTrackData(this.GetFieldValue(i));
                        encoder.SetValue(this.GetFieldValue(i));
                        // The track value sent is the HashBuilder encoding of the field text, not
                        // the text itself.
                        encoder.Encode();
                        this.AppendField(request, this.GetConfigValue(i), encoder.GetResult());
                        cardData.IncludeSentinels = false;
                    }
                } else if (i == 49 && this.LengthOf(this.GetFieldValue(49)) > 0) {
                    // A non-empty index 49 adds SCHEDULE_TYPE END_AFTER_COUNT ahead of its own
                    // element.
                    this.AppendField(request, "SCHEDULE_TYPE", "END_AFTER_COUNT");
                    this.AppendField(request, this.GetConfigValue(i), this.GetFieldValue(i));
                } else if (i == 51 && this.LengthOf(this.GetFieldValue(51)) > 0 && this.LengthOf(this.GetFieldValue(49)) == 0) {
                    this.AppendField(request, "SCHEDULE_TYPE", "END_AFTER_DATE");
                    this.AppendField(request, this.GetConfigValue(i), this.GetFieldValue(i));
                } else if (this.CompareText(this.GetConfigValue(i), "NULL") != 0) {
                    this.AppendField(request, this.GetConfigValue(i), this.GetFieldValue(i));
                }
            }
            this.AppendField(request, "FREQUENCY_DATE", this.InvoiceDescription());
            this.AppendField(request, "FREQUENCY_MONTH", this.QBMSTransactionType());
            // IsAmountInvalid() picks the account kind, so the same flag that selects check
            // processing elsewhere sends ACCOUNT as "ACH" here.
            this.AppendField(request, "ACCOUNT", this.IsAmountInvalid() ? "ACH" : "CC");
            // A frequency-day value of the form "day:type" becomes an element with a TYPE
            // attribute; for "5:X" the output is <FREQUENCY_DAY TYPE="X">5</FREQUENCY_DAY>. Text
            // after the first colon becomes the attribute, text before it becomes the content.
            if (this.frequencyDayText.Contains(":")) {
                TextBuilder day = new TextBuilder();
                int colon = this.frequencyDayText.IndexOf(':');
                day.SetValue(this.frequencyDayText.GetText());
                day.Slice(0, colon);
                request.Append("<FREQUENCY_DAY TYPE=\"");
                request.Append(this.frequencyDayText.SubstringFrom(colon + 1));
                request.Append("\">");
                request.Append(day.GetText());
                request.Append("</FREQUENCY_DAY>");
            } else {
                // Without a colon the day comes from Memo() and goes through AppendField, so the
                // "REMOVE" handling applies to it too.
                this.AppendField(request, "FREQUENCY_DAY", this.Memo());
            }
            // Extra key/value pairs held by the base class are appended last, inside FIELDS, after
            // all the fixed elements.
            for (int i = 0; i < base.GetFieldCount(); i++) {
                this.AppendField(request, ((PaymentGatewayBase)this).GetRequestKey(i), this.GetRequestValue(i));
            }
            request.Append("</FIELDS>\r\n");
            request.Append("</TRANSACTION>\r\n");
            request.Append("</REQUEST>");
            // The body must be set before SubmitRequest, and the reply is read from response only
            // after the submit returns.
            this.SetRequestBody(request.ToBytes());
            this.SubmitRequest();
            this.AppendWithSlash(response.GetBody());
            return 0;
        }
        /// <summary>
        /// Writes one XML element. A value equal to "REMOVE", in any letter case, produces an empty
        /// element with ACTION="REMOVE" instead of sending the word as data, e.g. &lt;FREQUENCY_DAY
        /// ACTION="REMOVE"&gt;&lt;/FREQUENCY_DAY&gt;. Returns 0 on every path.
        /// </summary>
        private int AppendField(TextBuilder request, string name, string value) {
            if (this.CompareIgnoreCase(value, "REMOVE") == 0) {
                request.Append("<");
                request.Append(name);
                request.Append(" ACTION=\"REMOVE\"></");
                request.Append(name);
                request.Append(">");
            } else {
                XmlFieldWriter.AppendElement(request, name, value);
            }
            return 0;
        }
        /// <summary>
        /// Sends the configured fields with the fallback submit, XML-unescapes the reply body
        /// before storing it, and for transaction type 3 splits the returned expiration into two
        /// fields.
        /// </summary>
        private int ReadResponseFields() {
            this.ApplyFieldValues(false);
            this.SubmitWithFallback();
            TextBuilder body = new TextBuilder();
            body.SetValue(response.GetBody());
            XmlFieldWriter.Unescape(body);
            this.AppendValue(body.GetText());
            if (this.TransactionType() == 3) {
                TextBuilder expiration = new TextBuilder();
                // The code expects "exp" laid out so that the first two characters and the text
                // from index 3 on are the two parts; "05/26" gives field 29 "05" and field 30
                // "26".
                expiration.SetValue(this.GetResponseValue("exp"));
                // The tail is read before Slice runs, because Slice cuts expiration down to its
                // first two characters in place.
                this.OnFieldParsed(30, expiration.SubstringFrom(3));
                expiration.Slice(0, 2);
                this.OnFieldParsed(29, expiration.GetText());
            }
            return 0;
        }
        /// <summary>
        /// Builds an XML customer request for wallet or scheduled-billing operations, chosen first
        /// by TransactionTypeCode() and then by TransactionType(), submits it, and copies selected
        /// IDs from the reply into response. A missing customer ID or an unknown type code throws
        /// EngineException 593 before anything is sent.
        /// </summary>
        private int BuildCustomerRequest() {
            if (this.LengthOf(box.GetId()) == 0) throw new EngineException(593, "The CustomerId property is required for this gateway.");
            CsvBuilder timestamp = new CsvBuilder();
            TextBuilder dateTime = new TextBuilder();
            // WriteTimestamp fills six parts, which are joined as P0-P1-P2TP3:P4:P5 for the
            // ClientDateTime element.
            this.WriteTimestamp(timestamp, true, true);
            dateTime.Append(timestamp.Get(0));
            dateTime.Append("-");
            dateTime.Append(timestamp.Get(1));
            dateTime.Append("-");
            dateTime.Append(timestamp.Get(2));
            dateTime.Append("T");
            dateTime.Append(timestamp.Get(3));
            dateTime.Append(":");
            dateTime.Append(timestamp.Get(4));
            dateTime.Append(":");
            dateTime.Append(timestamp.Get(5));
            TextBuilder request = new TextBuilder();
            request.Append("<?xml version=\"1.0\"?>\r\n");
            request.Append("<?qbmsxml version=\"4.5\"?>\r\n");
            request.Append("");
            request.Append("<SignonMsgsRq>\r\n<SignonDesktopRq>\r\n");
            XmlFieldWriter.AppendElement(request, "ClientDateTime", dateTime.GetText());
            // Fields 0 and 1 go into the sign-on block of every request, whatever operation
            // follows.
            XmlFieldWriter.AppendElement(request, this.GetConfigValue(0), this.GetFieldValue(0));
            XmlFieldWriter.AppendElement(request, this.GetConfigValue(1), this.GetFieldValue(1));
            request.Append("");
            // Type code 0 selects wallet operations, split into bank-account and card forms by
            // IsAmountInvalid(); type code 1 selects scheduled billing; any other code throws.
            if (this.TransactionTypeCode() == 0) {
                if (this.IsAmountInvalid()) {
                    if (this.TransactionType() == 0) {
                        request.Append("<CustomerCheckWalletAddRq>\r\n");
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(14), this.GetFieldValue(14));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(13), this.GetFieldValue(13));
                        // An account class of 1 wraps the account fields in a business block;
                        // every other class uses the personal block, and field 16 supplies the
                        // debit account type in both.
                        if (bankAccount.GetAccountClass() == 1) {
                            request.Append("\r\n  <BusinessPaymentInfo>\r\n");
                            XmlFieldWriter.AppendElement(request, "BusinessDebitAccountType", this.GetFieldValue(16));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(25), this.GetFieldValue(25));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(26), this.GetFieldValue(26));
                            request.Append("\r\n  </BusinessPaymentInfo>\r\n");
                        } else {
                            request.Append("\r\n  <PersonalPaymentInfo>\r\n");
                            XmlFieldWriter.AppendElement(request, "PersonalDebitAccountType", this.GetFieldValue(16));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(25), this.GetFieldValue(25));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(26), this.GetFieldValue(26));
                            request.Append("\r\n  </PersonalPaymentInfo>\r\n");
                        }
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(34), this.GetFieldValue(34));
                        request.Append("\r\n</CustomerCheckWalletAddRq>\r\n");
                    } else if (this.TransactionType() == 1) {
                        // Modify, delete and query send field 60 as WalletEntryID to name the
                        // existing entry, while add sends none.
                        request.Append("<CustomerCheckWalletModRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(14), this.GetFieldValue(14));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(13), this.GetFieldValue(13));
                        if (bankAccount.GetAccountClass() == 1) {
                            request.Append("\r\n  <BusinessPaymentInfo>\r\n");
                            XmlFieldWriter.AppendElement(request, "BusinessDebitAccountType", this.GetFieldValue(16));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(25), this.GetFieldValue(25));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(26), this.GetFieldValue(26));
                            request.Append("\r\n  </BusinessPaymentInfo>\r\n");
                        } else {
                            request.Append("\r\n  <PersonalPaymentInfo>\r\n");
                            XmlFieldWriter.AppendElement(request, "PersonalDebitAccountType", this.GetFieldValue(16));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(25), this.GetFieldValue(25));
                            XmlFieldWriter.AppendElement(request, this.GetConfigValue(26), this.GetFieldValue(26));
                            request.Append("\r\n  </PersonalPaymentInfo>\r\n");
                        }
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(34), this.GetFieldValue(34));
                        request.Append("\r\n</CustomerCheckWalletModRq>\r\n");
                    } else if (this.TransactionType() == 2) {
                        request.Append("<CustomerCheckWalletDelRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        request.Append("\r\n</CustomerCheckWalletDelRq>\r\n");
                    } else if (this.TransactionType() == 3) {
                        request.Append("<CustomerWalletQueryRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        request.Append("\r\n</CustomerWalletQueryRq>\r\n");
                    }
                } else {
                    if (this.TransactionType() == 0) {
                        request.Append("<CustomerCreditCardWalletAddRq>\r\n");
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(4), this.GetFieldValue(4));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(2), this.GetFieldValue(2));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(3), this.GetFieldValue(3));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(7), this.GetFieldValue(7));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(27), this.GetFieldValue(27));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(29), this.GetFieldValue(29));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(30), this.GetFieldValue(30));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(31), this.GetFieldValue(31));
                        request.Append("\r\n</CustomerCreditCardWalletAddRq>\r\n");
                    } else if (this.TransactionType() == 1) {
                        request.Append("<CustomerCreditCardWalletModRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(2), this.GetFieldValue(2));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(3), this.GetFieldValue(3));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(7), this.GetFieldValue(7));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(27), this.GetFieldValue(27));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(29), this.GetFieldValue(29));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(30), this.GetFieldValue(30));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(31), this.GetFieldValue(31));
                        request.Append("\r\n</CustomerCreditCardWalletModRq>\r\n");
                    } else if (this.TransactionType() == 2) {
                        request.Append("<CustomerCreditCardWalletDelRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        request.Append("\r\n</CustomerCreditCardWalletDelRq>\r\n");
                    } else if (this.TransactionType() == 3) {
                        request.Append("<CustomerWalletQueryRq>\r\n");
                        XmlFieldWriter.AppendElement(request, "WalletEntryID", this.GetFieldValue(60));
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                        request.Append("\r\n</CustomerWalletQueryRq>\r\n");
                    }
                }
            } else if (this.TransactionTypeCode() == 1) {
                if (this.TransactionType() == 0) {
                    request.Append("<CustomerScheduledBillingAddRq>\r\n");
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                    // Add and modify differ in one element: add sends field 48, modify sends field
                    // 47 plus the ScheduledBillingID from field 60.
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(56), this.GetFieldValue(56));
                    // PaymentType and ScheduledBillingStatus are not numbered fields; they are
                    // looked up by name among the extra request values.
                    XmlFieldWriter.AppendElement(request, "PaymentType", base.FindRequestValue("PaymentType"));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(46), this.GetFieldValue(46));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(50), this.GetFieldValue(50));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(51), this.GetFieldValue(51));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(48), this.GetFieldValue(48));
                    XmlFieldWriter.AppendElement(request, "ScheduledBillingStatus", base.FindRequestValue("ScheduledBillingStatus"));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(58), this.GetFieldValue(58));
                    request.Append("\r\n</CustomerScheduledBillingAddRq>\r\n");
                } else if (this.TransactionType() == 1) {
                    request.Append("<CustomerScheduledBillingModRq>\r\n");
                    XmlFieldWriter.AppendElement(request, "ScheduledBillingID", this.GetFieldValue(60));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(56), this.GetFieldValue(56));
                    XmlFieldWriter.AppendElement(request, "PaymentType", base.FindRequestValue("PaymentType"));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(46), this.GetFieldValue(46));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(50), this.GetFieldValue(50));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(51), this.GetFieldValue(51));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(47), this.GetFieldValue(47));
                    XmlFieldWriter.AppendElement(request, "ScheduledBillingStatus", base.FindRequestValue("ScheduledBillingStatus"));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(58), this.GetFieldValue(58));
                    request.Append("\r\n</CustomerScheduledBillingModRq>\r\n");
                } else if (this.TransactionType() == 2) {
                    request.Append("<CustomerScheduledBillingDelRq>\r\n");
                    XmlFieldWriter.AppendElement(request, "ScheduledBillingID", this.GetFieldValue(60));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(24), this.GetFieldValue(24));
                    request.Append("\r\n</CustomerScheduledBillingDelRq>\r\n");
                } else if (this.TransactionType() == 3) {
                    // The query filters with a single Equals expression on ScheduledBillingID,
                    // taking the value from field 60.
                    request.Append("<CustomerScheduledBillingQueryRq>\r\n");
                    request.Append("  <RelativeExpr>\r\n");
                    XmlFieldWriter.AppendElement(request, "RelativeOp", "Equals");
                    XmlFieldWriter.AppendElement(request, "Name", "ScheduledBillingID");
                    XmlFieldWriter.AppendElement(request, "Value", this.GetFieldValue(60));
                    request.Append("\r\n  </RelativeExpr>\r\n");
                    request.Append("\r\n</CustomerScheduledBillingQueryRq>\r\n");
                }
            } else {
                throw new EngineException(593, "Invalid QBMSTransactionType. See help for valid values.");
            }
            request.Append("");
            // For queries box is reset before the submit, which happens after its ID was checked
            // at the top.
            if (this.TransactionType() == 3) box.Reset();
            this.SetContentType("application/x-qbmsxml");
            this.SetRequestBody(request.ToBytes());
            this.SubmitRequest();
            this.AppendWithSlash(response.GetBody());
            // When a status text already exists, a comma is added first so the AVS value below is
            // appended as a separate item.
            if (this.LengthOf(response.GetStatusText()) > 0) response.firstName.Append(",");
            // Each response lookup sits in its own try block, so a reply without AVSZip still lets
            // the ID lookups run.
            try {
                response.firstName.Append(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/AVSZip"));
            } catch (EngineException) {}
            try {
                // Type code 0 reads WalletEntryID from the first message; for type code 1, a query
                // reads both IDs from the nested ScheduledBilling element and other operations
                // read a top-level ScheduledBillingID.
                if (this.TransactionTypeCode() == 0) {
                    response.SetWalletEntryId(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/WalletEntryID"));
                } else if (this.TransactionType() == 3) {
                    // If this lookup throws, the WalletEntryID on the next line is skipped,
                    // because both share one try block.
                    response.SetScheduledBillingId(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/ScheduledBilling/ScheduledBillingID"));
                    response.SetWalletEntryId(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/ScheduledBilling/WalletEntryID"));
                } else {
                    response.SetScheduledBillingId(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/ScheduledBillingID"));
                }
            } catch (EngineException) {}
            return 0;
        }
        /// <summary>
        /// Builds the target URL and card-present parameters for a recurring-payment call made
        /// through a DLL endpoint, submits it with the fallback, and then parses the reply starting
        /// at status record 1.
        /// </summary>
        private int PrepareRequestHeader() {
            TextBuilder url = new TextBuilder();
            url.SetValue(base.GetNameOnCard());
            url.ToLower();
            // The suffix test runs on a lower-cased copy, so any letter case matches; on a match
            // the original text is reloaded before the operation is appended. When it does not
            // match, the lower-cased text is what is passed on.
            if (url.EndsWith("evolvcc.dll")) {
                url.SetValue(base.GetNameOnCard());
                // Types 1, 2 and 3 map to edit, delete and request operations; any other type,
                // including 0, maps to add.
                if (this.TransactionType() == 1) url.Append("?SJAPI_RecurringPaymentEdit");
                else if (this.TransactionType() == 2) url.Append("?SJAPI_RecurringPaymentDelete");
                else if (this.TransactionType() == 3) url.Append("?SJAPI_RecurringPaymentRequest");
                else url.Append("?SJAPI_RecurringPaymentAdd");
            }
            base.FindNameOnCard(url.GetText());
            this.ApplyFieldValues(false);
            // Track data is sent only for non-keyed entry when IsValidRequest() holds, with one
            // leading '%' stripped; "%B123" is sent as "B123".
            if (this.IsValidRequest() && !cardData.IsKeyedEntry()) {
                url.Clear();
                url.SetValue(cardData.GetTrackData());
                if (url.StartsWith("%")) url.RemoveStart(1);
                this.SetRequestParameter("Trackdata", url.GetText());
            }
            if (this.LengthOf(base.GetTerminalId()) > 0) {
                this.SetRequestParameter("szDeveloperSerialNumber", base.GetTerminalId());
            }
            this.SubmitWithFallback();
            // ParseStatusIndex(1) selects the first record after the header line when the reply
            // holds several.
            this.ParseStatusIndex(1);
            return 0;
        }
        /// <summary>
        /// Splits the reply body into response fields. For transaction type 3 the body is read as
        /// CRLF-separated lines: the first line fills ResponsePaths, and the record selected by
        /// index fills ProfilePaths. Every other type treats the whole body as one comma-separated
        /// list.
        /// </summary>
        private int ParseStatusIndex(int index) {
            inputValues.Clear();
            if (this.TransactionType() == 3) {
                StringTokenizer lines = new StringTokenizer();
                lines.SetSource(response.GetBody(), "\r\n");
                this.SplitValues(base.ResponsePaths, lines.NextToken(), ',', true);
                // index is 1-based and is checked against response.email.LineCount(), and the
                // check runs after the header line is parsed; 0 or a value above the count throws
                // EngineException 593.
                if (!(index > 0 && index <= response.email.LineCount())) throw new EngineException(593, "SkipJackStatusIndex is out of range. It must be a value between 1 and the value returned via ResponseText.");
                inputValues.Clear();
                // With index 3 this skips records 1 and 2, so the next token read is record 3,
                // because the header line was already consumed.
                for (int i = 1; i < index; i++) {
                    lines.NextToken();
                }
                // Quoted values are honoured here, so commas inside quotes stay within one value;
                // 20 is passed as a fixed limit argument.
                this.SplitValuesWithQuotes(ProfilePaths, lines.NextToken(), ',', true, 20);
            } else {
                this.AppendFieldWithSeparator(response.GetBody(), ',', true);
            }
            // UpdateDecimalPoint runs on both paths, once every field has been loaded.
            this.UpdateDecimalPoint();
            return 0;
        }
        /// <summary>
        /// Builds a REST-style URL from the configured base address and the operation name for the
        /// transaction type, submits with the fallback, and parses the reply as XML for type 3 or
        /// as plain or HTML text otherwise.
        /// </summary>
        private int BuildTransactionUrl() {
            TextBuilder url = new TextBuilder();
            url.SetValue(base.GetNameOnCard());
            url.Trim();
            int index;
            if (this.TransactionType() == 3) {
                // Queries send only fields 0, 1 and 60 as parameters instead of the full
                // configured field set.
                this.SetRequestParameter(this.GetConfigValue(0), this.GetFieldValue(0));
                this.SetRequestParameter(this.GetConfigValue(1), this.GetFieldValue(1));
                this.SetRequestParameter(this.GetConfigValue(60), this.GetFieldValue(60));
                // Any existing "recurring.asmx" segment and everything after it is removed before
                // the path is rebuilt, so "base/recurring.asmx/Old" becomes "base/" +
                // "recurring.asmx/" + the operation name.
                index = url.IndexOfText("recurring.asmx");
                if (index != -1) url.Slice(0, index);
                if (!url.EndsWith("/")) url.Append("/");
                url.Append("recurring.asmx/");
                // Operations is indexed directly by TransactionType(), so it needs an entry for
                // every type that reaches here.
                url.Append(Operations.Get(this.TransactionType()));
            } else {
                if (this.IsAmountInvalid()) cardData.GetExpirationMonth();
                int typeIndex = requestKeys.IndexOf("Type");
                // When IsAmountInvalid() holds and the Type value is still "CC", it is replaced by
                // the AccountTypes entry for the bank account type: entry 1 when that type is 1,
                // otherwise entry 0.
                if (this.IsAmountInvalid() && this.CompareText(this.GetRequestValue(typeIndex), "CC") == 0) {
                    if (bankAccount.GetAccountType() == 1) requestValues.SetAt(typeIndex, AccountTypes.Get(1)); else requestValues.SetAt(typeIndex, AccountTypes.Get(0));
                }
                // Field 50 is renamed before ApplyFieldValues so its value goes out as
                // NextProcessDate for type 1 and as StartDate for every other type.
                if (this.TransactionType() == 1) {
                    base.RequestFields.SetAt(50, "NextProcessDate");
                } else {
                    base.RequestFields.SetAt(50, "StartDate");
                }
                this.ApplyFieldValues(false);
                // RURL is always present in the request, as an empty parameter when none was set.
                if (this.LengthOf(base.FindRequestValue("RURL")) == 0) {
                    this.SetRequestParameter("RURL", "");
                }
                // The address is cut just after the first ".com", keeping the four characters of
                // ".com" and dropping any path; an address without ".com" is kept whole before the
                // fixed path is added.
                index = url.IndexOfText(".com");
                if (index != -1) url.Slice(0, index + 4);
                if (!url.EndsWith("/")) url.Append("/");
                url.Append("billing/transactioncentral/");
                url.Append(Operations.Get(this.TransactionType()));
            }
            base.FindNameOnCard(url.GetText());
            this.SubmitWithFallback();
            if (this.TransactionType() == 3) {
                // Both parse calls read the same body under /RecurringProfile/, first into the
                // standard response paths and then into the profile paths.
                this.ParseXmlResponse(base.ResponsePaths, response.GetBody(), "/RecurringProfile/");
                this.ParseXmlFields(ProfilePaths, response.GetBody(), "/RecurringProfile/", 20);
            } else {
                XmlDocument document = new XmlDocument(null, new object());
                TextBuilder body = new TextBuilder();
                // A reply whose response.address2 contains "html" is loaded in HTML mode and only
                // the text under /html/body is kept; any parse failure becomes EngineException
                // 513.
                if (response.address2.Contains("html")) {
                    try {
                        document.SetHtmlMode(true);
                        document.LoadText(response.GetBody());
                        document.MoveTo("/html/body");
                        body.SetValue(document.GetText());
                    } catch (EngineException) {
                        throw new EngineException(513, "Unable to parse response: Invalid XML");
                    }
                } else body.SetValue(response.GetBody());
                this.AppendValue(body.GetText());
                this.UpdateDecimalPoint();
            }
            // response.SetFlag(true) is called only when the header text is longer than one
            // character.
            if (this.LengthOf(response.GetHeaderText()) > 1) response.SetFlag(true);
            return 0;
        }
        /// <summary>
        /// Sends a request that can be signed with a seeded SHA-1 hash when a hash secret is
        /// configured, and after the reply checks the hash the server returns against one computed
        /// locally, throwing when they differ.
        /// </summary>
        private int VerifyResponseHash() {
            TextBuilder text = new TextBuilder();
            // For type 0 the command field 54 is set to "check:sale" when IsAmountInvalid() holds
            // and to "sale" otherwise, before the field values are applied.
            if (this.TransactionType() == 0) {
                if (this.IsAmountInvalid()) this.SetRequestParameter(this.GetConfigValue(54), "check:sale"); else this.SetRequestParameter(this.GetConfigValue(54), "sale");
            }
            this.ApplyFieldValues(false);
            if (!cardData.IsKeyedEntry()) {
                this.SetRequestParameter("UMcardpresent", "true");
                // UMtermtype is set again from its own existing value, and only when that value is
                // non-empty.
                if (this.LengthOf(base.FindRequestValue("UMtermtype")) > 0) {
                    this.SetRequestParameter("UMtermtype", base.FindRequestValue("UMtermtype"));
                }
                if (cardData.GetEntryDataSource() == 6) {
                    this.SetRequestParameter("UMcontactless", "yes");
                }
            }
            HashBuilder hash;
            // The request hash is built only when a secret exists, from field 54, the secret, the
            // currency exponent, the authorisation code and a fresh seed joined by ':'. It is sent
            // as "s/seed/hexhash/y"; with seed "abc" the parameter reads "s/abc/" + hex + "/y".
            if (this.LengthOf(base.GetHashSecret()) > 0) {
                TextBuilder seed = new TextBuilder();
                SessionIdGenerator generator = new SessionIdGenerator();
                // A new seed is generated for each call, so two identical requests carry different
                // hashes.
                generator.Seed();
                seed.SetValue(generator.Next(""));
                hash = new HashBuilder();
                hash.SetValue(this.GetFieldValue(54));
                hash.Append(":");
                hash.Append(base.GetHashSecret());
                hash.Append(":");
                hash.Append(this.GetCurrencyExponent());
                hash.Append(":");
                hash.Append(this.GetAuthorisationCode());
                hash.Append(":");
                hash.Append(seed.GetText());
                hash.HashSha1();
                hash.ToHex();
                text.Clear();
                text.SetValue("s/");
                text.Append(seed.GetText());
                text.Append("/");
                text.Append(hash.GetResult());
                text.Append("/y");
                this.SetRequestParameter("UMhash", text.GetText());
            }
            this.SubmitWithFallback();
            this.AppendValue(response.GetBody());
            response.CopyTo();
            TextBuilder returnedHash = new TextBuilder();
            returnedHash.Clear();
            returnedHash.SetValue(this.GetResponseValue("UMresponseHash"));
            // The reply is checked only when both a secret and a returned UMresponseHash exist; if
            // either is missing, no check is made and no error is raised.
            if (this.LengthOf(base.GetHashSecret()) > 0 && returnedHash.Length() > 0) {
                hash = new HashBuilder();
                returnedHash.NormalizeText();
                StringTokenizer parts = new StringTokenizer();
                // The returned value is read as marker/seed/hash, split on '/'; "s/xyz/ABC" gives
                // marker "s", seed "xyz" and expected hash "ABC".
                parts.SetSource(returnedHash.GetText(), "/");
                text.SetValue(parts.NextToken());
                hash.SetValue(base.GetHashSecret());
                hash.Append(":");
                // The reply hash covers the secret, UMresult, the transaction ID and the returned
                // seed, in that order, joined by ':'.
                hash.Append(this.GetResponseValue("UMresult"));
                hash.Append(":");
                hash.Append(response.GetTransactionId());
                hash.Append(":");
                hash.Append(parts.NextToken());
                // Only the "s" marker is accepted; any other marker throws EngineException 519
                // before the hash values are compared.
                if (this.CompareText(text.GetText(), "s") == 0) {
                    hash.HashSha1();
                    hash.ToHex();
                } else {
                    throw new EngineException(519, "Invalid Response hash algorithm returned.");
                }
                if (this.CompareText(hash.GetResult(), parts.NextToken()) != 0) throw new EngineException(593, "Computed hash does not match the hash value returned in the response.");
            }
            return 0;
        }
    }
    /// <summary>
    /// Adds retail, card-present handling to the request builder: it forwards errors to an owner
    /// that implements IRetailHost, exposes extra get/set properties through RenderField, and
    /// refuses a non-zero gateway code when the gateway's label does not allow retail.
    /// </summary>
    internal sealed class RetailAwareGateway : GatewayRequestBuilder {
        /// <summary>
        /// Set only when the owner implements IRetailHost; it stays null otherwise, and errors sent
        /// to FireError are then dropped.
        /// </summary>
        private IRetailHost retailHost = null;
        public RetailAwareGateway(object owner, object context) : base(owner, context) {
            isInitialized = true;
            if (owner is IRetailHost) {
                this.retailHost = (IRetailHost)owner;
            }
            // The constructor resets all retail state through GetGatewayCode and ignores any
            // EngineException raised while doing so.
            try {
                this.GetGatewayCode();
            } catch (EngineException) {}
        }
        /// <summary>
        /// Only the status text is kept, written to logger; the flags array is not read.
        /// </summary>
        public override void OnStatusChanged(string status, bool[] flags) {
            this.logger.SetValue(status);
        }
        public override void FireError(int code, string description) {
            if (this.retailHost != null) this.retailHost.FireError(code, description);
        }
        /// <summary>
        /// Only name and value are passed on to SendRequest; the other arguments are ignored, and
        /// any EngineException from the send is swallowed.
        /// </summary>
        public override void OnGatewayResponse(string name, string value, string arg3, string arg4, string arg5, bool arg6) {
            try {
                this.SendRequest(name, value);
            } catch (EngineException) {}
        }
        /// <summary>
        /// Applies the code through ResolveInternal, then refreshes the URL and currency from
        /// Header and Labels; label 4 is skipped when it is the literal "NULL".
        /// </summary>
        public override int SetGatewayCode(int code) {
            this.ResolveInternal(code, true);
            this.FindNameOnCard(this.Header.GetText());
            if (this.CompareText(this.Labels.Get(4), "NULL") != 0) this.FindCurrencyCode(this.Labels.Get(4));
            // A positive code is refused unless label 1 is exactly "True". The base setter is
            // first reset to 0, which bypasses this override, and EngineException 593 is then
            // thrown.
            if (code > 0 && this.CompareText(this.Labels.Get(1), "True") != 0) {
                base.SetGatewayCode(0);
                throw new EngineException(593, "Retail is not supported by this gateway.");
            }
            return 0;
        }
        public void UseCardReader(CardEntry reader) {
            // Stores a clone rather than the caller's reader object.
            CardData = (CardEntry)reader.Clone();
        }
        /// <summary>
        /// Resets the base state and all retail-specific values; both card-present flags are set to
        /// true, and the four reserved fields and Output are cleared.
        /// </summary>
        public void GetGatewayCode() {
            base.ResetState();
            IsCardPresent = true;
            this.reservedField1.Clear();
            this.reservedField2.Clear();
            this.reservedField3.Clear();
            this.reservedField4.Clear();
            cardPresent = true;
            this.Output.Clear();
        }
        /// <summary>
        /// Handles the retail property names: a get returns the current text, and a set stores the
        /// value and returns an empty string. Any other name is passed to the base class.
        /// </summary>
        protected internal override string RenderField(PropertyRequest request) {
            if (request.IsNamed("CardPresent")) {
                if (request.IsGet()) return cardPresent ? "True" : "False";
                cardPresent = request.GetBool();
                return "";
            } else if (request.IsNamed("CardType")) {
                // Reading CardType returns field 8, while setting it writes to CardData, so the
                // value read back may come from a different place than the one set.
                if (request.IsGet()) return this.GetFieldValue(8);
                CardData.SetCardType(request.GetInt());
                return "";
            } else if (request.IsNamed("DebitKSN")) {
                if (request.IsGet()) return this.GetDebitKsn();
                this.SetDebitKsn(request.GetString());
                return "";
            } else if (request.IsNamed("DebitPIN")) {
                if (request.IsGet()) return this.GetDebitPin();
                this.SetDebitPin(request.GetString());
                return "";
            } else if (request.IsNamed("TerminalType")) {
                if (request.IsGet()) return this.GetTerminalType();
                this.SetTerminalType(request.GetString());
                return "";
            } else if (request.IsNamed("TerminalCapability")) {
                if (request.IsGet()) return this.GetTerminalCapability();
                this.SetTerminalCapability(request.GetString());
                return "";
            } else if (request.IsNamed("LitleCardholderID")) {
                if (request.IsGet()) return this.GetLitleCardholderId();
                this.SetLitleCardholderId(request.GetString());
                return "";
            } else return base.RenderField(request);
        }
    }
    /// <summary>
    /// An HttpClient subclass that adds nothing except a two-argument constructor, which passes
    /// both arguments to the base class.
    /// </summary>
    internal class PassThroughGateway : HttpClient {
        public PassThroughGateway(object owner, object context) : base(owner, context) {}
    }
}
