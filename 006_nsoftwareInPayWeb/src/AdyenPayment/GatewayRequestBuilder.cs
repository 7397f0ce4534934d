/*
 * Builds gateway requests in several shapes and sends them: a SOAP envelope for payment or
 * modification calls, name-value posts with line items and a hash check, a customer-profile XML
 * document, a typed order-form XML document, and plain field submissions. Each method reads
 * indexed values through GetFieldName/GetFieldValue and the level 2 and level 3 helpers, and
 * branches on the value returned by bo(). The finished request goes out through SendWithRetry or
 * SubmitTransaction. The text held in gatewayResponse is then parsed back into response fields.
 * The methods share lineItems, taxInfo, CardData and gatewayResponse, so each method must build
 * and send its request before it reads the response.
 */
#region

using System;
using System.Security;

#endregion

namespace PaymentGateway
{
    internal partial class GatewayRequestBuilder : GatewayConfigurator
    {
        /// <summary>
        /// Builds a SOAP envelope whose body element is named by field 35, sends it, and parses the
        /// reply through ParseAdditionalData. Types 0 and 1 produce a paymentRequest with amount,
        /// card and billing address. Types 2, 3 and 5 produce a modificationRequest that carries
        /// field 42. Any other type throws error 511 before anything is sent. The returned value is
        /// always 0.
        /// </summary>
        protected internal int GetFieldValue()
        {
            var result = 0;
            var request = new TextBuilder();
            var paymentNamespace = new TextBuilder();
            var commonNamespace = new TextBuilder();
            // Two namespace strings are kept: one for payment elements and one for common
            // elements. Amount and address children use the common one, and top-level request
            // children use the payment one.
            paymentNamespace.Set("http://payment.services.adyen.com");
            commonNamespace.Set("http://common.services.adyen.com");

            request.e("<?xml version=\"1.0\"?>\r\n");
            request.e("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" \r\n");
            request.e("               xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" \r\n ");
            request.e("               xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n");
            request.e("  <soap:Body>\r\n");
            request.e("<");
            // The body element name comes from field 35, and the same value closes the element
            // after the switch. The opening and closing tags therefore always match.
            request.e(GetFieldValue(35));
            request.e("");
            request.e(paymentNamespace.q());
            request.e("\">\r\n");

            int houseNumber;
            TextBuilder street, houseNumberText;
            int spaceIndex;
            bool skip;
            // The value of bo() selects the message shape. Every later branch in this method
            // depends on it.
            var transactionType = bo();

            switch (transactionType)
            {
                case 0:
                case 1:
                    request.e("    <ns1:paymentRequest>\r\n");
                    // The amount block is written only when dt of GetCurrencyExponent() is above
                    // 0. Otherwise the request has no amount element at all.
                    skip = dt(GetCurrencyExponent()) <= 0;
                    if (!skip)
                    {
                        request.e("      <amount xmlns=\"http://payment.services.adyen.com\">\r\n");
                        AppendElement(request, GetFieldName(37), GetFieldValue(37), commonNamespace.q());
                        AppendElement(request, GetFieldName(36), GetFieldValue(36), commonNamespace.q());
                        request.e("      </amount>\r\n");
                    }
                    request.e("      <card xmlns=\"http://payment.services.adyen.com\">\r\n");
                    valueWriter.p(request, GetFieldName(5), GetFieldValue(5));
                    valueWriter.p(request, GetFieldName(2), GetFieldValue(2));
                    // Field 3 is written in the form given by FormatExpirationDate, not as its raw
                    // value.
                    valueWriter.p(request, GetFieldName(3), FormatExpirationDate(3));
                    valueWriter.p(request, GetFieldName(7), GetFieldValue(7));
                    valueWriter.p(request, GetFieldName(4), GetFieldValue(4));

                    // The billing address is skipped only when address, city, state and zip all
                    // have dt at or below 0 and country has no positive dt. A lone country value
                    // is enough to emit the block.
                    skip = dt(AddressInfo.GetAddress()) <= 0 && dt(AddressInfo.GetCity()) <= 0 &&
                           dt(AddressInfo.GetState()) <= 0 && dt(AddressInfo.GetZip()) <= 0 &&
                           !(dt(AddressInfo.GetCountry()) > 0);
                    if (!skip)
                    {
                        request.e("\r\n<billingAddress xmlns=\"");
                        request.e(paymentNamespace.q());
                        request.e("\">\r\n");
                        AppendElement(request, GetFieldName(18), GetFieldValue(18), commonNamespace.q());
                        // When a second address line exists, fields 16 and 17 are sent as given.
                        // When it does not, field 16 is split into a street part and a house
                        // number part.
                        skip = dt(AddressInfo.GetAddress2()) <= 0;
                        if (!skip)
                        {
                            AppendElement(request, GetFieldName(16), GetFieldValue(16), commonNamespace.q());
                            AppendElement(request, GetFieldName(17), GetFieldValue(17), commonNamespace.q());
                        }
                        else
                        {
                            // houseNumber comes from de applied to field 16. A result of 0 means
                            // the whole field 16 is sent unchanged.
                            houseNumber = ((LicenseChecker)this).de(GetFieldValue(16));
                            street = new TextBuilder();
                            houseNumberText = new TextBuilder();
                            houseNumberText.Set(GetFieldValue(16));
                            // The street part starts just past the first space. For "12 Main St"
                            // the space is at index 2, so the cut is at 3 and "Main St" remains.
                            // With no space, street is never set.
                            spaceIndex = houseNumberText.IndexOf(' ');
                            skip = spaceIndex == -1;
                            if (!skip)
                            {
                                street.Set(GetFieldValue(16));
                                street.RemoveStart(spaceIndex + 1);
                            }
                            skip = !(houseNumber == 0);
                            if (!skip)
                            {
                                AppendElement(request, GetFieldName(16), GetFieldValue(16), commonNamespace.q());
                            }
                            else
                            {
                                // The house number text is rebuilt from the number itself. For "12
                                // Main St" this sends "Main St" as field 16 and "12" as field 17.
                                houseNumberText.X();
                                houseNumberText.AppendNumber(houseNumber);
                                AppendElement(request, GetFieldName(16), street.q(), commonNamespace.q());
                                AppendElement(request, GetFieldName(17), houseNumberText.q(), commonNamespace.q());
                            }
                        }
                        AppendElement(request, GetFieldName(19), GetFieldValue(19), commonNamespace.q());
                        AppendElement(request, GetFieldName(20), GetFieldValue(20), commonNamespace.q());
                        AppendElement(request, GetFieldName(21), GetFieldValue(21), commonNamespace.q());
                        request.e("</billingAddress>\r\n");
                    }
                    request.e("      </card>\r\n");
                    // The merchant account element takes its value from GetTerminalId. It comes
                    // after the card block, followed by fields 40, 22 and 13.
                    AppendElement(request, "merchantAccount", base.GetTerminalId(), paymentNamespace.q());
                    AppendElement(request, GetFieldName(40), GetFieldValue(40), paymentNamespace.q());
                    AppendElement(request, GetFieldName(22), GetFieldValue(22), paymentNamespace.q());
                    AppendElement(request, GetFieldName(13), GetFieldValue(13), paymentNamespace.q());
                    request.e("</ns1:paymentRequest>\r\n");
                    break;
                case 5:
                case 2:
                case 3:
                    if (transactionType == 5)
                    {
                        // Type 5 first calls FindCurrencyCode with an empty string. It then uses
                        // the same modification layout as types 2 and 3.
                        FindCurrencyCode("");
                    }
                    request.e("<ns1:modificationRequest>\r\n");
                    AppendElement(request, "merchantAccount", base.GetTerminalId(), paymentNamespace.q());
                    // This amount test repeats the payment branch, but here the wrapper element is
                    // modificationAmount in the payment namespace.
                    skip = dt(GetCurrencyExponent()) <= 0;
                    if (!skip)
                    {
                        request.e("<modificationAmount xmlns=\"");
                        request.e(paymentNamespace.q());
                        request.e("\">\r\n");
                        AppendElement(request, GetFieldName(37), GetFieldValue(37), commonNamespace.q());
                        AppendElement(request, GetFieldName(36), GetFieldValue(36), commonNamespace.q());
                        request.e("</modificationAmount>\r\n");
                    }
                    AppendElement(request, GetFieldName(42), GetFieldValue(42), paymentNamespace.q());
                    request.e("</ns1:modificationRequest>\r\n");
                    break;
                default:
                    throw new EngineException(511, "Invalid transaction type for this gateway.");
            }

            request.e("    </");
            request.e(GetFieldValue(35));
            request.e(">\r\n");
            request.e("  </soap:Body>\r\n");
            request.e("</soap:Envelope>\r\n");

            // The content type string, the envelope bytes, the value of GetAuthorisationCode and
            // the value of GetCardType are passed to hn, hG, hq and hA. This happens before
            // SendWithRetry, which is called with no arguments.
            hn("application/soap+xml");
            hG(request.GetBytes());
            hq(base.GetAuthorisationCode());
            hA(base.GetCardType());

            try
            {
                // An EngineException from the send is caught here. ParseAdditionalData therefore
                // still runs on whatever hW holds, and this method returns without rethrowing.
                SendWithRetry();
            }
            catch (EngineException)
            {
            }

            ParseAdditionalData(gatewayResponse.hW());

            return result;
        }

        /// <summary>
        /// Writes one element whose text is escaped with SecurityElement.Escape, so "A&amp;B"
        /// becomes "A&amp;amp;B". It writes nothing and returns 0 when dt of the value is 0, which
        /// lets callers pass optional fields without checking them first.
        /// </summary>
        private int AppendElement(TextBuilder target, string name, string value, string ns)
        {
            var result = 0;
            if (dt(value) == 0) return 0;
            target.e("<");
            target.e(name);
            target.e("");
            target.e(ns);
            target.e("\">");
            target.e(SecurityElement.Escape(value));
            target.e("</");
            target.e(name);
            target.e(">\r\n");
            return result;
        }

        /// <summary>
        /// Reads the standard slash-delimited result fields first and then adjusts them. After that
        /// it walks the additionalData entries of the SOAP reply and copies three known keys into
        /// gatewayResponse.
        /// </summary>
        private int ParseAdditionalData(string response)
        {
            var result = 0;
            SendSlashDelimitedRequest(response);
            // When ht has dt 0 and hj has a positive dt, the hj value is copied into hp and Gd is
            // cleared. This happens before UpdateResponseStatus runs.
            bool skip = dt(gatewayResponse.ht()) != 0 || !(dt(gatewayResponse.hj()) > 0);
            if (!skip)
            {
                gatewayResponse.hp(gatewayResponse.hj());
                gatewayResponse.Gd("");
            }
            UpdateResponseStatus();

            var reader = new XmlDocument(null, new object());
            try
            {
                reader.Reset();
                reader.SetBuildDom(true);
                reader.de(response);
                // The path goes through the first child of Body and that child's first child, so
                // it does not depend on the response element names. The number of children found
                // there sets the loop bound.
                reader.SelectPath("/Envelope/Body/[1]/[1]/additionalData");
                var count = reader.ChildCount();
                // Entries are selected with 1-based positions. A count of 3 visits [1], [2] and
                // [3].
                var index = 1;

                while (index <= count)
                {
                    var path = new TextBuilder();
                    var key = new TextBuilder();
                    var value = new TextBuilder();
                    path.Set("/Envelope/Body/[1]/[1]/additionalData/[");
                    path.AppendNumber(index);
                    path.e("]/key");
                    reader.SelectPath(path.q());
                    key.Set(reader.GetText());
                    // The value is read relative to the key just selected, as that entry's sibling
                    // named value.
                    reader.SelectPath("../value");
                    value.Set(reader.GetText());
                    // Keys are matched ignoring case. avsResult goes to hR, cvcResult to hj and
                    // refusalReasonRaw to Gl, and any other key is read but dropped.
                    skip = !key.EqualsIgnoreCase("avsResult");
                    if (!skip) gatewayResponse.hR(value.q());
                    else
                    {
                        skip = !key.EqualsIgnoreCase("cvcResult");
                        if (!skip) gatewayResponse.hj(value.q());
                        else
                        {
                            skip = !key.EqualsIgnoreCase("refusalReasonRaw");
                            if (!skip) gatewayResponse.Gl(value.q());
                        }
                    }
                    index++;
                }
            }
            catch (EngineException)
            {
            }

            return result;
        }

        /// <summary>
        /// Sends a name-value post, reads the delimited reply and, when a hash secret is
        /// configured, checks the reply's MD5 against the computed one. A mismatch throws error
        /// 542.
        /// </summary>
        protected internal int BuildPostFields()
        {
            const int result = 0;
            int index;
            TextBuilder text, lineItem;
            char delimiter;
            HashBuilder hash;

            // Type 5 calls FindCurrencyCode with an empty string. Types 0 and 1 with a non-empty
            // Gl instead call CardData.hf() and send opaque data fields.
            bool skip = bo() == 5;
            if (skip)
            {
                FindCurrencyCode("");
            }
            else
            {
                skip = (bo() == 1 || bo() == 0) && dt(Gl()) > 0;
                if (skip)
                {
                    CardData.hf();

                    // The descriptor uses GM when it has a positive dt and otherwise falls back to
                    // the fixed descriptor text.
                    t("x_opaque_data_descriptor", dt(GM()) > 0 ? GM() : "COMMON.APPLE.INAPP.PAYMENT");
                    t("x_opaque_data_value", Gl());
                }
            }
            MergeLevelOneFields(false);
            // Card-present requests add market type "2". The device type comes from bn when it is
            // set, else "4".
            skip = IsCardPresent;
            if (skip)
            {
                t("x_market_type", "2");
                t("x_device_type", dt(bn()) > 0 ? bn() : "4");
            }

            MergeLevelTwoFields(false);
            skip = ItemsXml.Length() > 0;
            if (skip)
            {
                lineItems.ParseXml(ItemsXml.q());
                for (index = 0; index < lineItems.ItemCount(); index++)
                {
                    text = new TextBuilder();
                    lineItem = new TextBuilder();

                    // Each item becomes one x_line_item value of six pipe-separated parts: code,
                    // name, description, quantity, unit cost and taxable label. For example,
                    // "A1|Widget|Blue|2|5.00|" followed by the label from BuildTrueFalseLabel.
                    lineItem.e(lineItems.GetProductCode(index));
                    lineItem.e("|");
                    lineItem.e(lineItems.GetItemName(index));
                    lineItem.e("|");
                    lineItem.e(lineItems.GetDescription(index));
                    lineItem.e("|");
                    text.X();
                    text.AppendNumber(lineItems.GetQuantity(index));
                    lineItem.e(text.q());
                    lineItem.e("|");
                    lineItem.e(lineItems.GetUnitCost(index));
                    lineItem.e("|");
                    lineItem.e(BuildTrueFalseLabel(lineItems.IsTaxable(index)));

                    t("x_line_item", lineItem.q());
                }
            }

            SubmitTransaction();
            delimiter = ',';

            // Scans the stored request keys for x_delim_char and takes the first character of its
            // value. The loop does not stop at a match, so the last matching key wins.
            for (index = 0; index < requestKeys.Count(); index++)
            {
                skip = e("x_delim_char", requestKeys.Get(index)) != 0;
                if (!skip)
                {
                    text = new TextBuilder();
                    text.Set(requestValues.Get(index));
                    delimiter = text.CharAt(0);
                }
            }
            // A '\0' delimiter falls back to a comma before the reply is split.
            skip = delimiter != '\0';
            if (!skip) delimiter = ',';

            ExecuteWithDelimiter(gatewayResponse.hW(), delimiter, true);
            skip = dt(base.GetHashSecret()) <= 0;
            if (!skip)
            {
                // The hash input is the secret, then the authorisation code, then hZ from the
                // response, then the currency exponent value, in that order. The hex MD5 is
                // compared with input value 37.
                hash = new HashBuilder();
                hash.SetValue(base.GetHashSecret());
                hash.Append(base.GetAuthorisationCode());
                hash.Append(gatewayResponse.hZ());
                hash.Append(GetCurrencyExponent());
                hash.HashMd5();
                hash.ToHex();
                skip = e(hash.GetResult(), inputValues.Get(37)) == 0;
                if (!skip)
                    throw new EngineException(542, "Hash data returned from server differs from computed hash. (Use Config method to add HASHVALUE).");
            }

            return result;
        }

        /// <summary>
        /// Builds a customer-profile transaction XML with authentication fields 0 and 1 and a
        /// transaction element named by field 35, then sends it. The directResponse text is split
        /// on commas. On a send error, error-response fields are copied out first, and the
        /// exception is then rethrown unless its code is 207.
        /// </summary>
        protected internal int BuildCustomerProfileRequest()
        {
            const int result = 0;
            var request = new TextBuilder();
            var details = new TextBuilder();

            // taxInfo is reset and then filled from GetCardType only when that text is non-empty.
            // The later tax, shipping and duty names read their values from taxInfo.
            taxInfo.Reset();
            int index;
            bool skip;

            skip = dt(GetCardType()) <= 0;
            if (!skip)
            {
                taxInfo.ParseXml(GetCardType());
            }

            request.e("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            request.e("<createCustomerProfileTransactionRequest xmlns=\"AnetApi/xml/v1/schema/AnetApiSchema.xsd\">\n");
            request.e("<merchantAuthentication>\n");
            valueWriter.p(request, GetFieldName(0), GetFieldValue(0));
            valueWriter.p(request, GetFieldName(1), GetFieldValue(1));
            request.e("\n</merchantAuthentication>\n");
            valueWriter.p(request, GetFieldName(38), GetFieldValue(38));
            request.e("\n<transaction>\n");
            request.e("<");
            request.e(GetFieldValue(35));
            request.e(">\n");

            // Type 5 omits amount, tax, shipping, duty and line items. Only the profile ids and
            // field 42 follow.
            skip = bo() == 5;
            if (!skip)
            {
                valueWriter.p(request, GetFieldName(36), GetFieldValue(36));
                details.X();
                // Tax, shipping and duty each pair a level 2 value with the name and description
                // keys read from taxInfo. X is called on details before each group is written.
                valueWriter.p(details, GetLevel2FieldName(1), GetLevel2FieldValue(1));
                valueWriter.p(details, "name", taxInfo.hy("tax_name"));
                valueWriter.p(details, "description", taxInfo.hy("tax_description"));
                valueWriter.p(request, "tax", details.q());
                details.X();
                valueWriter.p(details, GetLevel2FieldName(6), GetLevel2FieldValue(6));
                valueWriter.p(details, "name", taxInfo.hy("shipping_name"));
                valueWriter.p(details, "description", taxInfo.hy("shipping_description"));
                valueWriter.p(request, "shipping", details.q());
                details.X();
                valueWriter.p(details, GetLevel2FieldName(5), GetLevel2FieldValue(5));
                valueWriter.p(details, "name", taxInfo.hy("duty_name"));
                valueWriter.p(details, "description", taxInfo.hy("duty_description"));
                valueWriter.p(request, "duty", details.q());

                skip = ItemsXml.Length() <= 0;
                if (!skip)
                {
                    lineItems.ParseXml(ItemsXml.q());
                    for (index = 0; index < lineItems.ItemCount(); index++)
                    {
                        // Every item gets its own lineItems element holding level 3 fields 6, 2,
                        // 3, 0, 5 and 10 for that item index.
                        request.e("\n<lineItems>\n");

                        valueWriter.p(request, GetLevel3FieldName(6), GetLevel3FieldValue(index, 6));
                        valueWriter.p(request, GetLevel3FieldName(2), GetLevel3FieldValue(index, 2));
                        valueWriter.p(request, GetLevel3FieldName(3), GetLevel3FieldValue(index, 3));
                        valueWriter.p(request, GetLevel3FieldName(0), GetLevel3FieldValue(index, 0));
                        valueWriter.p(request, GetLevel3FieldName(5), GetLevel3FieldValue(index, 5));
                        valueWriter.p(request, GetLevel3FieldName(10), GetLevel3FieldValue(index, 10));
                        request.e("\n</lineItems>\n");
                    }
                }
            }
            valueWriter.p(request, "customerProfileId", Ge());
            valueWriter.p(request, "customerPaymentProfileId", GW());
            valueWriter.p(request, "customerShippingAddressId", Gy());

            // Types 2 and 5 send only field 42. Every other type sends an order element with
            // fields 40 and 39 and level 2 field 0.
            skip = bo() != 2 && !(bo() == 5);
            if (!skip)
            {
                valueWriter.p(request, GetFieldName(42), GetFieldValue(42));
            }
            else
            {
                details.X();
                valueWriter.p(details, GetFieldName(40), GetFieldValue(40));
                valueWriter.p(details, GetFieldName(39), GetFieldValue(39));
                valueWriter.p(details, GetLevel2FieldName(0), GetLevel2FieldValue(0));
                valueWriter.p(request, "order", details.q());

                // Inside the order branch, type 3 adds field 42. The remaining types add level 2
                // field 2, the recurringBilling request value and field 5.
                skip = !(bo() == 3);
                if (!skip)
                {
                    valueWriter.p(request, GetFieldName(42), GetFieldValue(42));
                }
                else
                {
                    valueWriter.p(request, GetLevel2FieldName(2), GetLevel2FieldValue(2));
                    valueWriter.p(request, "recurringBilling", base.FindRequestValue("recurringBilling"));
                    valueWriter.p(request, GetFieldName(5), GetFieldValue(5));
                }
            }

            // Field 41 is added only for type 6. It is placed after the order branch, which type 6
            // also passes through.
            skip = bo() != 6;
            if (!skip)
            {
                valueWriter.p(request, GetFieldName(41), GetFieldValue(41));
            }

            request.e("\n</");
            request.e(GetFieldValue(35));
            request.e(">\n");
            request.e("</transaction>\n");
            request.e("</createCustomerProfileTransactionRequest>");

            hn("text/xml");
            hG(request.GetBytes());
            var reader = new XmlDocument(null, new object());
            details.X();
            try
            {
                SendWithRetry();

                reader.SetBuildDom(true);
                // On success, only the directResponse node is used. Its text goes through the same
                // comma-delimited reader as the post replies.
                reader.de(gatewayResponse.hW());
                reader.SelectPath("/createCustomerProfileTransactionResponse/directResponse");
                details.Set(reader.GetText());
                ExecuteWithDelimiter(details.q(), ',', true);
            }
            catch (EngineException ex)
            {
                reader.SetBuildDom(true);
                reader.de(gatewayResponse.hW());
                // The error path reads result code, message text and message code into parsed
                // fields 0, 10 and 9. This runs before the rethrow decision, so callers see them
                // either way.
                reader.SelectPath("/ErrorResponse/messages/resultCode");
                OnFieldParsed(0, reader.GetText());
                reader.SelectPath("/ErrorResponse/messages/message/text");
                OnFieldParsed(10, reader.GetText());
                reader.SelectPath("/ErrorResponse/messages/message/code");
                OnFieldParsed(9, reader.GetText());

                // Error code 207 is absorbed and the method returns 0. Any other code is rethrown
                // after the error fields are stored.
                skip = ex.A() == 207;
                if (!skip) throw ex;
            }

            return result;
        }

        /// <summary>
        /// Sends level 1 and level 2 fields plus numbered level 3 fields for each item, then reads
        /// the reply with SendLevelThreeRequest and CopyTo.
        /// </summary>
        protected internal int PrepareLineItemFields()
        {
            const int result = 0;
            MergeLevelOneFields(false);
            MergeLevelTwoFields(false);

            bool check = ItemsXml.Length() > 0;
            if (check)
            {
                int itemIndex, fieldIndex;
                var fieldName = new TextBuilder();
                fieldName.X();
                // Purchasing level "3" goes under the credit-service key for type 4 and under the
                // capture-service key for all other types.
                t(bo() == 4 ? "ccCreditService_purchasingLevel" : "ccCaptureService_purchasingLevel", "3");
                lineItems.ParseXml(ItemsXml.q());
                for (itemIndex = 0; itemIndex < lineItems.ItemCount(); itemIndex++)
                {
                    // Every item is checked against each field index up to base.Cache.Count().
                    // Only values with a positive dt are sent.
                    for (fieldIndex = 0; fieldIndex < base.Cache.Count(); fieldIndex++)
                    {
                        check = dt(GetLevel3FieldValue(itemIndex, fieldIndex)) <= 0;
                        if (!check)
                        {
                            fieldName.Set(GetLevel3FieldName(fieldIndex));
                            // The field name gets the 1-based item number. Item index 0 with field
                            // name "itemCode" is sent as "itemCode1".
                            fieldName.AppendNumber(itemIndex + 1);
                            t(fieldName.q(), GetLevel3FieldValue(itemIndex, fieldIndex));
                        }
                    }
                }
                int specialIndex;
                // Special fields from the item XML are sent under their own names, once, outside
                // the per-item loop.
                for (specialIndex = 0; specialIndex < lineItems.SpecialFieldCount(); specialIndex++)
                {
                    t(lineItems.GetSpecialFieldName(specialIndex), lineItems.GetSpecialFieldValue(specialIndex));
                }
            }

            SubmitTransaction();
            SendLevelThreeRequest(gatewayResponse.hW());
            gatewayResponse.CopyTo();
            return result;
        }

        /// <summary>
        /// Sends level 1 fields, a CARD tender type and level 2 fields, then reads the reply. A
        /// submission EngineException is caught, so the reply is still read and this method does
        /// not throw it.
        /// </summary>
        protected internal int SubmitCardPayment()
        {
            const int result = 0;
            MergeLevelOneFields(false);

            t("tender_type", "CARD");

            MergeLevelTwoFields(false);

            try
            {
                SubmitTransaction();
            }
            catch (EngineException)
            {
            }

            SendLevelThreeRequest(gatewayResponse.hW());
            gatewayResponse.CopyTo();
            return result;
        }

        /// <summary>
        /// Sends a debit-style submission carrying an uppercase MD5 hex seal, and restores the
        /// PAYMENT_TYPE request pair afterwards.
        /// </summary>
        protected internal int SubmitDebitPayment()
        {
            const int result = 0;
            var paymentType = new TextBuilder();
            // The original PAYMENT_TYPE value is saved first so it can be put back after the
            // merges, which read the temporary value.
            paymentType.Set(base.FindRequestValue("PAYMENT_TYPE"));
            // DEBIT is forced only when field 12 or field 11 has a positive dt. LoadRequestPairs
            // then applies it before the merges.
            bool skip = dt(GetFieldValue(12)) <= 0 && !(dt(GetFieldValue(11)) > 0);
            if (!skip)
            {
                base.AddRequestPair("PAYMENT_TYPE", "DEBIT");
                LoadRequestPairs(requestPairs);
            }
            MergeLevelOneFields(false);
            MergeLevelTwoFields(false);
            var seal = new HashBuilder();
            // The seal hashes fields 1, 0, 35, 36, 42, 14 and 4 in that order. Reordering them
            // changes the seal.
            seal.Append(GetFieldValue(1));
            seal.Append(GetFieldValue(0));
            seal.Append(GetFieldValue(35));
            seal.Append(GetFieldValue(36));
            seal.Append(GetFieldValue(42));
            seal.Append(GetFieldValue(14));
            seal.Append(GetFieldValue(4));
            seal.HashMd5();
            seal.ToHex();
            seal.ToUpperCase();
            t("TAMPER_PROOF_SEAL", seal.GetResult());

            // USER_ID is sent only when GetTerminalId has a positive dt.
            skip = dt(base.GetTerminalId()) <= 0;
            if (!skip)
            {
                t("USER_ID", base.GetTerminalId());
            }
            // The saved PAYMENT_TYPE is restored before submission. The DEBIT setting therefore
            // lasts only through the merges above.
            base.AddRequestPair("PAYMENT_TYPE", paymentType.q());

            try
            {
                SubmitTransaction();
            }
            catch (EngineException)
            {
            }

            // FinalizeResponse runs whether or not the submission threw, because the exception is
            // caught above.
            FinalizeResponse(gatewayResponse.hW());
            return result;
        }

        /// <summary>
        /// Reads the reply with SendLevelThreeRequest and CopyTo. When t of ht and "1" is non-zero,
        /// hI is copied into Gl and ht into GK.
        /// </summary>
        private int FinalizeResponse(string response)
        {
            const int result = 0;
            SendLevelThreeRequest(gatewayResponse.hW());
            gatewayResponse.CopyTo();
            if (((LicenseChecker)this).t(gatewayResponse.ht(), "1") != 0)
            {
                gatewayResponse.Gl(gatewayResponse.hI());
                gatewayResponse.GK(gatewayResponse.ht());
            }
            return result;
        }

        /// <summary>
        /// For types 2, 3 and 5, card, billing, shipping and currency exponent data are cleared
        /// before the merges, so those values are not sent. Types 3 and 5 also call
        /// FindRequestValue with an empty string.
        /// </summary>
        protected internal int ApplyTaxExemption()
        {
            const int result = 0;
            bool skip = bo() != 3 && bo() != 5 && !(bo() == 2);
            if (!skip)
            {
                CardData.hf();
                AddressInfo.Reset();
                ShippingInfo.Reset();
                FindCurrencyExponent("");

                skip = bo() == 2;
                if (!skip) FindRequestValue("");
            }

            MergeLevelOneFields(false);
            MergeLevelTwoFields(false);

            // taxexempt is sent only when taxInfo.hv() returns 1.
            skip = !(taxInfo.hv() == 1);
            if (!skip)
            {
                t("taxexempt", BuildTrueFalseLabel(true));
            }

            SubmitTransaction();
            SendLevelThreeRequest(gatewayResponse.hW());
            gatewayResponse.CopyTo();
            return result;
        }

        /// <summary>
        /// Builds a typed order-form XML document with user, payment, billing, shipping, item and
        /// totals sections. It sends the document, reads the slash-delimited reply, and clears GK
        /// and Gl when the reply shows state "1" with the text "Approved.".
        /// </summary>
        protected internal int BuildOrderFormDoc()
        {
            const int result = 0;
            var request = new TextBuilder();
            request.e("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> \n");
            request.e("<EngineDocList>\n");
            request.e("  <DocVersion DataType=\"String\">1.0</DocVersion>\n");
            request.e("  <EngineDoc>\n");
            request.e("    <ContentType DataType=\"String\">OrderFormDoc</ContentType>\n");
            request.e("    <User>");
            AppendTypedElement(request, "Alias", base.GetMerchantAlias(), "String");
            AppendTypedElement(request, "ClientId", base.GetTerminalId(), "S32");
            AppendTypedElement(request, GetFieldName(0), GetFieldValue(0), "String");
            AppendTypedElement(request, GetFieldName(1), GetFieldValue(1), "String");
            request.e("    </User>\n");
            request.e("    <Instructions>\n");
            request.e("      <Pipeline DataType=\"String\">Payment</Pipeline>\n");
            request.e("    </Instructions>\n");
            request.e("    <OrderFormDoc>\n");

            var mode = new TextBuilder();
            // Mode starts from field 44 and is replaced by the "Mode" request value when that
            // value has a positive dt.
            mode.Set(GetFieldValue(44));
            bool skip = dt(base.FindRequestValue("Mode")) <= 0;
            if (!skip) mode.Set(base.FindRequestValue("Mode"));
            AppendTypedElement(request, GetFieldName(44), mode.q(), "String");

            // Types 2, 3 and 5 send only field 42 in place of the consumer section. All other
            // types send field 38 and the full consumer block.
            skip = bo() != 2 && bo() != 5 && !(bo() == 3);
            if (!skip)
            {
                AppendTypedElement(request, GetFieldName(42), GetFieldValue(42), "String");
            }
            else
            {
                AppendTypedElement(request, GetFieldName(38), GetFieldValue(38), "String");
                request.e("      <Consumer>\n");
                AppendTypedElement(request, GetFieldName(22), GetFieldValue(22), "String");
                request.e("        <PaymentMech>\n");
                request.e("          <Type DataType=\"String\">CreditCard</Type>\n");
                request.e("          <CreditCard>\n");

                // When CardData.hR() is false, only fields 9 and 10 are written. When it is true,
                // the card number, expiry, holder and issue fields are written.
                skip = CardData.hR();
                if (!skip)
                {
                    AppendTypedElement(request, GetFieldName(9), GetFieldValue(9), "String");
                    AppendTypedElement(request, GetFieldName(10), GetFieldValue(10), "String");
                }
                else
                {
                    AppendTypedElement(request, GetFieldName(4), GetFieldValue(4), "String");
                    AppendTypedElement(request, GetFieldName(2), FormatExpirationDate(2), "ExpirationDate");
                    AppendTypedElement(request, GetFieldName(6), GetFieldValue(6), "String");
                    AppendTypedElement(request, GetFieldName(5), GetFieldValue(5), "String");
                    AppendTypedElement(request, GetFieldName(8), GetFieldValue(8), "S32");
                    AppendTypedElement(request, "IssueNum", GG(), "String");
                }
                // StartDate is written only when both Gn and Gs have a positive dt, joined as Gn,
                // "/", Gs.
                skip = dt(Gn()) <= 0 || !(dt(Gs()) > 0);
                if (!skip)
                {
                    var startDate = new TextBuilder();
                    startDate.Set(Gn());
                    startDate.e("/");
                    startDate.e(Gs());

                    AppendTypedElement(request, "StartDate", startDate.q(), "StartDate");
                }
                request.e("          </CreditCard>\n");
                request.e("        </PaymentMech>\n");

                // BillTo appears when either the contact fields or the address fields have a
                // value. The inner Address element needs address data of its own.
                skip = IsBillContactEmpty() && IsAddressEmpty();
                if (!skip)
                {
                    request.e("        <BillTo>\n");
                    request.e("          <Location>\n");
                    AppendTypedElement(request, GetFieldName(22), GetFieldValue(22), "String");
                    AppendTypedElement(request, GetFieldName(13), GetFieldValue(13), "String");
                    AppendTypedElement(request, GetFieldName(24), GetFieldValue(24), "String");
                    AppendTypedElement(request, GetFieldName(23), GetFieldValue(23), "String");

                    skip = IsAddressEmpty();
                    if (!skip)
                    {
                        request.e("            <Address>\n");
                        AppendTypedElement(request, GetFieldName(16), GetFieldValue(16), "String");
                        AppendTypedElement(request, GetFieldName(17), GetFieldValue(17), "String");
                        AppendTypedElement(request, GetFieldName(20), GetFieldValue(20), "String");
                        AppendTypedElement(request, GetFieldName(18), GetFieldValue(18), "String");
                        AppendTypedElement(request, GetFieldName(19), GetFieldValue(19), "String");
                        AppendTypedElement(request, GetFieldName(14), GetFieldValue(14), "String");
                        AppendTypedElement(request, GetFieldName(15), GetFieldValue(15), "String");
                        AppendTypedElement(request, GetFieldName(7), GetFieldValue(7), "String");
                        AppendTypedElement(request, GetFieldName(21), GetFieldValue(21), "String");
                        request.e("            </Address>\n");
                    }
                    request.e("          </Location>\n");
                    request.e("        </BillTo>\n");
                }
                // ShipTo follows the same rule as BillTo, using contact fields 33 and 34 and
                // ship-address fields 25 to 32.
                skip = IsShipContactEmpty() && IsShipAddressEmpty();
                if (!skip)
                {
                    request.e("        <ShipTo>\n");
                    request.e("          <Location>\n");
                    AppendTypedElement(request, GetFieldName(33), GetFieldValue(33), "String");
                    AppendTypedElement(request, GetFieldName(34), GetFieldValue(34), "String");

                    skip = IsShipAddressEmpty();
                    if (!skip)
                    {
                        request.e("            <Address>\n");
                        AppendTypedElement(request, GetFieldName(27), GetFieldValue(27), "String");
                        AppendTypedElement(request, GetFieldName(28), GetFieldValue(28), "String");
                        AppendTypedElement(request, GetFieldName(31), GetFieldValue(31), "String");
                        AppendTypedElement(request, GetFieldName(29), GetFieldValue(29), "String");
                        AppendTypedElement(request, GetFieldName(30), GetFieldValue(30), "String");
                        AppendTypedElement(request, GetFieldName(25), GetFieldValue(25), "String");
                        AppendTypedElement(request, GetFieldName(26), GetFieldValue(26), "String");
                        AppendTypedElement(request, GetFieldName(32), GetFieldValue(32), "String");
                        request.e("            </Address>\n");
                    }
                    request.e("          </Location>\n");
                    request.e("        </ShipTo>\n");
                }

                request.e("      </Consumer>\n");
            }

            skip = dt(GetFieldCount()) <= 0;
            if (!skip)
            {
                request.e("      <OrderItemList>\n");
                // The item XML is read from GetFieldCount, not from ItemsXml as in the other
                // methods.
                lineItems.ParseXml(GetFieldCount());

                int index;
                for (index = 0; index < lineItems.ItemCount(); index++)
                {
                    request.e("        <OrderItem>\n");
                    AppendTypedElement(request, GetLevel3FieldName(1), GetLevel3FieldValue(index, 1), "String");
                    AppendTypedElement(request, GetLevel3FieldName(3), GetLevel3FieldValue(index, 3), "String");
                    AppendTypedElement(request, GetLevel3FieldName(7), GetLevel3FieldValue(index, 7), "Money");
                    AppendTypedElement(request, GetLevel3FieldName(8), GetLevel3FieldValue(index, 8), "Numeric");
                    AppendTypedElement(request, GetLevel3FieldName(2), GetLevel3FieldValue(index, 2), "String");
                    AppendTypedElement(request, GetLevel3FieldName(6), GetLevel3FieldValue(index, 6), "String");
                    AppendTypedElement(request, GetLevel3FieldName(0), GetLevel3FieldValue(index, 0), "S32");
                    // The taxable flag is written as "Y" or "N" from IsTaxable, not from a stored
                    // level 3 value.
                    AppendTypedElement(request, GetLevel3FieldName(10), lineItems.IsTaxable(index) ? "Y" : "N", "String");
                    AppendTypedElement(request, GetLevel3FieldName(11), GetLevel3FieldValue(index, 11), "Money");
                    AppendTypedElement(request, GetLevel3FieldName(12), GetLevel3FieldValue(index, 12), "Numeric");
                    AppendTypedElement(request, GetLevel3FieldName(13), GetLevel3FieldValue(index, 13), "String");
                    AppendTypedElement(request, GetLevel3FieldName(9), GetLevel3FieldValue(index, 9), "Money");
                    AppendTypedElement(request, GetLevel3FieldName(5), GetLevel3FieldValue(index, 5), "Money");
                    AppendTypedElement(request, GetLevel3FieldName(4), GetLevel3FieldValue(index, 4), "String");
                    request.e("        </OrderItem>\n");
                }
                request.e("      </OrderItemList>\n");
            }
            request.e("      <Transaction>\n");
            AppendTypedElement(request, GetFieldName(40), GetFieldValue(40), "String");
            AppendTypedElement(request, GetFieldName(35), GetFieldValue(35), "String");
            AppendTypedElement(request, GetFieldName(39), GetFieldValue(39), "String");

            skip = bo() != 6;
            if (!skip)
            {
                AppendTypedElement(request, GetFieldName(41), GetFieldValue(41), "String");
            }

            // When card present, CardholderPresentCode comes from Gh if it is set, otherwise "14"
            // when CardData.hR() is true and "1" when it is false. When not present, only Gh is
            // used, so an empty Gh writes nothing.
            skip = IsCardPresent;
            if (skip)
            {
                skip = dt(Gh()) > 0;
                if (skip)
                {
                    AppendTypedElement(request, "CardholderPresentCode", Gh(), "S32");
                }
                else
                {
                    skip = CardData.hR();
                    if (skip)
                    {
                        AppendTypedElement(request, "CardholderPresentCode", "14", "S32");
                    }
                    else
                    {
                        AppendTypedElement(request, "CardholderPresentCode", "1", "S32");
                    }
                }
            }
            else
            {
                AppendTypedElement(request, "CardholderPresentCode", Gh(), "S32");
            }

            // Totals are written only when the currency exponent has a positive dt. The level 2
            // money fields inside them also need GetCardType to be non-empty.
            skip = dt(GetCurrencyExponent()) <= 0;
            if (!skip)
            {
                request.e("        <CurrentTotals>\n");
                request.e("          <Totals>\n");
                AppendTypedElement(request, GetFieldName(36), GetFieldValue(36), "Money");

                skip = dt(GetCardType()) <= 0;
                if (!skip)
                {
                    taxInfo.ParseXml(GetCardType());
                    AppendTypedElement(request, GetLevel2FieldName(5), GetLevel2FieldValue(5), "Money");
                    AppendTypedElement(request, GetLevel2FieldName(6), GetLevel2FieldValue(6), "Money");
                    AppendTypedElement(request, GetLevel2FieldName(1), GetLevel2FieldValue(1), "Money");
                }

                request.e("          </Totals>\n");
                request.e("        </CurrentTotals>\n");
            }
            skip = dt(GetCardType()) <= 0;
            if (!skip)
            {
                AppendTypedElement(request, GetLevel2FieldName(0), GetLevel2FieldValue(0), "String");
                // Level 2 field 2 goes through ParseTrueFalse before being written as an S32
                // value.
                AppendTypedElement(request, GetLevel2FieldName(2), ParseTrueFalse(GetLevel2FieldValue(2)), "S32");
            }

            request.e("      </Transaction>\n");
            request.e("    </OrderFormDoc>\n");
            request.e("  </EngineDoc>\n");
            request.e("</EngineDocList>\n");

            hG(request.GetBytes());
            // Unlike GetFieldValue, a send failure here is not caught and propagates to the
            // caller.
            SendWithRetry();
            SendSlashDelimitedRequest(gatewayResponse.hW());

            // GK and Gl are cleared only when state equals "1" and zip equals "Approved."
            // together.
            skip = !gatewayResponse.state.IsEqualTo("1") || !gatewayResponse.zip.IsEqualTo("Approved.");
            if (!skip)
            {
                gatewayResponse.GK("");
                gatewayResponse.Gl("");
            }

            return result;
        }

        /// <summary>
        /// Writes one element carrying a DataType attribute, with its text escaped by
        /// SecurityElement.Escape. Nothing is written when dt of the value is 0. The whole element
        /// is built first and then added to target as one piece.
        /// </summary>
        private int AppendTypedElement(TextBuilder target, string name, string value, string dataType)
        {
            var result = 0;
            TextBuilder element;

            bool hasValue = !(dt(value) == 0);
            if (!hasValue) return 0;

            element = new TextBuilder();

            element.Set("<");

            element.e(name);
            element.e(" DataType=\"");
            element.e(dataType);

            // The Currency attribute is added when e of dataType and "Money" is 0. It uses
            // GetCurrencyCode when that is non-empty and "840" otherwise.
            hasValue = !(e(dataType, "Money") == 0);
            if (!hasValue)
            {
                element.e("\" Currency=\"");
                element.e(dt(base.GetCurrencyCode()) == 0 ? "840" : base.GetCurrencyCode());
            }

            element.e("\">");

            element.e(SecurityElement.Escape(value));
            element.e("</");

            element.e(name);
            element.e(">\n");

            target.e(element.q());
            return result;
        }

        /// <summary>
        /// True only when all nine billing address fields have dt equal to 0. Any single filled
        /// field makes it false.
        /// </summary>
        private bool IsAddressEmpty()
        {
            return dt(GetFieldValue(16)) == 0 && dt(GetFieldValue(17)) == 0 && dt(GetFieldValue(20)) == 0 &&
                   dt(GetFieldValue(18)) == 0 && dt(GetFieldValue(19)) == 0 && dt(GetFieldValue(14)) == 0 &&
                   dt(GetFieldValue(15)) == 0 && dt(GetFieldValue(7)) == 0 && dt(GetFieldValue(21)) == 0;
        }

        /// <summary>
        /// True only when all four billing contact fields, 22, 13, 24 and 23, have dt equal to 0.
        /// </summary>
        private bool IsBillContactEmpty()
        {
            return dt(GetFieldValue(22)) == 0 && dt(GetFieldValue(13)) == 0 && dt(GetFieldValue(24)) == 0 &&
                   dt(GetFieldValue(23)) == 0;
        }

        /// <summary>
        /// True only when all eight shipping address fields, 25 to 32, have dt equal to 0.
        /// </summary>
        private bool IsShipAddressEmpty()
        {
            return dt(GetFieldValue(27)) == 0 && dt(GetFieldValue(28)) == 0 && dt(GetFieldValue(31)) == 0 &&
                   dt(GetFieldValue(29)) == 0 && dt(GetFieldValue(30)) == 0 && dt(GetFieldValue(25)) == 0 &&
                   dt(GetFieldValue(26)) == 0 && dt(GetFieldValue(32)) == 0;
        }

        /// <summary>
        /// True only when shipping contact fields 33 and 34 both have dt equal to 0.
        /// </summary>
        private bool IsShipContactEmpty()
        {
            return dt(GetFieldValue(33)) == 0 && dt(GetFieldValue(34)) == 0;
        }

        /// <summary>
        /// Sends level 1 fields with a Callback value and reads the slash-delimited reply on both
        /// success and failure.
        /// </summary>
        private int SubmitWithCallback()
        {
            var result = 0;
            MergeLevelOneFields(false);
            // Callback defaults to GetNameOnCard only when no "Callback" request value exists. An
            // explicit value is kept.
            if (dt(base.FindRequestValue("Callback")) == 0) t("Callback", base.GetNameOnCard());
            try
            {
                SubmitTransaction();
            }
            catch (EngineException ex)
            {
                // The reply is parsed before the exception is rethrown, so response fields are
                // filled even when the submission fails.
                SendSlashDelimitedRequest(gatewayResponse.hW());
                throw ex;
            }

            SendSlashDelimitedRequest(gatewayResponse.hW());
            return result;
        }
    }
}
