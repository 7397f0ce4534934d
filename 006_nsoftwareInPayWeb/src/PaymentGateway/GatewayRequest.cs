/*
 * Holds the settings for one payment gateway request in a partial class built on GatewayAdapter.
 * Each field is either a plain int or bool, a value object, or a TextBuilder buffer. Every SetX
 * method writes one field, and the matching getter reads the same field back. Setters for the
 * numbered gateway options check the range first and throw EngineException with code 503 or 593
 * when the value is out of range. ResetState restores all fields to their defaults: the
 * constructor runs it once, and it can be called again to reuse the instance.
 */
namespace PaymentGateway {
using System;

internal sealed partial class GatewayRequest : GatewayAdapter
{
/// <summary>
/// Set only when the owner passed to the constructor implements IHostedComponent; otherwise it
/// stays null and FireError passes nothing on.
/// </summary>
private   IHostedComponent merchantSettings = null;
private int eCheckPaymentType = 0;
private bool testMode = false;
private bool cardPresent = false;
private bool sendReceipt = false;
private int authNetCimRequestType = 0;
private int deliveryMethod = 0;
private int paymentMode = 0;
private int recurrenceType = 0;
private int recurrenceInterval = 0;
private bool allowPartialPayment = false;
private int eWayTransactionType = 0;
private bool requireCardVerification = false;
private int firstDataTransactionType = 0;
private int goToBillingTransactionType = 0;
private int litleTransactionType = 0;
private int merchantPartnersReaderType = 0;
private int paymentWorkSuiteTransactionType = 0;
private int payTraceTransactionType = 0;
private int qbmsTransactionType = 0;
/// <summary>
/// Gets the value -1 from ResetState, not a value in the 0 to 3 range that SetTransactionType
/// accepts.
/// </summary>
private int transactionType = 0;
private BankAccount bankAccount = new BankAccount();
private CardEntry cardData = new CardEntry();
private Customer customer = new Customer();
private TextBuilder customerProfile = new TextBuilder();
private TextBuilder apiLogin = new TextBuilder();
private TextBuilder expirationBuffer = new TextBuilder();
private BillingAddress card = new BillingAddress();
private CustomerFields response = new CustomerFields();
private ContactInfo shippingAddress = new ContactInfo();
private TextBuilder dataBuffer = new TextBuilder();
private TextBuilder hashBuilder = new TextBuilder();
private TransactionDetails bank = new TransactionDetails();
private TextBuilder bodyText = new TextBuilder();
private TextBuilder nameBuffer = new TextBuilder();
private TextBuilder clientId = new TextBuilder();
private TextBuilder bodyBuffer = new TextBuilder();
private TextBuilder optionBuilder = new TextBuilder();
private TextBuilder bodyBuffer2 = new TextBuilder();
private TextBuilder amountBuilder = new TextBuilder();
private TextBuilder sessionToken = new TextBuilder();
private TextBuilder sessionKey = new TextBuilder();
private TextBuilder deviceId = new TextBuilder();
private TextBuilder dateFormat = new TextBuilder();
private TextBuilder dateBuffer = new TextBuilder();
private TextBuilder paramBuffer = new TextBuilder();
private TextBuilder customerId = new TextBuilder();
private TextBuilder referenceId = new TextBuilder();
private TextBuilder description = new TextBuilder();
private TextBuilder comments = new TextBuilder();
private TextBuilder errorBuffer = new TextBuilder();
private TextBuilder outputBuffer2 = new TextBuilder();
private TextBuilder customField = new TextBuilder();
private TextBuilder cardholderName = new TextBuilder();
private TextBuilder cardType = new TextBuilder();
private TextBuilder expirationDate = new TextBuilder();
private TextBuilder fieldSeparator = new TextBuilder();
private TextBuilder dateText = new TextBuilder();
private TextBuilder hostText = new TextBuilder();
private TextBuilder separatorBuffer = new TextBuilder();
private TextBuilder fraudCheckId = new TextBuilder();
private TextBuilder accountType = new TextBuilder();
private TextBuilder passwordBuilder = new TextBuilder();
private TextBuilder bankAccountNumber = new TextBuilder();
private TextBuilder checkType = new TextBuilder();
private TextBuilder checkNumber = new TextBuilder();
private TextBuilder checkAccountName = new TextBuilder();
private TextBuilder charBuffer = new TextBuilder();
private TextBuilder authCode = new TextBuilder();
private TextBuilder merchantCode = new TextBuilder();
private TextBuilder fieldBuffer = new TextBuilder();
private TextBuilder frequencyDayText = new TextBuilder();
private TextBuilder memo = new TextBuilder();
/// <summary>
/// Public field, written by AddParameter and not touched by ResetState.
/// </summary>
public TextBuilder requestLog = new TextBuilder();
public GatewayRequest(object owner, object settings)
: base(owner, settings)
{
// isInitialized is set before ResetState runs, so the reset already sees the instance as
// initialized.
isInitialized = true;
if (owner is IHostedComponent)
{
this.merchantSettings = (IHostedComponent)owner;
}
// An EngineException thrown by ResetState here is caught and dropped, so construction still
// succeeds even if some defaults were not applied.
try
{
this.ResetState();
}
catch (EngineException _) { }
;
}
public override void  AddParameter(string value, bool[] flags)
{
// Only the value string is kept, in requestLog; each call replaces the value set by the call
// before it.
this.requestLog.SetValue(value);
}
public override void  FireError(int code, string description)
{
// When no IHostedComponent owner is present, the error is discarded without being raised.
if (this.merchantSettings != null) 
this.merchantSettings.FireError(code, description);
}
public override void  ProcessRequest(string name, string value, string option1, string option2, string option3, bool flag)
{
// SendRequest gets only name and value; any EngineException it throws is caught here, so the
// caller sees no failure from this method.
try
{
this.SendRequest(name, value);
}
catch (EngineException _) { }
;
}
public int GetGatewayCode()
{
// Reads the ECheck payment type that the int GetRequestKey stored, in the range 0 to 7, and 0
// after a reset.
return eCheckPaymentType;
}
public string GetNameOnCard()
{
// From here on, each getter returns one field as it is; the setter to pair it with is the one that
// writes that same field, e.g. this buffer apiLogin is written by SetApiLogin.
return apiLogin.q();
}
public string GetAuthorisationCode()
{
return this.expirationBuffer.q();
}
public string GetCardType()
{
return this.dataBuffer.q();
}
public string GetFieldCount()
{
return this.hashBuilder.q();
}
public bool GetCurrencyCode()
{
// Returns the testMode flag, which SetTestMode can set to true only when the gateway passes the
// check in that setter.
return testMode;
}
public string GetCurrencyExponent()
{
return this.bodyText.q();
}
public string GetHashSecret()
{
return this.nameBuffer.q();
}
public CardEntry GetMerchantAlias()
{
// Returns the object that SetConnection stored, which is the clone made there and not the caller's
// original argument.
return cardData;
}
public Customer GetTerminalId()
{
return customer;
}
public BankAccount GetRequestPairs()
{
return bankAccount;
}
public BillingAddress GetEncodedResponse()
{
return card;
}
public TransactionDetails RebuildRequestPairs()
{
return bank;
}
public CustomerFields Check()
{
return response;
}
public ContactInfo Recurring()
{
return shippingAddress;
}
public string ClientId()
{
return this.clientId.q();
}
public string ClientSecret()
{
return this.bodyBuffer.q();
}
public string PartnerId()
{
return this.optionBuilder.q();
}
public string PartnerKey()
{
return this.bodyBuffer2.q();
}
public bool SendReceipt()
{
return sendReceipt;
}
public string StoreName()
{
return this.amountBuilder.q();
}
public string SessionToken()
{
return sessionToken.q();
}
public string SessionKey()
{
return sessionKey.q();
}
public string DeviceId()
{
return this.deviceId.q();
}
public string DateFormat()
{
return this.dateFormat.q();
}
public string CustomerId()
{
return customerProfile.q();
}
public string ReferenceId()
{
return customerId.q();
}
public string InvoiceNumber()
{
// InvoiceNumber reads dateBuffer, which SetInvoiceNumber writes.
return this.dateBuffer.q();
}
public string OrderNumber()
{
return this.paramBuffer.q();
}
public string Description()
{
return referenceId.q();
}
public string Comments()
{
return description.q();
}
public string Tax()
{
return comments.q();
}
public string PurchaseOrder()
{
return this.errorBuffer.q();
}
public int AuthNetCimRequestType()
{
return authNetCimRequestType;
}
public string CustomField()
{
return this.outputBuffer2.q();
}
public int DeliveryMethod()
{
return deliveryMethod;
}
public int PaymentMode()
{
return paymentMode;
}
public string CardholderName()
{
return this.customField.q();
}
public int RecurrenceType()
{
return recurrenceType;
}
public int RecurrenceInterval()
{
return recurrenceInterval;
}
public string CardType()
{
return cardholderName.q();
}
public bool AllowPartialPayment()
{
return allowPartialPayment;
}
public string ExpirationDate()
{
return cardType.q();
}
public string PoNumber()
{
return this.expirationDate.q();
}
public int EWayTransactionType()
{
return eWayTransactionType;
}
public bool RequireCardVerification()
{
return requireCardVerification;
}
public int TrackingNumber()
{
return firstDataTransactionType;
}
public int GoToBillingTransactionType()
{
return goToBillingTransactionType;
}
public string TaxAmount()
{
return this.fieldSeparator.q();
}
public string ShipMethod()
{
return this.dateText.q();
}
public int LitleTransactionType()
{
return litleTransactionType;
}
public string FraudCheckId()
{
return this.hostText.q();
}
public string AccountType()
{
return this.separatorBuffer.q();
}
public int MerchantPartnersReaderType()
{
return merchantPartnersReaderType;
}
public string RoutingNumber()
{
return this.fraudCheckId.q();
}
public string BankAccountNumber()
{
// Reads the accountType buffer. SetCheckNumber writes it, and ResetState sets it to "1".
return this.accountType.q();
}
public string CheckType()
{
return this.passwordBuilder.q();
}
public string CheckNumber()
{
return this.bankAccountNumber.q();
}
public string CheckAccountName()
{
return this.checkType.q();
}
public string TokenId()
{
// Reads the checkNumber buffer. SetAuthCode writes it, and SetCheckType also writes it as a side
// effect.
return this.checkNumber.q();
}
public string AccountName()
{
return this.checkAccountName.q();
}
public string AuthCode()
{
return this.charBuffer.q();
}
public string MerchantCode()
{
return this.authCode.q();
}
public int PaymentWorkSuiteTransactionType()
{
return paymentWorkSuiteTransactionType;
}
public string LineItem()
{
return this.merchantCode.q();
}
public int PayTraceTransactionType()
{
return payTraceTransactionType;
}
public string InvoiceDescription()
{
return this.fieldBuffer.q();
}
public string Memo()
{
return this.frequencyDayText.q();
}
public string QBMSTransactionType()
{
return this.memo.q();
}
public int TransactionTypeCode()
{
return qbmsTransactionType;
}
public int TransactionType()
{
return transactionType;
}
public override int SetGatewayCode(int value)
{
// The result is always 0; failures come only from exceptions thrown by the calls below.
int _ = 0;
// Calls the base class GetRequestKey, not the int GetRequestKey of this class, so the eCheck range
// check there does not run on this path.
base.GetRequestKey(value);
// FindCurrencyCode is called only when comparing ConfigLookup entry 4 with "NULL" by e gives a
// nonzero result.
if (this.e(ConfigLookup.Get(4), "NULL") != 0)
base.FindCurrencyCode(ConfigLookup.Get(4));
return _;
}
public int GetRequestKey(int value)
{
// Gives the range 0 to 7: a negative value makes the inner test false, so it throws; 7 passes; 8
// fails value < 8 and throws error 503.
if (!(value < 0?false:value < 8))
throw new EngineException(503, "Invalid ECheck Payment Type (Please see help file for valid values).");
eCheckPaymentType = value;
return 0;
}
public int SetApiLogin(string value)
{
return apiLogin.SetValue(value);
}
public int FindRequestValue(string value)
{
return this.expirationBuffer.SetValue(value);
}
public int FindNameOnCard(string value)
{
return this.dataBuffer.SetValue(value);
}
public int FindAuthCode(string value)
{
return this.hashBuilder.SetValue(value);
}
public int SetTestMode(bool value)
{
// Turning TestMode off is always allowed. Turning it on needs both a nonzero e check of
// RequestFields entry 62 against "NULL" and a nonempty Flags collection; otherwise error 511 is
// thrown and testMode keeps its old value.
if (!(!value?true:this.e(base.RequestFields.Get(62), "NULL") != 0 && base.Flags.Count() != 0))
throw new EngineException(511, "This gateway does not support TestMode.");
testMode = value;
return 0;
}
public int FindCurrencyCode(string value)
{
return this.bodyText.SetValue(value);
}
public int FindCurrencyExponent(string value)
{
return this.nameBuffer.SetValue(value);
}
public void SetConnection(CardEntry value)
{
// Stores the result of value.Clone(), while the other object setters below assign the argument as
// it is.
cardData = (CardEntry)value.Clone();
}
public void SetBillingInfo(Customer value)
{
customer = value;
}
public void SetShippingInfo(BankAccount value)
{
bankAccount = value;
}
public void SetCard(BillingAddress value)
{
card = value;
}
public void SetRecurring(ContactInfo value)
{
shippingAddress = value;
}
public int ValidateCheckDigit(string value)
{
return this.clientId.SetValue(value);
}
public int SetClientSecret(string value)
{
return this.bodyBuffer.SetValue(value);
}
public int SetPartnerId(string value)
{
return this.optionBuilder.SetValue(value);
}
public int SetPartnerKey(string value)
{
return this.bodyBuffer2.SetValue(value);
}
public int SetSendReceipt(bool value)
{
sendReceipt = value;
return 0;
}
public int SetStoreName(string value)
{
return this.amountBuilder.SetValue(value);
}
public int SetSessionToken(string value)
{
return sessionToken.SetValue(value);
}
public int SetSessionKey(string value)
{
return sessionKey.SetValue(value);
}
public int SetDeviceId(string value)
{
return this.deviceId.SetValue(value);
}
public int SetDateFormat(string value)
{
return this.dateFormat.SetValue(value);
}
public int SetCustomerId(string value)
{
return customerProfile.SetValue(value);
}
public int SetReferenceId(string value)
{
return customerId.SetValue(value);
}
public int SetInvoiceNumber(string value)
{
return this.dateBuffer.SetValue(value);
}
public int SetOrderNumber(string value)
{
return this.paramBuffer.SetValue(value);
}
public int SetDescription(string value)
{
return referenceId.SetValue(value);
}
public int SetComments(string value)
{
return description.SetValue(value);
}
public int SetTax(string value)
{
return comments.SetValue(value);
}
public int SetPurchaseOrder(string value)
{
return this.errorBuffer.SetValue(value);
}
public int SetAuthNetCimRequestType(int value)
{
// Accepts 0, 1 or 2. For example, -1 or 3 throws error 593 and leaves authNetCimRequestType
// unchanged.
if (!(value < 0?false:value <= 2))
throw new EngineException(593, "AuthNetCIMRequestType must be either 0, 1, or 2.");
authNetCimRequestType = value;
return 0;
}
public int SetCustomField(string value)
{
return this.outputBuffer2.SetValue(value);
}
public int SetDeliveryMethod(int value)
{
deliveryMethod = value;
return 0;
}
public int SetPaymentMode(int value)
{
paymentMode = value;
return 0;
}
public int SetCardholderName(string value)
{
return this.customField.SetValue(value);
}
public int SetRecurrenceType(int value)
{
recurrenceType = value;
return 0;
}
public int SetRecurrenceInterval(int value)
{
recurrenceInterval = value;
return 0;
}
public int SetCardType(string value)
{
return cardholderName.SetValue(value);
}
public int SetAllowPartialPayment(bool value)
{
allowPartialPayment = value;
return 0;
}
public int SetExpirationDate(string value)
{
return cardType.SetValue(value);
}
public int SetPoNumber(string value)
{
return this.expirationDate.SetValue(value);
}
public int SetEWayTransactionType(int value)
{
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "EwayTransactionType must be either 0 or 1.");
eWayTransactionType = value;
return 0;
}
public int SetRequireCardVerification(bool value)
{
requireCardVerification = value;
return 0;
}
public int SetTrackingNumber(int value)
{
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "FirstDataPayPointTransactionType must be either 0 or 1.");
firstDataTransactionType = value;
return 0;
}
public int SetGoToBillingTransactionType(int value)
{
if (!(value < 0?false:value <= 2))
throw new EngineException(593, "GoToBillingTransactionType must be either 0, 1 or 2.");
goToBillingTransactionType = value;
return 0;
}
public int SetTaxAmount(string value)
{
return this.fieldSeparator.SetValue(value);
}
public int SetShipMethod(string value)
{
return this.dateText.SetValue(value);
}
public int SetLitleTransactionType(int value)
{
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "LitleTransactionType must be either 0 or 1.");
litleTransactionType = value;
return 0;
}
public int SetFraudCheckId(string value)
{
return this.hostText.SetValue(value);
}
public int SetAccountType(string value)
{
return this.separatorBuffer.SetValue(value);
}
public int SetMerchantPartnersReaderType(int value)
{
// This range starts at 1, not 0, and that is why ResetState sets this field to 1 and not 0.
if (!(value < 1?false:value <= 4))
throw new EngineException(593, "MerchantPartnersReaderType must be either 1, 2, 3, or 4.");
merchantPartnersReaderType = value;
return 0;
}
public int SetRoutingNumber(string value)
{
return this.fraudCheckId.SetValue(value);
}
public int SetCheckNumber(string value)
{
return this.accountType.SetValue(value);
}
public int SetCheckAccountName(string value)
{
return this.passwordBuilder.SetValue(value);
}
public int SetTokenId(string value)
{
return this.bankAccountNumber.SetValue(value);
}
public int SetCheckType(string value)
{
// The result of dt decides the checkNumber buffer: more than 0 stores "NO", otherwise an empty
// string. This happens before checkType is written, so TokenId changes with each call.
if (this.dt(value) > 0)
this.SetAuthCode("NO");
else
this.SetAuthCode("");
return this.checkType.SetValue(value);
}
public int SetAuthCode(string value)
{
return this.checkNumber.SetValue(value);
}
public int SetMerchantCode(string value)
{
return this.checkAccountName.SetValue(value);
}
public int SetPaymentWorkSuiteTransactionType(string value)
{
return this.charBuffer.SetValue(value);
}
public int SetLineItem(string value)
{
return this.authCode.SetValue(value);
}
public int SetPayTraceTransactionType(int value)
{
// The value goes into paymentWorkSuiteTransactionType, which PaymentWorkSuiteTransactionType
// returns, even though the method name says PayTrace.
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "PaymentWorkSuiteTransactionType must be either 0 or 1.");
paymentWorkSuiteTransactionType = value;
return 0;
}
public int SetInvoiceDescription(string value)
{
return this.merchantCode.SetValue(value);
}
public int SetPayTraceType(int value)
{
// Writes payTraceTransactionType, which PayTraceTransactionType returns; only 0 and 1 are
// accepted.
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "PayTraceTransactionType must be either 0 or 1.");
payTraceTransactionType = value;
return 0;
}
public int SetFieldBuffer(string value)
{
return this.fieldBuffer.SetValue(value);
}
public int SetMemo(string value)
{
return this.frequencyDayText.SetValue(value);
}
public int SetQBMSTransactionType(string value)
{
return this.memo.SetValue(value);
}
public int SetTransactionTypeCode(int value)
{
// Stores into qbmsTransactionType, which TransactionTypeCode returns; only 0 and 1 are accepted.
if (!(value < 0?false:value <= 1))
throw new EngineException(593, "QBMSTransactionType must be either 0 or 1.");
qbmsTransactionType = value;
return 0;
}
public int SetTransactionType(int value)
{
// Accepts 0 to 3 and throws error 503 for anything else, including the -1 that ResetState writes
// straight to the field.
if (!(value < 0?false:value < 4))
throw new EngineException(503, "Invalid Transaction Type (Please see help file for valid values).");
transactionType = value;
return 0;
}
public override void ResetState()
{
// The base reset runs first, so the defaults below are applied on top of the base class state.
base.ResetState();
cardData.hf();
customer.Reset();
shippingAddress.Reset();
// SetGatewayCode(0) goes through the base key and currency logic; the next line then sets
// eCheckPaymentType to 0 directly, whatever the base call did.
this.SetGatewayCode(0);
eCheckPaymentType = 0;
apiLogin.X();
this.expirationBuffer.X();
card.Reset();
testMode = false;
this.bodyText.X();
this.dataBuffer.X();
this.nameBuffer.X();
response.Reset();
bank.Reset();
this.clientId.X();
this.bodyBuffer.X();
this.optionBuilder.X();
this.bodyBuffer2.X();
sendReceipt = false;
this.amountBuilder.X();
sessionToken.X();
sessionKey.X();
this.deviceId.X();
// The date format gets a value instead of being cleared, so after a reset DateFormat returns
// "MM/dd/yyyy".
this.dateFormat.SetValue("MM/dd/yyyy");
customerProfile.X();
customerId.X();
this.dateBuffer.X();
this.paramBuffer.X();
referenceId.X();
description.X();
comments.X();
this.errorBuffer.X();
authNetCimRequestType = 0;
this.outputBuffer2.X();
deliveryMethod = 0;
// paymentMode and recurrenceInterval default to 1, not 0.
paymentMode = 1;
this.customField.X();
recurrenceType = 0;
recurrenceInterval = 1;
cardholderName.X();
allowPartialPayment = false;
cardType.X();
this.expirationDate.X();
eWayTransactionType = 0;
firstDataTransactionType = 0;
requireCardVerification = false;
goToBillingTransactionType = 0;
this.fieldSeparator.X();
this.dateText.X();
litleTransactionType = 0;
this.hostText.X();
this.separatorBuffer.X();
// Set to 1 directly, which is the lowest value SetMerchantPartnersReaderType accepts.
merchantPartnersReaderType = 1;
this.fraudCheckId.X();
// Writes "1" to the accountType buffer, which BankAccountNumber returns until SetCheckNumber
// replaces it.
this.accountType.SetValue("1");
this.passwordBuilder.X();
this.bankAccountNumber.X();
// Both buffers are written directly rather than through SetCheckType, so dt is not checked during
// a reset; checkType starts as "A" and the checkNumber buffer starts as "NO".
this.checkType.SetValue("A");
this.checkNumber.SetValue("NO");
this.checkAccountName.X();
this.charBuffer.X();
this.authCode.X();
paymentWorkSuiteTransactionType = 0;
// The merchantCode buffer, read by LineItem, starts with this literal text instead of being
// cleared.
this.merchantCode.SetValue("YOUR_MERCHANT_CODE");
payTraceTransactionType = 0;
this.fieldBuffer.X();
this.frequencyDayText.X();
this.memo.X();
qbmsTransactionType = 0;
// -1 lies outside the range SetTransactionType accepts, so TransactionType returns -1 until a
// valid type is set.
transactionType = - 1;
// Clears the inherited requestPairs collection last, after all the fields of this class have been
// reset.
requestPairs.Clear();
}
}
}
