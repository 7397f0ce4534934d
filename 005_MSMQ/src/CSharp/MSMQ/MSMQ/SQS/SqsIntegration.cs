/*
 * Wraps an AmazonSQSClient for the us-east-1 region with queue, send, receive, delete and
 * attribute calls. Lookups turn a non-OK status into an empty string or list, while SDK exceptions
 * propagate except in DeleteQueue. Sends reject oversized bodies, attach a fixed set of message
 * attributes, and check the MD5 digest that SQS returns. Receives check each message's digest the
 * same way. Each instance owns one client, which Dispose releases, so callers wrap it in using.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Internal;
using Amazon.SQS.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MSMQ
{
    public class SqSIntegration : IDisposable
    {
        /// <summary>
        /// Created once per instance in the constructor and shared by every call on that instance.
        /// </summary>
        private readonly IAmazonSQS _client;

        /// <summary>
        /// Value in seconds: a received message stays hidden from other receivers for 30 seconds
        /// unless it is deleted first.
        /// </summary>
        private const string DefaultVisibilityTimeout = "30";

        /// <summary>
        /// Applied whenever CreateQueue or AttachDlQueue gets no attributes, so both the main queue
        /// and the dead-letter queue get this visibility timeout.
        /// </summary>
        private readonly Dictionary<string, string> _defaultQueueAttributes = new Dictionary<string, string>
        { {"VisibilityTimeout", DefaultVisibilityTimeout}
        };

        /// <summary>
        /// This same set of five attributes is attached to every message sent by SendMessage and
        /// SendMultipleMessages.
        /// </summary>
        private readonly Dictionary<string, MessageAttributeValue> _defaultMessageAttributes = new Dictionary<string, MessageAttributeValue>
        {
            {
                "StringAttribute", new MessageAttributeValue
                {
                    DataType = "String",
                    StringValue = "StringAttributeValue"
                }
            },
            {
                "NumberAttribute", new MessageAttributeValue
                {
                    DataType = "Number",
                    StringValue = "1234"
                }
            },
            {
                "BinaryAttribute", new MessageAttributeValue
                {
                    DataType = "Binary",
                    BinaryValue = new MemoryStream(
                        Encoding.UTF8.GetBytes("BinaryAttributeValue"))
                }
            },
            {
                "UPPERCASESTRINGATTRIBUTE", new MessageAttributeValue
                {
                    DataType = "String",
                    StringValue = "UPPERCASESTRINGATTRIBUTE"
                }
            },
            {
                "lowercasestringattribute", new MessageAttributeValue
                {
                    DataType = "String",
                    StringValue = "lowercasestringattribute"
                }
            }
        };

        /// <summary>
        /// 262144 is 256 × 1024, the SQS message size limit. The check compares it with the
        /// string's character count.
        /// </summary>
        private const int MaxMessageLength = 262144;
        /// <summary>
        /// Asking for "All" returns every queue attribute, including the ARN that AttachDlQueue
        /// needs.
        /// </summary>
        private readonly List<string> _allAttributtes = new List<string> { "All" };

        public SqSIntegration()
        {
            // The region is fixed. Credentials come from the SDK's default lookup because none are
            // passed in.
            _client = new AmazonSQSClient(RegionEndpoint.USEast1);
        }

        public void Dispose()
        {
            if (_client != null)
                _client.Dispose();
        }

        /// <summary>
        /// Returns the URLs of the account's queues in this region, or an empty list on a non-OK
        /// status.
        /// </summary>
        public List<string> GetQueues()
        {
            var result = _client.ListQueues(new ListQueuesRequest());
            return result.HttpStatusCode != HttpStatusCode.OK ? new List<string>() : result.QueueUrls;
        }

        /// <summary>
        /// Without explicit attributes the queue gets the 30 second visibility timeout. The result
        /// is the queue URL, or an empty string on a non-OK status.
        /// </summary>
        public string CreateQueue(string name, Dictionary<string, string> queueAttributes = null)
        {
            queueAttributes = queueAttributes ?? _defaultQueueAttributes;

            var result = _client.CreateQueue(new CreateQueueRequest { QueueName = name, Attributes = queueAttributes });
            return result.HttpStatusCode != HttpStatusCode.OK ? string.Empty : result.QueueUrl;
        }

        /// <summary>
        /// Returns an empty string rather than a URL on a non-OK status.
        /// </summary>
        public string GetQueueUrl(string queueName)
        {
            var _queueUrlRequest = new GetQueueUrlRequest { QueueName = queueName };
            var queueUrl = _client.GetQueueUrl(_queueUrlRequest);
            return queueUrl.HttpStatusCode == HttpStatusCode.OK ? queueUrl.QueueUrl : string.Empty;
        }

        /// <summary>
        /// Creates the dead-letter queue, reads its ARN and sets a redrive policy on the main
        /// queue. A message received 5 times without being deleted is then moved to the dead-letter
        /// queue. The main URL is returned unchanged.
        /// </summary>
        public string AttachDlQueue(string mainQueueUrl, string deadLetterQueueName, Dictionary<string, string> queueAttributes = null)
        {
            queueAttributes = queueAttributes ?? _defaultQueueAttributes;
            string dlqUrl = this.CreateQueue(deadLetterQueueName, queueAttributes);

            // A null list requests all attributes, which include the ARN.
            var attributes = this.GetQueueAttributtes(dlqUrl, null);
            string dlqArn = attributes != null ? attributes.QueueARN : string.Empty;

            // Doubled braces are literal braces in String.Format. The result looks like
            // {"maxReceiveCount" : 5, "deadLetterTargetArn" : "the ARN"}.
            string redrivePolicy = String.Format("{{\"maxReceiveCount\" : 5, \"deadLetterTargetArn\" : \"{0}\"}}", dlqArn);

            _client.SetQueueAttributes(new SetQueueAttributesRequest
            {
                QueueUrl = mainQueueUrl,
                Attributes = new Dictionary<string, string>
                {
                    { QueueAttributeName.RedrivePolicy, redrivePolicy}
                }
            });

            return mainQueueUrl;
        }

        public SendMessageResponse SendMessage(string queueUrl, string messageBody)
        {
            // Throws ArgumentException before any network call if the body is over the limit.
            messageBody = ProcessMessageBodySize(messageBody);

            var sendMessageRequest = new SendMessageRequest
            {
                MessageBody = messageBody,
                QueueUrl = queueUrl,
                MessageAttributes = _defaultMessageAttributes
            };

            var response = _client.SendMessage(sendMessageRequest);

            //Give message validation the best chance of working by sending just
            //the request's body, rather than the whole entry struct
            ValidateMD5(sendMessageRequest.MessageBody, response.MD5OfMessageBody);
            return response;
        }

        /// <summary>
        /// Sends every body in a single batch request, each entry under a new GUID id. SQS accepts
        /// at most 10 entries per batch, so the list must stay within that.
        /// </summary>
        public void SendMultipleMessages(string queueUrl, List<string> messageBodies)
        {
            var messages = new List<SendMessageBatchRequestEntry>();

            messageBodies.ForEach(messageBody =>
            {
                messageBody = ProcessMessageBodySize(messageBody);

                messages.Add(new SendMessageBatchRequestEntry
                {
                    MessageBody = messageBody,
                    Id = Guid.NewGuid().ToString(),
                    MessageAttributes = _defaultMessageAttributes
                });
            });

            SendMessageBatch(queueUrl, messages);
        }

        /// <summary>
        /// Long-polls up to timeoutSeconds, which SQS caps at 20, for up to 10 messages. Each
        /// body's digest is checked, and a mismatch raises an exception from the validator.
        /// </summary>
        public async Task<List<Message>> ReceiveMessageAsync(string queueUrl, int timeoutSeconds = 20)
        {
            var receiveMessageRequest = new ReceiveMessageRequest
            {
                QueueUrl = queueUrl,
                WaitTimeSeconds = timeoutSeconds,
                MaxNumberOfMessages = 10
            };
            var receiveMessageResponse = await _client.ReceiveMessageAsync(receiveMessageRequest);

            var response = receiveMessageResponse.Messages;

            foreach (var message in response)
            {
                ValidateMD5(message.Body, message.MD5OfBody);
            }

            return response;
        }

        /// <summary>
        /// Same as the async receive, but it blocks. By default it waits 10 seconds for up to 10
        /// messages.
        /// </summary>
        public List<Message> ReceiveMessage(string queueUrl, int timeoutSeconds = 10, int maxNumberOfMessages = 10)
        {
            var receiveMessageRequest = new ReceiveMessageRequest
            {
                QueueUrl = queueUrl,
                WaitTimeSeconds = timeoutSeconds,
                MaxNumberOfMessages = maxNumberOfMessages
            };
            var receiveMessageResponse = _client.ReceiveMessage(receiveMessageRequest);

            var response = receiveMessageResponse.Messages;

            foreach (var message in response)
            {
                ValidateMD5(message.Body, message.MD5OfBody);
            }

            return response;
        }

        /// <summary>
        /// The receipt handle comes first and the URL second, which is the reverse of the other
        /// methods' order.
        /// </summary>
        public DeleteMessageResponse DeleteMessage(string messageReceiptHandle, string queueUrl)
        {
            var deleteMessageRequest = new DeleteMessageRequest
            {
                QueueUrl = queueUrl,
                ReceiptHandle = messageReceiptHandle
            };

            return _client.DeleteMessage(deleteMessageRequest);
        }

        // Be cautious though - all data in the queue will NOT be recoverable after running this!
        public PurgeQueueResponse DeleteAllMessagesInTheQueue(string queueUrl)
        {
            // SQS allows one purge per queue every 60 seconds and may take some time to finish
            // removing the messages.
            var purgeQueueRequest = new PurgeQueueRequest
            {
                QueueUrl = queueUrl
            };
          return _client.PurgeQueue(purgeQueueRequest);
        }

        public bool DeleteQueue(string queueName)
        {
            // Accepts a full URL or a bare name. For example, "orders" matches a URL ending in
            // /orders but not one ending in /myorders.
            string queueUrl = GetQueues().Find(r => r.Equals(queueName) || r.EndsWith("/" + queueName));
            Log(string.Format("Queue: {0}", queueUrl));
            try
            {
                // If no URL matched, queueUrl is null. Any exception from the call is caught,
                // logged to the console, and turned into false.
                var resultMessage = _client.DeleteQueue(new DeleteQueueRequest { QueueUrl = queueUrl });
                if (resultMessage.HttpStatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                Log(string.Format("Failed to clean up queue {0}", queueUrl));
            }
            return false;
        }

        public GetQueueAttributesResponse GetQueueAttributtes(string queueUrl, List<string> attributes = null)
        {
            // Both null and an empty list fall back to requesting every attribute.
            if (attributes == null || attributes.Count == 0)
            {
                attributes = _allAttributtes;
            }

            var request = new GetQueueAttributesRequest
            {
                AttributeNames = attributes,
                QueueUrl = queueUrl
            };

            return _client.GetQueueAttributes(request);
        }

        private string ProcessMessageBodySize(string messageBody)
        {
            // Only checks the length and returns the body unchanged. It never truncates.
            if (messageBody.Length > MaxMessageLength)
            {
                throw new ArgumentException(string.Format("The message body is longer than the {0} characters SQS takes.", MaxMessageLength));
            }

            return messageBody;
        }

        private void SendMessageBatch(string queueUrl, List<SendMessageBatchRequestEntry> messages)
        {
            var sendMessageBatchRequest = new SendMessageBatchRequest
            {
                QueueUrl = queueUrl,
                Entries = messages
            };
            var sendMessageBatch = _client.SendMessageBatch(sendMessageBatchRequest);

            //Give message validation the best chance of working by sending just
            //the request's body, rather than the whole entry struct
            ValidateMD5(sendMessageBatchRequest.Entries[0].MessageBody, sendMessageBatch.Successful[0].MD5OfMessageBody);
        }

        private static void ValidateMD5(string message, string md5)
        {
            // Delegates to the SDK's internal SQS validator, which compares the body's MD5 with
            // the digest SQS reported.
            ValidationResponseHandler.ValidateMD5(message, md5);
        }

        private void Log(string message)
        {
            // Writes to the console, not to the NLog logger the handler uses.
            Console.WriteLine(message);
        }
    }
}
