/*
 * Fills a set of lookup lists for one payment gateway, chosen by the integer gateway code, through
 * a switch with one block per code or group of codes. Each block passes an endpoint address to
 * Header.Set, then runs of strings to Buffer, Index, Cache, Data, Keys and Labels, and a shorter
 * run to Pending. Some blocks also pass strings to Nodes, Edges and Events, or key/value pairs to
 * requestKeys and requestValues. The runs are positional: every block gives Buffer 48 entries,
 * Index 7, Cache 14, Data 12, Keys 8 and Labels 5, with the literal text "NULL" in slots a block
 * leaves unset. The method returns 0, returns the result of SetGatewayCode for codes 1047 and
 * 1058, and throws EngineException for any code it does not list.
 */
using System;
namespace PaymentGateway {
internal partial class GatewayConfigurator : PaymentGatewayBase {
/// <summary>
/// Gets its result from one of three exits: the return 0 after the switch, reached by every block
/// that ends in break; the direct return from SetGatewayCode in the 1047/1058 block; and the throw
/// in default. Every member written here is declared outside this method, and nothing in the method
/// resets any of them before the calls, so whether they start empty is up to the caller.
/// </summary>
private int ConfigureGateway(int gateway, bool option) {
	// The only input to the switch is the gateway code. Several labels can share one block, and
	// some of those blocks then test the code again to pick an endpoint. A code not listed as a
	// label reaches default before any member is touched.
	switch (gateway) {
	// Code 75 has a block of its own. It gives the expiry month and year separate names in slots 2
	// and 3, and it is one of the blocks that set Nodes (four entries) and Edges (eleven entries)
	// in addition to the fixed-length runs.
	case 75:
		this.Header.Set("https://webservices.optimalpayments.com/creditcardWS/CreditCardServlet/v1");

		/* Init ReqNames */ 
		Buffer.dp("storeID"); 
		// Slots are counted from 0 in every run. Because the position of an entry is what places
		// it, slot 1 is where each block puts its password-style name. A block with no such name
		// writes "NULL" there (codes 5, 20, 55) or an empty string (codes 89, 1047).
		Buffer.dp("storePwd"); 
		Buffer.dp("month"); 
		Buffer.dp("year"); 
		Buffer.dp("cardNum"); 
		Buffer.dp("cvd"); 
		Buffer.dp("cvdIndicator"); 
		// "NULL" here is a string literal, not a null reference. It keeps the count at 48, so that
		// every later entry stays at the slot it has in the other blocks.
		Buffer.dp("NULL"); 
		Buffer.dp("cardType"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		// Slot 13 is where other blocks put their customer or consumer identifier names, for
		// example "CUSTID", "pg_consumer_id" and "CustomerID". Keep new entries aligned with it.
		Buffer.dp("CUSTOMER_ID"); 
		Buffer.dp("firstName"); 
		Buffer.dp("lastName"); 
		Buffer.dp("street"); 
		Buffer.dp("street2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("zip"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("phone"); 
		Buffer.dp("NULL"); 
		// Slots 25 to 34 repeat the exact names from slots 14 to 23. Two slots therefore share one
		// field name, as they also do in blocks 45, 47 and 59, while blocks such as 28 and 8 give
		// the second group their own names.
		Buffer.dp("firstName"); 
		Buffer.dp("lastName"); 
		Buffer.dp("street"); 
		Buffer.dp("street2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("zip"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("phone"); 
		// Slots 35, 36 and 37 carry txnMode, amount and currency. Across the blocks, slot 36 holds
		// the amount name ("amount", "AMT", "TransactionAmount", "money") in every block that
		// names one.
		Buffer.dp("txnMode"); 
		Buffer.dp("amount"); 
		Buffer.dp("currency"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("merchantRefNum"); 
		Buffer.dp("NULL"); 
		// The same word, confirmationNumber, also ends this block's Data path at slot 3 below, so
		// one name appears in both the request list and the response list.
		Buffer.dp("confirmationNumber"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		// The last three slots, 45 to 47, hold cavv, xid and indicator. Blocks 5, 8, 20 and 40
		// fill the same three slots with their own names.
		Buffer.dp("cavv"); 
		Buffer.dp("xid"); 
		Buffer.dp("indicator"); 
		
		/* Init Req */
		this.Index.dp("NULL"); 
		// This block leaves all seven Index slots as "NULL". Blocks such as 6, 23 and 88 name most
		// or all of them.
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL"); 
		// All fourteen Cache slots are "NULL" here. Only some blocks (28, 29, 23, 6, 88, 70, 8,
		// 20, 89, 45, 19, 7) name any of them.
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 

		/* Init RespNames */ 
		this.Data.dp("/ccTxnResponseV1/decision"); 
		// The Data entries here are slash-separated paths under one root element. Other blocks use
		// flat names, bracketed positions, attribute forms with @, comma-separated number pairs or
		// bare numbers in the same twelve slots.
		this.Data.dp("/ccTxnResponseV1/description"); 
		this.Data.dp("/ccTxnResponseV1/authCode"); 
		this.Data.dp("/ccTxnResponseV1/confirmationNumber"); 
		this.Data.dp("/ccTxnResponseV1/cvdResponse"); 
		this.Data.dp("/ccTxnResponseV1/avsResponse"); 
		this.Data.dp("/ccTxnResponseV1/merchantRefNum"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/ccTxnResponseV1/code"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("ccPurchase"); 
		// Keys always gets eight entries. Here slots 4 to 6 stay "NULL" and slot 7 is named. The
		// other blocks follow the same slot order, for example sale, auth, capture, refund,
		// credit, void, "NULL", validate in block 28.
		this.Keys.dp("ccAuthorize"); 
		this.Keys.dp("ccSettlement"); 
		this.Keys.dp("ccCredit"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("ccVerification"); 
		
		/* Init RespSuccessPrefixes */
		this.Pending.dp("ACCEPTED"); 
		
		/* Init Cvd2Prefixes */ 
		this.Nodes.dp("0"); 
		// Nodes gets exactly four entries in each of the eight blocks that set it (75, 23, 57, 48,
		// 88, 89, 19, 7). Here they are the digit strings "0" to "3".
		this.Nodes.dp("1"); 
		this.Nodes.dp("2"); 
		this.Nodes.dp("3"); 

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL"); 
		// Edges gets eleven entries in each block that sets it. Here slot 0 and slot 9 are "NULL".
		// Every block that sets Edges also gives Buffer slot 8 a value other than "NULL", which
		// here is cardType.
		this.Edges.dp("VI"); 
		this.Edges.dp("MC"); 
		this.Edges.dp("AM"); 
		this.Edges.dp("DI"); 
		this.Edges.dp("DC"); 
		this.Edges.dp("JC"); 
		this.Edges.dp("VE"); 
		this.Edges.dp("MD"); 
		this.Edges.dp("NULL"); 
		this.Edges.dp("LA"); 

		/* Init Options */
		this.Labels.dp("True");
		// Labels gets five entries in every block. Slots 0 and 1 are "True", "False" or "NULL",
		// slot 2 is a slash-separated pair or "NULL", slot 3 is a date pattern or "NULL", and slot
		// 4 is a currency string or "NULL".
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("YYYY");
		this.Labels.dp("USD");
		// break leaves the switch, so the method returns 0 from the line after it.
		break;

	// Codes 5 and 27 share one block. The endpoint on the next lines is the only thing that
	// differs between them, so the lists below are identical for both codes.
	case 5:
	case 27:
		// Code 27 takes the first address and code 5 takes the second. Only codes 5 and 27 reach
		// this test, so the else branch serves code 5 alone.
		if (gateway == 27) this.Header.Set("https://secure.fasttransact.com:1402/gw/sas/direct3.2");
		else this.Header.Set("https://secure.netbilling.com:1402/gw/sas/direct3.2");

		/* Init ReqNames */ 
		Buffer.dp("account_id"); 
		// Slot 1 is "NULL" and the single expiry name card_expire sits in slot 2 with slot 3
		// "NULL". This matches the "MMYY" pattern given to Labels slot 3 further down.
		Buffer.dp("NULL"); 
		Buffer.dp("card_expire"); 
		Buffer.dp("NULL"); 
		Buffer.dp("card_number"); 
		Buffer.dp("card_cvv2"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		// card_track1 and card_track2 fill slots 9 and 10. Several other blocks (46, 88, 9, 45, 7,
		// 8, 70) give both slots one shared name instead.
		Buffer.dp("card_track1"); 
		Buffer.dp("card_track2"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("bill_name1"); 
		Buffer.dp("bill_name2"); 
		Buffer.dp("bill_street"); 
		Buffer.dp("NULL"); 
		Buffer.dp("bill_city"); 
		Buffer.dp("bill_state"); 
		Buffer.dp("bill_zip"); 
		Buffer.dp("bill_country"); 
		Buffer.dp("cust_email"); 
		Buffer.dp("cust_phone"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ship_name1"); 
		Buffer.dp("ship_name2"); 
		Buffer.dp("ship_street"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ship_city"); 
		Buffer.dp("ship_state"); 
		Buffer.dp("ship_zip"); 
		Buffer.dp("ship_country"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("tran_type"); 
		Buffer.dp("amount"); 
		Buffer.dp("NULL"); 
		Buffer.dp("trans_id"); 
		Buffer.dp("description"); 
		Buffer.dp("NULL"); 
		// force_code, orig_id and partial_approval land in slots 41 to 43. Other blocks use slot
		// 41 for an authorisation-code name, slot 42 for an original-transaction name and slot 43
		// for a partial-approval name.
		Buffer.dp("force_code"); 
		Buffer.dp("orig_id"); 
		Buffer.dp("partial_approval"); 
		Buffer.dp("NULL"); 
		// These three names begin with a digit, unlike all other names in this run. They are plain
		// strings, so nothing in this method depends on that.
		Buffer.dp("3ds_cavv"); 
		Buffer.dp("3ds_xid"); 
		Buffer.dp("3ds_eci"); 
		
		/* Init Req */
		this.Index.dp("purch_order"); 
		// Of the seven Index slots, slots 0, 1 and 6 are named here and the other four are "NULL".
		this.Index.dp("tax_amount"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("ship_amount"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 

		/* Init RespNames */ 
		this.Data.dp("status_code"); 
		this.Data.dp("auth_msg"); 
		this.Data.dp("auth_code"); 
		this.Data.dp("trans_id"); 
		this.Data.dp("cvv2_code"); 
		this.Data.dp("avs_code"); 
		this.Data.dp("NULL"); 
		// Data slot 7 is settle_amount and slot 8 is reason_code2. Slots 9 to 11 stay "NULL".
		this.Data.dp("settle_amount"); 
		this.Data.dp("reason_code2"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("S"); 
		// All eight Keys values are one letter or "NULL". "D" appears in both slot 2 and slot 6,
		// so the same string stands in two positions.
		this.Keys.dp("A"); 
		this.Keys.dp("D"); 
		this.Keys.dp("R"); 
		this.Keys.dp("C"); 
		this.Keys.dp("U"); 
		this.Keys.dp("D"); 
		this.Keys.dp("NULL"); 
		
		/* Init RespSuccessPrefixes */
		this.Pending.dp("1"); 
		// Pending gets two entries here. Its length varies by block, from one entry to ten in
		// block 29, unlike the fixed-length runs.
		this.Pending.dp("T"); 
		
		/* Init Options */
		requestKeys.dp("pay_type"); 
		// requestKeys and requestValues are always called in key-then-value order, one value right
		// after each key. Keeping that order when adding a pair keeps the nth key next to the nth
		// value.
		requestValues.dp("C"); 
		this.Labels.dp("True");
		this.Labels.dp("True");
		// Labels slot 2 is "True/False" here. Other blocks spell this slot "Y/N", "TRUE/FALSE",
		// "true/false", "T/F", "0/1", "1/0" or "y/n", so the spelling comes from the block, not
		// from a shared constant.
		this.Labels.dp("True/False");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Four codes share this block. Everything below the endpoint choice is the same for all four.
	case 28:
	case 54:
	case 74:
	case 83:
		// The chain tests 54, then 83, then 74. Code 28 matches none of the tests and gets the
		// final else, so for example 83 takes the second address and 28 takes the last.
		if (gateway == 54) this.Header.Set("https://secure.verifi.com/gw/api/transact.php");
		else if (gateway == 83) this.Header.Set("https://secure.payscapegateway.com/api/transact.php");
		else if (gateway == 74) this.Header.Set("https://secure.tnbcigateway.com/api/transact.php");
		else this.Header.Set("https://secure.networkmerchants.com/gw/api/transact.php");

		/* Init ReqNames */ 
		Buffer.dp("username"); 
		Buffer.dp("password"); 
		Buffer.dp("ccexp"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ccnumber"); 
		Buffer.dp("cvv"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("track_1"); 
		Buffer.dp("track_2"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("firstname"); 
		Buffer.dp("lastname"); 
		Buffer.dp("address1"); 
		Buffer.dp("address2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("zip"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("phone"); 
		// This block names every billing and shipping slot from 14 to 33, including fax in slot 24
		// and shipping_email in slot 33. Slot 34 is "NULL".
		Buffer.dp("fax"); 
		Buffer.dp("shipping_firstname"); 
		Buffer.dp("shipping_lastname"); 
		Buffer.dp("shipping_address1"); 
		Buffer.dp("shipping_address2"); 
		Buffer.dp("shipping_city"); 
		Buffer.dp("shipping_state"); 
		Buffer.dp("shipping_zip"); 
		Buffer.dp("shipping_country"); 
		Buffer.dp("shipping_email"); 
		Buffer.dp("NULL"); 
		Buffer.dp("type"); 
		Buffer.dp("amount"); 
		Buffer.dp("currency"); 
		Buffer.dp("NULL"); 
		Buffer.dp("orderdescription"); 
		Buffer.dp("orderid"); 
		Buffer.dp("NULL"); 
		// transactionid fills slot 42 while slots 41 and 43 to 47 are "NULL". Data slot 3 below
		// uses the same transactionid name.
		Buffer.dp("transactionid"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("ponumber"); 
		this.Index.dp("tax"); 
		this.Index.dp("NULL"); 
		// ship_from_postal, duty_amount and shipping fill Index slots 3, 5 and 6. Slots 2 and 4
		// are "NULL".
		this.Index.dp("ship_from_postal"); 
		this.Index.dp("NULL"); 
		this.Index.dp("duty_amount"); 
		this.Index.dp("shipping"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("item_quantity_");
		// Every named Cache entry in this block ends with an underscore. No other block's Cache
		// names do; slots 2 and 10 are "NULL".
		this.Cache.dp("item_commodity_code_");
		this.Cache.dp("NULL");
		this.Cache.dp("item_description_");
		this.Cache.dp("item_unit_of_measure_");
		this.Cache.dp("item_unit_cost_");
		this.Cache.dp("item_product_code_");
		this.Cache.dp("item_discount_amount_");
		this.Cache.dp("item_discount_rate_");
		this.Cache.dp("item_total_amount_");
		this.Cache.dp("NULL");
		this.Cache.dp("item_tax_amount_");
		this.Cache.dp("item_tax_rate_");
		this.Cache.dp("item_tax_type_");

		/* Init RespNames */ 
		this.Data.dp("response"); 
		this.Data.dp("responsetext"); 
		this.Data.dp("authcode"); 
		this.Data.dp("transactionid"); 
		this.Data.dp("cvvresponse"); 
		this.Data.dp("avsresponse"); 
		this.Data.dp("orderid"); 
		this.Data.dp("NULL"); 
		// Data slot 8 is response_code here, next to response in slot 0, so the two slots take
		// different names from the same response.
		this.Data.dp("response_code"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("sale"); 
		this.Keys.dp("auth"); 
		this.Keys.dp("capture"); 
		this.Keys.dp("refund"); 
		// Keys names seven of the eight slots here. Only slot 6 stays "NULL", and "validate" fills
		// slot 7.
		this.Keys.dp("credit"); 
		this.Keys.dp("void"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("validate"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("1"); 

		/* Init Options */
		this.Labels.dp("NULL");
		// Labels slot 0 is "NULL" in this block, while blocks 75 and 5 give it "True". Any reader
		// of Labels must handle the literal "NULL" as well as the two words.
		this.Labels.dp("True");
		this.Labels.dp("NULL");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");

		break;
		
	// Codes 29 and 69 share one block, split only by the endpoint below.
	case 29:
	case 69:
		// Code 69 takes the first address and code 29 the second. No other code reaches this line.
		if (gateway == 69) this.Header.Set("https://payments.epdq.co.uk/ncol/prod/");
		else this.Header.Set("https://secure.ogone.com/ncol/prod/");

		/* Init ReqNames */ 
		Buffer.dp("PSPID"); 
		Buffer.dp("PSWD"); 
		Buffer.dp("ED"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CARDNO"); 
		Buffer.dp("CVC"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		// CN fills slot 14 and slot 15 is "NULL", so this block has one name where blocks like 75
		// have separate first and last names.
		Buffer.dp("CN"); 
		Buffer.dp("NULL"); 
		Buffer.dp("OWNERADDRESS"); 
		Buffer.dp("OWNERADDRESS2"); 
		Buffer.dp("OWNERTOWN"); 
		Buffer.dp("NULL"); 
		Buffer.dp("OWNERZIP"); 
		Buffer.dp("OWNERCTY"); 
		Buffer.dp("EMAIL"); 
		Buffer.dp("OWNERTELNO"); 
		Buffer.dp("NULL"); 
		// The shipping names in slots 25 to 34 come from a different naming scheme than the
		// billing names in slots 14 to 23. Slot 30 is "NULL" between them.
		Buffer.dp("ECOM_SHIPTO_POSTAL_NAME_FIRST"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_NAME_LAST"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_STREET_LINE1"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_STREET_LINE2"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_CITY"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_POSTALCODE"); 
		Buffer.dp("ECOM_SHIPTO_POSTAL_COUNTRYCODE"); 
		Buffer.dp("ECOM_SHIPTO_ONLINE_EMAIL"); 
		Buffer.dp("ECOM_SHIPTO_TELECOM_PHONE_NUMBER"); 
		Buffer.dp("OPERATION"); 
		Buffer.dp("AMOUNT"); 
		Buffer.dp("CURRENCY"); 
		Buffer.dp("NULL"); 
		Buffer.dp("COM"); 
		Buffer.dp("ORDERID"); 
		Buffer.dp("NULL"); 
		Buffer.dp("PAYID"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		// ECI is the only name in slots 43 to 47. The slots before it stay "NULL", so slot 45 and
		// 46 carry nothing for this block.
		Buffer.dp("ECI"); 
		
		/* Init Req */
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("ITEMQUANT");
		// The Cache names carry no underscore suffix, unlike block 28. Slots 1 and 8 to 13 are
		// "NULL".
		this.Cache.dp("NULL");
		this.Cache.dp("ITEMNAME");
		this.Cache.dp("ITEMDESC");
		this.Cache.dp("ITEMUNITOFMEASURE");
		this.Cache.dp("ITEMPRICE");
		this.Cache.dp("ITEMID");
		this.Cache.dp("ITEMDISCOUNT");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		

		/* Init RespNames */ 
		this.Data.dp("STATUS"); 
		// NCERRORPLUS appears in both Data slot 1 and slot 10, so two response slots are filled
		// from the same name.
		this.Data.dp("NCERRORPLUS"); 
		this.Data.dp("ACCEPTANCE"); 
		this.Data.dp("PAYID"); 
		this.Data.dp("CVCCheck"); 
		this.Data.dp("AAVCheck"); 
		this.Data.dp("ORDERID"); 
		this.Data.dp("AMOUNT"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NCERROR"); 
		this.Data.dp("NCERRORPLUS"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("SAL"); 
		this.Keys.dp("RES"); 
		this.Keys.dp("SAS"); 
		this.Keys.dp("RFS"); 
		this.Keys.dp("RFD"); 
		this.Keys.dp("DES"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("5"); 
		// Pending gets ten entries here, more than in any other block: five single digits and five
		// two-digit strings.
		this.Pending.dp("6"); 
		this.Pending.dp("7"); 
		this.Pending.dp("8"); 
		this.Pending.dp("9"); 
		this.Pending.dp("51"); 
		this.Pending.dp("61"); 
		this.Pending.dp("71"); 
		this.Pending.dp("81"); 
		this.Pending.dp("91"); 

		/* Init Options */
		requestKeys.dp("WITHROOT"); 
		// WITHROOT/Y is the only request pair in this block.
		requestValues.dp("Y"); 
		this.Labels.dp("False");
		this.Labels.dp("False");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("USD");
		break;

	case 23:
		this.Header.Set("https://orbital1.paymentech.net/authorize");

		/* Init ReqNames */ 
		Buffer.dp("MerchantID");
		// Slot 1 holds BIN, where most blocks put a password-style name. Nothing in this method
		// treats slot 1 differently by content.
		Buffer.dp("BIN");
		Buffer.dp("Exp");
		Buffer.dp("NULL");
		Buffer.dp("AccountNum");
		Buffer.dp("CardSecVal");
		Buffer.dp("CardSecValInd");
		// AVSname fills slot 7, the slot other blocks give a name-on-card field. Slots 14 and 15
		// stay "NULL".
		Buffer.dp("AVSname");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CustomerRefNum");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("AVSaddress1");
		Buffer.dp("AVSaddress2");
		Buffer.dp("AVScity");
		Buffer.dp("AVSstate");
		Buffer.dp("AVSzip");
		Buffer.dp("AVScountryCode");
		Buffer.dp("NULL");
		Buffer.dp("AVSphoneNum");
		Buffer.dp("NULL");
		Buffer.dp("AVSDestname");
		Buffer.dp("NULL");
		Buffer.dp("AVSDestaddress1");
		Buffer.dp("AVSDestaddress2");
		Buffer.dp("AVSDestcity");
		Buffer.dp("AVSDeststate");
		Buffer.dp("AVSDestzip");
		Buffer.dp("AVSDestcountryCode");
		Buffer.dp("NULL");
		Buffer.dp("AVSDestphoneNum");
		Buffer.dp("MessageType");
		Buffer.dp("Amount");
		Buffer.dp("CurrencyCode");
		// "FILLER" is a third marker besides "NULL" and the empty string. It appears in many
		// blocks and in several runs (Buffer, Index, Keys, Data), and a reader sees it as a
		// different string from "NULL".
		Buffer.dp("FILLER");
		Buffer.dp("Comments");
		Buffer.dp("OrderID");
		Buffer.dp("PriorAuthID");
		Buffer.dp("TxRefNum");
		Buffer.dp("PartialAuthInd");
		Buffer.dp("NULL");
		Buffer.dp("CAVV");
		Buffer.dp("XID");
		Buffer.dp("AuthenticationECIInd");
		// This block names all seven Index slots, so no Index slot is "NULL".
		this.Index.dp("PCOrderNum");
		this.Index.dp("Tax");
		this.Index.dp("TaxInd");
		this.Index.dp("PC3ShipFromZip");
		this.Index.dp("PCDestZip");
		this.Index.dp("PC3DutyAmt");
		this.Index.dp("PC3FreightAmt");
		// All Cache slots are named except slot 2. Slot 10 is PC3DtlGrossNet here, where most
		// blocks leave slot 10 "NULL".
		this.Cache.dp("PC3DtlQty");
		this.Cache.dp("PC3DtlCommCd");
		this.Cache.dp("NULL");
		this.Cache.dp("PC3DtlDesc");
		this.Cache.dp("PC3DtlUOM");
		this.Cache.dp("PC3DtlUnitCost");
		this.Cache.dp("PC3DtlProdCd");
		this.Cache.dp("PC3DtlDisc");
		this.Cache.dp("PC3DtlDiscountRate");
		this.Cache.dp("PC3Dtllinetot");
		this.Cache.dp("PC3DtlGrossNet");
		this.Cache.dp("PC3DtlTaxAmt");
		this.Cache.dp("PC3DtlTaxRate");
		this.Cache.dp("PC3DtlTaxType");

		/* Init RespNames */ 
		this.Data.dp("/Response/[1]/ApprovalStatus"); 
		this.Data.dp("/Response/[1]/RespMsg"); 
		this.Data.dp("/Response/[1]/AuthCode"); 
		this.Data.dp("/Response/[1]/TxRefNum"); 
		this.Data.dp("/Response/[1]/CVV2RespCode"); 
		this.Data.dp("/Response/[1]/AVSRespCode"); 
		this.Data.dp("/Response/[1]/OrderID"); 
		this.Data.dp("/Response/[1]/RedeemedAmount"); 
		this.Data.dp("/Response/[1]/RespCode"); 
		this.Data.dp("/Response/[1]/ProcStatus"); 
		this.Data.dp("/Response/[1]/StatusMsg"); 
		this.Data.dp("/Response/[1]/CAVVRespCode"); 
		
		/* Init CmdStrings */
		this.Keys.dp("AC"); 
		// Keys holds "FILLER" in slots 2 and 5 and "R" in both slots 3 and 4. One string can
		// therefore sit in two slots.
		this.Keys.dp("A"); 
		this.Keys.dp("FILLER"); 
		this.Keys.dp("R"); 
		this.Keys.dp("R"); 
		this.Keys.dp("FILLER"); 
		this.Keys.dp("FC"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("1"); 

		/* Init Cvd2Prefixes */ 
		this.Nodes.dp(""); 
		// Nodes slot 0 is an empty string here, while block 75 puts "0" in the same slot. The two
		// values differ as strings.
		this.Nodes.dp("1"); 
		this.Nodes.dp("2"); 
		this.Nodes.dp("9"); 
		
		/* Init Options */
		requestKeys.dp("IndustryType"); 
		// The IndustryType/EC pair is filed under the Options heading, as in blocks 5 and 29.
		requestValues.dp("EC"); 
		this.Labels.dp("False");
		this.Labels.dp("False");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		// Labels slot 4 is the three-digit string "840" here, while other blocks use "USD",
		// "USDollars" or "NULL". It is a string, so no numeric conversion happens in this method.
		this.Labels.dp("840");
		break;

		// The deeper indent of this label has no effect. C# case labels are matched by value
		// regardless of layout.
		case 84:
		this.Header.Set("https://paydirectapi.link2gov.com/");

		/* Init ReqNames */
		Buffer.dp("L2GMerchantCode");
		Buffer.dp("Password");
		// Expiry month and year have separate names in slots 2 and 3, yet Labels slot 3 for this
		// block is "NULL" rather than a date pattern.
		Buffer.dp("ExpirationMonth");
		Buffer.dp("ExpirationYear");
		Buffer.dp("AccountNumber");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TrackOne");
		Buffer.dp("TrackTwo");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// BillingName lands in slot 13, the slot other blocks such as 22, 45 and 70 use for a
		// customer-id name. Slots 14 and 15 stay "NULL".
		Buffer.dp("BillingName");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("BillingAddress");
		Buffer.dp("NULL");
		Buffer.dp("BillingCity");
		Buffer.dp("BillingState");
		Buffer.dp("BillingZip");
		Buffer.dp("BillingCountry");
		Buffer.dp("BillingEmail");
		Buffer.dp("BillingPhone");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Slot 35 is "FILLER" here rather than a name, and the transaction amount follows in slot
		// 36.
		Buffer.dp("FILLER");
		Buffer.dp("TransactionAmount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("UserPart1");
		Buffer.dp("NULL");
		// OriginalTransactionId takes slot 42. Slots 43 to 47 stay "NULL", so this block names no
		// test-mode or 3-D values.
		Buffer.dp("OriginalTransactionId");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("Status");
		this.Data.dp("Message");
		this.Data.dp("ProcessorAuthCode");
		this.Data.dp("TransactionID");
		this.Data.dp("CVVResponseCode");
		this.Data.dp("AVSResponseCode");
		// Data slot 6 is UserPart1, the same name given to Buffer slot 40 above, so one field name
		// appears in both the request list and the response list.
		this.Data.dp("UserPart1");
		this.Data.dp("TransactionAmount");
		this.Data.dp("RC");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("ProcessTransactionCreditCard");
		this.Keys.dp("ProcessTransactionCreditCardAuthorization");
		this.Keys.dp("ProcessTransactionCreditCardSettle");
		this.Keys.dp("ProcessTransactionReversal");
		this.Keys.dp("NULL");
		this.Keys.dp("ProcessTransactionReversal");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("1");
		this.Pending.dp("2");
		this.Pending.dp("5");
		this.Pending.dp("7");
		this.Pending.dp("9");
		this.Pending.dp("10");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("True/False");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;
	// Codes 22 and 32 share this block with no further test, so both get the same endpoint and
	// lists.
	case 22:
	case 32:
		this.Header.Set("https://payflowlink.paypal.com");

		/* Init ReqNames */ 
		Buffer.dp("LOGIN"); 
		Buffer.dp("PWD"); 
		Buffer.dp("EXPDATE"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CARDNUM"); 
		Buffer.dp("CSC"); 
		Buffer.dp("NULL"); 
		// NAME fills slot 7 and CUSTID slot 13. Billing first and last name slots 14 and 15 stay
		// "NULL".
		Buffer.dp("NAME"); 
		Buffer.dp("NULL");
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CUSTID"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ADDRESS"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CITY"); 
		Buffer.dp("STATE"); 
		Buffer.dp("ZIP"); 
		Buffer.dp("COUNTRY"); 
		Buffer.dp("EMAIL"); 
		Buffer.dp("PHONE");
		Buffer.dp("FAX"); 
		Buffer.dp("NAMETOSHIP"); 
		Buffer.dp("NULL"); 
		Buffer.dp("ADDRESSTOSHIP"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CITYTOSHIP"); 
		Buffer.dp("STATETOSHIP"); 
		Buffer.dp("ZIPTOSHIP"); 
		Buffer.dp("COUNTRYCODE"); 
		Buffer.dp("EMAILTOSHIP"); 
		Buffer.dp("PHONETOSHIP"); 
		// TYPE fills slot 35 and INVOICE slot 40. Data slot 6 below uses the same INVOICE name.
		Buffer.dp("TYPE"); 
		Buffer.dp("AMOUNT"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("DESCRIPTION"); 
		Buffer.dp("INVOICE"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("PONUM"); 
		this.Index.dp("TAX"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("RESULT"); 
		this.Data.dp("RESPMSG"); 
		this.Data.dp("AUTHCODE"); 
		this.Data.dp("PNREF"); 
		this.Data.dp("CSCMATCH"); 
		this.Data.dp("AVSDATA"); 
		this.Data.dp("INVOICE"); 
		this.Data.dp("AMOUNT"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("S"); 
		// Only Keys slots 0 and 1 are named. The six after them are "NULL".
		this.Keys.dp("A"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("0"); 

		/* Init Options */
		requestKeys.dp("MFCIsapiCommand");
		// This block passes six request pairs, more than any other block. Each requestKeys call is
		// followed by its value.
		requestValues.dp("Orders");
		requestKeys.dp("ECHODATA");
		requestValues.dp("True");
		requestKeys.dp("ORDERFORM");
		requestValues.dp("False");
		requestKeys.dp("SHOWCONFIRM");
		requestValues.dp("False");
		requestKeys.dp("METHOD");
		requestValues.dp("CC");
		requestKeys.dp("PARTNER");
		requestValues.dp("PayPal");
		// Labels slots 0 and 1 differ here ("True", then "False"). Slot 2 is "NULL" and slot 3 is
		// "MMYY".
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;
			
	// Code 6 has its own block. It shares the PARTNER request pair and value with block 22.
	case 6:
		this.Header.Set("https://payflowpro.paypal.com");

		/* Init ReqNames */ 
		Buffer.dp("VENDOR");
		Buffer.dp("PWD");
		Buffer.dp("EXPDATE");
		Buffer.dp("NULL");
		Buffer.dp("ACCT");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Both track slots 9 and 10 hold "FILLER" rather than names or "NULL".
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CUSTCODE");
		Buffer.dp("FIRSTNAME");
		Buffer.dp("LASTNAME");
		Buffer.dp("STREET");
		Buffer.dp("NULL");
		Buffer.dp("CITY");
		Buffer.dp("STATE");
		Buffer.dp("ZIP");
		Buffer.dp("COUNTRYCODE");
		Buffer.dp("EMAIL");
		Buffer.dp("PHONENUM");
		Buffer.dp("NULL");
		Buffer.dp("SHIPTOFIRSTNAME");
		Buffer.dp("SHIPTOLASTNAME");
		Buffer.dp("SHIPTOSTREET");
		Buffer.dp("NULL");
		Buffer.dp("SHIPTOCITY");
		Buffer.dp("SHIPTOSTATE");
		Buffer.dp("SHIPTOZIP");
		Buffer.dp("SHIPTOCOUNTRY");
		Buffer.dp("NULL");
		Buffer.dp("SHIPTOPHONENUM");
		Buffer.dp("TRXTYPE");
		Buffer.dp("AMT");
		Buffer.dp("CURRENCY");
		// Slots 38 to 42 are all named here: REQUEST_ID, COMMENT1, INVNUM, AUTHCODE and ORIGID.
		Buffer.dp("REQUEST_ID");
		Buffer.dp("COMMENT1");
		Buffer.dp("INVNUM");
		Buffer.dp("AUTHCODE");
		Buffer.dp("ORIGID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		
		/* Init Req */
		this.Index.dp("PONUM");
		// All seven Index slots carry names in this block.
		this.Index.dp("TAXAMT");
		this.Index.dp("TAXEXEMPT");
		this.Index.dp("SHIPFROMZIP");
		this.Index.dp("SHIPTOZIP");
		this.Index.dp("DUTYAMT");
		this.Index.dp("FREIGHTAMT");
		
		/* Init ReqLiNames */
		this.Cache.dp("L_QTY");
		this.Cache.dp("L_COMMCODE");
		this.Cache.dp("NULL");
		this.Cache.dp("L_DESC");
		this.Cache.dp("L_UOM");
		this.Cache.dp("L_COST");
		this.Cache.dp("L_UPC");
		this.Cache.dp("L_DISCOUNT");
		this.Cache.dp("NULL");
		this.Cache.dp("L_AMT");
		this.Cache.dp("NULL");
		this.Cache.dp("L_TAXAMT");
		this.Cache.dp("L_TAXRATE");
		this.Cache.dp("L_TAXTYPE");

		/* Init RespNames */ 
		this.Data.dp("RESULT");
		this.Data.dp("RESPMSG");
		this.Data.dp("AUTHCODE");
		this.Data.dp("PNREF");
		this.Data.dp("CVV2MATCH");
		this.Data.dp("AVSADDR");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		// Data slots 8 to 10 are DUPLICATE, FRAUDCODE and FRAUDMSG. Slots 6 and 7 stay "NULL".
		this.Data.dp("DUPLICATE");
		this.Data.dp("FRAUDCODE");
		this.Data.dp("FRAUDMSG");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		this.Keys.dp("S");
		this.Keys.dp("A");
		this.Keys.dp("D");
		// "C" is passed for both slot 3 and slot 4, so two Keys positions hold the same letter.
		this.Keys.dp("C");
		this.Keys.dp("C");
		this.Keys.dp("V");
		this.Keys.dp("F");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("0");

		/* Init Options */
		requestKeys.dp("TENDER");
		// TENDER/C and PARTNER/PayPal are the two request pairs for this block, kept in
		// key-then-value order.
		requestValues.dp("C");
		requestKeys.dp("PARTNER");
		requestValues.dp("PayPal");
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 46 has its own block, and its Buffer names all share one prefix.
	case 46:
		this.Header.Set("https://payjunction.com/quick_link");

		/* Init ReqNames */ 
		Buffer.dp("dc_logon"); 
		Buffer.dp("dc_password"); 
		Buffer.dp("dc_expiration_month"); 
		Buffer.dp("dc_expiration_year"); 
		Buffer.dp("dc_number"); 
		Buffer.dp("dc_verification_number"); 
		Buffer.dp("NULL"); 
		Buffer.dp("dc_name"); 
		Buffer.dp("NULL"); 
		// dc_track is given to both track slots 9 and 10. The same name sits in two positions, as
		// in blocks 88, 9, 45, 7, 8 and 70.
		Buffer.dp("dc_track"); 
		Buffer.dp("dc_track"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("dc_first_name"); 
		Buffer.dp("dc_last_name"); 
		Buffer.dp("dc_address"); 
		Buffer.dp("NULL"); 
		Buffer.dp("dc_city"); 
		Buffer.dp("dc_state"); 
		Buffer.dp("dc_zipcode"); 
		Buffer.dp("dc_country");
		// Slots 22 to 34 are all "NULL". This block names no e-mail, phone, fax or shipping field.
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("dc_transaction_type"); 
		Buffer.dp("dc_transaction_amount"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("dc_notes"); 
		Buffer.dp("dc_invoice"); 
		// dc_force_code fills slot 41 and dc_transaction_id slot 42. Data slot 3 below uses the
		// same transaction-id name.
		Buffer.dp("dc_force_code"); 
		Buffer.dp("dc_transaction_id"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("NULL"); 
		// Index slot 0 is "NULL" while slots 1 and 6 are named.
		this.Index.dp("dc_tax_amount"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL");
		this.Index.dp("dc_shipping_amount"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("dc_response_code"); 
		this.Data.dp("dc_response_message"); 
		this.Data.dp("dc_approval_code"); 
		this.Data.dp("dc_transaction_id"); 
		this.Data.dp("NULL"); 
		// Data slot 4 is "NULL" and slot 5 is named, so slots can be skipped inside the run
		// without shortening it.
		this.Data.dp("dc_card_state"); 
		this.Data.dp("dc_invoice_number"); 
		this.Data.dp("dc_capture_amount"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("AUTHORIZATION_CAPTURE"); 
		this.Keys.dp("AUTHORIZATION"); 
		// UPDATE is passed for both slot 2 and slot 5. FORCE fills slot 6 and slot 7 is "NULL".
		this.Keys.dp("UPDATE"); 
		this.Keys.dp("CREDIT"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("UPDATE"); 
		this.Keys.dp("FORCE"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("00"); 
		// Pending holds two two-character strings here.
		this.Pending.dp("85"); 

		/* Init Options */
		requestKeys.dp("dc_version");
		requestValues.dp("1.2");
		this.Labels.dp("NULL");
		this.Labels.dp("True");
		// Labels slot 2 is the lower-case "true/false". Block 5 uses "True/False" and block 35
		// "TRUE/FALSE", so comparing these values ignoring case would merge entries that are
		// different strings here.
		this.Labels.dp("true/false");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;

		// Code 57 has its own block. It sets both Nodes and Events.
		case 57:
		this.Header.Set("https://secure1.payleap.com/TransactServices.svc/ProcessCreditCard");

		/* Init ReqNames */ 
		Buffer.dp("UserName"); 
		Buffer.dp("Password");
		Buffer.dp("ExpDate");
		Buffer.dp("NULL");
		Buffer.dp("CardNum");
		Buffer.dp("CVNum");
		// CVPresence fills slot 6, the slot blocks 75, 23, 48 and 88 also name. This block's Nodes
		// entries further down are words rather than digits.
		Buffer.dp("CVPresence");
		Buffer.dp("NameOnCard");
		Buffer.dp("NULL");
		// FILLER fills both track slots 9 and 10, as in block 6.
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CustomerID");
		Buffer.dp("Name");
		Buffer.dp("NULL");
		Buffer.dp("Street");
		Buffer.dp("NULL");
		Buffer.dp("City");
		Buffer.dp("State");
		Buffer.dp("Zip");
		Buffer.dp("Country");
		Buffer.dp("Email");
		Buffer.dp("Phone");
		Buffer.dp("Fax");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TransType");
		Buffer.dp("Amount");
		Buffer.dp("NULL");
		// PNRef is given to both slot 38 and slot 42. TrainingMode follows in slot 44.
		Buffer.dp("PNRef");
		Buffer.dp("NULL");
		Buffer.dp("InvNum");
		Buffer.dp("AuthCode");
		Buffer.dp("PNRef");
		Buffer.dp("NULL");
		Buffer.dp("TrainingMode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("PONum"); 
		this.Index.dp("TaxAmt"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("/Response/Result"); 
		this.Data.dp("/Response/RespMSG"); 
		this.Data.dp("/Response/AuthCode"); 
		this.Data.dp("/Response/PNRef"); 
		this.Data.dp("/Response/GetCVResult"); 
		this.Data.dp("/Response/GetAVSResult"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/Response/HostCode"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/Response/Message"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		this.Keys.dp("Sale"); 
		this.Keys.dp("Auth"); 
		// Force fills both slot 2 and slot 6. Slots 4 and 7 stay "NULL".
		this.Keys.dp("Force"); 
		this.Keys.dp("Return"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("Void"); 
		this.Keys.dp("Force"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("0"); 

		/* Init Cvd2Prefixes */ 
		this.Nodes.dp(""); 
		// Nodes holds an empty string in slot 0 and three words after it. Events gets two entries,
		// an empty string then "T".
		this.Nodes.dp("Submitted"); 
		this.Nodes.dp("Illegible"); 
		this.Nodes.dp("NotPresent"); 
		this.Events.dp("");
		this.Events.dp("T");
		
		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("T/F");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 48 has its own block.
	case 48:
		this.Header.Set("https://sec.paymentexpress.com/pxpost.aspx");

		/* Init ReqNames */ 
		Buffer.dp("PostUsername");
		Buffer.dp("PostPassword");
		Buffer.dp("DateExpiry");
		Buffer.dp("NULL");
		Buffer.dp("CardNumber");
		Buffer.dp("Cvc2");
		// Cvc2Presence fills slot 6. CardHolderName fills slot 7.
		Buffer.dp("Cvc2Presence");
		Buffer.dp("CardHolderName");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Of the address slots 16 to 21, only slot 16 and slot 20 are named here. ReceiptEmail
		// fills slot 22.
		Buffer.dp("AvsStreetAddress");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("AvsPostCode");
		Buffer.dp("NULL");
		Buffer.dp("ReceiptEmail");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TxnType");
		Buffer.dp("Amount");
		Buffer.dp("InputCurrency");
		// Slots 38 and 42 are empty strings, not "NULL". The empty string and "NULL" are different
		// strings to anything that compares them.
		Buffer.dp("");
		Buffer.dp("MerchantReference");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("");
		Buffer.dp("NULL");
		// TestMode fills slot 44, the slot other blocks give test-flag names such as TrainingMode,
		// TEST and demo.
		Buffer.dp("TestMode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("/Txn/Success"); 
		this.Data.dp("/Txn/HelpText"); 
		this.Data.dp("/Txn/Transaction/AuthCode"); 
		this.Data.dp("/Txn/DpsTxnRef"); 
		this.Data.dp("/Txn/Transaction/Cvc2ResultCode"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/Txn/TxnRef"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/Txn/ReCo"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		requestKeys.dp("EnableAvsData");
		requestValues.dp("1");
		requestKeys.dp("AvsAction");
		requestValues.dp("1");
		this.Keys.dp("Purchase"); 
		this.Keys.dp("Auth"); 
		this.Keys.dp("Complete"); 
		this.Keys.dp("Refund"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("Validate"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("1"); 

		/* Init Cvd2Prefixes */ 
		this.Nodes.dp("0"); 
		// Nodes holds "0", "1", "2" and "9", the same four strings block 89 uses. Events gets an
		// empty string then "1".
		this.Nodes.dp("1"); 
		this.Nodes.dp("2"); 
		this.Nodes.dp("9"); 
		this.Events.dp("");
		this.Events.dp("1");
		
		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		// Labels slot 2 is "0/1" here, while blocks 8, 50 and 51 use "1/0". The order of the two
		// parts differs between the strings.
		this.Labels.dp("0/1");
		this.Labels.dp("MMYY");
		this.Labels.dp("USD");
		break;

	// Codes 35 and 36 share this block with no further test.
	case 35:
	case 36:
		this.Header.Set("https://www.paymentsgateway.net/cgi-bin/postauth.pl");

		/* Init ReqNames */
		Buffer.dp("pg_merchant_id");
		Buffer.dp("pg_password");
		// Separate month and year names fill slots 2 and 3, matching the "YYYY" pattern given to
		// Labels slot 3 later.
		Buffer.dp("ecom_payment_card_expdate_month");
		Buffer.dp("ecom_payment_card_expdate_year");
		Buffer.dp("ecom_payment_card_number");
		Buffer.dp("ecom_payment_card_verification");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// ecom_payment_card_type fills slot 8. This block also sets Edges, as every block that
		// sets Edges gives slot 8 a name.
		Buffer.dp("ecom_payment_card_type");
		// Both track slots are empty strings rather than "NULL".
		Buffer.dp("");
		Buffer.dp("");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("pg_consumer_id");
		Buffer.dp("ecom_billto_postal_name_first");
		Buffer.dp("ecom_billto_postal_name_last");
		Buffer.dp("ecom_billto_postal_street_line1");
		Buffer.dp("ecom_billto_postal_street_line2");
		Buffer.dp("ecom_billto_postal_city");
		Buffer.dp("ecom_billto_postal_stateprov");
		Buffer.dp("ecom_billto_postal_postalcode");
		Buffer.dp("ecom_billto_postal_countrycode");
		Buffer.dp("ecom_billto_online_email");
		Buffer.dp("ecom_billto_telecom_phone_number");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("pg_transaction_type");
		Buffer.dp("pg_total_amount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("pg_merchant_data_1");
		Buffer.dp("ecom_consumerorderid");
		Buffer.dp("pg_original_authorization_code");
		Buffer.dp("pg_original_trace_number");
		// pg_partial_auth_allowed_flag fills slot 43, and slots 45 and 47 are named while 44 and
		// 46 are "NULL".
		Buffer.dp("pg_partial_auth_allowed_flag");
		Buffer.dp("NULL");
		Buffer.dp("ecom_3d_secure_data");
		Buffer.dp("NULL");
		Buffer.dp("pg_mail_or_phone_order");
		
		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("pg_sales_tax_amount");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		
		/* Init RespNames */
		this.Data.dp("pg_response_type"); 
		this.Data.dp("pg_response_description"); 
		this.Data.dp("pg_authorization_code"); 
		this.Data.dp("pg_trace_number"); 
		this.Data.dp("pg_cvv2_result"); 
		this.Data.dp("pg_avs_result"); 
		this.Data.dp("ecom_consumerorderid"); 
		this.Data.dp("pg_available_card_balance"); 
		this.Data.dp("pg_response_code"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("pg_3d_secure_result");
		
		/* Init CmdStrings */
		this.Keys.dp("10");
		this.Keys.dp("11");
		this.Keys.dp("12");
		this.Keys.dp("NULL");
		this.Keys.dp("13");
		this.Keys.dp("14");
		this.Keys.dp("15");
		this.Keys.dp("NULL");
		
		/* Init RespSuccessPrefixes */
		this.Pending.dp("A");

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL");
		// Edges names are four-letter strings in slots 1 to 5, JCB in slot 6, and "NULL" for slot
		// 0 and slots 7 to 10.
		this.Edges.dp("VISA");
		this.Edges.dp("MAST");
		this.Edges.dp("AMER");
		this.Edges.dp("DISC");
		this.Edges.dp("DINE");
		this.Edges.dp("JCB");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");

		/* Init Options */
		requestKeys.dp("pg_avs_method");
		// The value passed for pg_avs_method is a string of digits. No conversion happens here.
		requestValues.dp("11111");
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("TRUE/FALSE");
		this.Labels.dp("YYYY");
		this.Labels.dp("NULL");
		break;

	// Code 88 has its own block.
	case 88:
		this.Header.Set("https://services.paymentworksuite.com/CreditCardTransactionService.svc");

		/* Init ReqNames */
		Buffer.dp("UserName");
		Buffer.dp("Password");
		Buffer.dp("ExpirationMonth");
		Buffer.dp("ExpirationYear");
		Buffer.dp("CardAccountNumber");
		Buffer.dp("CardSecurityCode");
		Buffer.dp("CardSecurityCodeIndicator");
		Buffer.dp("NameOnCard");
		Buffer.dp("CardType");
		// TrackData is given to both slot 9 and slot 10.
		Buffer.dp("TrackData");
		Buffer.dp("TrackData");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("FirstName");
		Buffer.dp("LastName");
		Buffer.dp("AddressLine1");
		Buffer.dp("AddressLine2");
		Buffer.dp("City");
		Buffer.dp("StateProvinceCode");
		Buffer.dp("PostalCode");
		Buffer.dp("CountryCode");
		Buffer.dp("Address");
		Buffer.dp("Phone");
		Buffer.dp("Fax");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Slots 27 to 32 reuse the billing names from slots 16 to 21, while slots 25 and 26 stay
		// "NULL".
		Buffer.dp("AddressLine1");
		Buffer.dp("AddressLine2");
		Buffer.dp("City");
		Buffer.dp("StateProvinceCode");
		Buffer.dp("PostalCode");
		Buffer.dp("CountryCode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Slot 35 is "FILLER" here, as in blocks 84 and 1047.
		Buffer.dp("FILLER");
		Buffer.dp("TotalAmount");
		Buffer.dp("CurrencyCode");
		Buffer.dp("TransactionKey");
		Buffer.dp("Note");
		Buffer.dp("InvoiceNumber");
		Buffer.dp("AuthCode");
		Buffer.dp("OriginalTransactionKey");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("CustomerReferenceValue");
		this.Index.dp("SalesTaxAmount");
		this.Index.dp("NULL");
		this.Index.dp("ShipFromPostalCode");
		this.Index.dp("NULL");
		this.Index.dp("DutyAmount");
		this.Index.dp("FreightAmount");

		/* Init ReqLiNames */
		this.Cache.dp("Quantity");
		this.Cache.dp("CommodityCode");
		this.Cache.dp("NULL");
		this.Cache.dp("Description");
		this.Cache.dp("UnitOfMeasure");
		this.Cache.dp("ItemAmount");
		this.Cache.dp("ProductCode");
		this.Cache.dp("DiscountAmount");
		this.Cache.dp("NULL");
		this.Cache.dp("TotalAmount");
		this.Cache.dp("NULL");
		this.Cache.dp("TaxAmount");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("/Envelope/Body/[1]/[1]/Succeeded");
		this.Data.dp("/Envelope/Body/[1]/[1]/CreditCardResponseStatus");
		this.Data.dp("/Envelope/Body/[1]/[1]/AuthCode");
		this.Data.dp("/Envelope/Body/[1]/[1]/TransactionKey");
		this.Data.dp("/Envelope/Body/[1]/[1]/CardSecurityCodeResponse");
		// Data slot 5 holds "FILLER" and slot 6 holds "NULL", so both markers appear side by side
		// in one run.
		this.Data.dp("FILLER");
		this.Data.dp("NULL");
		this.Data.dp("/Envelope/Body/[1]/[1]/TotalAmount");
		this.Data.dp("/Envelope/Body/[1]/[1]/ProcessorResponse");
		this.Data.dp("/Envelope/Body/[1]/[1]/FailureReason");
		this.Data.dp("/Envelope/Body/[1]/[1]/ValidationFailures/string");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("AuthorizeAndCapture");
		this.Keys.dp("Authorize");
		this.Keys.dp("Capture");
		this.Keys.dp("Refund");
		this.Keys.dp("Credit");
		this.Keys.dp("Void");
		this.Keys.dp("Force");
		this.Keys.dp("CardVerification");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("true");

		/* Init Cvd2Prefixes */
		this.Nodes.dp("NotProvided");
		// Nodes holds four words here, starting with NotProvided in slot 0.
		this.Nodes.dp("Provided");
		this.Nodes.dp("Illegible");
		this.Nodes.dp("NotOnCard");

		/* Init CardTypePrefixes */
		this.Edges.dp("None");
		// Edges slot 0 is "None" rather than "NULL". Slots 7 to 10 are "NULL".
		this.Edges.dp("Visa");
		this.Edges.dp("MasterCard");
		this.Edges.dp("AmericanExpress");
		this.Edges.dp("Discover");
		this.Edges.dp("Diners");
		this.Edges.dp("JCB");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("TRUE/FALSE");
		this.Labels.dp("YYYY");
		// Labels slot 4 is "USDollars", a longer form than the "USD" other blocks pass.
		this.Labels.dp("USDollars");
		break;

	// Codes 47 and 58 share this block with no further test. Codes 1047 and 1058 have a separate
	// block below.
	case 47:
	case 58:
		this.Header.Set("https://www.secpay.com/java-bin/XMLValCard");

		/* Init ReqNames */ 
		Buffer.dp("merchant"); 
		Buffer.dp("password"); 
		Buffer.dp("expiry"); 
		Buffer.dp("NULL"); 
		Buffer.dp("card_no"); 
		Buffer.dp("cv2"); 
		Buffer.dp("NULL"); 
		// customer fills slot 7, the slot other blocks give a name-on-card field. card_type fills
		// slot 8.
		Buffer.dp("customer"); 
		Buffer.dp("card_type"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("name"); 
		Buffer.dp("NULL"); 
		Buffer.dp("addr_1"); 
		Buffer.dp("addr_2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("post_code"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("tel"); 
		Buffer.dp("fax"); 
		// name is given to slots 14, 25 and 41, so three positions share one name.
		Buffer.dp("name"); 
		Buffer.dp("NULL"); 
		Buffer.dp("addr_1"); 
		Buffer.dp("addr_2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("post_code"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("tel"); 
		// Slot 35 is "NULL" here, while block 1047 puts "FILLER" in the same slot.
		Buffer.dp("NULL"); 
		Buffer.dp("amount"); 
		Buffer.dp("currency"); 
		Buffer.dp("trans_id"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("name"); 
		Buffer.dp("auth_code"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 

		/* Init RespNames */ 
		this.Data.dp("/XMLResponse/code"); 
		this.Data.dp("/XMLResponse/message"); 
		this.Data.dp("/XMLResponse/auth_code"); 
		this.Data.dp("/XMLResponse/trans_id"); 
		this.Data.dp("NULL"); 
		this.Data.dp("/XMLResponse/cv2avs"); 
		this.Data.dp("NULL");
		this.Data.dp("/XMLResponse/amount"); 
		this.Data.dp("/XMLResponse/resp_code"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		requestKeys.dp("dups"); 
		// The dups/true pair sits under the CmdStrings heading. It is the only request pair in
		// this block.
		requestValues.dp("true");
		// Keys slot 0 is "FILLER" and all seven slots after it are "NULL".
		this.Keys.dp("FILLER");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */
		this.Pending.dp("A");

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL");
		// "Visa" fills both Edges slot 1 and slot 7. Slots 4, 9 and 10 are "NULL".
		this.Edges.dp("Visa");
		this.Edges.dp("Master Card");
		this.Edges.dp("American Express");
		this.Edges.dp("NULL");
		this.Edges.dp("Diners Card");
		this.Edges.dp("JCB");
		this.Edges.dp("Visa");
		this.Edges.dp("Maestro");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("true/false");
		this.Labels.dp("MMYY");
		this.Labels.dp("USD");
		break;

		// Codes 1047 and 1058 share this block. Its lists mostly follow block 47 but with a
		// different endpoint, and the block ends in a return instead of break.
		case 1047:
		case 1058:
		this.Header.Set("https://www.secpay.com/secxmlrpc/make_call");

		/* Init ReqNames */ 
		Buffer.dp("mid"); 
		// Slot 1 is an empty string here, where block 47 names a password field.
		Buffer.dp("");
		Buffer.dp("expiry_date");
		Buffer.dp("NULL"); 
		Buffer.dp("card_number"); 
		Buffer.dp("cv2"); 
		Buffer.dp("NULL"); 
		Buffer.dp("customer"); 
		Buffer.dp("card_type"); 
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("name"); 
		Buffer.dp("NULL"); 
		Buffer.dp("addr_1"); 
		Buffer.dp("addr_2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("post_code"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("tel"); 
		Buffer.dp("fax"); 
		Buffer.dp("name"); 
		Buffer.dp("NULL"); 
		Buffer.dp("addr_1"); 
		Buffer.dp("addr_2"); 
		Buffer.dp("city"); 
		Buffer.dp("state"); 
		Buffer.dp("post_code"); 
		Buffer.dp("country"); 
		Buffer.dp("email"); 
		Buffer.dp("tel"); 
		// Slot 35 is "FILLER" here where block 47 has "NULL". That is one of the few Buffer
		// differences between the two blocks.
		Buffer.dp("FILLER"); 
		Buffer.dp("amount"); 
		Buffer.dp("currency"); 
		Buffer.dp("trans_id"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("name"); 
		// trans_id fills both slot 38 and slot 42, and name fills slot 41.
		Buffer.dp("trans_id"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		this.Index.dp("NULL"); 
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 
		this.Cache.dp("NULL"); 

		/* Init RespNames */ 
		this.Data.dp("code"); 
		this.Data.dp("message"); 
		this.Data.dp("auth_code"); 
		this.Data.dp("trans_id"); 
		this.Data.dp("NULL"); 
		this.Data.dp("cv2avs"); 
		this.Data.dp("NULL");
		this.Data.dp("amount"); 
		this.Data.dp("resp_code"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		this.Data.dp("NULL"); 
		
		/* Init CmdStrings */
		requestKeys.dp("dups"); 
		requestValues.dp("true");
		// The same method name fills Keys slots 0 and 1, and SECVPN.releaseCardFull fills both
		// slot 2 and slot 5.
		this.Keys.dp("SECVPN.validateCardFull");
		this.Keys.dp("SECVPN.validateCardFull");
		this.Keys.dp("SECVPN.releaseCardFull");
		this.Keys.dp("SECVPN.refundCardFull");
		this.Keys.dp("NULL");
		this.Keys.dp("SECVPN.releaseCardFull");
		this.Keys.dp("NULL"); 
		this.Keys.dp("NULL"); 

		/* Init RespSuccessPrefixes */
		this.Pending.dp("A");

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL");
		// The Edges entries here are the same eleven strings as in block 47.
		this.Edges.dp("Visa");
		this.Edges.dp("Master Card");
		this.Edges.dp("American Express");
		this.Edges.dp("NULL");
		this.Edges.dp("Diners Card");
		this.Edges.dp("JCB");
		this.Edges.dp("Visa");
		this.Edges.dp("Maestro");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("true/false");
		this.Labels.dp("MMYY");
		this.Labels.dp("USD");

		// The method returns here, so this block skips both break and the final return 0. For
		// example, code 1047 returns SetGatewayCode(47) and code 1058 returns SetGatewayCode(58).
		if (gateway == 1047) return this.SetGatewayCode(47);
		else return this.SetGatewayCode(58);

	// Code 70 has its own block.
	case 70:
		this.Header.Set("https://paytrace.com/api/default.pay");
		
		/* Init ReqNames */
		Buffer.dp("UN");
		Buffer.dp("PSWD");
		// Slot 2 is an empty string and slot 3 is EXPYR, so only the year slot is named here.
		// Labels slot 3 later is "NULL".
		Buffer.dp("");
		Buffer.dp("EXPYR");
		Buffer.dp("CC");
		Buffer.dp("CSC");
		Buffer.dp("NULL");
		Buffer.dp("BNAME");
		Buffer.dp("NULL");
		// SWIPE is given to both track slots.
		Buffer.dp("SWIPE");
		Buffer.dp("SWIPE");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CUSTID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("BADDRESS");
		Buffer.dp("BADDRESS2");
		Buffer.dp("BCITY");
		Buffer.dp("BSTATE");
		Buffer.dp("BZIP");
		Buffer.dp("BCOUNTRY");
		Buffer.dp("EMAIL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("SNAME");
		Buffer.dp("NULL");
		Buffer.dp("SADDRESS");
		Buffer.dp("SADDRESS2");
		Buffer.dp("SCITY");
		Buffer.dp("SSTATE");
		Buffer.dp("SZIP");
		Buffer.dp("SCOUNTRY");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TRANXTYPE");
		Buffer.dp("AMOUNT");
		Buffer.dp("NULL");
		// TRANXID fills both slot 38 and slot 42. ENABLEPARTIALAUTH and TEST follow in slots 43
		// and 44.
		Buffer.dp("TRANXID");
		Buffer.dp("DESCRIPTION");
		Buffer.dp("INVOICE");
		Buffer.dp("APPROVAL");
		Buffer.dp("TRANXID");
		Buffer.dp("ENABLEPARTIALAUTH");
		Buffer.dp("TEST");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("CUSTREF");
		this.Index.dp("TAX");
		this.Index.dp("NULL");
		this.Index.dp("SOURCEZIP");
		this.Index.dp("NULL");
		this.Index.dp("DUTY");
		this.Index.dp("FREIGHT");

		/* Init ReqLiNames */
		this.Cache.dp("QUANTITY");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("DESCRIPTION");
		this.Cache.dp("MEASURE");
		this.Cache.dp("UNITCOST");
		this.Cache.dp("PRODUCTID");
		this.Cache.dp("DISCOUNTLI");
		this.Cache.dp("DICOUNTRATE");
		this.Cache.dp("AMOUNTLI");
		this.Cache.dp("NULL");
		this.Cache.dp("ADDTAXLI");
		this.Cache.dp("ADDTAXRATELI");
		this.Cache.dp("ADDTAXINDLI");

		/* Init RespNames */
		this.Data.dp("NULL");
		this.Data.dp("RESPONSE");
		this.Data.dp("APPCODE");
		this.Data.dp("TRANSACTIONID");
		this.Data.dp("CSCRESPONSE");
		this.Data.dp("AVSRESPONSE");
		this.Data.dp("NULL");
		this.Data.dp("PARTIALAMOUNT");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("Sale");
		this.Keys.dp("Authorization");
		this.Keys.dp("Capture");
		this.Keys.dp("Refund");
		// Refund fills both slot 3 and slot 4. Only slot 7 stays "NULL".
		this.Keys.dp("Refund");
		this.Keys.dp("Void");
		this.Keys.dp("Force");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("0");

		/* Init Cvd2Prefixes */
		this.Events.dp("");
		// This block sets Events but not Nodes. The two Events entries are an empty string then
		// "Y".
		this.Events.dp("Y");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;

	// Code 9 has its own block.
	case 9:
		this.Header.Set("https://prd.txngw.com");

		/* Init ReqNames */
		Buffer.dp("FILLER");
		Buffer.dp("PIN");
		Buffer.dp("EXPIRATION");
		Buffer.dp("NULL");
		Buffer.dp("ACCOUNT_NUMBER");
		Buffer.dp("CVV");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// SERVICE_SUBTYPE is given to both slot 8 and slot 35. No Edges run follows, unlike every
		// other block that names slot 8.
		Buffer.dp("SERVICE_SUBTYPE");
		Buffer.dp("TRACK_DATA");
		Buffer.dp("TRACK_DATA");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("ACCOUNT_ID");
		Buffer.dp("FIRST_NAME");
		Buffer.dp("LAST_NAME");
		Buffer.dp("ADDRESS");
		Buffer.dp("NULL");
		Buffer.dp("CITY");
		Buffer.dp("STATE");
		Buffer.dp("POSTAL_CODE");
		Buffer.dp("COUNTRY");
		Buffer.dp("EMAIL_ADDRESS");
		Buffer.dp("PHONE");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("SHIP_ADDR1");
		Buffer.dp("SHIP_ADDR2");
		Buffer.dp("SHIP_CITY");
		Buffer.dp("SHIP_STATE");
		Buffer.dp("SHIP_POSTAL");
		Buffer.dp("SHIP_COUNTRY");
		Buffer.dp("NULL");
		Buffer.dp("SHIP_PHONE");
		Buffer.dp("SERVICE_SUBTYPE");
		Buffer.dp("AMOUNT");
		Buffer.dp("CURRENCY_CODE");
		Buffer.dp("NULL");
		Buffer.dp("PRODUCT_DESCRIPTION");
		// TICKET fills slot 40 and matches the last step of Data slot 6's path below.
		Buffer.dp("TICKET");
		Buffer.dp("APPROVAL_CODE");
		Buffer.dp("TRANSACTION_ID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("AAV");
		Buffer.dp("XID");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		

		/* Init RespNames */ 
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/MRC");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/RESPONSE_TEXT");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/APPROVAL_CODE");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/TRANSACTION_ID");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/CVV_RESPONSE");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/AVS_RESPONSE");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/TICKET");
		this.Data.dp("NULL");
		this.Data.dp("/RESPONSE/RESPONSE/FIELDS/ARC");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		requestKeys.dp("CURRENCY_INDICATOR");
		requestValues.dp("0");
		requestKeys.dp("TRANSACTION_INDICATOR");
		requestValues.dp("7");
		requestKeys.dp("GOODS_INDICATOR");
		requestValues.dp("P");
		
		this.Keys.dp("SALE");
		this.Keys.dp("AUTH");
		this.Keys.dp("CAPTURE");
		this.Keys.dp("REFUND");
		this.Keys.dp("REFUND");
		this.Keys.dp("VOID");
		// CAPTURE fills both slot 2 and slot 6, and REFUND both slot 3 and slot 4. All eight slots
		// are named.
		this.Keys.dp("CAPTURE");
		this.Keys.dp("AVS_ONLY");

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("00");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("840");
		break;
		
	// Code 8 has its own block, and its Buffer names are hyphenated or lower-case.
	case 8:
		this.Header.Set("https://pay1.plugnpay.com/payment/pnpremote.cgi");

		/* Init ReqNames */ 
		Buffer.dp("publisher-name");
		Buffer.dp("publisher-password");
		Buffer.dp("card-exp");
		Buffer.dp("NULL");
		Buffer.dp("card-number");
		Buffer.dp("card-cvv");
		Buffer.dp("NULL");
		Buffer.dp("card-name");
		Buffer.dp("NULL");
		// magstripe is given to both track slots.
		Buffer.dp("magstripe");
		Buffer.dp("magstripe");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("card-address1");
		Buffer.dp("card-address2");
		Buffer.dp("card-city");
		Buffer.dp("card-state");
		Buffer.dp("card-zip");
		Buffer.dp("card-prov");
		Buffer.dp("email");
		Buffer.dp("phone");
		Buffer.dp("fax");
		Buffer.dp("shipname");
		Buffer.dp("NULL");
		Buffer.dp("address1");
		Buffer.dp("address2");
		Buffer.dp("city");
		Buffer.dp("state");
		Buffer.dp("zip");
		Buffer.dp("country");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("mode");
		Buffer.dp("card-amount");
		Buffer.dp("currency");
		// orderID fills slots 38 and 42 and order-id fills slot 40. The two spellings are
		// different strings.
		Buffer.dp("orderID");
		Buffer.dp("NULL");
		Buffer.dp("order-id");
		Buffer.dp("auth-code");
		Buffer.dp("orderID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("cavv");
		Buffer.dp("xid");
		Buffer.dp("eci");
		
		/* Init Req */
		this.Index.dp("ponumber");
		this.Index.dp("tax");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("quantity");
		// Cache slots 1, 7 and 11 hold customc, customa and customb.
		this.Cache.dp("customc");
		this.Cache.dp("NULL");
		this.Cache.dp("description");
		this.Cache.dp("unit");
		this.Cache.dp("cost");
		this.Cache.dp("item");
		this.Cache.dp("customa");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("customb");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("FinalStatus");
		this.Data.dp("auth-msg");
		this.Data.dp("auth-code");
		this.Data.dp("orderID");
		this.Data.dp("cvvresp");
		this.Data.dp("avs-code");
		this.Data.dp("order-id");
		this.Data.dp("NULL");
		this.Data.dp("resp-code");
		this.Data.dp("NULL");
		this.Data.dp("MErrMsg");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		this.Keys.dp("auth");
		this.Keys.dp("auth");
		this.Keys.dp("mark");
		this.Keys.dp("return");
		this.Keys.dp("newreturn");
		this.Keys.dp("void");
		this.Keys.dp("forceauth");
		this.Keys.dp("checkcard");

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("success");
		this.Pending.dp("pending");

		/* Init Options */ 
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("1/0");
		// Labels slot 3 is "MM/YY", with a slash, where most blocks pass "MMYY".
		this.Labels.dp("MM/YY");
		this.Labels.dp("NULL");
		break;

	// Code 60 has its own block.
	case 60:
		this.Header.Set("https://epay.propay.com/api/propayapi.aspx");

		/* Init ReqNames */
		Buffer.dp("certStr");
		Buffer.dp("termID");
		Buffer.dp("expDate");
		Buffer.dp("NULL");
		Buffer.dp("ccNum");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("cardholderName");
		Buffer.dp("NULL");
		Buffer.dp("Track1");
		Buffer.dp("Track2");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("addr");
		Buffer.dp("addr2");
		Buffer.dp("city");
		Buffer.dp("state");
		Buffer.dp("zip");
		Buffer.dp("country");
		Buffer.dp("sourceEmail");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("transType");
		Buffer.dp("amount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("comment1");
		Buffer.dp("invNum");
		Buffer.dp("NULL");
		Buffer.dp("transNum");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		
		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("/XMLResponse/XMLTrans/status");
		this.Data.dp("/XMLResponse/XMLTrans/resp");
		this.Data.dp("/XMLResponse/XMLTrans/authCode");
		this.Data.dp("/XMLResponse/XMLTrans/transNum");
		this.Data.dp("/XMLResponse/XMLTrans/CVV2Resp");
		this.Data.dp("/XMLResponse/XMLTrans/AVS");
		this.Data.dp("/XMLResponse/XMLTrans/invNum");
		this.Data.dp("NULL");
		this.Data.dp("/XMLResponse/XMLTrans/responseCode");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		requestKeys.dp("class");
		requestValues.dp("partner");
		// Keys slots 0 to 3 are two-digit strings with leading zeros. The remaining four are
		// "NULL".
		this.Keys.dp("04");
		this.Keys.dp("05");
		this.Keys.dp("06");
		this.Keys.dp("07");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		
		/* Init RespSuccessPrefixes */
		this.Pending.dp("00");

		/* Init Options */
		this.Labels.dp("False");
		this.Labels.dp("True");
		this.Labels.dp("NULL");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 20 has its own block. Block 89 below follows it closely with a different endpoint.
	case 20:
		this.Header.Set("https://checkout.psigate.com/HTMLPost/HTMLMessenger");

		/* Init ReqNames */
		Buffer.dp("StoreKey");
		// Slot 1 is "NULL" here, while block 89 puts an empty string in the same slot.
		Buffer.dp("NULL");
		Buffer.dp("CardExpMonth");
		Buffer.dp("CardExpYear");
		Buffer.dp("CardNumber");
		Buffer.dp("CardIDNumber");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("UserID");
		Buffer.dp("Bname");
		Buffer.dp("NULL");
		Buffer.dp("Baddress1");
		Buffer.dp("Baddress2");
		Buffer.dp("Bcity");
		Buffer.dp("Bstate");
		Buffer.dp("Bpostalcode");
		Buffer.dp("Bcountry");
		Buffer.dp("Email");
		Buffer.dp("Phone");
		Buffer.dp("Fax");
		Buffer.dp("Sname");
		Buffer.dp("NULL");
		Buffer.dp("Saddress1");
		Buffer.dp("Saddress2");
		Buffer.dp("Scity");
		Buffer.dp("Sprovince");
		Buffer.dp("Spostalcode");
		Buffer.dp("Scountry");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CardAction");
		Buffer.dp("SubTotal");
		Buffer.dp("NULL");
		// OrderId fills both slot 38 and slot 42. TestResult fills slot 44.
		Buffer.dp("OrderId");
		Buffer.dp("Comments");
		Buffer.dp("NULL");
		Buffer.dp("CardAuthNumber");
		Buffer.dp("OrderId");
		Buffer.dp("NULL");
		Buffer.dp("TestResult");
		Buffer.dp("CardCavv");
		Buffer.dp("CardXid");
		Buffer.dp("CardECI");

		/* Init Req */
		this.Index.dp("CardLevel2PO");
		this.Index.dp("CardLevel2Tax");
		this.Index.dp("CardLevel2TaxExempt");
		this.Index.dp("NULL");
		this.Index.dp("CardLevel2ShipToZip");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("Quantity");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("Description");
		this.Cache.dp("NULL");
		this.Cache.dp("Price");
		this.Cache.dp("ItemID");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("/Result/Approved");
		this.Data.dp("/Result/ErrMsg");
		this.Data.dp("/Result/CardAuthNumber");
		this.Data.dp("/Result/OrderID");
		this.Data.dp("/Result/CardIDResult");
		this.Data.dp("/Result/AVSResult");
		this.Data.dp("/Result/TransRefNumber");
		this.Data.dp("/Result/FullTotal");
		this.Data.dp("/Result/ReturnCode");
		this.Data.dp("Err");
		this.Data.dp("ErrMsg");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		requestKeys.dp("ResponseFormat");
		requestValues.dp("XML");
		requestKeys.dp("PaymentType");
		requestValues.dp("CC");
		// Keys slots 0 to 2 are single digits. Slots 3 to 7 are "NULL".
		this.Keys.dp("0");
		this.Keys.dp("1");
		this.Keys.dp("2");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("APPROVED");

		/* Init Cvd2Prefixes */
		this.Events.dp("");
		// Events gets two entries, an empty string then "A". No Nodes run is set in this block.
		this.Events.dp("A");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;

	// Code 89 has its own block. Its endpoint has a different port and path from block 20's.
	case 89:
		this.Header.Set("https://checkout.psigate.com:7934/Messenger/XMLMessenger");
				
		/* Init ReqNames */
		Buffer.dp("StoreID");
		// Slot 1 is an empty string. Slot 19 is Bprovince here, where block 20 has Bstate.
		Buffer.dp("");
		Buffer.dp("CardExpMonth");
		Buffer.dp("CardExpYear");
		Buffer.dp("CardNumber");
		Buffer.dp("CardIDNumber");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Userid");
		Buffer.dp("Bname");
		Buffer.dp("NULL");
		Buffer.dp("Baddress1");
		Buffer.dp("Baddress2");
		Buffer.dp("Bcity");
		Buffer.dp("Bprovince");
		Buffer.dp("Bpostalcode");
		Buffer.dp("Bcountry");
		Buffer.dp("Email");
		Buffer.dp("Phone");
		Buffer.dp("Fax");
		Buffer.dp("Sname");
		Buffer.dp("NULL");
		Buffer.dp("Saddress1");
		Buffer.dp("Saddress2");
		Buffer.dp("Scity");
		Buffer.dp("Sprovince");
		Buffer.dp("Spostalcode");
		Buffer.dp("Scountry");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CardAction");
		Buffer.dp("SubTotal");
		Buffer.dp("NULL");
		Buffer.dp("OrderId");
		Buffer.dp("Comments");
		// TransRefNumber fills slot 40 here, where block 20 has "NULL".
		Buffer.dp("TransRefNumber");
		Buffer.dp("CardAuthNumber");
		Buffer.dp("OrderId");
		Buffer.dp("NULL");
		Buffer.dp("TestResult");
		Buffer.dp("CardCavv");
		Buffer.dp("CardXid");
		Buffer.dp("CardECI");

		/* Init Req */
		this.Index.dp("CardLevel2PO");
		this.Index.dp("CardLevel2Tax");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		// Index slot 6 is ShippingTotal. Only slots 0, 1 and 6 are named.
		this.Index.dp("ShippingTotal");

		/* Init ReqLiNames */
		this.Cache.dp("ItemQty");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("ItemDescription");
		this.Cache.dp("NULL");
		this.Cache.dp("ItemPrice");
		this.Cache.dp("ItemID");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("/Result/Approved");
		this.Data.dp("/Result/ErrMsg");
		this.Data.dp("/Result/CardAuthNumber");
		this.Data.dp("/Result/OrderID");
		this.Data.dp("/Result/CardIDResult");
		this.Data.dp("/Result/AVSResult");
		this.Data.dp("/Result/TransRefNumber");
		this.Data.dp("/Result/FullTotal");
		this.Data.dp("/Result/ReturnCode");
		this.Data.dp("Err");
		// Data slot 10 is a /Result path here, while block 20 uses the flat ErrMsg in the same
		// slot.
		this.Data.dp("/Result/ErrMsg");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		requestKeys.dp("PaymentType");
		requestValues.dp("CC");
		this.Keys.dp("0");
		this.Keys.dp("1");
		this.Keys.dp("2");
		this.Keys.dp("3");
		this.Keys.dp("NULL");
		// Keys slots 5 and 6 hold "9" and "4", and slot 3 holds "3". Block 20 leaves all of them
		// "NULL".
		this.Keys.dp("9");
		this.Keys.dp("4");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("APPROVED");

		/* Init Cvd2Prefixes */
		this.Nodes.dp("0");
		// Nodes holds the same four strings as block 48, and Events the same two strings as block
		// 20.
		this.Nodes.dp("1");
		this.Nodes.dp("2");
		this.Nodes.dp("9");
		this.Events.dp("");
		this.Events.dp("A");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;

	// Code 61 has its own block.
	case 61:
		this.Header.Set("https://merchantaccount.quickbooks.com/j/AppGateway");
		
		/* Init ReqNames */
		Buffer.dp("ApplicationLogin");
		// ConnectionTicket fills slot 1.
		Buffer.dp("ConnectionTicket");
		Buffer.dp("ExpirationMonth");
		Buffer.dp("ExpirationYear");
		Buffer.dp("CreditCardNumber");
		Buffer.dp("CardSecurityCode");
		Buffer.dp("NULL");
		Buffer.dp("NameOnCard");
		Buffer.dp("NULL");
		Buffer.dp("Track1Data");
		Buffer.dp("Track2Data");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CreditCardAddress");
		Buffer.dp("NULL");
		Buffer.dp("CreditCardCity");
		Buffer.dp("CreditCardState");
		Buffer.dp("CreditCardPostalCode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Slot 35 is "NULL" and Amount fills slot 36, so this block names no transaction-type
		// field.
		Buffer.dp("Amount");
		Buffer.dp("NULL");
		Buffer.dp("TransRequestID");
		Buffer.dp("Comment");
		Buffer.dp("ClientTransID");
		Buffer.dp("AuthorizationCode");
		Buffer.dp("CreditCardTransID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("SalesTaxAmount");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]@statusCode");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]@statusMessage");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/AuthorizationCode");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/CreditCardTransID");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/CardSecurityCodeMatch");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/AVSStreet");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/ClientTransID");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/PaymentStatus");
		this.Data.dp("/QBMSXML/QBMSXMLMsgsRs/[1]/StatusDetail");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("CustomerCreditCardChargeRq");
		this.Keys.dp("CustomerCreditCardAuthRq");
		this.Keys.dp("CustomerCreditCardCaptureRq");
		this.Keys.dp("CustomerCreditCardTxnVoidOrRefundRq");
		this.Keys.dp("CustomerCreditCardRefundRq");
		this.Keys.dp("CustomerCreditCardTxnVoidRq");
		this.Keys.dp("CustomerCreditCardVoiceAuthRq");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("0");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("true/false");
		// Labels slot 3 is "YYYY" here, matching the separate year name in Buffer slot 3.
		this.Labels.dp("YYYY");
		this.Labels.dp("NULL");
		break;
		
		// Code 55 has its own block.
		case 55:
		this.Header.Set("https://live.sagepay.com/");

		/* Init ReqNames */ 
		Buffer.dp("Vendor"); 
		// Slot 1 is "NULL". CardType fills slot 8, and this block sets Edges.
		Buffer.dp("NULL"); 
		Buffer.dp("ExpiryDate"); 
		Buffer.dp("NULL"); 
		Buffer.dp("CardNumber"); 
		Buffer.dp("CV2"); 
		Buffer.dp("NULL");
		Buffer.dp("CardHolder"); 
		Buffer.dp("CardType"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("BillingFirstnames"); 
		Buffer.dp("BillingSurname"); 
		Buffer.dp("BillingAddress1"); 
		Buffer.dp("BillingAddress2"); 
		Buffer.dp("BillingCity"); 
		Buffer.dp("BillingState"); 
		Buffer.dp("BillingPostCode"); 
		Buffer.dp("BillingCountry"); 
		Buffer.dp("CustomerEMail"); 
		Buffer.dp("BillingPhone");
		Buffer.dp("ContactFax"); 
		Buffer.dp("DeliveryFirstnames"); 
		Buffer.dp("DeliverySurname"); 
		Buffer.dp("DeliveryAddress1"); 
		Buffer.dp("DeliveryAddress2"); 
		Buffer.dp("DeliveryCity"); 
		Buffer.dp("DeliveryState"); 
		Buffer.dp("DeliveryPostCode"); 
		Buffer.dp("DeliveryCountry"); 
		Buffer.dp("NULL"); 
		Buffer.dp("DeliveryPhone"); 
		Buffer.dp("TxType");
		Buffer.dp("Amount");
		Buffer.dp("Currency");
		// VPSTxID fills both slot 38 and slot 42.
		Buffer.dp("VPSTxID");
		Buffer.dp("Description");
		Buffer.dp("VendorTxCode");
		Buffer.dp("TXAuthNo");
		Buffer.dp("VPSTxID");
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		Buffer.dp("NULL"); 
		
		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("Status");
		this.Data.dp("StatusDetail");
		this.Data.dp("TxAuthNo");
		this.Data.dp("VPSTxId");
		this.Data.dp("CV2Result");
		this.Data.dp("AVSCV2");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		// Data slot 8 is SecurityKey. Slots 9 to 11 stay "NULL".
		this.Data.dp("SecurityKey");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		requestKeys.dp("VPSProtocol"); 
		// One request pair sits under the CmdStrings heading. Its value is passed as a string.
		requestValues.dp("2.23");
		this.Keys.dp("PAYMENT");
		this.Keys.dp("DEFERRED");
		this.Keys.dp("RELEASE");
		this.Keys.dp("REFUND");
		this.Keys.dp("DIRECTREFUND");
		this.Keys.dp("VOID");
		this.Keys.dp("MANUAL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("OK"); 

		/* Init CardTypePrefixes */
		this.Edges.dp("*USR*");
		// Edges slot 0 holds a marker string rather than "NULL". Slots 4, 9 and 10 are "NULL".
		this.Edges.dp("VISA");
		this.Edges.dp("MC");
		this.Edges.dp("AMEX");
		this.Edges.dp("NULL");
		this.Edges.dp("DC");
		this.Edges.dp("JCB");
		this.Edges.dp("UKE");
		this.Edges.dp("MAESTRO");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		
		/* Init Options */
		this.Labels.dp("NULL");
		// Labels slot 0 is "NULL" and slot 1 "False".
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("MMYY");
		this.Labels.dp("USD");
		break;

	// Code 50 has its own block.
	case 50:
		this.Header.Set("https://www.sagepayments.net/cgi-bin/eftBankcard.dll?transaction");

		/* Init ReqNames */ 
		Buffer.dp("M_id"); 
		Buffer.dp("M_key"); 
		Buffer.dp("C_exp"); 
		Buffer.dp("NULL"); 
		Buffer.dp("C_cardnumber"); 
		// Slot 5 is an empty string here, distinct from the "NULL" in slot 6.
		Buffer.dp(""); 
		Buffer.dp("NULL");
		Buffer.dp("C_name"); 
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("T_customer_number");
		Buffer.dp("NULL"); 
		Buffer.dp("NULL");
		Buffer.dp("C_address");
		Buffer.dp("NULL");
		Buffer.dp("C_city");
		Buffer.dp("C_state");
		Buffer.dp("C_zip");
		Buffer.dp("C_country");
		Buffer.dp("C_email");
		Buffer.dp("C_telephone");
		Buffer.dp("C_fax");
		Buffer.dp("C_ship_name");
		Buffer.dp("NULL");
		Buffer.dp("C_ship_address");
		Buffer.dp("NULL");
		Buffer.dp("C_ship_city");
		Buffer.dp("C_ship_state");
		Buffer.dp("C_ship_zip");
		Buffer.dp("C_ship_country");
		Buffer.dp("NULL");
		// C_telephone is given to both slot 23 and slot 34.
		Buffer.dp("C_telephone");
		Buffer.dp("T_code");
		Buffer.dp("T_amt");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("T_ordernum");
		Buffer.dp("T_auth");
		Buffer.dp("T_reference");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("T_tax");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("T_shipping");
				
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("1,1");
		this.Data.dp("8,32");
		this.Data.dp("2,6");
		this.Data.dp("46,10");
		this.Data.dp("42,1");
		this.Data.dp("43,1");
		this.Data.dp("56,FS");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("01");
		this.Keys.dp("02");
		this.Keys.dp("11");
		this.Keys.dp("NULL");
		this.Keys.dp("06");
		this.Keys.dp("04");
		this.Keys.dp("03");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("A");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("1/0");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

		// Code 51 has its own block.
		case 51:
		this.Header.Set("https://www.securepay.com/secure1/index.asp");

		/* Init ReqNames */ 
		Buffer.dp("Merch_ID"); 
		Buffer.dp("NULL");
		Buffer.dp("Month");
		Buffer.dp("Year");
		Buffer.dp("CC_Number");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("Name");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Street");
		Buffer.dp("NULL");
		Buffer.dp("City");
		Buffer.dp("State");
		Buffer.dp("Zip");
		Buffer.dp("NULL");
		Buffer.dp("Email");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Tr_Type fills slot 35 and Amount slot 36.
		Buffer.dp("Tr_Type");
		Buffer.dp("Amount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("App_Num");
		// VoidRecNum fills slot 42 and App_Num slot 41.
		Buffer.dp("VoidRecNum");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		
		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("0");
		this.Data.dp("2");
		this.Data.dp("1");
		this.Data.dp("4");
		this.Data.dp("-1");
		this.Data.dp("3");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		
		/* Init CmdStrings */
		requestKeys.dp("AVSREQ");
		requestValues.dp("1");
		this.Keys.dp("SALE");
		this.Keys.dp("PREAUTH");
		// FORCE fills both slot 2 and slot 6.
		this.Keys.dp("FORCE");
		this.Keys.dp("NULL");
		this.Keys.dp("CREDIT");
		this.Keys.dp("VOID");
		this.Keys.dp("FORCE");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("Y");

		/* Init Options */
		this.Labels.dp("NULL");
		this.Labels.dp("False");
		this.Labels.dp("1/0");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");
		break;

		// Code 16 has its own block.
		case 16:
		this.Header.Set("https://www.skipjackic.com/scripts/evolvCC.dll");

		/* Init ReqNames */ 
		Buffer.dp("Serialnumber"); 
		Buffer.dp("NULL");
		Buffer.dp("Month");
		Buffer.dp("Year");
		Buffer.dp("Accountnumber");
		Buffer.dp("cvv2"); 
		Buffer.dp("NULL");
		Buffer.dp("sjname");
		Buffer.dp("NULL");
		// FILLER fills both track slots.
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Streetaddress");
		Buffer.dp("Streetaddress2");
		Buffer.dp("City");
		Buffer.dp("State");
		Buffer.dp("ZipCode");
		Buffer.dp("Country");
		Buffer.dp("Email");
		Buffer.dp("Phone");
		Buffer.dp("Fax");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("ShipToStreetAddress");
		Buffer.dp("ShipToStreetAddress2");
		Buffer.dp("ShipToCity");
		Buffer.dp("ShipToState");
		Buffer.dp("ShipToZipCode");
		Buffer.dp("ShipToCountry");
		Buffer.dp("NULL");
		Buffer.dp("ShipToPhone");
		// Slot 35 is "NULL" and TransactionAmount fills slot 36.
		Buffer.dp("NULL");
		Buffer.dp("TransactionAmount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Comment");
		Buffer.dp("Ordernumber");
		Buffer.dp("ApprovalCode");
		// szTransactionId fills slot 42 and ApprovalCode slot 41.
		Buffer.dp("szTransactionId");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		
		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("szIsApproved");
		this.Data.dp("szAuthorizationDeclinedMessage");
		this.Data.dp("AUTHCODE");
		this.Data.dp("szTransactionFileName");
		this.Data.dp("szCVV2ResponseCode");
		this.Data.dp("szAVSResponseCode");
		this.Data.dp("szOrderNumber");
		this.Data.dp("szTransactionAmount");
		this.Data.dp("szTransactionResponseCode");
		this.Data.dp("szReturnCode");
		this.Data.dp("NULL");
		this.Data.dp("szCAVVResponseCode");

		/* Init CmdStrings */
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("1");
		// Pending gets a digit and a word here.
		this.Pending.dp("SUCCESSFUL");

		/* Init Options */
		this.Labels.dp("NULL");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("NULL");
		this.Labels.dp("NULL");		
		break;

		// Code 45 has its own block.
		case 45:
		this.Header.Set("https://gateway.securenet.com/API/Gateway.svc/webHttp");

		/* Init ReqNames */ 
		Buffer.dp("SECURENETID"); 
		Buffer.dp("SECUREKEY");
		Buffer.dp("EXPDATE");
		Buffer.dp("NULL");
		Buffer.dp("CARDNUMBER");
		Buffer.dp("CARDCODE");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TRACKDATA");
		Buffer.dp("TRACKDATA");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CUSTOMERID");
		Buffer.dp("FIRSTNAME"); 
		Buffer.dp("LASTNAME");
		Buffer.dp("ADDRESS");
		Buffer.dp("NULL");
		Buffer.dp("CITY");
		Buffer.dp("STATE");
		Buffer.dp("ZIP");
		Buffer.dp("COUNTRY");
		Buffer.dp("EMAIL");
		Buffer.dp("PHONE");
		Buffer.dp("NULL");
		// Slots 25 to 32 reuse the billing names from slots 14 to 21.
		Buffer.dp("FIRSTNAME");
		Buffer.dp("LASTNAME");
		Buffer.dp("ADDRESS");
		Buffer.dp("NULL");
		Buffer.dp("CITY");
		Buffer.dp("STATE");
		Buffer.dp("ZIP");
		Buffer.dp("COUNTRY");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CODE");
		Buffer.dp("AMOUNT");
		Buffer.dp("NULL");
		Buffer.dp("ORDERID");
		Buffer.dp("INVOICEDESC");
		Buffer.dp("INVOICENUM");
		Buffer.dp("AUTHCODE");
		Buffer.dp("REF_TRANSID");
		Buffer.dp("NULL");
		// TEST, AUTHVALUE and AUTHINDICATOR fill slots 44, 45 and 47.
		Buffer.dp("TEST");
		Buffer.dp("AUTHVALUE");
		Buffer.dp("NULL");
		Buffer.dp("AUTHINDICATOR");
		
		/* Init Req */
		this.Index.dp("PONUM");
		this.Index.dp("TAX");
		this.Index.dp("NULL");
		this.Index.dp("ZIPFROM");
		this.Index.dp("ZIPTO");
		this.Index.dp("DUTY");
		this.Index.dp("FREIGHT");
		
		/* Init ReqLiNames */
		this.Cache.dp("QUANTITY");
		this.Cache.dp("COMMODITYCODE");
		this.Cache.dp("ITEMNAME");
		this.Cache.dp("NULL");
		this.Cache.dp("UNIT");
		this.Cache.dp("UNITPRICE");
		this.Cache.dp("ITEMCODE");
		this.Cache.dp("DISCOUNTAMT");
		this.Cache.dp("DISCOUNTRATE");
		this.Cache.dp("ITEMTOTALAMT");
		this.Cache.dp("NULL");
		this.Cache.dp("TAXAMT");
		this.Cache.dp("TAXRATE");
		this.Cache.dp("TAXTYPEIDENTIFIER");

		/* Init RespNames */ 
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/RESPONSE_CODE");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/NULL");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/AUTHCODE");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/TRANSACTIONID");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/CARD_CODE_RESPONSE_CODE");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/AVS_RESULT_CODE");
		this.Data.dp("NULL");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/AUTHORIZEDAMOUNT");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/RESPONSE_SUBCODE");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/RESPONSE_REASON_CODE");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/RESPONSE_REASON_TEXT");
		this.Data.dp("/GATEWAYRESPONSE/TRANSACTIONRESPONSE/CAVV_RESPONSE_CODE");

		/* Init CmdStrings */
		this.Keys.dp("AUTH_CAPTURE"); 
		this.Keys.dp("AUTH_ONLY"); 
		this.Keys.dp("PRIOR_AUTH_CAPTURE"); 
		this.Keys.dp("CREDIT"); 
		this.Keys.dp("FORCE_CREDIT"); 
		this.Keys.dp("VOID"); 
		this.Keys.dp("CAPTURE_ONLY"); 
		this.Keys.dp("VERIFICATION"); 

		/* Init RespSuccessPrefixes */ 
		this.Pending.dp("1"); 

		/* Init Cvd2Prefixes */ 
		this.Events.dp("FALSE");
		// Events gets "FALSE" then "TRUE". No Nodes run is set.
		this.Events.dp("TRUE");
		
		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("NULL");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;
			
	// Codes 15, 30 and 44 share this block with no further test.
	case 15:
	case 30:
	case 44:
		this.Header.Set("https://webservices.primerchants.com");

		/* Init ReqNames */ 
		Buffer.dp("MerchantID");
		Buffer.dp("RegKey");
		// FILLER fills slots 2 and 4, the expiry and card-number slots, as well as both track
		// slots.
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("FILLER");
		Buffer.dp("CVV2"); 
		Buffer.dp("NULL");
		Buffer.dp("CardHolderName");
		Buffer.dp("NULL");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Address");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("ZipCode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Amount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("PaymentDesc");
		Buffer.dp("RefID");
		Buffer.dp("VoiceAuthCode");
		Buffer.dp("TransID");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CAVVData");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		
		/* Init Req */
		this.Index.dp("PONumber");
		this.Index.dp("SaleTaxAmount");
		// Index slot 2 is "FILLER" while slots 0, 1 and 4 are named.
		this.Index.dp("FILLER");
		this.Index.dp("NULL");
		this.Index.dp("ShipToZipCode");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("Status");
		this.Data.dp("Message");
		this.Data.dp("AuthCode");
		this.Data.dp("TransID");
		this.Data.dp("CVV2Code");
		this.Data.dp("AVSCode");
		this.Data.dp("RefID");
		this.Data.dp("Amount");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("CAVVResultCode");
		
		/* Init CmdStrings */
		requestKeys.dp("UserID");
		requestValues.dp("");
		requestKeys.dp("UsrDef1");
		requestValues.dp("");
		requestKeys.dp("UsrDef2");
		requestValues.dp("");
		requestKeys.dp("UsrDef3");
		requestValues.dp("");
		requestKeys.dp("UsrDef4");
		requestValues.dp("");
		// Each named Keys entry ends with a question mark. Slots 1, 2 and 7 are "NULL".
		this.Keys.dp("CreditCardSaleAll?");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("CreditCardCredit?");
		this.Keys.dp("BlindCredit?");
		this.Keys.dp("VoidCreditCardSale?");
		this.Keys.dp("CreditCardVoiceAuthorization?");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("Authorized");
		// Pending holds two words here.
		this.Pending.dp("Voided");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 40 has its own block.
	case 40:
		this.Header.Set("https://epaysecure.transfirst.com/eLink/authpd.asp");

		/* Init ReqNames */
		Buffer.dp("ePayAccountNum");
		Buffer.dp("Password");
		Buffer.dp("ExpirationDate");
		Buffer.dp("NULL");
		Buffer.dp("CardAccountNum");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("CardHolderName");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CustomerNum");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("CardHolderAddress");
		Buffer.dp("NULL");
		Buffer.dp("CardHolderCity");
		Buffer.dp("CardHolderState");
		Buffer.dp("CardHolderZip");
		Buffer.dp("CardHolderCountry");
		Buffer.dp("CardHolderEmail");
		Buffer.dp("CardHolderPhone");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("TransactionCode");
		Buffer.dp("TransactionAmount");
		Buffer.dp("NULL");
		// ReferenceNum fills both slot 38 and slot 42. TestTransaction fills slot 44.
		Buffer.dp("ReferenceNum");
		Buffer.dp("Misc1");
		Buffer.dp("OrderNum");
		Buffer.dp("NULL");
		Buffer.dp("ReferenceNum");
		Buffer.dp("NULL");
		Buffer.dp("TestTransaction");
		Buffer.dp("CAVVCode");
		Buffer.dp("XID");
		Buffer.dp("ECIValue");

		/* Init Req */
		this.Index.dp("PONumber");
		this.Index.dp("TotalTaxAmount");
		this.Index.dp("TaxIndicator");
		this.Index.dp("NULL");
		this.Index.dp("ShipZipCode");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("10");
		this.Data.dp("-1");
		this.Data.dp("14");
		this.Data.dp("13");
		this.Data.dp("23");
		this.Data.dp("21");
		this.Data.dp("12");
		this.Data.dp("7");
		this.Data.dp("0");
		this.Data.dp("26");
		this.Data.dp("-1");
		this.Data.dp("27");

		/* Init CmdStrings */
		this.Keys.dp("32");
		this.Keys.dp("30");
		this.Keys.dp("40");
		this.Keys.dp("NULL");
		this.Keys.dp("20");
		this.Keys.dp("61");
		this.Keys.dp("NULL");
		this.Keys.dp("31");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("00");
		// Pending gets three two-digit strings.
		this.Pending.dp("11");
		this.Pending.dp("85");

		/* Init Cvd2Prefixes */
		this.Events.dp("N");
		// Events gets "N" then "Y".
		this.Events.dp("Y");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 19 has its own block.
	case 19:
		this.Header.Set("https://vault.trustcommerce.com/trans/");

		/* Init ReqNames */
		Buffer.dp("custid");
		Buffer.dp("password");
		Buffer.dp("exp");
		Buffer.dp("NULL");
		Buffer.dp("cc");
		Buffer.dp("cvv");
		// Slot 6 is an empty string.
		Buffer.dp("");
		Buffer.dp("name");
		Buffer.dp("NULL");
		Buffer.dp("track1");
		Buffer.dp("track2");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("address1");
		Buffer.dp("address2");
		Buffer.dp("city");
		Buffer.dp("state");
		Buffer.dp("zip");
		Buffer.dp("country");
		Buffer.dp("email");
		Buffer.dp("phone");
		Buffer.dp("NULL");
		Buffer.dp("shipto_name");
		Buffer.dp("NULL");
		Buffer.dp("shipto_address1");
		Buffer.dp("shipto_address2");
		Buffer.dp("shipto_city");
		Buffer.dp("shipto_state");
		Buffer.dp("shipto_zip");
		Buffer.dp("shipto_country");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("action");
		Buffer.dp("amount");
		Buffer.dp("NULL");
		Buffer.dp("ticket");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("offlineauthcode");
		Buffer.dp("transid");
		// Slot 43 is "FILLER" and demo fills slot 44.
		Buffer.dp("FILLER");
		Buffer.dp("demo");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("purchaseordernum");
		this.Index.dp("tax");
		// Index slot 2 is "FILLER", and slots 5 and 6 are named.
		this.Index.dp("FILLER");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("duty");
		this.Index.dp("shippinghandling");

		/* Init ReqLiNames */
		this.Cache.dp("quantity");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("productdescription");
		this.Cache.dp("unitofmeasure");
		this.Cache.dp("price");
		this.Cache.dp("productcode");
		this.Cache.dp("discount");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		// Cache slot 10 holds taxidentifier and slot 11 taxamount.
		this.Cache.dp("taxidentifier");
		this.Cache.dp("taxamount");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("status");
		this.Data.dp("declinetype");
		this.Data.dp("authcode");
		this.Data.dp("transid");
		this.Data.dp("cvv");
		this.Data.dp("avs");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("error");
		this.Data.dp("offenders");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		requestKeys.dp("media");
		// Two request pairs sit under the CmdStrings heading.
		requestValues.dp("cc");
		requestKeys.dp("avs");
		requestValues.dp("y");
		this.Keys.dp("sale");
		this.Keys.dp("preauth");
		this.Keys.dp("postauth");
		this.Keys.dp("credit");
		this.Keys.dp("credit2");
		this.Keys.dp("void");
		// sale fills both slot 0 and slot 6, and verify fills slot 7.
		this.Keys.dp("sale");
		this.Keys.dp("verify");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("accepted");
		// Pending holds two lower-case words.
		this.Pending.dp("approved");

		/* Init Cvd2Prefixes */
		this.Nodes.dp("");
		// Nodes holds an empty string and three lower-case words, and Events gets "n" then "y".
		this.Nodes.dp("present");
		this.Nodes.dp("illegible");
		this.Nodes.dp("notpresent");
		this.Events.dp("n");
		this.Events.dp("y");

		/* Init Options */
		this.Labels.dp("False");
		this.Labels.dp("True");
		// Labels slot 2 is the lower-case "y/n".
		this.Labels.dp("y/n");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;
		
	// Code 7 has its own block.
	case 7:
		this.Header.Set("https://www.usaepay.com/gate.php");

		/* Init ReqNames */
		Buffer.dp("UMkey");
		// Slot 1 is "NULL" while slots 5 and 6 are empty strings.
		Buffer.dp("NULL");
		Buffer.dp("UMexpir");
		Buffer.dp("NULL");
		Buffer.dp("UMcard");
		Buffer.dp("");
		Buffer.dp("");
		Buffer.dp("UMname");
		Buffer.dp("NULL");
		Buffer.dp("UMmagstripe");
		Buffer.dp("UMmagstripe");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("UMcustid");
		Buffer.dp("UMbillfname");
		Buffer.dp("UMbilllname");
		Buffer.dp("UMstreet");
		// Slot 17 is an empty string.
		Buffer.dp("");
		Buffer.dp("UMbillcity");
		Buffer.dp("UMbillstate");
		Buffer.dp("UMzip");
		Buffer.dp("UMbillcountry");
		Buffer.dp("UMcustemail");
		Buffer.dp("UMbillphone");
		Buffer.dp("UMfax");
		Buffer.dp("UMshipfname");
		Buffer.dp("UMshiplname");
		Buffer.dp("UMshipstreet");
		Buffer.dp("UMshipsreet2");
		Buffer.dp("UMshipcity");
		Buffer.dp("UMshipstate");
		Buffer.dp("UMshipzip");
		Buffer.dp("UMshipcountry");
		Buffer.dp("NULL");
		Buffer.dp("UMshipphone");
		Buffer.dp("UMcommand");
		Buffer.dp("UMamount");
		Buffer.dp("UMcurrency");
		Buffer.dp("UMorderid");
		Buffer.dp("UMdescription");
		Buffer.dp("UMinvoice");
		Buffer.dp("UMauthCode");
		Buffer.dp("UMrefNum");
		// Slot 43 is "FILLER" and UMtestmode fills slot 44.
		Buffer.dp("FILLER");
		Buffer.dp("UMtestmode");
		Buffer.dp("UMcavv");
		Buffer.dp("UMxid");
		Buffer.dp("UMeci");
		
		/* Init Req */
		this.Index.dp("UMponum");
		this.Index.dp("UMtax");
		this.Index.dp("UMnontaxable");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("UMduty");
		this.Index.dp("UMshipping");
		
		/* Init ReqLiNames */
		this.Cache.dp("qty");
		this.Cache.dp("commoditycode");
		this.Cache.dp("name");
		this.Cache.dp("description");
		this.Cache.dp("um");
		this.Cache.dp("cost");
		this.Cache.dp("sku");
		this.Cache.dp("discountamount");
		this.Cache.dp("discountrate");
		this.Cache.dp("NULL");
		this.Cache.dp("taxable");
		this.Cache.dp("taxamount");
		this.Cache.dp("taxrate");
		this.Cache.dp("NULL");
		
		/* Init RespNames */
		this.Data.dp("UMstatus");
		this.Data.dp("UMerror");
		this.Data.dp("UMauthCode");
		this.Data.dp("UMrefNum");
		this.Data.dp("UMcvv2ResultCode");
		this.Data.dp("UMavsResultCode");
		this.Data.dp("NULL");
		this.Data.dp("UMauthAmount");
		this.Data.dp("NULL");
		this.Data.dp("UMerrorcode");
		// UMerror fills both Data slot 1 and slot 10.
		this.Data.dp("UMerror");
		this.Data.dp("UMvpasResultCode");
		
		/* Init CmdStrings */
		this.Keys.dp("sale");
		this.Keys.dp("authonly");
		this.Keys.dp("capture");
		this.Keys.dp("refund");
		this.Keys.dp("credit");
		this.Keys.dp("void");
		this.Keys.dp("postauth");
		this.Keys.dp("NULL");
		
		/* Init RespSuccessPrefixes */
		this.Pending.dp("Approved");

		/* Init Cvd2Prefixes */
		this.Nodes.dp("");
		// Nodes holds two empty strings then two short strings, and Events gets an empty string
		// then "1".
		this.Nodes.dp("");
		this.Nodes.dp("-2");
		this.Nodes.dp("-9");
		this.Events.dp("");
		this.Events.dp("1");
		
		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("True");
		this.Labels.dp("Y/N");
		this.Labels.dp("MMYY");
		this.Labels.dp("NULL");
		break;

	// Code 26 has its own block.
	case 26:
		this.Header.Set("https://gateway.usight.com/postauth.secure");

		/* Init ReqNames */ 
		Buffer.dp("GWUsername");
		Buffer.dp("NULL");
		Buffer.dp("GWCardExpMonth");
		Buffer.dp("GWCardExpYear");
		Buffer.dp("GWCardNumber");
		Buffer.dp("CVV2");
		Buffer.dp("NULL");
		Buffer.dp("GWNameOnCard");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("GWBillingFirstName");
		Buffer.dp("GWBillingLastName");
		Buffer.dp("GWBillingAddress");
		Buffer.dp("NULL");
		Buffer.dp("GWBillingCity");
		Buffer.dp("GWBillingState");
		Buffer.dp("GWBillingZip");
		Buffer.dp("GWBillingCountry");
		Buffer.dp("Email");
		Buffer.dp("Phone");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// Slot 35 is "NULL" and GWAmount fills slot 36.
		Buffer.dp("GWAmount");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("Description");
		Buffer.dp("InvoiceNo");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("ResponseCode");
		this.Data.dp("ResponseMessage");
		this.Data.dp("AuthCode");
		this.Data.dp("TransactionID");
		this.Data.dp("CVV2Response");
		this.Data.dp("AVSResponse");
		this.Data.dp("InvoiceNo");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");

		/* Init CmdStrings */
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("0");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		// Labels slot 3 is "YYYY", matching the separate year name in Buffer slot 3.
		this.Labels.dp("YYYY");
		this.Labels.dp("NULL");
		break;

	// Code 43 has its own block.
	case 43:
		this.Header.Set("https://secure.worldpay.com/wcc/itransaction");

		/* Init ReqNames */
		Buffer.dp("instId");
		Buffer.dp("authPW");
		Buffer.dp("cardExpMonth");
		Buffer.dp("cardExpYear");
		Buffer.dp("cardNo");
		Buffer.dp("cardCVV");
		Buffer.dp("NULL");
		Buffer.dp("cardName");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("address1");
		Buffer.dp("address2");
		Buffer.dp("town");
		Buffer.dp("region");
		Buffer.dp("postcode");
		Buffer.dp("country");
		Buffer.dp("email");
		Buffer.dp("tel");
		Buffer.dp("fax");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// authMode fills slot 35 and testMode slot 44.
		Buffer.dp("authMode");
		Buffer.dp("amount");
		Buffer.dp("currency");
		Buffer.dp("NULL");
		Buffer.dp("desc");
		Buffer.dp("cartId");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("testMode");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("0");
		this.Data.dp("2");
		this.Data.dp("-1");
		this.Data.dp("1");
		this.Data.dp("-1");
		this.Data.dp("3");
		this.Data.dp("4");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		this.Data.dp("-1");
		
		/* Init CmdStrings */
		requestKeys.dp("literalResult");
		// The value here is a single template string of six comma-separated items.
		requestValues.dp("<wpdisplay item=rawAuthCode>,<wpdisplay item=transId default='-1'>,<wpdisplay item=rawAuthMessage>,<wpdisplay item=AVS>,<wpdisplay item=cartId>,<wpdisplay item=countryMatch>");
		// Keys slots 0 and 1 are "A" and "E", and the rest are "NULL".
		this.Keys.dp("A");
		this.Keys.dp("E");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("A");

		/* Init Cvd2Prefixes */
		this.Events.dp("");
		// Events gets an empty string then "100".
		this.Events.dp("100");

		/* Init Options */
		this.Labels.dp("True");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		this.Labels.dp("YYYY");
		this.Labels.dp("USD");
		break;

		// Code 59 has its own block.
		case 59:
		this.Header.Set("https://secure.wp3.rbsworldpay.com/jsp/merchant/xml/paymentService.jsp");

		/* Init ReqNames */ 
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("cardNumber");
		Buffer.dp("cvc");
		Buffer.dp("NULL");
		Buffer.dp("cardHolderName");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("firstName");
		Buffer.dp("lastName");
		Buffer.dp("street");
		Buffer.dp("NULL");
		Buffer.dp("city");
		Buffer.dp("state");
		Buffer.dp("postalCode");
		Buffer.dp("countryCode");
		Buffer.dp("shopperEmailAddress");
		Buffer.dp("telephoneNumber");
		Buffer.dp("NULL");
		// Slots 25 to 34 reuse the billing names, except for the "NULL" slots 28 and 33.
		Buffer.dp("firstName");
		Buffer.dp("lastName");
		Buffer.dp("street");
		Buffer.dp("NULL");
		Buffer.dp("city");
		Buffer.dp("state");
		Buffer.dp("postalCode");
		Buffer.dp("countryCode");
		Buffer.dp("NULL");
		Buffer.dp("telephoneNumber");
		Buffer.dp("NULL");
		// Slots 36 and 37 are "FILLER" and slot 39 is description.
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("description");
		Buffer.dp("FILLER");
		Buffer.dp("FILLER");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		
		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */ 
		this.Data.dp("/paymentService/reply/orderStatus/payment/lastEvent");
		this.Data.dp("/paymentService/reply/orderStatus/payment/ISO8583ReturnCode@description");
		this.Data.dp("/paymentService/reply/authorisationCodeReceived@authorisationCode");
		this.Data.dp("NULL");
		this.Data.dp("/paymentService/reply/orderStatus/payment/CVCResultCode@description");
		this.Data.dp("/paymentService/reply/orderStatus/payment/AVSResultCode@description");
		this.Data.dp("/paymentService/reply/orderStatus@orderCode");
		this.Data.dp("NULL");
		this.Data.dp("/paymentService/reply/orderStatus/payment/ISO8583ReturnCode@code");
		this.Data.dp("/paymentService/reply/error@code");
		this.Data.dp("/paymentService/reply/error");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		this.Keys.dp("");
		this.Keys.dp("");
		this.Keys.dp("");
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("");
		this.Keys.dp("");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("AUTHORISED");
		this.Pending.dp("ok");

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL");
		// Each Edges name carries an -SSL suffix, and VISA-SSL fills both slot 1 and slot 7.
		this.Edges.dp("VISA-SSL");
		this.Edges.dp("ECMC-SSL");
		this.Edges.dp("AMEX-SSL");
		this.Edges.dp("DISCOVER-SSL");
		this.Edges.dp("DINERS-SSL");
		this.Edges.dp("JCB-SSL");
		this.Edges.dp("VISA-SSL");
		this.Edges.dp("MAESTRO-SSL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		
		/* Init Options */
		this.Labels.dp("False");
		this.Labels.dp("True");
		this.Labels.dp("true/false");
		this.Labels.dp("YYYY");
		this.Labels.dp("USD");
		break;
		
	// Code 71 has its own block.
	case 71:
		this.Header.Set("https://www.e-bos.jp/ykcsettlement/independent/SCR43000.aspx");

		/* Init ReqNames */ 
		Buffer.dp("cliid");
		Buffer.dp("NULL");
		Buffer.dp("exp");
		Buffer.dp("NULL");
		Buffer.dp("cnumber");
		Buffer.dp("cvv");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("ctype");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// memid fills slot 13, and only slots 14, 15, 22 and 23 of the billing group are named.
		Buffer.dp("memid");
		Buffer.dp("fastname");
		Buffer.dp("lastname");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("mail");
		Buffer.dp("phone");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		// money, cur and sendid fill slots 36 to 38, and sendid also names Data slot 3.
		Buffer.dp("money");
		Buffer.dp("cur");
		Buffer.dp("sendid");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");
		Buffer.dp("NULL");

		/* Init Req */
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");
		this.Index.dp("NULL");

		/* Init ReqLiNames */
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");
		this.Cache.dp("NULL");

		/* Init RespNames */
		this.Data.dp("res");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("sendid");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		// Data slot 8 is ref and slot 9 errorcode.
		this.Data.dp("ref");
		this.Data.dp("errorcode");
		this.Data.dp("NULL");
		this.Data.dp("NULL");
		
		/* Init CmdStrings */
		this.Keys.dp("");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");
		this.Keys.dp("NULL");

		/* Init RespSuccessPrefixes */
		this.Pending.dp("1");

		/* Init CardTypePrefixes */
		this.Edges.dp("NULL");
		// The Edges entries here are single digits rather than words.
		this.Edges.dp("1");
		this.Edges.dp("2");
		this.Edges.dp("4");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("3");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		this.Edges.dp("NULL");
		
		/* Init Options */
		this.Labels.dp("NULL");
		this.Labels.dp("False");
		this.Labels.dp("NULL");
		// Labels slot 3 is the six-letter pattern "YYYYMM".
		this.Labels.dp("YYYYMM");
		this.Labels.dp("USD");
		break;

	// Any code not listed reaches default, for example 1 or 1048, and throws before any member is
	// written.
	default:
		throw new EngineException(503, "Invalid Gateway (Please see help file for valid values).");
	}
	// Reached by every block ending in break. The 1047/1058 block returns earlier and default
	// throws.
	return 0;
} /* ConfigureGateway */
} // class GatewayConfigurator
} // ns
