/*
 * Implements the handler over private queues on the local machine through System.Messaging. Each
 * public method opens the queue by name with SetupMessageQueue, which creates the queue if it does
 * not exist, and disposes it when done. Bodies travel as JSON text inside string messages that use
 * the XML formatter. Readers set the formatter's target type to string and then deserialize the
 * JSON into T. Before any blocking Receive, a message enumerator checks whether the queue is empty
 * or peeks at its head. Caught errors go into ClientException, which keeps the last one because no
 * method here clears it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;

namespace MSMQ
{
    public class MSMQHandler : IMessageHandler
    {
        public Exception ClientException { get; private set; }

        /// <summary>
        /// Only the constructor assigns this, and it sets true, so every queue path gets the
        /// Private$ segment.
        /// </summary>
        private readonly bool _isQueuePrivate;

        public MSMQHandler()
        {
            _isQueuePrivate = true;
        }

        public bool SendMessage(string queueName, object message)
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                // Recoverable asks MSMQ to store the message on disk so it survives a service
                // restart. The string-typed XML formatter matches the target type the readers set.
                var msg = new Message
                {
                    Recoverable = true,
                    Formatter = new XmlMessageFormatter(new Type[] { typeof(string) })
                };

                // The object is turned into JSON first, so any serializable type can be sent;
                // readers reverse this with JsonConvert.
                var msgBody = JsonConvert.SerializeObject(message);
                msg.Body = msgBody;

                try
                {
                    // A send failure is caught inside the using block, so the queue is still
                    // disposed before false is returned.
                    queue.Send(msg);
                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return false;
                }
                
            }
            return true;
        }

        /// <exclude />
        [Obsolete()]
        public MessageDto PeekFirstMessage<T>(string queueName) where T : class
        {
            // Reads the head message without removing it. An empty queue gives null without
            // setting ClientException.
            using (var queue = SetupMessageQueue(queueName))
            {
                ((XmlMessageFormatter)queue.Formatter).TargetTypes = new Type[] { typeof(string) };
                try
                {
                    var message = Peek(queue);
                    if (message != null)
                    {
                        var typedMessage = new MessageDto {Id = message.Id, Body = JsonConvert.DeserializeObject<T>(message.Body as string)};
                        return typedMessage;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return null;
                }
            }
        }

        /// <exclude />
        [Obsolete("Do Not use", true)]
        public MessageDto PeekFirstMessage(string queueName)
        {
            // Calls to this overload do not compile because the attribute is marked as an error.
            // On an empty queue, Peek returns null, message.Body then throws, and the catch
            // returns null with ClientException set.
            using (var queue = SetupMessageQueue(queueName))
            {
                try
                {
                    var message = Peek(queue);
                    var typedMessage = new MessageDto
                    {
                        Body = JsonConvert.DeserializeObject(message.Body as string),
                        Id = message.Id
                    };
                    return typedMessage;


                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return null;
                }
            }
        }

        /// <summary>
        /// Walks the enumerator and collects every message currently in the queue without removing
        /// any of them.
        /// </summary>
        private List<Message> PeekAllMessages<T>(string queueName) where T : class
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                ((XmlMessageFormatter)queue.Formatter).TargetTypes = new[] { typeof(string) };
                var messages = new List<Message>();
                try
                {
                    Message message;
                    var enumerator = queue.GetMessageEnumerator2();
                    while (enumerator.MoveNext())
                    {
                        message = enumerator.Current;
                        messages.Add(message);
                    }
                    return messages;
                }

                catch (Exception ex)
                {
                    ClientException = ex;
                    // On an IOTimeout the messages gathered so far are kept. Any other error
                    // yields an empty list.
                    if (ClientException is MessageQueueException && ((MessageQueueException)(ClientException)).MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                        return messages;
                    else
                        return new List<Message>();
                }
            }
        }

        public int GetMessagesCount(string queueName)
        {
            // The count is the number of peeked messages. Because errors give an empty list, a
            // failure also reports 0.
            var messages = PeekAllMessages<object>(queueName);
            return messages.Count;
        }


        public MessageDto ReceiveFirstMessage<T>(string queueName) where T : class
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                ((XmlMessageFormatter)queue.Formatter).TargetTypes = new[] { typeof(string) };
                try
                {
                    // Receive() with no timeout blocks until a message arrives, so the emptiness
                    // check is what makes an empty queue return null at once.
                    if (!IsQueueEmpty(queue))
                    {
                        var message = queue.Receive();
                        var typedMessage = new MessageDto { Id = message.Id, Body = JsonConvert.DeserializeObject<T>(message.Body as string) };
                        return typedMessage;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return null;
                }
            }
        }

        /// <exclude />
        [Obsolete()]
        private List<MessageDto> ReceiveAllQueuedMessages<T>(string queueName) where T : class
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                ((XmlMessageFormatter)queue.Formatter).TargetTypes = new[] { typeof(string) };

                var messageList = new List<MessageDto>();
                try
                {                   
                    Message message = null;
                    // Checking before each Receive stops the loop when the queue is drained,
                    // instead of blocking on a further Receive.
                    while (!IsQueueEmpty(queue))
                    {
                        message = queue.Receive();
                        messageList.Add(new MessageDto { Id = message.Id, Body = JsonConvert.DeserializeObject<T>(message.Body as string) });
                    }

                    return messageList;
                }

                catch (Exception ex)
                {
                    ClientException = ex;
                    // After an IOTimeout the DTOs received so far are returned. For other errors
                    // an empty list is returned, even though the earlier messages have already
                    // left the queue.
                    if (ClientException is MessageQueueException && ((MessageQueueException)(ClientException)).MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                        return messageList;
                    else
                        return new List<MessageDto>();
                }
            }
        }

        /// <summary>
        /// The messages are only peeked, so they stay in the queue. For example, three queued
        /// messages give three DTOs, and the queue still holds three.
        /// </summary>
        public List<MessageDto> ReceiveAllMessages<T>(string queueName) where T : class
        {
            var messages = PeekAllMessages<T>(queueName);
            var messageDtos = messages.Select(x => new MessageDto {Id = x.Id, Body = JsonConvert.DeserializeObject<T>(x.Body as string)}).ToList();
            return messageDtos;
        }

        /// <summary>
        /// Drains the queue by receiving and discarding until the enumerator sees nothing. An
        /// IOTimeout counts as success; any other error gives false.
        /// </summary>
        public bool ClearAllMessages(string queueName)
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                try
                {
                    while (!IsQueueEmpty(queue))
                        queue.Receive();
                    return true;
                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return ClientException is MessageQueueException && ((MessageQueueException)(ClientException)).MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout;
                }
            }
        }

        /// <summary>
        /// Waits up to the timeout for a message. If none arrives, Receive throws a
        /// MessageQueueException, which is caught and turned into null. The body is deserialized
        /// without a target type.
        /// </summary>
        public MessageDto ReceiveMessage(string queueName, TimeSpan timeout)
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                ((XmlMessageFormatter)queue.Formatter).TargetTypes = new[] { typeof(string) };
                try
                {
                    var message = queue.Receive(timeout);
                    var typedMessage = new MessageDto { Body = JsonConvert.DeserializeObject<object>(message.Body as string), Id = message.Id };
                    return typedMessage;

                }
                catch (Exception exception)
                {
                    ClientException = exception;
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes the message whose Id matches. ReceiveById throws InvalidOperationException when
        /// no such message exists, which is treated as already deleted. Other errors return false
        /// without setting ClientException.
        /// </summary>
        public bool DeleteMessage(string queueName, MessageDto message)
        {
            using (var queue = SetupMessageQueue(queueName))
            {
                try
                {
                    queue.ReceiveById(message.Id);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    return true; // no message means we don't have to delete it
                }
                catch (Exception)
                {
                    return false;
                }
            }

        }        

        /// <summary>
        /// MoveNext on a fresh enumerator returns at once, so this never blocks. False means no
        /// message is present.
        /// </summary>
        private bool IsQueueEmpty(MessageQueue queue)
        {
            using (var enumerator = queue.GetMessageEnumerator2())
            {
                return !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Returns the first message without removing it, or null for an empty queue.
        /// </summary>
        private Message Peek(MessageQueue queue)
        {
            using (var enumerator = queue.GetMessageEnumerator2())
            {
                return enumerator.MoveNext() ? enumerator.Current : null;
            }
        }

        /// <summary>
        /// Builds a local path; for example, name "orders" becomes .\Private$\orders. Missing
        /// queues are created on demand. The caller owns the returned queue and must dispose it.
        /// </summary>
        private MessageQueue SetupMessageQueue(string queueName)
        {
            var queueNameBuilder = @".\" + (_isQueuePrivate ? "Private$\\" : "");
            queueNameBuilder = queueNameBuilder + queueName;

            if (!MessageQueue.Exists(queueNameBuilder))
            {
                return MessageQueue.Create(queueNameBuilder);
            }
            else
            {
                return new MessageQueue(queueNameBuilder);
            }
        }

        /// <summary>
        /// The polling receive exists only for SQS; this handler throws if it is called.
        /// </summary>
        public List<MessageDto> ReceiveMessagesAsync<T>(string queueUrl, int timeoutSeconds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws, so code that holds an IMessageHandler must not call SetLogger when the MSMQ
        /// handler was chosen.
        /// </summary>
        public void SetLogger(NLog.Logger logger)
        {
            throw new NotSupportedException();
        }
    }
}
