/*
 * Builds, sends and reads back recurring-billing and stored-profile requests for three XML
 * gateways, and registers users or adjusts recurring amounts for form-based ones, as part of
 * GatewayRequest. Each Build method assembles an XML document in a TextBuilder from numbered field
 * values, mostly tagged with element names from GetConfigValue at the same index. It then hands
 * the text to SetPostData and SubmitRequest and walks the reply through GetResponseValue paths,
 * reporting values with OnFieldParsed and success with response.SetFlag. SetRecurringAmounts,
 * SubmitSslUser and ClearTransactionState call ApplyFieldValues, adjust request values or state,
 * submit with SubmitWithFallback and finish with response.CopyTo. The operation is chosen by
 * TransactionType together with a per-gateway selector, and several unsupported combinations throw
 * EngineException before anything is sent.
 */
namespace PaymentGateway
{
    using System;
    using System.Security;
    using System.Xml;
    internal sealed partial class GatewayRequest : GatewayAdapter
    {
        /// <summary>
        /// Sends one SOAP call to the GoToBilling service and parses its reply.
        /// GoToBillingTransactionType picks the record kind (1 customer, 2 account, 0 transaction),
        /// and TransactionType picks the operation (0 or 1 save, 2 delete, 3 get by id). The same
        /// two selectors are checked again after the call so that each operation reads its own
        /// reply paths. It returns 0 when it completes, and failures surface as EngineException.
        /// </summary>
        private int BuildGoToBillingRequest()
        {
            TextBuilder request = new TextBuilder();
            // Every operation element below uses the ns1 prefix declared here, so the urn:GTB
            // namespace applies to all of them.
            request.Append("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"urn:GTB\">");
            request.Append("<SOAP-ENV:Body>\r\n");
            // An unrecognised selector value reaches the final else and throws before any header
            // or post data is set.
            if (this.GoToBillingTransactionType() == 1)
            {
                // Values 0 and 1 both produce saveCustomer, so a create and an update send the
                // same shape and differ only in the customer_id value taken from field 60.
                if (this.TransactionType() == 0 || this.TransactionType() == 1)
                {
                    request.Append("<ns1:saveCustomer>\r\n");
                    // The merchant credentials go first inside the operation element and outside
                    // saveCustomerRequest. The delete and get branches call WriteMerchantAuth at
                    // the same position.
                    this.WriteMerchantAuth(request);
                    request.Append("  <saveCustomerRequest>\r\n");
                    XmlFieldWriter.SetValue(request, "customer_id", this.GetFieldValue(60));
                    // Element names for these fields come from GetConfigValue at the same index as
                    // the value, so a change to the configured name changes the emitted tag. Only
                    // zip, notes and the request-value items use fixed tag names.
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(25), this.GetFieldValue(25));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(26), this.GetFieldValue(26));
                    XmlFieldWriter.SetValue(request, "customer_name", this.GetFieldValue(57));
                    // display_as, active and hidden are not numbered fields. They come from the
                    // name/value pairs that FindRequestValue searches.
                    XmlFieldWriter.SetValue(request, "display_as", base.FindRequestValue("display_as"));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(23), this.GetFieldValue(23));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(27), this.GetFieldValue(27));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(28), this.GetFieldValue(28));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(29), this.GetFieldValue(29));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(30), this.GetFieldValue(30));
                    XmlFieldWriter.SetValue(request, "zip", this.GetFieldValue(31));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(34), this.GetFieldValue(34));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(33), this.GetFieldValue(33));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(22), this.GetFieldValue(22));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(19), this.GetFieldValue(19));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(20), this.GetFieldValue(20));
                    XmlFieldWriter.SetValue(request, "notes", this.GetFieldValue(58));
                    XmlFieldWriter.SetValue(request, "active", base.FindRequestValue("active"));
                    XmlFieldWriter.SetValue(request, "hidden", base.FindRequestValue("hidden"));
                    request.Append("\r\n  </saveCustomerRequest>\r\n");
                    request.Append("\r\n</ns1:saveCustomer>\r\n");
                    // The SOAPAction header names the same operation as the body element. A new
                    // operation needs both changed together.
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/saveCustomer\"");
                }
                else if (this.TransactionType() == 2)
                {
                    request.Append("<ns1:deleteCustomer>\r\n");
                    this.WriteMerchantAuth(request);
                    // Delete and get send only the id from field 60 as the text of a single
                    // request element, with no nested fields.
                    XmlFieldWriter.SetValue(request, "deleteCustomerRequest", this.GetFieldValue(60));
                    request.Append("\r\n</ns1:deleteCustomer>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/deleteCustomer\"");
                }
                else if (this.TransactionType() == 3)
                {
                    request.Append("<ns1:getCustomerById>\r\n");
                    this.WriteMerchantAuth(request);
                    XmlFieldWriter.SetValue(request, "getCustomerByIdRequest", this.GetFieldValue(60));
                    request.Append("\r\n</ns1:getCustomerById>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/getCustomerById\"");
                }
            }
            else if (this.GoToBillingTransactionType() == 2)
            {
                if (this.TransactionType() == 0 || this.TransactionType() == 1)
                {
                    // Accounts follow the same save/delete/get pattern as customers, with field 60
                    // used as account_id and field 24 carried through under its configured name.
                    request.Append("<ns1:saveAccount>\r\n");
                    this.WriteMerchantAuth(request);
                    request.Append("  <saveAccountRequest>\r\n");
                    XmlFieldWriter.SetValue(request, "account_id", this.GetFieldValue(60));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(24), this.GetFieldValue(24));
                    XmlFieldWriter.SetValue(request, "account_name", this.GetFieldValue(57));
                    // When IsAmountInvalid returns true, the account is written as type 1 with
                    // fields 14, 13 and 17 and an is_savings flag. Otherwise it is type 2 with
                    // fields 4, 7 and 5, an expiration date and cc_zip.
                    if (this.IsAmountInvalid())
                    {
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(14), this.GetFieldValue(14));
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(13), this.GetFieldValue(13));
                        XmlFieldWriter.SetValue(request, "enabled", base.FindRequestValue("enabled"));
                        XmlFieldWriter.SetValue(request, "type", "1");
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(17), this.GetFieldValue(17));
                        // is_savings is "1" only when bankAccount.GetAccountType() returns 1. Any
                        // other account type sends "0".
                        XmlFieldWriter.SetValue(request, "is_savings", bankAccount.GetAccountType() == 1 ? "1" : "0");
                    }
                    else
                    {
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(4), this.GetFieldValue(4));
                        XmlFieldWriter.SetValue(request, "enabled", base.FindRequestValue("enabled"));
                        XmlFieldWriter.SetValue(request, "type", "2");
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(7), this.GetFieldValue(7));
                        // The expiration value is not read raw. It goes through
                        // FormatExpirationDate(2), which the Litle and Moneris builders also use
                        // for the same field.
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(2), this.FormatExpirationDate(2));
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(5), this.GetFieldValue(5));
                        XmlFieldWriter.SetValue(request, "cc_zip", this.GetFieldValue(31));
                    }
                    request.Append("\r\n  </saveAccountRequest>\r\n");
                    request.Append("\r\n</ns1:saveAccount>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/saveAccount\"");
                }
                else if (this.TransactionType() == 2)
                {
                    request.Append("<ns1:deleteAccount>\r\n");
                    this.WriteMerchantAuth(request);
                    XmlFieldWriter.SetValue(request, "deleteAccountRequest", this.GetFieldValue(60));
                    request.Append("\r\n</ns1:deleteAccount>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/deleteAccount\"");
                }
                else if (this.TransactionType() == 3)
                {
                    request.Append("<ns1:getAccountById>\r\n");
                    this.WriteMerchantAuth(request);
                    XmlFieldWriter.SetValue(request, "getAccountByIdRequest", this.GetFieldValue(60));
                    request.Append("\r\n</ns1:getAccountById>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/getAccountById\"");
                }
            }
            else if (this.GoToBillingTransactionType() == 0)
            {
                if (this.TransactionType() == 0 || this.TransactionType() == 1)
                {
                    // Field 60 is written as tran_id and field 56 as account_id, so a transaction
                    // refers to the account saved under that id.
                    request.Append("<ns1:saveTransaction>\r\n");
                    this.WriteMerchantAuth(request);
                    request.Append("  <saveTransactionRequest>\r\n");
                    XmlFieldWriter.SetValue(request, "tran_id", this.GetFieldValue(60));
                    XmlFieldWriter.SetValue(request, "account_id", this.GetFieldValue(56));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(24), this.GetFieldValue(24));
                    // The IsAmountInvalid test sets the tran_type/record_type pair: 1/1 plus field
                    // 63 and check_number when it is true, and 4/3 when it is false.
                    if (this.IsAmountInvalid())
                    {
                        XmlFieldWriter.SetValue(request, "tran_type", "1");
                        XmlFieldWriter.SetValue(request, "record_type", "1");
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(63), this.GetFieldValue(63));
                        XmlFieldWriter.SetValue(request, "check_number", base.FindRequestValue("check_number"));
                    }
                    else
                    {
                        XmlFieldWriter.SetValue(request, "tran_type", "4");
                        XmlFieldWriter.SetValue(request, "record_type", "3");
                    }
                    // Frequency is sent either as given or mapped from a name to a code. An empty
                    // value, or one IsNumeric accepts such as "4", passes through AppendElement
                    // unchanged. "Monthly" becomes "4", "Annually" becomes "8", and any other text
                    // such as "Daily" throws EngineException 593. Each name is tested with
                    // CompareText against the value.
                    string frequency = this.GetFieldValue(48);
                    if (this.TextLength(frequency) == 0 || XmlFieldWriter.IsNumeric(frequency))
                        XmlFieldWriter.AppendElement(request, this.GetConfigValue(48), frequency, true);
                    else if (this.CompareText("Single", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "1");
                    else if (this.CompareText("Weekly", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "2");
                    else if (this.CompareText("BiWeekly", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "3");
                    else if (this.CompareText("Monthly", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "4");
                    else if (this.CompareText("BiMonthly", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "5");
                    else if (this.CompareText("Quarterly", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "6");
                    else if (this.CompareText("SemiAnnually", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "7");
                    else if (this.CompareText("Annually", frequency) == 0)
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(48), "8");
                    else
                        throw new EngineException(593, "Invalid Frequency value specified.");
                    // After the frequency, fields 49, 46 and 50 follow under their configured
                    // names. Then come notes, the corporate and tax request values, field 59 and
                    // the process flag.
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(49), this.GetFieldValue(49));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(46), this.GetFieldValue(46));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(50), this.GetFieldValue(50));
                    XmlFieldWriter.SetValue(request, "notes", this.GetFieldValue(58));
                    XmlFieldWriter.SetValue(request, "is_corporate", base.FindRequestValue("is_corporate"));
                    XmlFieldWriter.SetValue(request, "po_number", base.FindRequestValue("po_number"));
                    XmlFieldWriter.SetValue(request, "sales_tax", base.FindRequestValue("sales_tax"));
                    XmlFieldWriter.SetValue(request, "sales_tax_type", base.FindRequestValue("sales_tax_type"));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(59), this.GetFieldValue(59));
                    XmlFieldWriter.SetValue(request, "customer_int", base.FindRequestValue("customer_int"));
                    XmlFieldWriter.SetValue(request, "process", base.FindRequestValue("process"));
                    request.Append("\r\n  </saveTransactionRequest>\r\n");
                    request.Append("\r\n</ns1:saveTransaction>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/saveTransaction\"");
                }
                else if (this.TransactionType() == 2)
                {
                    request.Append("<ns1:deleteTransaction>\r\n");
                    this.WriteMerchantAuth(request);
                    XmlFieldWriter.SetValue(request, "deleteTransactionRequest", this.GetFieldValue(60));
                    request.Append("\r\n</ns1:deleteTransaction>\r\n");
                    this.AddHeader("SOAPAction: \"https://secure.gotobilling.com/gateway/service/deleteTransaction\"");
                }
                else if (this.TransactionType() == 3)
                {
                    // Get-by-id is refused for transactions, so the response branch for selector 0
                    // never meets TransactionType 3.
                    throw new EngineException(593, "GetStatus is not supported for Transaction GoToBillingTransactionType");
                }
            }
            else
            {
                throw new EngineException(593, "Invalid GoToBilling TransactionType specified.");
            }
            request.Append("</SOAP-ENV:Body>\r\n");
            request.Append("</SOAP-ENV:Envelope>\r\n");
            // The content type and post data are set only after the envelope is closed, so every
            // branch that did not throw sends a complete document.
            this.SetContentType("text/xml; charset=utf-8");
            this.SetPostData(request.Build());
            // On an EngineException the raw reply is still appended through AppendWithSlash before
            // rethrowing, so the reply text is kept even when the call fails.
            try
            {
                this.SubmitRequest();
            }
            catch (EngineException)
            {
                this.AppendWithSlash(response.GetResponseText());
                throw;
            }
            this.AppendWithSlash(response.GetResponseText());
            // Reply parsing repeats the request branching. Delete replies are read straight from
            // the named response element at Body/[1], and the other operations read from the first
            // child of the first body element.
            if (this.GoToBillingTransactionType() == 1)
            {
                if (this.TransactionType() == 2)
                {
                    // Field 1 receives the delete reply text. Success is marked only when
                    // response.GetStatus() is non-empty after that parse.
                    this.OnFieldParsed(1, this.GetResponseValue("/Envelope/Body/[1]/deleteCustomerResponse"));
                    if (this.TextLength(response.GetStatus()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
                else if (this.TransactionType() == 3)
                {
                    if (this.TextLength(response.GetStatus()) > 0)
                    {
                        response.SetFlag(true);
                        // A customer get reports the returned customer_id twice, as field 12 and
                        // as field 21. Both are parsed only when the status is non-empty.
                        this.OnFieldParsed(12, this.GetResponseValue("/Envelope/Body/[1]/[1]/customer_id"));
                        this.OnFieldParsed(21, this.GetResponseValue("/Envelope/Body/[1]/[1]/customer_id"));
                    }
                }
                else
                {
                    if (this.TextLength(response.GetStatus()) > 0)
                    {
                        response.SetFlag(true);
                        // A customer save reports the id the service assigned as field 12, again
                        // only when a status came back.
                        this.OnFieldParsed(12, this.GetResponseValue("/Envelope/Body/[1]/[1]/customer_id"));
                    }
                }
            }
            else if (this.GoToBillingTransactionType() == 2)
            {
                if (this.TransactionType() == 2)
                {
                    this.OnFieldParsed(1, this.GetResponseValue("/Envelope/Body/[1]/deleteAccountResponse"));
                    if (this.TextLength(response.GetStatus()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
                else if (this.TransactionType() == 3)
                {
                    // The returned expiration text is split into two fields: Right(2) is reported
                    // as field 30, and what remains after Slice(0, 2) is reported as field 29.
                    TextBuilder expiration = new TextBuilder();
                    expiration.Set(this.GetResponseValue("/Envelope/Body/[1]/[1]/expiration"));
                    this.OnFieldParsed(30, expiration.Right(2));
                    expiration.Slice(0, 2);
                    this.OnFieldParsed(29, expiration.GetText());
                    // Like a customer get, an account get reports account_id as both field 12 and
                    // field 21. Success here depends on GetRecordId rather than GetStatus, and it
                    // is read after these parses.
                    this.OnFieldParsed(12, this.GetResponseValue("/Envelope/Body/[1]/[1]/account_id"));
                    this.OnFieldParsed(21, this.GetResponseValue("/Envelope/Body/[1]/[1]/account_id"));
                    if (this.TextLength(response.GetRecordId()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
                else
                {
                    // Account saves and transaction saves report the returned id as field 12 and
                    // mark success when a record id is present.
                    this.OnFieldParsed(12, this.GetResponseValue("/Envelope/Body/[1]/[1]/account_id"));
                    if (this.TextLength(response.GetRecordId()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
            }
            else if (this.GoToBillingTransactionType() == 0)
            {
                if (this.TransactionType() == 2)
                {
                    this.OnFieldParsed(1, this.GetResponseValue("/Envelope/Body/[1]/deleteTransactionResponse"));
                    if (this.TextLength(response.GetStatus()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
                else
                {
                    this.OnFieldParsed(12, this.GetResponseValue("/Envelope/Body/[1]/[1]/tran_id"));
                    if (this.TextLength(response.GetRecordId()) > 0)
                    {
                        response.SetFlag(true);
                    }
                }
            }
            // The method returns 0 when it finishes, whatever the reply said. Callers learn the
            // outcome from the response flag and the parsed fields.
            return 0;
        }
        /// <summary>
        /// Writes the merchantAuth block: fields 0 and 1 under their configured names, then
        /// source_description and module_description from the request values. Every GoToBilling
        /// operation calls it right after its opening element.
        /// </summary>
        private int WriteMerchantAuth(TextBuilder builder)
        {
            builder.Append("  <merchantAuth>\r\n");
            XmlFieldWriter.SetValue(builder, this.GetConfigValue(0), this.GetFieldValue(0));
            XmlFieldWriter.SetValue(builder, this.GetConfigValue(1), this.GetFieldValue(1));
            XmlFieldWriter.SetValue(builder, "source_description", base.FindRequestValue("source_description"));
            XmlFieldWriter.SetValue(builder, "module_description", base.FindRequestValue("module_description"));
            builder.Append("\r\n  </merchantAuth>\r\n");
            return 0;
        }
        /// <summary>
        /// Submits a recurring request after setting the cost fields, then reports success as field
        /// 0. After ApplyFieldValues(false), the amounts are set directly as request values so that
        /// SubmitWithFallback sends them.
        /// </summary>
        private int SetRecurringAmounts()
        {
            this.ApplyFieldValues(false);
            // With field 52 empty, field 46 alone becomes 1_cost. With field 46 set to 10.00 and
            // field 52 set to 5.00, recur_total is 10.00 and 1_cost is 5.00.
            if (this.TextLength(this.GetFieldValue(52)) == 0)
            {
                this.SetRequestValue("1_cost", this.GetFieldValue(46));
            }
            else
            {
                this.SetRequestValue("recur_total", this.GetFieldValue(46));
                this.SetRequestValue("1_cost", this.GetFieldValue(52));
            }
            this.SubmitWithFallback();
            // The raw reply is appended with AppendValue before it is inspected, so it is recorded
            // whatever the outcome.
            this.AppendValue(response.GetResponseText());
            // Success depends only on an empty response.GetErrorText(): field 0 becomes "1" in
            // that case and "0" otherwise.
            if (this.TextLength(response.GetErrorText()) == 0)
            {
                this.OnFieldParsed(0, "1");
            }
            else
            {
                this.OnFieldParsed(0, "0");
            }
            // UpdateDecimalPoint runs before CopyTo, so the copied response reflects it.
            this.UpdateDecimalPoint();
            response.CopyTo();
            return 0;
        }
        /// <summary>
        /// Sends one Litle online request for plans (LitleTransactionType 0) or subscriptions (1).
        /// It checks required values first, writes authentication, writes one operation element,
        /// then reads the recurringResponse from the reply.
        /// </summary>
        private int BuildLitleRequest()
        {
            // Description() supplies the merchantId attribute, and an empty value throws before
            // any XML is built.
            if (this.TextLength(this.Description()) == 0)
                throw new EngineException(593, "This gateway requires the MerchantCode config be set with the merchant id supplied to you by Litle.");
            TextBuilder request = new TextBuilder();
            request.Append("<litleOnlineRequest version=\"8.24\" xmlns=\"http://www.litle.com/schema\" merchantId=\"");
            // SecurityElement.Escape turns characters such as &, < and a double quote into
            // entities, so the value cannot end the attribute early.
            request.Append(SecurityElement.Escape(this.Description()));
            request.Append("\">\r\n");
            request.Append("<authentication>\r\n");
            XmlFieldWriter.SetValue(request, this.GetConfigValue(0), this.GetFieldValue(0));
            XmlFieldWriter.SetValue(request, this.GetConfigValue(1), this.GetFieldValue(1));
            request.Append("\r\n</authentication>\r\n");
            // Any selector other than 0 or 1 throws EngineException 593, as does any
            // TransactionType other than 0 or 1 for plans.
            if (this.LitleTransactionType() == 0)
            {
                if (this.TransactionType() == 0)
                {
                    // createPlan carries fields 56, 57, 58, 48, 46, 49 and 53 under their
                    // configured names, plus trialIntervalType from FraudCheckId() and active from
                    // the request values.
                    request.Append("<createPlan>\r\n");
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(56), this.GetFieldValue(56));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(57), this.GetFieldValue(57));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(58), this.GetFieldValue(58));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(48), this.GetFieldValue(48));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(46), this.GetFieldValue(46));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(49), this.GetFieldValue(49));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(53), this.GetFieldValue(53));
                    XmlFieldWriter.SetValue(request, "trialIntervalType", this.FraudCheckId());
                    XmlFieldWriter.SetValue(request, "active", base.FindRequestValue("active"));
                    request.Append("\r\n</createPlan>\r\n");
                }
                else if (this.TransactionType() == 1)
                {
                    request.Append("<updatePlan>\r\n");
                    // updatePlan sends only the plan code from field 60 and the active flag.
                    XmlFieldWriter.SetValue(request, "planCode", this.GetFieldValue(60));
                    XmlFieldWriter.SetValue(request, "active", base.FindRequestValue("active"));
                    request.Append("\r\n</updatePlan>\r\n");
                }
                else
                {
                    throw new EngineException(593, "Method not supported for 'Plan' LitleTransactionType.");
                }
            }
            else if (this.LitleTransactionType() == 1)
            {
                if (this.TransactionType() == 0)
                {
                    // A subscription create needs GetCardType() to be non-empty and field 59 to be
                    // non-empty. Either gap throws EngineException 593.
                    if (this.TextLength(this.GetCardType()) == 0)
                        throw new EngineException(593, "This gateway requires the SubscriptionDesc property for all transactions.");
                    request.Append("<");
                    // The element name comes from the authType request value through
                    // XmlConvert.EncodeLocalName, which escapes characters not allowed in a name
                    // (a space becomes _x0020_). The closing tag encodes the same value so that
                    // the tags match.
                    request.Append(XmlConvert.EncodeLocalName(base.FindRequestValue("authType")));
                    // The id, reportGroup (field 58) and customerId (field 24) attributes are
                    // written only when their values are non-empty. Each value is escaped for
                    // attribute use.
                    if (this.TextLength(base.FindRequestValue("id")) > 0)
                    {
                        request.Append(" id=\"");
                        request.Append(SecurityElement.Escape(base.FindRequestValue("id")));
                        request.Append("\"");
                    }
                    if (this.TextLength(this.GetFieldValue(58)) > 0)
                    {
                        request.Append(" reportGroup=\"");
                        request.Append(SecurityElement.Escape(this.GetFieldValue(58)));
                        request.Append("\"");
                    }
                    if (this.TextLength(this.GetFieldValue(24)) > 0)
                    {
                        request.Append(" customerId=\"");
                        request.Append(SecurityElement.Escape(this.GetFieldValue(24)));
                        request.Append("\"");
                    }
                    request.Append(">\r\n  ");
                    if (this.TextLength(this.GetFieldValue(59)) == 0)
                        throw new EngineException(593, "Litle requires the InvoiceNumber property for this type of transaction.");
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(59), this.GetFieldValue(59));
                    XmlFieldWriter.AppendElement(request, this.GetConfigValue(52), this.GetFieldValue(52), true);
                    // When IsValidRequest() holds and orderSource is "ecommerce", "retail" is sent
                    // instead. Every other case sends orderSource as given, including an empty
                    // value.
                    if (this.IsValidRequest() && this.CompareText(base.FindRequestValue("orderSource"), "ecommerce") == 0)
                    {
                        XmlFieldWriter.SetValue(request, "orderSource", "retail");
                    }
                    else
                    {
                        XmlFieldWriter.SetValue(request, "orderSource", base.FindRequestValue("orderSource"));
                    }
                    // The shipping fields are gathered in a separate builder and written later as
                    // one shipToAddress element, placed after the inline billToAddress block.
                    TextBuilder shipTo = new TextBuilder();
                    request.Append("\r\n<billToAddress>\r\n");
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(7), this.GetFieldValue(7));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(25), this.GetFieldValue(25));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(26), this.GetFieldValue(26));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(27), this.GetFieldValue(27));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(28), this.GetFieldValue(28));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(29), this.GetFieldValue(29));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(30), this.GetFieldValue(30));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(31), this.GetFieldValue(31));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(32), this.GetFieldValue(32));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(33), this.GetFieldValue(33));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(34), this.GetFieldValue(34));
                    request.Append("\r\n</billToAddress>\r\n");
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(36), this.GetFieldValue(36));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(38), this.GetFieldValue(38));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(39), this.GetFieldValue(39));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(40), this.GetFieldValue(40));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(41), this.GetFieldValue(41));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(42), this.GetFieldValue(42));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(43), this.GetFieldValue(43));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(44), this.GetFieldValue(44));
                    XmlFieldWriter.SetValue(shipTo, this.GetConfigValue(45), this.GetFieldValue(45));
                    XmlFieldWriter.SetValue(request, "shipToAddress", shipTo.GetText());
                    request.Append("<card>\r\n");
                    // Entries that are not keyed send only the track data. Keyed entries send
                    // fields 8 and 4 and the formatted expiration. Field 5 is written in both
                    // cases.
                    if (!cardData.IsKeyedEntry())
                    {
                        XmlFieldWriter.SetValue(request, "track", cardData.GetTrackData());
                    }
                    else
                    {
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(8), this.GetFieldValue(8));
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(4), this.GetFieldValue(4));
                        XmlFieldWriter.SetValue(request, this.GetConfigValue(2), this.FormatExpirationDate(2));
                    }
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(5), this.GetFieldValue(5));
                    request.Append("\r\n</card>");
                    // The pos block appears only when IsValidRequest() is true, and it follows the
                    // card element.
                    if (this.IsValidRequest())
                    {
                        request.Append("<pos>");
                        // capability defaults to "magstripe" when Comments() is empty.
                        XmlFieldWriter.SetValue(request, "capability",
                            this.TextLength(this.Comments()) > 0 ? this.Comments() : "magstripe");
                        // entryMode is resolved in this order: "notused" when Comments() equals
                        // notused, then "keyed" for keyed entry, then "track1" when the entry data
                        // source is 0, and "track2" otherwise.
                        if (this.CompareText(this.Comments(), "notused") == 0)
                        {
                            XmlFieldWriter.SetValue(request, "entryMode", "notused");
                        }
                        else if (cardData.IsKeyedEntry())
                        {
                            XmlFieldWriter.SetValue(request, "entryMode", "keyed");
                        }
                        else if (((CardEntry)cardData).GetEntryDataSource() == 0)
                        {
                            XmlFieldWriter.SetValue(request, "entryMode", "track1");
                        }
                        else
                        {
                            XmlFieldWriter.SetValue(request, "entryMode", "track2");
                        }
                        // cardholderId falls back to "signature" when TaxAmount() is empty.
                        XmlFieldWriter.SetValue(request, "cardholderId",
                            this.TextLength(this.TaxAmount()) > 0 ? this.TaxAmount() : "signature");
                        request.Append("</pos>");
                    }
                    // The subscription carries fields 56, 49, 50 and 46. Then the text from
                    // ShipMethod() is appended as-is, without SetValue.
                    request.Append("\r\n<recurringRequest>\r\n");
                    request.Append("<subscription>\r\n");
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(56), this.GetFieldValue(56));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(49), this.GetFieldValue(49));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(50), this.GetFieldValue(50));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(46), this.GetFieldValue(46));
                    request.Append(this.ShipMethod());
                    request.Append("\r\n</subscription>\r\n");
                    request.Append("</recurringRequest>\r\n");
                    request.Append("</");
                    request.Append(XmlConvert.EncodeLocalName(base.FindRequestValue("authType")));
                    request.Append(">\r\n");
                }
                else if (this.TransactionType() == 1)
                {
                    // updateSubscription identifies the subscription by field 60. The address and
                    // card are built into one reused builder and then written as billToAddress and
                    // card elements.
                    request.Append("<updateSubscription>\r\n");
                    XmlFieldWriter.SetValue(request, "subscriptionId", this.GetFieldValue(60));
                    XmlFieldWriter.SetValue(request, this.GetConfigValue(56), this.GetFieldValue(56));
                    TextBuilder section = new TextBuilder();
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(7), this.GetFieldValue(7));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(25), this.GetFieldValue(25));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(26), this.GetFieldValue(26));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(27), this.GetFieldValue(27));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(28), this.GetFieldValue(28));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(29), this.GetFieldValue(29));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(30), this.GetFieldValue(30));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(31), this.GetFieldValue(31));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(32), this.GetFieldValue(32));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(33), this.GetFieldValue(33));
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(34), this.GetFieldValue(34));
                    XmlFieldWriter.SetValue(request, "billToAddress", section.GetText());
                    // The builder must be emptied here. Without Clear, the card element would also
                    // contain the address fields written above.
                    section.Clear();
                    if (!cardData.IsKeyedEntry())
                    {
                        XmlFieldWriter.SetValue(section, "track", cardData.GetTrackData());
                    }
                    else
                    {
                        XmlFieldWriter.SetValue(section, this.GetConfigValue(8), this.GetFieldValue(8));
                        XmlFieldWriter.SetValue(section, this.GetConfigValue(4), this.GetFieldValue(4));
                        XmlFieldWriter.SetValue(section, this.GetConfigValue(2), this.FormatExpirationDate(2));
                    }
                    XmlFieldWriter.SetValue(section, this.GetConfigValue(5), this.GetFieldValue(5));
                    XmlFieldWriter.SetValue(request, "card", section.GetText());
                    // billingDate is taken from field 50, the same field the create path writes
                    // under its configured name.
                    XmlFieldWriter.SetValue(request, "billingDate", this.GetFieldValue(50));
                    request.Append(this.ShipMethod());
                    request.Append("</updateSubscription>\r\n");
                }
                else if (this.TransactionType() == 2)
                {
                    // cancelSubscription sends only the subscription id from field 60.
                    request.Append("<cancelSubscription>\r\n");
                    XmlFieldWriter.SetValue(request, "subscriptionId", this.GetFieldValue(60));
                    request.Append("</cancelSubscription>\r\n");
                }
            }
            else
            {
                throw new EngineException(593, "LitleTransactionType must be 0 or 1.");
            }
            request.Append("</litleOnlineRequest>");
            this.SetContentType("text/xml; charset=utf-8");
            this.SetPostData(request.Build());
            // Unlike the GoToBilling path, a failure in SubmitRequest propagates before
            // AppendWithSlash runs, so no reply text is recorded then.
            this.SubmitRequest();
            this.AppendWithSlash(response.GetResponseText());
            // The recurringResponse values are copied only when a responseCode is present. An
            // EngineException raised while reading the paths is swallowed, which leaves the
            // response as SubmitRequest left it.
            try
            {
                if (this.TextLength(this.GetResponseValue("/litleOnlineResponse/[1]/recurringResponse/responseCode")) > 0)
                {
                    response.SetSubscriptionId(this.GetResponseValue("/litleOnlineResponse/[1]/recurringResponse/subscriptionId"));
                    response.SetResponseCode(this.GetResponseValue("/litleOnlineResponse/[1]/recurringResponse/responseCode"));
                    response.SetResponseMessage(this.GetResponseValue("/litleOnlineResponse/[1]/recurringResponse/responseMessage"));
                }
            }
            catch (EngineException)
            {
            }
            return 0;
        }
        /// <summary>
        /// Sends one Moneris recurring request. Field 54 names the inner operation element, and
        /// TransactionType selects the update (1), terminate (2) or create (any other value)
        /// content. The reply is then cleaned of literal "null" values and checked for the recur
        /// success flags.
        /// </summary>
        private int BuildMonerisRequest()
        {
            // Login (field 0), password (field 1) and invoice (field 59) are all required. A
            // missing one throws EngineException 511 before any XML is built.
            if (this.TextLength(this.GetFieldValue(0)) == 0)
                throw new EngineException(511, "Moneris requires the MerchantLogin property to be specified.");
            if (this.TextLength(this.GetFieldValue(1)) == 0)
                throw new EngineException(511, "Moneris requires the MerchantPassword property to be specified.");
            if (this.TextLength(this.GetFieldValue(59)) == 0)
                throw new EngineException(511, "Moneris requires the InvoiceNumber property to be specified.");
            TextBuilder request = new TextBuilder();
            request.Append("<request>");
            XmlFieldWriter.SetValue(request, this.GetConfigValue(0), this.GetFieldValue(0));
            XmlFieldWriter.SetValue(request, this.GetConfigValue(1), this.GetFieldValue(1));
            request.Append("<");
            // The operation element name is field 54 passed through XmlConvert.EncodeLocalName.
            // The closing tag repeats the same encoding so that the tags match.
            request.Append(XmlConvert.EncodeLocalName(this.GetFieldValue(54)));
            request.Append(">");
            XmlFieldWriter.SetValue(request, this.GetConfigValue(59), this.GetFieldValue(59));
            XmlFieldWriter.SetValue(request, this.GetConfigValue(24), this.GetFieldValue(24));
            if (this.TransactionType() == 1)
            {
                // An update identifies the recurrence by field 60 and resends the AVS street and
                // zip with fields 46 and 49 and the add_num and hold request values.
                XmlFieldWriter.SetValue(request, this.GetConfigValue(60), this.GetFieldValue(60));
                XmlFieldWriter.SetValue(request, "avs_street_name", this.GetFieldValue(27));
                XmlFieldWriter.SetValue(request, "avs_zipcode", this.GetFieldValue(31));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(46), this.GetFieldValue(46));
                XmlFieldWriter.SetValue(request, "add_num", base.FindRequestValue("add_num"));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(49), this.GetFieldValue(49));
                XmlFieldWriter.SetValue(request, "hold", base.FindRequestValue("hold"));
            }
            else if (this.TransactionType() == 2)
            {
                XmlFieldWriter.SetValue(request, this.GetConfigValue(60), this.GetFieldValue(60));
                // A terminate sends the recurrence id with terminate fixed to "true" and nothing
                // else.
                XmlFieldWriter.SetValue(request, "terminate", "true");
            }
            else
            {
                XmlFieldWriter.SetValue(request, this.GetConfigValue(52), this.GetFieldValue(52));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(4), this.GetFieldValue(4));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(2), this.FormatExpirationDate(2));
                // crypt_type uses CustomerId() when it is non-empty and "7" otherwise.
                XmlFieldWriter.SetValue(request, "crypt_type",
                    this.TextLength(this.CustomerId()) > 0 ? this.CustomerId() : "7");
                // Customer info nests billing and shipping blocks. Each field goes through
                // AppendElement with true, unlike the SetValue calls elsewhere.
                request.Append("<cust_info>");
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(33), this.GetFieldValue(33), true);
                request.Append("<billing>");
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(25), this.GetFieldValue(25), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(26), this.GetFieldValue(26), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(27), this.GetFieldValue(27), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(29), this.GetFieldValue(29), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(30), this.GetFieldValue(30), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(31), this.GetFieldValue(31), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(32), this.GetFieldValue(32), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(34), this.GetFieldValue(34), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(35), this.GetFieldValue(35), true);
                request.Append("</billing>");
                request.Append("<shipping>");
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(36), this.GetFieldValue(36), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(37), this.GetFieldValue(37), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(38), this.GetFieldValue(38), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(40), this.GetFieldValue(40), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(41), this.GetFieldValue(41), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(42), this.GetFieldValue(42), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(43), this.GetFieldValue(43), true);
                XmlFieldWriter.AppendElement(request, this.GetConfigValue(45), this.GetFieldValue(45), true);
                request.Append("</shipping>");
                request.Append("</cust_info>");
                // The recur block carries fields 47, 50, 49, 48, 46 and 52 and the start_now
                // request value. Field 52 is also written earlier at the top of this branch.
                request.Append("<recur>");
                XmlFieldWriter.SetValue(request, this.GetConfigValue(47), this.GetFieldValue(47));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(50), this.GetFieldValue(50));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(49), this.GetFieldValue(49));
                XmlFieldWriter.SetValue(request, "start_now", base.FindRequestValue("start_now"));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(48), this.GetFieldValue(48));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(46), this.GetFieldValue(46));
                XmlFieldWriter.SetValue(request, this.GetConfigValue(52), this.GetFieldValue(52));
                request.Append("</recur>");
                // avs_info and cvd_info are each built in the same reused builder, emptied between
                // them, so each wrapper holds only its own two fields.
                TextBuilder section = new TextBuilder();
                XmlFieldWriter.SetValue(section, "avs_street_name", this.GetFieldValue(27));
                XmlFieldWriter.SetValue(section, "avs_zipcode", this.GetFieldValue(31));
                XmlFieldWriter.SetValue(request, "avs_info", section.GetText());
                section.Clear();
                XmlFieldWriter.SetValue(section, this.GetConfigValue(6), this.GetFieldValue(6));
                XmlFieldWriter.SetValue(section, this.GetConfigValue(5), this.GetFieldValue(5));
                XmlFieldWriter.SetValue(request, "cvd_info", section.GetText());
            }
            request.Append("</");
            request.Append(XmlConvert.EncodeLocalName(this.GetFieldValue(54)));
            request.Append(">");
            request.Append("</request>");
            this.SetPostData(request.Build());
            this.SubmitRequest();
            this.AppendWithSlash(response.GetResponseText());
            // Any parsed response value equal to the text "null" is replaced by an empty string,
            // so callers see empty fields rather than the word. For example, a RecurSuccess of
            // "null" becomes "".
            for (int index = 0; index < base.ResponsePaths.GetCount(); index++)
            {
                if (this.CompareText(this.GetResponseValue(index), "null") == 0)
                    this.OnFieldParsed(index, "");
            }
            // Exceptions from reading the success flags are swallowed. If the flag element is
            // missing or holds anything other than "true" or "false", the flag keeps its prior
            // value.
            try
            {
                if (this.TransactionType() == 0)
                {
                    if (this.CompareText(this.GetResponseValue("/response/receipt/RecurSuccess"), "true") == 0)
                        response.SetFlag(true);
                    else if (this.CompareText(this.GetResponseValue("/response/receipt/RecurSuccess"), "false") == 0)
                        response.SetFlag(false);
                }
                else if (this.TransactionType() == 1 || this.TransactionType() == 2)
                {
                    // Updates (1) and terminates (2) report through RecurUpdateSuccess, while
                    // creates report through RecurSuccess.
                    if (this.CompareText(this.GetResponseValue("/response/receipt/RecurUpdateSuccess"), "true") == 0)
                        response.SetFlag(true);
                    else if (this.CompareText(this.GetResponseValue("/response/receipt/RecurUpdateSuccess"), "false") == 0)
                        response.SetFlag(false);
                }
            }
            catch (EngineException)
            {
            }
            return 0;
        }
        /// <summary>
        /// Submits a request after making sure ssl_user_id is set, falling back to RoutingNumber()
        /// when no value was supplied. For TransactionType 1 it also reparses the reply into the
        /// profile field lists.
        /// </summary>
        protected internal int SubmitSslUser()
        {
            this.ApplyFieldValues(false);
            if (this.TextLength(base.FindRequestValue("ssl_user_id")) == 0)
            {
                this.SetRequestValue("ssl_user_id", this.RoutingNumber());
            }
            this.SubmitWithFallback();
            this.AppendValue(response.GetResponseText());
            if (this.TransactionType() == 1)
            {
                // Both lists are emptied before ParseFormFields so that values from an earlier
                // reply do not mix with this one. ProfilePaths and the count 20 are passed through
                // unchanged.
                fieldNames.Clear();
                fieldValues.Clear();
                this.ParseFormFields(ProfilePaths, response.GetResponseText(), 20);
            }
            response.CopyTo();
            // After CopyTo, a status equal to "SUCCESS" also counts as success, even if the copied
            // flag was false.
            if (!response.GetFlag() && this.CompareText(response.GetStatus(), "SUCCESS") == 0)
            {
                response.SetFlag(true);
            }
            return 0;
        }
        /// <summary>
        /// Submits the request and copies the reply. When TransactionType is 2 only, it first
        /// resets the card data, box and shipping address, and other types keep that state.
        /// </summary>
        private int ClearTransactionState()
        {
            if (this.TransactionType() == 2)
            {
                cardData.Reset();
                box.Reset();
                shippingAddress.Reset();
            }
            // The resets come before ApplyFieldValues and SubmitWithFallback, so they take effect
            // before this request is built and sent.
            this.ApplyFieldValues(false);
            this.SubmitWithFallback();
            this.AppendValue(response.GetResponseText());
            response.CopyTo();
            return 0;
        }
    }
}
