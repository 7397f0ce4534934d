// STAND-IN for Google.Apis.Gmail.v1 (not served by NuGet). 002's e-mail integration sends a message with
// new GmailService(initializer).Users.Messages.Send(new Message { Raw = ... }, "me").Execute(). This keeps those
// members on the served Google.Apis 1.68.0 client: the request is a real ClientServiceRequest (POST
// gmail/v1/users/{userId}/messages/send, JSON body, the credential of the initializer adds the OAuth token) sent to
// the Gmail API at the address the appSetting "GmailApiBaseUri" names (default https://gmail.googleapis.com/; tests
// point it at a server on this machine).
using System.Collections.Generic;
using System.Configuration;
using Google.Apis.Discovery;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1
{
    public class GmailService : BaseClientService
    {
        public GmailService(Initializer initializer) : base(initializer)
        {
            Users = new UsersResource(this);
        }

        public virtual UsersResource Users { get; private set; }

        public override string Name { get { return "gmail"; } }

        public override string BaseUri
        {
            get
            {
                string configured = ConfigurationManager.AppSettings["GmailApiBaseUri"];
                return string.IsNullOrEmpty(configured) ? "https://gmail.googleapis.com/" : configured.TrimEnd('/') + "/";
            }
        }

        public override string BasePath { get { return ""; } }

        public override IList<string> Features { get { return new string[0]; } }
    }

    public class UsersResource
    {
        public UsersResource(IClientService service)
        {
            Messages = new MessagesResource(service);
        }

        public virtual MessagesResource Messages { get; private set; }

        public class MessagesResource
        {
            private readonly IClientService _service;

            public MessagesResource(IClientService service)
            {
                _service = service;
            }

            /// <summary>Sends a message (its Raw is the base64url MIME text) for a user ("me" = the signed-in user).</summary>
            public virtual SendRequest Send(Message body, string userId)
            {
                return new SendRequest(_service, body, userId);
            }

            public class SendRequest : ClientServiceRequest<Message>
            {
                private readonly Message _body;

                public SendRequest(IClientService service, Message body, string userId) : base(service)
                {
                    _body = body;
                    UserId = userId;
                    InitParameters();
                }

                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                public override string MethodName { get { return "send"; } }
                public override string HttpMethod { get { return "POST"; } }
                public override string RestPath { get { return "gmail/v1/users/{userId}/messages/send"; } }

                protected override object GetBody()
                {
                    return _body;
                }

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter { Name = "userId", IsRequired = true, ParameterType = "path" });
                }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>A Gmail message as the API sends and returns it.</summary>
    public class Message : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("threadId")]
        public virtual string ThreadId { get; set; }

        [JsonProperty("labelIds")]
        public virtual IList<string> LabelIds { get; set; }

        /// <summary>The whole message as base64url MIME text.</summary>
        [JsonProperty("raw")]
        public virtual string Raw { get; set; }

        public virtual string ETag { get; set; }
    }
}
