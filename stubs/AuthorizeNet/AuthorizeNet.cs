// STAND-IN for the AuthorizeNet SDK (not served by NuGet). 002's SaaS billing (TenantContractService) creates, updates
// and cancels ARB subscriptions, charges a card (createTransaction) and reads settled batches and their transactions.
// This keeps the contract types and controllers it uses, with only the members it sets and reads, and does the work
// for real: a controller serializes its request as the Authorize.Net XML API does (namespace
// AnetApi/xml/v1/schema/AnetApiSchema.xsd, the merchant authentication set on ApiOperationBase), posts it to
// <environment>/xml/v1/request.api and reads the response, or the ErrorResponse, back. The environments' addresses
// come from the appSettings "AuthorizeNetSandboxUrl" / "AuthorizeNetProductionUrl" (defaults: Authorize.Net's own);
// tests point them at a server on this machine.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AuthorizeNet.Api.Contracts.V1;

namespace AuthorizeNet
{
    /// <summary>Where the API calls go.</summary>
    public class Environment
    {
        private readonly string _setting;
        private readonly string _defaultUrl;

        private Environment(string setting, string defaultUrl)
        {
            _setting = setting;
            _defaultUrl = defaultUrl;
        }

        public static readonly Environment SANDBOX = new Environment("AuthorizeNetSandboxUrl", "https://apitest.authorize.net");
        public static readonly Environment PRODUCTION = new Environment("AuthorizeNetProductionUrl", "https://api2.authorize.net");

        public string getXmlBaseUrl()
        {
            string configured = ConfigurationManager.AppSettings[_setting];
            return (string.IsNullOrEmpty(configured) ? _defaultUrl : configured).TrimEnd('/');
        }
    }
}

namespace AuthorizeNet.Api.Contracts.V1
{
    internal static class Schema
    {
        public const string Ns = "AnetApi/xml/v1/schema/AnetApiSchema.xsd";
    }

    public enum ItemChoiceType { transactionKey }

    public enum messageTypeEnum { Ok, Error }

    public enum ARBSubscriptionUnitEnum { days, months }

    public enum transactionTypeEnum { authCaptureTransaction }

    public enum TransactionListOrderFieldEnum { id, submitTimeUTC }

    public class merchantAuthenticationType
    {
        public string name { get; set; }

        [XmlElement("transactionKey", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    public abstract class ANetApiRequest
    {
        public merchantAuthenticationType merchantAuthentication { get; set; }
        public string refId { get; set; }
    }

    public class messagesTypeMessage
    {
        public string code { get; set; }
        public string text { get; set; }
    }

    public class messagesType
    {
        public messageTypeEnum resultCode { get; set; }

        [XmlElement("message")]
        public messagesTypeMessage[] message { get; set; }
    }

    [XmlRoot("ErrorResponse", Namespace = Schema.Ns)]
    public class ANetApiResponse
    {
        public string refId { get; set; }
        public messagesType messages { get; set; }
    }

    public class creditCardType
    {
        public string cardNumber { get; set; }
        public string expirationDate { get; set; }
        public string cardCode { get; set; }
    }

    public class paymentType
    {
        [XmlElement("creditCard", typeof(creditCardType))]
        public object Item { get; set; }
    }

    public class nameAndAddressType
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string address { get; set; }
        public string zip { get; set; }
    }

    public class customerAddressExType : nameAndAddressType
    {
    }

    public class orderType
    {
        public string invoiceNumber { get; set; }
        public string description { get; set; }
    }

    public class paymentScheduleTypeInterval
    {
        public short length { get; set; }
        public ARBSubscriptionUnitEnum unit { get; set; }
    }

    public class paymentScheduleType
    {
        public paymentScheduleTypeInterval interval { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime startDate { get; set; }

        public short totalOccurrences { get; set; }
        public short trialOccurrences { get; set; }
    }

    public class ARBSubscriptionType
    {
        public string name { get; set; }
        public paymentScheduleType paymentSchedule { get; set; }
        public decimal amount { get; set; }
        public decimal trialAmount { get; set; }
        public paymentType payment { get; set; }
        public orderType order { get; set; }
        public nameAndAddressType billTo { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBCreateSubscriptionRequest : ANetApiRequest
    {
        public ARBSubscriptionType subscription { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBCreateSubscriptionResponse : ANetApiResponse
    {
        public string subscriptionId { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBUpdateSubscriptionRequest : ANetApiRequest
    {
        public string subscriptionId { get; set; }
        public ARBSubscriptionType subscription { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBUpdateSubscriptionResponse : ANetApiResponse
    {
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBCancelSubscriptionRequest : ANetApiRequest
    {
        public string subscriptionId { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class ARBCancelSubscriptionResponse : ANetApiResponse
    {
    }

    public class transactionRequestType
    {
        public string transactionType { get; set; }
        public decimal amount { get; set; }
        public paymentType payment { get; set; }
        public customerAddressExType billTo { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class createTransactionRequest : ANetApiRequest
    {
        public transactionRequestType transactionRequest { get; set; }
    }

    public class transactionResponse
    {
        public string responseCode { get; set; }
        public string authCode { get; set; }
        public string transId { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class createTransactionResponse : ANetApiResponse
    {
        public transactionResponse transactionResponse { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class getSettledBatchListRequest : ANetApiRequest
    {
        public DateTime firstSettlementDate { get; set; }
        public DateTime lastSettlementDate { get; set; }
    }

    public class batchDetailsType
    {
        public string batchId { get; set; }
        public DateTime settlementTimeUTC { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class getSettledBatchListResponse : ANetApiResponse
    {
        [XmlArrayItem("batch")]
        public batchDetailsType[] batchList { get; set; }
    }

    public class Paging
    {
        public int limit { get; set; }
        public int offset { get; set; }
    }

    public class TransactionListSorting
    {
        public TransactionListOrderFieldEnum orderBy { get; set; }
        public bool orderDescending { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class getTransactionListRequest : ANetApiRequest
    {
        public string batchId { get; set; }
        public TransactionListSorting sorting { get; set; }
        public Paging paging { get; set; }
    }

    public class subscriptionPaymentType
    {
        public int id { get; set; }
        public int payNum { get; set; }
    }

    public class transactionSummaryType
    {
        public string transId { get; set; }
        public decimal settleAmount { get; set; }
        public subscriptionPaymentType subscription { get; set; }
    }

    [XmlRoot(Namespace = Schema.Ns)]
    public class getTransactionListResponse : ANetApiResponse
    {
        [XmlArrayItem("transaction")]
        public transactionSummaryType[] transactions { get; set; }
    }
}

namespace AuthorizeNet.Api.Controllers.Bases
{
    /// <summary>The settings every controller uses (the SDK sets them on ApiOperationBase&lt;ANetApiRequest, ANetApiResponse&gt;).</summary>
    internal static class ApiOperationSettings
    {
        public static AuthorizeNet.Environment RunEnvironment;
        public static merchantAuthenticationType MerchantAuthentication;
    }

    /// <summary>One API call: serializes the request, posts it, reads the response or the error response.</summary>
    public class ApiOperationBase<TQ, TS> where TQ : ANetApiRequest where TS : ANetApiResponse
    {
        private readonly TQ _request;
        private TS _response;
        private ANetApiResponse _errorResponse;

        public ApiOperationBase(TQ request)
        {
            _request = request;
        }

        public static AuthorizeNet.Environment RunEnvironment
        {
            get { return ApiOperationSettings.RunEnvironment; }
            set { ApiOperationSettings.RunEnvironment = value; }
        }

        public static merchantAuthenticationType MerchantAuthentication
        {
            get { return ApiOperationSettings.MerchantAuthentication; }
            set { ApiOperationSettings.MerchantAuthentication = value; }
        }

        public void Execute()
        {
            if (_request.merchantAuthentication == null)
                _request.merchantAuthentication = MerchantAuthentication;
            var environment = RunEnvironment ?? AuthorizeNet.Environment.SANDBOX;

            string body;
            using (var sw = new Utf8StringWriter())
            {
                var ns = new XmlSerializerNamespaces();
                ns.Add("", Schema.Ns);
                new XmlSerializer(_request.GetType()).Serialize(sw, _request, ns);
                body = sw.ToString();
            }

            string responseText;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.Encoding = Encoding.UTF8;
                responseText = client.UploadString(environment.getXmlBaseUrl() + "/xml/v1/request.api", body);
            }

            var doc = new XmlDocument();
            doc.LoadXml(responseText);
            string root = doc.DocumentElement.LocalName;
            if (root == typeof(TS).Name)
                _response = (TS)new XmlSerializer(typeof(TS)).Deserialize(new StringReader(responseText));
            else
                _errorResponse = (ANetApiResponse)new XmlSerializer(typeof(ANetApiResponse)).Deserialize(new StringReader(responseText));
        }

        public TS GetApiResponse()
        {
            return _response;
        }

        public ANetApiResponse GetErrorResponse()
        {
            return _errorResponse;
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}

namespace AuthorizeNet.Api.Controllers
{
    using AuthorizeNet.Api.Controllers.Bases;

    public class ARBCreateSubscriptionController : ApiOperationBase<ARBCreateSubscriptionRequest, ARBCreateSubscriptionResponse>
    {
        public ARBCreateSubscriptionController(ARBCreateSubscriptionRequest request) : base(request) { }
    }

    public class ARBUpdateSubscriptionController : ApiOperationBase<ARBUpdateSubscriptionRequest, ARBUpdateSubscriptionResponse>
    {
        public ARBUpdateSubscriptionController(ARBUpdateSubscriptionRequest request) : base(request) { }
    }

    public class ARBCancelSubscriptionController : ApiOperationBase<ARBCancelSubscriptionRequest, ARBCancelSubscriptionResponse>
    {
        public ARBCancelSubscriptionController(ARBCancelSubscriptionRequest request) : base(request) { }
    }

    public class createTransactionController : ApiOperationBase<createTransactionRequest, createTransactionResponse>
    {
        public createTransactionController(createTransactionRequest request) : base(request) { }
    }

    public class getSettledBatchListController : ApiOperationBase<getSettledBatchListRequest, getSettledBatchListResponse>
    {
        public getSettledBatchListController(getSettledBatchListRequest request) : base(request) { }
    }

    public class getTransactionListController : ApiOperationBase<getTransactionListRequest, getTransactionListResponse>
    {
        public getTransactionListController(getTransactionListRequest request) : base(request) { }
    }
}
