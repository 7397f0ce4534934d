/*
 * Builds outbound payment-gateway requests in several formats and, for some of them, parses the
 * reply into numbered response fields. Each Build method collects fields according to the value of
 * bo(). It either writes them into a TextBuilder that goes to hG before SendWithRetry, or passes
 * name/value pairs to t before SubmitTransaction. The reply read from gatewayResponse.hW() then
 * goes to a handler such as SendSlashDelimitedRequest, SendLevelThreeRequest, ExecuteWithDelimiter
 * or OnFieldParsed. The methods share CardData, AddressInfo, requestKeys/requestValues, lineItems,
 * taxInfo, base.Keys and gatewayResponse. Where a method calls CardData.hf() or resets values, it
 * does so before MergeLevelOneFields, so the merge sees the changed state. Every method returns 0
 * when it ends normally and reports failures as EngineException.
 */
using System;

namespace PaymentGateway
{
  internal partial class GatewayRequestBuilder : GatewayConfigurator
  {
     /// <summary>
     /// Builds a REQUEST/TRANSACTION/FIELDS envelope whose KEY attribute is the authorisation code.
     /// It writes fixed service fields, an entry mode chosen by card presence, the non-empty
     /// buffered fields and the caller's request pairs. It sends the bytes and hands the reply to
     /// SendSlashDelimitedRequest. It returns 0 unless a call below throws.
     /// </summary>
     protected internal int BuildKeyedRequest()
     {
          int result;
          TextBuilder request;
          TextBuilder entryMode;
          int index;
          result = 0;
          request = new TextBuilder();
          request.e("<REQUEST KEY=\"");
          // The authorisation code is placed between the KEY quotes exactly as returned, with no
          // escaping done here.
          request.e(base.GetAuthorisationCode());
          request.e("\" PROTOCOL=\"1\" FMT=\"1\" ENCODING=\"0\">\r\n");
          request.e("<TRANSACTION>\r\n");
          request.e("<FIELDS>\r\n");
          // terminalid
          valueWriter.p(request,
          "TERMINAL_ID",
          base.GetTerminalId());
          // verbose_output
          valueWriter.p(request,
          "VERBOSE_RESPONSE",
          "1");
          // service_type
          valueWriter.p(request,
          "SERVICE_TYPE",
          (this.bo() == 3 || this.bo() == 4) ? "CREDIT" : "DEBIT");
          // Card-present requests get SERVICE_FORMAT "1020" and all others get "1010";
          // SERVICE_TYPE above is "CREDIT" only when bo() is 3 or 4.
          valueWriter.p(request,
          "SERVICE_FORMAT",
          IsCardPresent ? "1020" : "1010");
          // service
          valueWriter.p(request,
          "SERVICE",
          "CC");
          // Entry mode is "2" for a card-present keyed entry, "1" for a card-present non-keyed
          // entry and "3" when no card is present. The switch below sends it only for some bo()
          // values.
          entryMode = new TextBuilder();
          if (IsCardPresent)
          {
               if (CardData.IsKeyedEntry())
               {
                    entryMode.Set("2");
               }
               else
               {
                    entryMode.Set("1");
               }
          }
          else
          {
               entryMode.Set("3");
          }
          // When bo() is 0, 1 or 4, ENTRY_MODE is written. When it is 6, AUTH_SOURCE_CODE "6" goes
          // out first and then ENTRY_MODE. When it is 2, 3 or 5, no entry mode is sent; instead
          // CardData.hf(), AddressInfo.Reset() and FindRequestValue("") run. Any other value adds
          // nothing. These calls run before the field loop, so that loop reads the state they
          // leave.
          switch (this.bo())
          {
               case 0:
               case 1:
                    valueWriter.p(request,
                    "ENTRY_MODE",
                    entryMode.q());
                    break;
               case 2:
                    CardData.hf();
                    AddressInfo.Reset();
                    this.FindRequestValue("");
                    break;
               case 4:
                    valueWriter.p(request,
                    "ENTRY_MODE",
                    entryMode.q());
                    break;
               case 3:
               case 5:
                    CardData.hf();
                    AddressInfo.Reset();
                    this.FindRequestValue("");
                    break;
               case 6:
                    valueWriter.p(request,
                    "AUTH_SOURCE_CODE",
                    "6");
                    valueWriter.p(request,
                    "ENTRY_MODE",
                    entryMode.q());
                    break;
          }
          // Walks every buffered field. Index 0 and any field where dt(value) is 0 are skipped.
          // Index 2 is sent as FormatExpirationDate(2). Indexes 9 and 10 carry track data and are
          // hashed. Any other field is written unless e(name, "NULL") returns 0.
          for (index = 0;
          index < Buffer.Count(); ++index)
          {
               if (this.dt(this.GetFieldValue(index)) == 0 || index == 0)
               {
                    continue;
               }
               if (index == 2)
               {
                    valueWriter.p(request,
                    this.GetFieldName(index),
                    this.FormatExpirationDate(2));
               }
               else if (index == 9 || index == 10 /*track1 || track2*/)
               {
                    if (this.dt(this.GetFieldValue(index)) > 0)
                    {
                         HashBuilder hash;
                         hash = new HashBuilder();
                         // IncludeSentinels is true only while SetTrackData parses this field, and
                         // it is set back to false after the hashed value is written. The value
                         // sent under the track field's name is the HashSha256 result of the raw
                         // field value, not the value itself.
                         CardData.IncludeSentinels = true;
                         CardData.SetTrackData(this.GetFieldValue(index));
                         hash.SetValue(this.GetFieldValue(index));
                         hash.HashSha256();
                         valueWriter.p(request,
                         this.GetFieldName(index),
                         hash.GetResult());
                         CardData.IncludeSentinels = false;
                    }
               }
               else if (this.e(this.GetFieldName(index),
               "NULL") != 0)
               {
                    valueWriter.p(request,
                    this.GetFieldName(index),
                    this.GetFieldValue(index));
               }
          }
          // When bo() is 5, none of the caller's request pairs are added. Otherwise every pair
          // goes out in stored order, except that card-present requests drop keys matched by e
          // against TRANSACTION_INDICATOR or GOODS_INDICATOR.
          if (this.bo() != 5)
          {
               for (index = 0;
               index < requestKeys.Count(); ++index)
               {
                    if (IsCardPresent && (this.e(requestKeys.Get(index),
                    "TRANSACTION_INDICATOR") == 0 || this.e(requestKeys.Get(index),
                    "GOODS_INDICATOR") == 0))
                    {
                         continue;
                    }
                    valueWriter.p(request,
                    requestKeys.Get(index),
                    requestValues.Get(index));
               }
          }
          request.e("</FIELDS>\r\n");
          request.e("</TRANSACTION>\r\n");
          request.e("</REQUEST>");
          // The body must be complete, including the closing REQUEST tag, before hG receives its
          // bytes. gatewayResponse.hW() is read only after SendWithRetry has returned.
          this.hG(request.GetBytes());
          this.SendWithRetry();
          this.SendSlashDelimitedRequest(gatewayResponse.hW());
          return result;
     }

     /// <summary>
     /// Sends a name/value request that can carry line items. It sets card issue and start data, an
     /// auth type chosen by bo() and a transflags list. Each line-item field gets a numbered name.
     /// After SubmitTransaction, the reply is passed through valueWriter.Gn and then to
     /// SendLevelThreeRequest.
     /// </summary>
     protected internal int BuildLevel3Request()
     {
          int result;
          TextBuilder flags;
          int item,
          field;
          TextBuilder buffer;
          bool hasData;
          result = 0;
          // CardData.hf() is called only for bo() 3, and before MergeLevelOneFields so the merge
          // sees its effect.
          if (this.bo() == 3)
          { 
              // refund
              this.CardData.hf();
          }
          this.MergeLevelOneFields(false);
          // flags becomes a comma-separated list. A card-present request with items and a
          // taxInfo.hv() of 1 gives "retail,level3,exempt". A request with no card present and
          // items that are not exempt gives "level3".
          flags = new TextBuilder();
          if (IsCardPresent)
          {
               flags.Set("retail");
          }
          if (this.dt(this.GG()) > 0)
          {
               this.t("cardissuenum",
               this.GG());
          }
          // cardstartdate is sent only when both Gn() and Gs() are non-empty, joined with a slash,
          // so parts "A" and "B" become "A/B".
          if (this.dt(this.Gn()) > 0 && this.dt(this.Gs()) > 0)
          {
               buffer = new TextBuilder();
               buffer.Set(this.Gn());
               buffer.e("/");
               buffer.e(this.Gs());
               this.t("cardstartdate",
               buffer.q());
          }
          // bo() 0 sends authtype "authpostauth", 1 sends "authonly" and 5 sends txn-type "auth".
          // Other values send neither key.
          if (this.bo() == 0)
          {
               this.t("authtype",
               "authpostauth");
          }
          else if (this.bo() == 1)
          {
               this.t("authtype",
               "authonly");
          }
          else if (this.bo() == 5)
          {
               this.t("txn-type",
               "auth");
          }
          this.MergeLevelTwoFields(false);
          // Line items are accepted only when CommandBuffer is also non-empty; otherwise the
          // method throws EngineException 593 before anything is sent.
          if (hasData = this.ItemsXml.Length() > 0)
          {
               if (this.CommandBuffer.Length() == 0)
               {
					throw new EngineException(593, "Level2 data must be specified when performing a Level3 transaction using the PlugNPay gateway.");
               }
               buffer = new TextBuilder();
               this.t("easycart",
               "1");
               if (hasData = flags.Length() > 0)
               {
                    flags.e(",");
               }
               flags.e("level3");
               if (hasData = taxInfo.hv() == 1)
               {
                    flags.e(",exempt");
               }
               this.t("transflags",
               flags.q());
               // lineItems is re-parsed from ItemsXml on each call. Each non-empty field of each
               // item is sent under its level-3 name with the 1-based item number appended, so
               // field "X" of the third item is sent as "X3". The field loop is bounded by
               // base.Cache.Count().
               lineItems.ParseXml(this.ItemsXml.q());
               for (item = 0;
               item < lineItems.ItemCount(); ++item)
               {
                    for (field = 0;
                    field < base.Cache.Count(); ++field)
                    {
                         if (hasData = this.dt(this.GetLevel3FieldValue(item,
                         field)) > 0)
                         {
                              buffer.Set(this.GetLevel3FieldName(field));
                              buffer.AppendNumber(item + 1);
                              this.t(buffer.q(),
                              this.GetLevel3FieldValue(item,
                              field));
                         }
                    }
               }
          }
          else
          {
               // With no line items, transflags is sent only when flags is non-empty, which
               // happens only for card-present requests.
               if (hasData = flags.Length() > 0)
               {
                    this.t("transflags",
                    flags.q());
               }
          }
          this.SubmitTransaction();
          // A new buffer is used for the reply so the reply is separate from the field-name text
          // built above.
          buffer = new TextBuilder();
          buffer.Set(gatewayResponse.hW());
          valueWriter.Gn(buffer);
          this.SendLevelThreeRequest(buffer.q());
          return result;
     }

     /// <summary>
     /// Builds an XMLRequest document. Fields 0 and 1 come first at the top level, then every
     /// caller request pair, then an XMLTrans block holding the remaining non-empty fields. The
     /// content type is set before the bytes are handed to hG and sent, and the reply goes to
     /// SendSlashDelimitedRequest.
     /// </summary>
     protected internal int BuildXmlRequest()
     {
          int result;
          TextBuilder request;
          int index,
          field;
          result = 0;
          request = new TextBuilder();
          request.e("<?xml version='1.0'?>\r\n");
          request.e("<!DOCTYPE Request.dtd>\r\n");
          request.e("<XMLRequest>\r\n");
          valueWriter.p(request,
          this.GetFieldName(0),
          this.GetFieldValue(0));
          request.e("\r\n");
          valueWriter.p(request,
          this.GetFieldName(1),
          this.GetFieldValue(1));
          // Request pairs are written outside XMLTrans, in stored order, with no filtering by key.
          for (index = 0;
          index < requestKeys.Count(); ++index)
          {
               valueWriter.p(request,
               ((PaymentGatewayBase)this).GetRequestKey(index),
               this.GetRequestValue(index));
          }
          request.e("<XMLTrans>\r\n");
          for (field = 0;
          field < Buffer.Count(); ++field)
          {
               // Fields where dt(value) is zero or less are skipped. Fields 0 and 1 are skipped in
               // the switch because they were already written above XMLTrans, and field 2 is sent
               // in the FormatExpirationDate(2) form.
               if (this.dt(this.GetFieldValue(field)) <= 0)
               {
                    continue;
               }
               switch (field)
               {
                    case 0:
                    case 1:
                    break;
                    case 2:
					valueWriter.p(request,
					this.GetFieldName(field),
					this.FormatExpirationDate(field));
					break;
                    default:
					valueWriter.p(
					request,
					this.GetFieldName(field),
					this.GetFieldValue(field));
					break;
               }
          }
          request.e("</XMLTrans>\r\n");
          request.e("</XMLRequest>\r\n");
          // The content type is set before hG and SendWithRetry so it applies to this send.
          this.hn("text/xml; charset=\"utf-8\"");
          this.hG(request.GetBytes());
          this.SendWithRetry();
          this.SendSlashDelimitedRequest(gatewayResponse.hW());
          return result;
     }

     /// <summary>
     /// Sends a name/value request with level-one, level-two and numbered line-item fields. If
     /// SubmitTransaction throws and the reply carries a Location header, the query part of that
     /// header becomes the reply and goes to SendLevelThreeRequest. Otherwise the reply goes
     /// through SendSlashDelimitedRequest and a follow-up split on ':'.
     /// </summary>
     protected internal int ProcessRedirectResponse()
     {
          int result;
          TextBuilder fieldName;
          int item,
          field;
          TextBuilder location;
          int headerIndex;
          HttpHeader header;
          int queryStart;
          StringTokenizer tokenizer;
          result = 0;
          // bo() 2 and 3 call CardData.hf(). bo() 5 also calls FindCurrencyCode(""). All of this
          // runs before both merges.
          if (this.bo() == 3 || this.bo() == 2)
          {
               this.CardData.hf();
          }
          else if (this.bo() == 5)
          {
               this.CardData.hf();
               this.FindCurrencyCode("");
          }
          this.MergeLevelOneFields(false);
          this.MergeLevelTwoFields(false);
          if (this.ItemsXml.Length() > 0)
          {
               fieldName = new TextBuilder();
               lineItems.ParseXml(this.ItemsXml.q());
               for (item = 0;
               item < lineItems.ItemCount(); ++item)
               {
                    for (field = 0;
                    field < base.Cache.Count(); ++field)
                    {
                         if (this.dt(this.GetLevel3FieldValue(item,
                         field)) > 0)
                         {
                              fieldName.Set(this.GetLevel3FieldName(field));
                              // Item numbers are padded to two digits. Item index 0 gets suffix
                              // "01", index 8 gets "09", index 9 gets "10" and index 99 gets
                              // "100".
                              if (item + 1 < 10)
                              {
                                   fieldName.AppendNumber(0);
                              }
                              fieldName.AppendNumber(item + 1);
                              this.t(fieldName.q(),
                              this.GetLevel3FieldValue(item,
                              field));
                         }
                    }
               }
          }
          try
          {
               this.SubmitTransaction();
          }
          catch (EngineException error)
          {
               location = new TextBuilder();
               // Scans every header and keeps the value of the last one for which
               // HasName("Location") is true.
               for (headerIndex = 0;
               headerIndex < this.hK(); ++headerIndex)
               {
                    header = (HttpHeader) this.dZ().Get(headerIndex);
                    if (header.HasName("Location"))
                    {
                         location.Set(header.GetValue());
                    }
               }
               if (location.Length() > 0)
               {
                    // Everything up to and including the first '?' is dropped, so "p?a=1&b=2"
                    // leaves "a=1&b=2". Without a '?', the whole header value is used.
                    queryStart = location.IndexOf('?');
                    if (queryStart != -1)
                    {
                         location.RemoveStart(queryStart + 1);
                    }
                    ((PaymentGatewayBase)this).rawRequest.X();
                    gatewayResponse.hI(location.q());
                    fieldNames.Clear();
                    fieldValues.Clear();
                    inputValues.Clear();
                    xmlReader.Reset();
                    this.SendLevelThreeRequest(location.q());
                    return 0;
               }
               // With no Location header, the original EngineException propagates to the caller.
               throw error;
          }
          this.SendSlashDelimitedRequest(gatewayResponse.hW());
          try
          {
               // After the normal reply is handled, gatewayResponse.hj() is split on ':' and the
               // first token is passed to hW. When hC() is false, hu() is passed to GK.
               tokenizer = new StringTokenizer();
               tokenizer.SetSource(gatewayResponse.hj(),
               ":");
               tokenizer.CountTokens();
               gatewayResponse.hW(tokenizer.NextToken());
               if (!gatewayResponse.hC())
               {
                    gatewayResponse.GK(gatewayResponse.hu());
               }
          }
          catch (System.Exception)
          {
          }
          return result;
     }

     /// <summary>
     /// Builds an Order XML document. It starts with common header fields; for bo() 2, 3 and 5 it
     /// adds a short reference block, and for all other values it adds full billing, card, tax and
     /// item detail. The XML is sent and the reply goes to SendSlashDelimitedRequest. Each field is
     /// written by numeric index, so the order of the calls is the order of the elements.
     /// </summary>
     protected internal int BuildOrderXml()
     {
          int result;
          TextBuilder request;
          int item,
          option;
          bool flag;
          result = 0;
          request = new TextBuilder();
          request.e("<?xml version=\"1.0\"" + " encoding=\"UTF-8\"?>");
          request.e("<Order>");
          valueWriter.p(request,
          this.GetFieldName(0),
          this.GetFieldValue(0));
          valueWriter.p(request,
          this.GetFieldName(1),
          this.GetFieldValue(1));
          // TestResult and PaymentType come from the caller's request values rather than from
          // numbered fields.
          valueWriter.p(request,
          "TestResult",
          base.FindRequestValue("TestResult"));
          valueWriter.p(request,
          "PaymentType",
          base.FindRequestValue("PaymentType"));
          valueWriter.p(request,
          this.GetFieldName(35),
          this.GetFieldValue(35));
          valueWriter.p(request,
          this.GetFieldName(39),
          this.GetFieldValue(39));
          // For bo() 2, 3 and 5, only fields 42 and 36 follow the header, plus field 40 when bo()
          // is 5. No card, tax or item data is written.
          if (flag = this.bo() == 2
          || this.bo() == 5 || this.bo() == 3)
          {
               valueWriter.p(request,
               this.GetFieldName(42),
               this.GetFieldValue(42));
               valueWriter.p(request,
               this.GetFieldName(36),
               this.GetFieldValue(36));
               if (flag = this.bo() == 5)
               {
                    valueWriter.p(request,
                    this.GetFieldName(40),
                    this.GetFieldValue(40));
               }
          }
          else
          {
               // taxInfo is parsed from GetCardType() and lineItems from GetFieldCount() before
               // any of their values are read below.
               taxInfo.ParseXml(this.GetCardType());
               lineItems.ParseXml(this.GetFieldCount());
               valueWriter.p(request,
               this.GetFieldName(13),
               this.GetFieldValue(13));
               valueWriter.p(request,
               this.GetFieldName(14),
               this.GetFieldValue(14));
               valueWriter.p(request,
               this.GetFieldName(16),
               this.GetFieldValue(16));
               valueWriter.p(request,
               this.GetFieldName(17),
               this.GetFieldValue(17));
               valueWriter.p(request,
               this.GetFieldName(18),
               this.GetFieldValue(18));
               valueWriter.p(request,
               this.GetFieldName(19),
               this.GetFieldValue(19));
               valueWriter.p(request,
               this.GetFieldName(20),
               this.GetFieldValue(20));
               valueWriter.p(request,
               this.GetFieldName(21),
               this.GetFieldValue(21));
               valueWriter.p(request,
                     this.GetFieldName(25),
               this.GetFieldValue(25));
               valueWriter.p(request,
               this.GetFieldName(27),
               this.GetFieldValue(27));
               valueWriter.p(request,
                     this.GetFieldName(28),
               this.GetFieldValue(28));
               valueWriter.p(request,
                     this.GetFieldName(29),
               this.GetFieldValue(29));
               valueWriter.p(request,
                     this.GetFieldName(30),
               this.GetFieldValue(30));
               valueWriter.p(request,
                     this.GetFieldName(31),
               this.GetFieldValue(31));
               valueWriter.p(request,
                     this.GetFieldName(32),
               this.GetFieldValue(32));
               valueWriter.p(request,
                     this.GetFieldName(23),
               this.GetFieldValue(23));
               valueWriter.p(request,
                     this.GetFieldName(24),
               this.GetFieldValue(24));
               valueWriter.p(request,
                     this.GetFieldName(22),
               this.GetFieldValue(22));
               valueWriter.p(request,
                     this.GetFieldName(38),
               this.GetFieldValue(38));
               valueWriter.p(request,
                     this.GetFieldName(36),
               this.GetFieldValue(36));
               valueWriter.p(request,
                     this.GetFieldName(4),
               this.GetFieldValue(4));
               valueWriter.p(request,
                     this.GetFieldName(2),
               this.GetFieldValue(2));
               valueWriter.p(request,
                     this.GetFieldName(3),
               this.GetFieldValue(3));
               // For bo() 6, only field 41 follows the card fields. All other values get fields 6,
               // 5, 46, 47 and 45, tax data, items, level-two field 6 and Tax1 to Tax3.
               if (flag = this.bo() == 6)
               {
                    valueWriter.p(request,
                    this.GetFieldName(41),
                    this.GetFieldValue(41));
               }
               else
               {
                    valueWriter.p(request,
                    this.GetFieldName(6),
                    this.GetFieldValue(6));
                    valueWriter.p(request,
                    this.GetFieldName(5),
                    this.GetFieldValue(5));
                    valueWriter.p(request,
                    this.GetFieldName(46),
                    this.GetFieldValue(46));
                    valueWriter.p(request,
                    this.GetFieldName(47),
                    this.GetFieldValue(47));
                    valueWriter.p(request,
                    this.GetFieldName(45),
                    this.GetFieldValue(45));
                    valueWriter.p(request,
                    "CardLevel2ComCardType",
                    taxInfo.hy("CardLevel2ComCardType"));
                    valueWriter.p(request,
                    this.GetLevel2FieldName(0),
                    this.GetLevel2FieldValue(0));
                    valueWriter.p(request,
                    this.GetLevel2FieldName(1),
                    this.GetLevel2FieldValue(1));
                    // Each Item element holds level-three fields 6, 3, 0 and 5 for that item. The
                    // Option elements inside it are indexed only by option, so every item repeats
                    // the same special-field list.
                    for (item = 0;
                    item < lineItems.ItemCount(); ++item)
                    {
                         request.e("<Item>");
                         valueWriter.p(request,
                         this.GetLevel3FieldName(6),
                         this.GetLevel3FieldValue(item,
                         6));
                         valueWriter.p(request,
                         this.GetLevel3FieldName(3),
                         this.GetLevel3FieldValue(item,
                         3));
                         valueWriter.p(request,
                         this.GetLevel3FieldName(0),
                         this.GetLevel3FieldValue(item,
                         0));
                         valueWriter.p(request,
                         this.GetLevel3FieldName(5),
                         this.GetLevel3FieldValue(item,
                         5));
                         for (option = 0;
                         option < lineItems.SpecialFieldCount(); ++option)
                         {
                              request.e("<Option>");
                              valueWriter.p(request,
                              lineItems.GetSpecialFieldName(option),
                              lineItems.GetSpecialFieldValue(option));
                              request.e("</Option>");
                         }
                         request.e("</Item>");
                    }
                    valueWriter.p(request,
                    this.GetLevel2FieldName(6),
                    this.GetLevel2FieldValue(6));
                    // Tax1, Tax2 and Tax3 come from the caller's request values, after the items
                    // and level-two field 6.
                    valueWriter.p(request,
                    "Tax1",
                    base.FindRequestValue("Tax1"));
                    valueWriter.p(request,
                    "Tax2",
                    base.FindRequestValue("Tax2"));
                    valueWriter.p(request,
                    "Tax3",
                    base.FindRequestValue("Tax3"));
               }
          }
          request.e("</Order>");
          this.hn("text/xml; charset=utf-8");
          this.hG(request.GetBytes());
          this.SendWithRetry();
          this.SendSlashDelimitedRequest(gatewayResponse.hW());
          return result;
     }

     /// <summary>
     /// Builds an XML message with a signon section holding a client timestamp and fields 0 and 1.
     /// The body element is named by base.Keys.Get(bo()) and filled with a field set chosen per
     /// bo() value. The message is sent, the reply goes to SendSlashDelimitedRequest, and an AVSZip
     /// value from the reply is then passed to gatewayResponse.lastName.
     /// </summary>
     protected internal int BuildQbmsRequest()
     {
          int result;
          CsvBuilder timeParts;
          TextBuilder request,
          timestamp;
          bool flag;
          result = 0;
          // When dt(GetMerchantAlias()) is 0, the method throws EngineException 593 before
          // anything is built.
          if ((flag = this.dt(this.GetMerchantAlias()) == 0))
          {
               throw new EngineException(593, "The TransactionId property is required for this gateway.");
          }
          timeParts = new CsvBuilder();
          timestamp = new TextBuilder();
          // WriteTimestamp fills six parts that are joined as a-b-cTd:e:f. With parts a to f,
          // ClientDateTime is exactly that string.
          this.WriteTimestamp(timeParts,
          true,
          true);
          timestamp.e(timeParts.Get(0));
          timestamp.e("-");
          timestamp.e(timeParts.Get(1));
          timestamp.e("-");
          timestamp.e(timeParts.Get(2));
          timestamp.e("T");
          timestamp.e(timeParts.Get(3));
          timestamp.e(":");
          timestamp.e(timeParts.Get(4));
          timestamp.e(":");
          timestamp.e(timeParts.Get(5));
          request = new TextBuilder();
          request.e("<?xml version=\"1.0\"?>\r\n");
          request.e("<?qbmsxml version=\"4.5\"?>\r\n");
          request.e("");
          request.e("<SignonMsgsRq>\r\n<SignonDesktopRq>\r\n");
          valueWriter.p(request,
          "ClientDateTime",
          timestamp.q());
          valueWriter.p(request,
          this.GetFieldName(0),
          this.GetFieldValue(0));
          valueWriter.p(request,
          this.GetFieldName(1),
          this.GetFieldValue(1));
          request.e("");
          request.e("<");
          // The same base.Keys entry is used for the opening tag here and the closing tag below,
          // so both tags always share one name.
          request.e(base.Keys.Get(this.bo()));
          request.e(">");
          valueWriter.p(request,
          this.GetFieldName(38),
          this.GetFieldValue(38));
          if ((flag = this.bo() == 5))
          {
               valueWriter.p(request,
               this.GetFieldName(42),
               this.GetFieldValue(42));
               valueWriter.p(request,
               this.GetFieldName(40),
               this.GetFieldValue(40));
               valueWriter.p(request,
               this.GetFieldName(39),
               this.GetFieldValue(39));
          }
          else if ((flag = this.bo() == 2))
          {
               valueWriter.p(request,
               this.GetFieldName(42),
               this.GetFieldValue(42));
               valueWriter.p(request,
               this.GetFieldName(36),
               this.GetFieldValue(36));
               valueWriter.p(request,
               this.GetFieldName(39),
               this.GetFieldValue(39));
          }
          else if ((flag = this.bo() == 3))
          {
               valueWriter.p(request,
               this.GetFieldName(42),
               this.GetFieldValue(42));
               valueWriter.p(request,
               this.GetFieldName(40),
               this.GetFieldValue(40));
               valueWriter.p(request,
               this.GetFieldName(36),
               this.GetFieldValue(36));
               // taxInfo.ParseXml(GetCardType()) runs before GetLevel2FieldValue(1) is read, in
               // this branch and in the two below.
               taxInfo.ParseXml(this.GetCardType());
               valueWriter.p(request,
               this.GetLevel2FieldName(1),
               this.GetLevel2FieldValue(1));
               valueWriter.p(request,
               this.GetFieldName(39),
               this.GetFieldValue(39));
          }
          else if ((flag = this.bo() == 0 || this.bo() == 1 || this.bo() == 4))
          {
               valueWriter.p(request,
               this.GetFieldName(4),
               this.GetFieldValue(4));
               valueWriter.p(request,
               this.GetFieldName(2),
               this.GetFieldValue(2));
               valueWriter.p(request,
               this.GetFieldName(3),
               this.GetFieldValue(3));
               // When a card is present and keyed, IsCardPresent is sent as true. When no card is
               // present, IsECommerce is sent as true. When a card is present but not keyed,
               // neither flag is sent.
               if (!(flag = !IsCardPresent || !CardData.IsKeyedEntry()))
               {
                    valueWriter.p(request,
                    "IsCardPresent",
                    this.BuildTrueFalseLabel(true));
               }
               else if (!(flag = IsCardPresent))
               {
                    valueWriter.p(request,
                    "IsECommerce",
                    this.BuildTrueFalseLabel(true));
               }
               valueWriter.p(request,
               this.GetFieldName(9),
               this.GetFieldValue(9));
               valueWriter.p(request,
               this.GetFieldName(10),
               this.GetFieldValue(10));
               valueWriter.p(request,
               this.GetFieldName(36),
               this.GetFieldValue(36));
               valueWriter.p(request,
               this.GetFieldName(7),
               this.GetFieldValue(7));
               // For bo() 4, fields 16, 18, 19 and 20 and, further down, field 5 are left out. For
               // 0 and 1 they are included.
               if (!(flag = this.bo() == 4))
               {
                    valueWriter.p(request,
                    this.GetFieldName(16),
                    this.GetFieldValue(16));
                    valueWriter.p(request,
                    this.GetFieldName(18),
                    this.GetFieldValue(18));
                    valueWriter.p(request,
                    this.GetFieldName(19),
                    this.GetFieldValue(19));
                    valueWriter.p(request,
                    this.GetFieldName(20),
                    this.GetFieldValue(20));
               }
               taxInfo.ParseXml(this.GetCardType());
               valueWriter.p(request,
               this.GetLevel2FieldName(1),
               this.GetLevel2FieldValue(1));
               if (!(flag = this.bo() == 4))
               {
                    valueWriter.p(request,
                    this.GetFieldName(5),
                    this.GetFieldValue(5));
               }
               valueWriter.p(request,
               this.GetFieldName(39),
               this.GetFieldValue(39));
          }
          else if ((flag = this.bo() == 6))
          {
               // When dt(GetGatewayCode()) is 0, this branch throws EngineException 593 before
               // sending.
               if ((flag = this.dt(this.GetGatewayCode()) == 0))
               {
                    throw new EngineException(593, "Force transactions require an AuthCode.");
               }
               valueWriter.p(request,
               this.GetFieldName(4),
               this.GetFieldValue(4));
               valueWriter.p(request,
               this.GetFieldName(2),
               this.GetFieldValue(2));
               valueWriter.p(request,
               this.GetFieldName(3),
               this.GetFieldValue(3));
               valueWriter.p(request,
               "IsECommerce",
               this.BuildTrueFalseLabel(true));
               valueWriter.p(request,
               this.GetFieldName(36),
               this.GetFieldValue(36));
               // force parameters
               valueWriter.p(request,
               this.GetFieldName(41),
               this.GetFieldValue(41));
               valueWriter.p(request,
               this.GetFieldName(39),
               this.GetFieldValue(39));
               taxInfo.ParseXml(this.GetCardType());
               valueWriter.p(request,
               this.GetLevel2FieldName(1),
               this.GetLevel2FieldValue(1));
          }
          else
          {
               // Any bo() value other than 0 to 6 throws EngineException 511 before sending.
               throw new EngineException(511, "Invalid transaction type for this Gateway. Please see help file.");
          }
          request.e("</");
          request.e(base.Keys.Get(this.bo()));
          request.e(">");
          request.e("");
          this.hn("application/x-qbmsxml");
          this.hG(request.GetBytes());
          this.SendWithRetry();
          this.SendSlashDelimitedRequest(gatewayResponse.hW());
          // When dt(gatewayResponse.hf()) is positive, lastName.e receives "," before the AVSZip
          // value.
          if ((flag = this.dt(gatewayResponse.hf()) > 0))
          {
               gatewayResponse.lastName.e(",");
          }
          try
          {
               gatewayResponse.lastName.e(this.GetResponseValue("/QBMSXML/QBMSXMLMsgsRs/[1]/AVSZip"));
          }
          catch (EngineException)
          {
          }
          return result;
     }

     /// <summary>
     /// Builds a name/value request. It first checks the protocol version and the special fields
     /// each bo() value needs, then adds token fields, then works out the endpoint path from the
     /// configured address. After SubmitTransaction, the reply goes to SendLevelThreeRequest, a
     /// Token response value goes to bs, and base.Keys entries 5 and 7 are set back to VOID and
     /// NULL.
     /// </summary>
     protected internal int BuildSagePayRequest()
     {
          int result;
          TextBuilder buffer,
          endpoint;
          bool flag;
          result = 0;
          // When reserved5 is non-zero, the call to M on VPSProtocol and "3" must return 0, or the
          // method throws EngineException 593.
          if (reserved5 != 0)
          {
               // tokens only supported on VSP protocol 3.0
               if ((flag = this.M(base.FindRequestValue("VPSProtocol"),
               "3",
               1) != 0))
               {
                    throw new EngineException(593, "\'VPSProtocol\' must be set to version \'3.00\' or higher.");
               }
          }
          // bo() 2 needs SecurityKey among the request keys. bo() 3 needs a gateway code plus
          // RelatedSecurityKey and RelatedVendorTXCode, and throws EngineException 511 when any is
          // missing.
          if ((flag = this.bo() == 2))
          {
               if ((flag = requestKeys.IndexOf("SecurityKey") < 0))
               {
                    throw new EngineException(511, "\'SecurityKey\' SpecialField must be set.");
               }
          }
          else if ((flag = this.bo() == 3))
          {
               if ((flag = (this.dt(this.GetGatewayCode()) == 0)))
               {
                    throw new EngineException(511, "You must set an ApprovalCode for SagePay Refund transactions.");
               }
               this.t("RelatedTXAuthNo",
               this.GetGatewayCode());
               this.t("RelatedVPSTxID",
               this.GetNameOnCard());
               if ((flag = requestKeys.IndexOf("RelatedSecurityKey") == -1))
               {
                    throw new EngineException(511, "\'RelatedSecurityKey\' SpecialField must be set.");
               }
               if ((flag = requestKeys.IndexOf("RelatedVendorTXCode") == -1))
               {
                    throw new EngineException(511, "\'RelatedVendorTXCode\' SpecialField must be set. (InvoiceNumber)");
               }
               // For bo() 3, he(""), FindHashSecret("") and hW("") run after the related values
               // are added and before MergeLevelOneFields.
               this.he("");
               this.FindHashSecret("");
               this.hW("");
          }
          else if ((flag = this.bo() == 4))
          {
               this.FindHashSecret("");
          }
          else if ((flag = this.bo() == 5))
          {
               this.FindCurrencyCode("");
               // For bo() 5, base.Keys entry 5 becomes ABORT when bh() is true. It is set back to
               // VOID at the end of the method.
               if ((flag = this.bh()))
               {
                    base.Keys.SetAt(5,
                    "ABORT");
               }
          }
          // Token fields are added only when the call to M on VPSProtocol and "3" returns 0.
          // reserved5 1 sets base.Keys entry 7 to TOKEN and reserved5 2 sets it to REMOVETOKEN;
          // both call SetTransactionType(7). Otherwise CreateToken is sent only when bd() is empty
          // and bo() is 0 or 1.
          if ((flag = this.M(base.FindRequestValue("VPSProtocol"),
          "3",
          1) == 0))
          {
               if ((flag = reserved5 == 1))
               {
                    base.Keys.SetAt(7,
                    "TOKEN");
                    this.SetTransactionType(7);
               }
               else if ((flag = reserved5 == 2))
               {
                    base.Keys.SetAt(7,
                    "REMOVETOKEN");
                    this.SetTransactionType(7);
               }
               else if ((flag = this.dt(this.bd()) == 0 && (this.bo() == 0 || this.bo() == 1)))
               {
                    this.t("CreateToken",
                    this.bl() ? "1" : "0");
               }
               this.t("StoreToken",
               this.bM() ? "1" : "0");
               // When bd() is non-empty, any GetRawAccountData() value is sent under field 5's
               // name. CardData.hf() then runs and Token is set to bd(), all before
               // MergeLevelOneFields.
               if ((flag = this.dt(this.bd()) > 0))
               {
                    if ((flag = this.dt(((CardEntry) CardData).GetRawAccountData()) > 0))
                    {
                         this.t(this.GetFieldName(5),
                         ((CardEntry) CardData).GetRawAccountData());
                    }
                    CardData.hf();
                    this.t("Token",
                    this.bd());
               }
          }
          this.MergeLevelOneFields(false);
          buffer = new TextBuilder();
          endpoint = new TextBuilder();
          // At most one trailing '/' is removed from the endpoint. The checks below use a
          // lowercase copy of the same address.
          endpoint.Set(base.GetNameOnCard());
          if ((flag = endpoint.EndsWith("/")))
          {
               endpoint.Truncate(endpoint.Length() - 1);
          }
          buffer.Set(base.GetNameOnCard());
          buffer.ToLower();
          // For an address ending in "simulator", each bo() value gets its own path. bo() 3
          // chooses the repeat or refund service by whether base.Keys entry 3 matches "REPEAT".
          // bo() 4 and 6 throw EngineException 593, and other values leave the address unchanged.
          if ((flag = buffer.EndsWith("simulator")))
          {
               switch (this.bo())
               {
                    case 0:
                    case 1:
                         endpoint.e("/VSPDirectGateway.asp");
                         break;
                    case 2:
                         endpoint.e("/VSPServerGateway.asp?service=VendorReleaseTx");
                         break;
                    case 5:
                         endpoint.e("/VSPServerGateway.asp?service=");
                         if ((flag = this.bh()))
                         {
                              endpoint.e("VendorAbortTx");
                         }
                         else
                         {
                              endpoint.e("VendorVoidTx");
                         }
                         break;
                    case 3:
                         if ((flag = this.e(base.Keys.Get(3),
                         "REPEAT") == 0))
                         {
                              endpoint.e("/VSPServerGateway.asp?service=VendorRepeatTx");
                         }
                         else
                         {
                              endpoint.e("/VSPServerGateway.asp?service=VendorRefundTx");
                         }
                         break;
                    case 4:
                    case 6:
                         throw new EngineException(593, "TransactionType not supported in Simulator.");
               }
          }
          else if ((flag = buffer.IndexOf("simulator") <= 0 && buffer.IndexOf("direct3dcallback.vsp") <= 0))
          {
               endpoint.e("/gateway/service/");
               switch (this.bo())
               {
                    case 0:
                    case 1:
                         endpoint.e("vspdirect-register.vsp");
                         break;
                    case 2:
                         endpoint.e("release.vsp");
                         break;
                    case 5:
                         endpoint.e(this.bh() ? "abort.vsp" : "void.vsp");
                         break;
                    case 4:
                         endpoint.e("directrefund.vsp");
                         break;
                    case 3:
                         if ((flag = this.e(base.Keys.Get(3),
                         "REPEAT") == 0))
                         {
                              endpoint.e("repeat.vsp");
                         }
                         else
                         {
                              endpoint.e("refund.vsp");
                         }
                         break;
                    case 6:
                         endpoint.e("manualpayment.vsp");
                         break;
                    // Case 7 matches when bo() is 7. When reserved5 is neither 1 nor 2, nothing is
                    // added after "/gateway/service/".
                    case 7:
                         if ((flag = reserved5 == 1))
                         {
                              endpoint.e("directtoken.vsp");
                         }
                         else if ((flag = reserved5 == 2))
                         {
                              endpoint.e("removetoken.vsp");
                         }
                         break;
               }
          }
          base.FindNameOnCard(endpoint.q());
          if ((flag = this.dt(this.GG()) > 0))
          {
               this.t("IssueNumber",
               this.GG());
          }
          // StartDate is sent when either Gn() or Gs() is non-empty, with the two joined without a
          // separator, so "A" and "B" give "AB".
          if ((flag = this.dt(this.Gn()) > 0 || this.dt(this.Gs()) > 0))
          {
               buffer.X();
               buffer.Set(this.Gn());
               buffer.e(this.Gs());
               this.t("StartDate",
               buffer.q());
          }
          this.SubmitTransaction();
          this.SendLevelThreeRequest(gatewayResponse.hW());
          this.bs(this.GetResponseValue("Token"));
          this.appVersion.Trim();
          gatewayResponse.CopyTo();
          // These entries are set back only when everything above returns normally; an exception
          // thrown earlier leaves ABORT, TOKEN or REMOVETOKEN in place.
          base.Keys.SetAt(5,
          "VOID");
          base.Keys.SetAt(7,
          "NULL");
          return result;
     }

     /// <summary>
     /// Sends the merged fields and cuts the fixed-layout reply into numbered fields. Each
     /// base.Data entry gives a start offset and either a length or "FS". Each piece goes to
     /// OnFieldParsed, and UpdateResponseStatus runs at the end.
     /// </summary>
     protected internal int ParseResponse()
     {
          int result;
          int field;
          TextBuilder response;
          StringTokenizer tokenizer;
          TextBuilder part;
          int start,
          end;
          bool flag;
          result = 0;
          this.MergeLevelOneFields(false);
          this.MergeLevelTwoFields(false);
          this.SubmitTransaction();
          // A reply where dt(...) is 0 throws EngineException 513, and one where dt(...) is below
          // 57 throws EngineException 512, before any field is cut.
          if ((flag = this.dt(gatewayResponse.hW()) == 0))
          {
               throw new EngineException(513, "No response received from server.");
          }
          if ((flag = this.dt(gatewayResponse.hW()) < 57))
          {
               throw new EngineException(512, "Server response truncated.");
          }
          field = 0;
          for (; field < base.Data.Count(); ++field)
          {
               // Entries for which e(entry, "NULL") returns 0 are skipped, so their field index
               // never reaches OnFieldParsed.
               if ((flag = this.e(base.Data.Get(field),
               "NULL") == 0))
               {
                    continue;
               }
               response = new TextBuilder();
               // A fresh copy of the whole reply is made for each field because Crop changes the
               // builder it is called on.
               response.Set(gatewayResponse.hW());
               tokenizer = new StringTokenizer();
               tokenizer.SetSource(base.Data.Get(field),
               ",");
               part = new TextBuilder();
               start = 0;
               end = 0;
               part.Set(tokenizer.NextToken());
               start = part.ToInt();
               part.Set(tokenizer.NextToken());
               // An entry "10,5" gives Crop(10, 15). An entry "10,FS" ends at the first FS
               // character (U+001C) found from the start of the whole reply, or at the reply's end
               // when there is none.
               if ((flag = part.IsEqualTo("FS")))
               {
                    end = response.IndexOf('\u001C');
                    if ((flag = end == -1))
                    {
                         end = response.Length();
                    }
               }
               else
               {
                    end = start + part.ToInt();
               }
               response.Crop(start,
               end);
               this.OnFieldParsed(field,
               response.q());
          }
          this.UpdateResponseStatus();
          return result;
     }

     /// <summary>
     /// Merges only the level-one fields, submits the request and hands the reply to
     /// ExecuteWithDelimiter with ',' and true.
     /// </summary>
     protected internal int FinalizeResponse()
     {
          int result;
          result = 0;
          this.MergeLevelOneFields(false);
          this.SubmitTransaction();
          this.ExecuteWithDelimiter(gatewayResponse.hW(),
          ',',
          true);
          return result;
     }

     /// <summary>
     /// Sends a name/value request with an endpoint suffix, track data and either status-change
     /// fields (bo() 3 and 5) or a default orderstring. The reply has a header line and a body line
     /// of quoted values. For bo() 3 and 5 the values are mapped to fixed field indexes; for other
     /// values they are matched by name against base.Data and passed to OnFieldParsed.
     /// </summary>
     protected internal int BuildSkipJackRequest()
     {
          int result;
          TextBuilder buffer;
          RecordBuffer record;
          TextBuilder header,
          body;
          int split;
          CsvBuilder names,
          values;
          TextBuilder status;
          int column,
          field;
          bool flag;
          result = 0;
          // bo() 3 and 5 throw EngineException 593 when dt(base.GetTerminalId()) is 0, before any
          // request state is changed.
          if ((flag = this.bo() == 3 || this.bo() == 5) && this.dt(base.GetTerminalId()) == 0)
          {
               throw new EngineException(593, "SkipJack gateway requires TerminalID to be specified when performing a Refund or Void.");
          }
          buffer = new TextBuilder();
          buffer.Set(base.GetNameOnCard());
          buffer.ToLower();
          // Only an address ending in "evolvcc.dll" gets a query suffix: "?AuthorizeAPI" for bo()
          // 0, or the status-change request for 3 and 5. Any other bo() value keeps the address as
          // configured.
          if ((flag = buffer.EndsWith("evolvcc.dll")))
          {
               buffer.Set(base.GetNameOnCard());
               if ((flag = this.bo() == 0))
               {
                    buffer.e("?AuthorizeAPI");
               }
               else if ((flag = this.bo() == 5 || this.bo() == 3))
               {
                    buffer.e("?SJAPI_TransactionChangeStatusRequest");
               }
          }
          base.FindNameOnCard(buffer.q());
          if ((flag = this.bo() == 3))
          {
               this.CardData.hf();
          }
          else if ((flag = this.bo() == 5))
          {
               this.FindCurrencyCode("");
          }
          this.MergeLevelOneFields(false);
          // For a card-present, non-keyed entry, one leading '%' is removed from the track data
          // before it is sent as Trackdata.
          if ((flag = IsCardPresent && !CardData.IsKeyedEntry()))
          {
               buffer.X();
               buffer.Set(CardData.GetTrackData());
               if ((flag = buffer.StartsWith("%")))
               {
                    buffer.RemoveStart(1);
               }
               this.t("Trackdata",
               buffer.q());
          }
          if ((flag = this.dt(base.GetTerminalId()) > 0))
          {
               this.t("szDeveloperSerialNumber",
               base.GetTerminalId());
          }
          if ((flag = this.bo() == 5) || this.bo() == 3)
          {
               this.t("szSerialNumber",
               this.GetFieldValue(0));
               if ((flag = this.bo() == 5))
               {
                    this.t("szDesiredStatus",
                    "DELETE");
               }
               else if ((flag = this.bo() == 3))
               {
                    this.t("szDesiredStatus",
                    "CREDIT");
                    // For bo() 3, the refund amount szAmount is the GetCurrencyExponent() value.
                    // szSerialNumber above always comes from field 0.
                    this.t("szAmount",
                    this.GetCurrencyExponent());
               }
          }
          else
          {
               // The default orderstring is built only when the caller has not supplied one; an
               // amount "A" gives "TOTAL~Total~A~1~N~||".
               if ((flag = requestKeys.IndexOf("orderstring") < 0))
               {
                    buffer.X();
                    buffer.Set("TOTAL~Total~");
                    buffer.e(this.GetCurrencyExponent());
                    buffer.e("~1~N~||");
                    this.t("orderstring",
                    buffer.q());
               }
          }
          this.SubmitTransaction();
          buffer.X();
          record = new RecordBuffer();
          header = new TextBuilder();
          body = new TextBuilder();
          record.Set(gatewayResponse.hW());
          // The header/body break is found by searching for CRLF, then CR alone, then LF alone.
          // When none is found, the method throws EngineException 519.
          buffer.AppendChar('\r');
          buffer.AppendChar('\n');
          split = record.IndexOf(buffer.q());
          if ((flag = split == -1))
          {
               buffer.X();
               buffer.AppendChar('\r');
               split = record.IndexOf(buffer.q());
          }
          if ((flag = split == -1))
          {
               buffer.X();
               buffer.AppendChar('\n');
               split = record.IndexOf(buffer.q());
          }
          if ((flag = split == -1))
          {
               throw new EngineException(519, "Invalid response received which could not be parsed.");
          }
          record.Set(gatewayResponse.hW());
          record.Crop(0,
          split);
          header.Set(record.GetString());
          record.Set(gatewayResponse.hW());
          // The body starts one character after the break, so with CRLF it begins with '\n'.
          // ExtractQuotedValue reads only the quoted text, so that leading character does not
          // matter.
          record.RemoveStart(split + 1);
          body.Set(record.GetString());
          names = new CsvBuilder();
          values = new CsvBuilder();
          this.ExtractQuotedValue(header.q(),
          names);
          this.ExtractQuotedValue(body.q(),
          values);
          // For bo() 3 and 5, the status is the second quoted value of the header line. Status "0"
          // sends body values 3, 4, 6 and 5 and the status itself to fields 0, 1, 3, 6 and 2. Any
          // other status goes to field 9, with the whole body in field 10.
          if ((flag = this.bo() == 5) || this.bo() == 3)
          {
               status = new TextBuilder();
               status.Set(names.Get(1));
               if ((flag = status.IsEqualTo("0")))
               {
                    this.OnFieldParsed(0,
                    values.Get(3));
                    this.OnFieldParsed(1,
                    values.Get(4));
                    this.OnFieldParsed(2,
                    status.q());
                    this.OnFieldParsed(3,
                    values.Get(6));
                    this.OnFieldParsed(6,
                    values.Get(5));
               }
               else
               {
                    this.OnFieldParsed(9,
                    status.q());
                    this.OnFieldParsed(10,
                    body.q());
               }
          }
          else
          {
               // Every header name is compared with every base.Data entry. Each match passes the
               // body value in the same column, so duplicate names in base.Data each receive it.
               for (column = 0;
               column < names.Count(); ++column)
               {
                    for (field = 0;
                    field < base.Data.Count(); ++field)
                    {
                         if ((flag = this.e(base.Data.Get(field),
                         names.Get(column)) == 0))
                         {
                              this.OnFieldParsed(field,
                              values.Get(column));
                         }
                    }
               }
          }
          this.UpdateResponseStatus();
          return result;
     }

     /// <summary>
     /// Collects the text between each pair of double quotes in text and passes each one to
     /// values.dp in order. "\"a\",\"b\"" gives "a" then "b", "\"\"" gives an empty value, and an
     /// unpaired last quote is ignored. Always returns 0.
     /// </summary>
     private int ExtractQuotedValue(string text,
     CsvBuilder values)
     {
          int result;
          TextBuilder buffer;
          int start,
          end;
          bool flag;
          result = 0;
          buffer = new TextBuilder();
          start = -1;
          end = -1;
          buffer.Set(text);
          for (; end < buffer.Length();)
          {
               start = buffer.IndexOf('\"',
               end + 1);
               if ((flag = start == -1))
               {
                    break;
               }
               end = buffer.IndexOf('\"',
               start + 1);
               if ((flag = end == -1))
               {
                    break;
               }
               // Crop changes the builder, so text is loaded back into it after each value. That
               // keeps the next IndexOf search, which starts at end + 1, working on the original
               // offsets.
               buffer.Crop(start + 1,
               end);
               values.dp(buffer.q());
               buffer.Set(text);
          }
          return result;
     }
  }
}
