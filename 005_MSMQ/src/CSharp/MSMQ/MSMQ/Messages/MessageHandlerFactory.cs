/*
 * Returns the SQS handler when isSqS is true, otherwise the MSMQ handler.
 */
namespace MSMQ
{
    public static class MessageHandlerFactory
    {
        public static IMessageHandler GetMessageHandler(bool isSqS)
        {
            return isSqS ? new SqSHandler() : (IMessageHandler)new MSMQHandler();
        }      

    }
}
