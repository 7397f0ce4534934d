// Stand-in for the Authorize.Net ARB recurring-billing XML API (api.authorize.net/xml/v1/request.api) that 006's
// Recurringbilling calls for a merchant's customers: it reads the request document, checks the merchant credentials
// (name "merchant", transactionKey "secret"), creates subscriptions (declining a card that fails the Luhn check or an
// amount over 1000.00), updates, reports the status of and cancels the ones it holds, and answers in the API's
// messages/resultCode layout. (The tenant billing of 002 goes to WebStandIn, which answers unpaid.)
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs.Services
{
    public sealed class ArbGatewayStandIn : HttpStandIn
    {
        private readonly Dictionary<string, string> _subscriptions = new Dictionary<string, string>();
        private int _nextSubscription = 7000;
        public XmlDocument LastRequest;

        public ArbGatewayStandIn(int port) : base(port) { }

        /// <summary>Started on a free 127.0.0.1 port (for a test).</summary>
        public ArbGatewayStandIn() : base(FreePort()) { Start(); }

        public string Url { get { return Endpoint + "/xml/v1/request.api"; } }

        protected override void Handle(HttpListenerContext ctx)
        {
            SendText(ctx, 200, "text/xml", Answer(Encoding.UTF8.GetString(ReadBody(ctx.Request))));
        }

        private static string Text(XmlDocument document, string name)
        {
            XmlNodeList nodes = document.GetElementsByTagName(name);
            return nodes.Count == 0 ? "" : nodes[0].InnerText;
        }

        private string Answer(string body)
        {
            XmlDocument request = new XmlDocument();
            try { request.LoadXml(body); } catch (XmlException) { return Reply("ErrorResponse", "Error", "E00003", "The request could not be parsed.", ""); }
            LastRequest = request;
            string kind = request.DocumentElement.LocalName.Replace("Request", "Response");
            if (Text(request, "name") != "merchant" || Text(request, "transactionKey") != "secret")
                return Reply(kind, "Error", "E00007", "User authentication failed due to invalid authentication values.", "");
            string id = Text(request, "subscriptionId");
            lock (_subscriptions)
            {
                switch (kind)
                {
                    case "ARBCreateSubscriptionResponse":
                        string card = Text(request, "cardNumber");
                        if (!CardRules.Approves(Text(request, "amount")) || (card != "" && !CardRules.LuhnValid(card)))
                            return Reply(kind, "Error", "E00027", "The transaction was unsuccessful.", "");
                        id = (_nextSubscription++).ToString(CultureInfo.InvariantCulture);
                        _subscriptions[id] = "active";
                        return Reply(kind, "Ok", "I00001", "Successful.", "<subscriptionId>" + id + "</subscriptionId>");
                    case "ARBUpdateSubscriptionResponse":
                        if (!_subscriptions.ContainsKey(id)) break;
                        if (Text(request, "amount") != "" && !CardRules.Approves(Text(request, "amount")))
                            return Reply(kind, "Error", "E00027", "The transaction was unsuccessful.", "");
                        return Reply(kind, "Ok", "I00001", "Successful.", "");
                    case "ARBGetSubscriptionStatusResponse":
                        if (!_subscriptions.ContainsKey(id)) break;
                        return Reply(kind, "Ok", "I00001", "Successful.", "<status>" + _subscriptions[id] + "</status>");
                    case "ARBCancelSubscriptionResponse":
                        if (!_subscriptions.ContainsKey(id) || _subscriptions[id] == "canceled") break;
                        _subscriptions[id] = "canceled";
                        return Reply(kind, "Ok", "I00001", "Successful.", "");
                    default:
                        return Reply(kind, "Error", "E00045", "The root node does not reference a valid XML namespace.", "");
                }
            }
            return Reply(kind, "Error", "E00035", "The subscription cannot be found.", "");
        }

        private static string Reply(string kind, string result, string code, string text, string extra)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + kind + "><messages><resultCode>" + result + "</resultCode><message><code>"
                + code + "</code><text>" + text + "</text></message></messages>" + extra + "</" + kind + ">";
        }
    }
}
