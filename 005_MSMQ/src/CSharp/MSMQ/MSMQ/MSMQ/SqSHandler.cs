/*
 * Implements the handler over Amazon SQS through SqSIntegration. Most methods create a fresh
 * SqSIntegration, resolve the queue URL by name, make one call and dispose the client. Sending
 * also creates the queue and a dead-letter queue, so a queue exists once something has been sent
 * to it. Receives only hide messages, so the returned ReceiptHandle must be passed to
 * DeleteMessage to remove one. ReceiveMessagesAsync keeps a pending task and its client in fields
 * across calls to poll for results.
 */
using Amazon;
using Amazon.SQS.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace MSMQ
{
    public class SqSHandler : IMessageHandler
    {
        /// <summary>
        /// Null until SetLogger is called, so every trace call is guarded.
        /// </summary>
        private Logger _Logger;
        public Exception ClientException { get; private set; }

        public bool SendMessage(string queueName, object message)
        {
            try
            {
                if(_Logger != null)
                    _Logger.Trace("SQSHandler: Sending message to queue: {0}.", queueName);
                using (var sqsClient = new SqSIntegration())
                {
                    // Runs on every send. It creates the queue if needed and points its redrive
                    // policy at a queue named with a DL suffix; for example, "orders" uses
                    // "ordersDL".
                    var queueUrl = sqsClient.CreateQueue(queueName);
                    sqsClient.AttachDlQueue(queueUrl, queueName + "DL");
                    var msgBody = JsonConvert.SerializeObject(message);
                    var resultMessage = sqsClient.SendMessage(queueUrl, msgBody);
                    // A non-OK status returns false without setting ClientException.
                    if (resultMessage.HttpStatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                ClientException = exception;
                return false;
            }
        }

        public int GetMessagesCount(string queueName)
        {
            try
            {
                if (_Logger != null)
                    _Logger.Trace("SQSHandler: Getting message count for queue: {0}.", queueName);
                using (var sqsClient = new SqSIntegration())
                {
                    var queueUrl = sqsClient.GetQueueUrl(queueName);
                    // The count adds visible messages to in-flight ones. For example, 3 waiting
                    // plus 2 received but not yet deleted gives 5; both figures are approximate.
                    var queueAttributes = sqsClient.GetQueueAttributtes(queueUrl, new List<string> { "ApproximateNumberOfMessages", "ApproximateNumberOfMessagesNotVisible" });
                    if (queueAttributes.HttpStatusCode == HttpStatusCode.OK)
                    {
                        return queueAttributes.ApproximateNumberOfMessages + 
                            queueAttributes.ApproximateNumberOfMessagesNotVisible;
                    }
                }
            }
            catch (Exception exception)
            {
                ClientException = exception;
            }
            // Errors and non-OK responses both give 0, which cannot be told apart from an empty
            // queue.
            return 0;
        }

        public MessageDto ReceiveFirstMessage<T>(string queueName) where T : class
        {
            try
            {
                if (_Logger != null)
                    _Logger.Trace("SQSHandler: Receiving the first message<T> from queue: {0}.", queueName);
                using (var sqsClient = new SqSIntegration())
                {
                    var queueUrl = sqsClient.GetQueueUrl(queueName);
                    // Long-polls up to 10 seconds for at most one message. The message is hidden
                    // for the queue's visibility timeout, not deleted.
                    var messages = sqsClient.ReceiveMessage(queueUrl, 10, 1);
                    if (messages.Any())
                    {
                        return new MessageDto { Id = messages[0].MessageId, Body = JsonConvert.DeserializeObject<T>(messages[0].Body), ReceiptHandle = messages[0].ReceiptHandle };
                    }
                }
            }
            catch (Exception exception)
            {
                ClientException = exception;
            }
            return null;
        }

        /// <summary>
        /// Repeats receives until one comes back empty and collects every batch. None of these
        /// messages are deleted; each stays hidden only for the visibility timeout.
        /// </summary>
        public List<MessageDto> ReceiveAllMessages<T>(string queueName) where T : class
        {
            try
            {
                bool emptyQueue = false;
                var receivedMessages = new List<MessageDto>();
                using (var _sqsClient = new SqSIntegration())
                {
                    while (!emptyQueue)
                    {
                        // The URL is looked up again on every loop pass. Each receive uses the
                        // defaults of a 10 second wait and up to 10 messages.
                        var queueUrl = _sqsClient.GetQueueUrl(queueName);
                        var messages = _sqsClient.ReceiveMessage(queueUrl);
                        if (messages.Any())
                        {
                            messages.ForEach(m =>
                            {
                                receivedMessages.Add(new MessageDto { Id = m.MessageId, Body = JsonConvert.DeserializeObject<T>(m.Body), ReceiptHandle = m.ReceiptHandle });
                            });
                            // Pauses half a second after each non-empty batch before polling
                            // again.
                            Thread.Sleep(500);
                        }
                        else
                        {
                            emptyQueue = true;
                        }
                    }
                }
                return receivedMessages;
            }
            catch (Exception exception)
            {
                // On any error the batches already collected are dropped and an empty list is
                // returned.
                ClientException = exception;
            }

            return new List<MessageDto>();
        }

        /// <summary>
        /// Purges the queue, removing all of its messages. The result is true only on an OK status.
        /// </summary>
        public bool ClearAllMessages(string queueName)
        {
            try
            {
                if (_Logger != null)
                    _Logger.Trace("SQSHandler: Clearing all messages for queue: {0}.", queueName);
                using (var sqsClient = new SqSIntegration())
                {
                    var queueUrl = sqsClient.GetQueueUrl(queueName);

                    var resultMessage = sqsClient.DeleteAllMessagesInTheQueue(queueUrl);
                    if (resultMessage.HttpStatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                ClientException = exception;
            }
            return false;
        }

        /// <summary>
        /// Has no try/catch, so SDK errors reach the caller and ClientException is not set.
        /// </summary>
        public MessageDto ReceiveMessage(string queueName, TimeSpan timeout)
        {
            if (_Logger != null)
                _Logger.Trace("SQSHandler: Receiving the first message from queue: {0}.", queueName);
            using (var sqsClient = new SqSIntegration())
            {
                var queueUrl = sqsClient.GetQueueUrl(queueName);
                // TimeSpan.Seconds is only the seconds component. One minute five seconds gives 5,
                // and exactly 60 seconds gives 0, which is a short poll.
                var seconds = timeout.Seconds;
                var vMessages = sqsClient.ReceiveMessage(queueUrl, seconds, 1);                
                // When nothing arrives, this returns an empty DTO rather than null, with Id and
                // ReceiptHandle null. The body is deserialized without a target type.
                return vMessages.Any() ? vMessages.Select(r => new MessageDto {Body = JsonConvert.DeserializeObject(r.Body), Id = r.MessageId, ReceiptHandle = r.ReceiptHandle}).First() : new MessageDto();
            }

        }

        /// <summary>
        /// Needs the ReceiptHandle from an SQS receive; a DTO without one cannot delete anything.
        /// Exceptions are not caught.
        /// </summary>
        public bool DeleteMessage(string queueName, MessageDto message)
        {
            if (_Logger != null)
                _Logger.Trace("SQSHandler: Deleting the message: {0}, from queue: {1}", message.Body, queueName);
            using (var sqsClient = new SqSIntegration())
            {
                string queueUrl = sqsClient.GetQueueUrl(queueName);
                var result = sqsClient.DeleteMessage(message.ReceiptHandle, queueUrl);
                if (result.HttpStatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
            return false; 
        }

        /// <summary>
        /// Both fields persist between calls: the pending receive task and the client it uses.
        /// Nothing coordinates calls made from more than one thread.
        /// </summary>
        private Task<List<Amazon.SQS.Model.Message>> AsyncResults;
        SqSIntegration testSqs;
        /// <summary>
        /// Works as a polling cycle. The first call starts a receive and returns empty, calls
        /// return empty while it runs, the first call after completion returns its messages and
        /// resets, and the next call starts again. The queue is created if it is missing.
        /// </summary>
        public List<MessageDto> ReceiveMessagesAsync<T>(string queueName, int timeoutSeconds)
        {
            if (AsyncResults == null)
            {
                testSqs = new SqSIntegration();
                var queueUrl = testSqs.CreateQueue(queueName);
                // Task.Run unwraps the async method's task, so AsyncResults completes when the
                // receive itself completes.
                AsyncResults = Task.Run(() => testSqs.ReceiveMessageAsync(queueUrl, timeoutSeconds));
                if (_Logger != null)
                    _Logger.Trace("SQSHandler: Requesting message(s). Waiting for results.");
                return new List<MessageDto>();
            }
            else if (AsyncResults.IsCompleted)
            {
                var receivedMessages = new List<MessageDto>();
                AsyncResults.Result.ForEach((m) =>
                {
                    // A body that fails to deserialize into T is skipped silently. That message is
                    // not deleted, so it reappears after the visibility timeout.
                    try
                    {
                        receivedMessages.Add(new MessageDto { Id = m.MessageId, Body = JsonConvert.DeserializeObject<T>(m.Body), ReceiptHandle = m.ReceiptHandle });
                    }
                    catch (Exception) { }
                });
                // The client is kept until its results are consumed. Clearing the task makes the
                // next call start a new receive.
                testSqs.Dispose();
                AsyncResults = null;
                if (_Logger != null)
                    _Logger.Trace("SQSHandler: Message(s) received: {0}", receivedMessages.Count);
                return receivedMessages;
            }
            if (_Logger != null)
                _Logger.Trace("SQSHandler: Async not complete, empty list returned.");
            return new List<MessageDto>();
        }

        /// <summary>
        /// Enables the trace output used by the other methods; passing null turns it off again.
        /// </summary>
        public void SetLogger(NLog.Logger logger)
        {
            _Logger = logger;
        }
    }
   
}
