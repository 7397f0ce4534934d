/*
 * Declares the queue operations that both the MSMQ-backed and the SQS-backed handlers provide:
 * send, count, receive one or all, clear, delete, and a polling receive. Most implementations
 * report a failure by storing the exception in ClientException and returning false, null or an
 * empty result.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace MSMQ
{
    public interface IMessageHandler
    {
        Exception ClientException { get; }
        bool SendMessage(string queueName, object message);
        int GetMessagesCount(string queueName);
        MessageDto ReceiveFirstMessage<T>(string queueName) where T : class;
        List<MessageDto> ReceiveAllMessages<T>(string queueName) where T : class; 
        bool ClearAllMessages(string queueName);
        MessageDto ReceiveMessage(string queueName, TimeSpan timeout);
        bool DeleteMessage(string queueName, MessageDto message);
        List<MessageDto> ReceiveMessagesAsync<T>(string queueUrl, int timeoutSeconds);
        void SetLogger(Logger logger); 
    }
}
