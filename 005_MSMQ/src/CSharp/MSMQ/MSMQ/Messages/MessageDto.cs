/*
 * Backend-neutral message: an Id, a deserialized Body, and a ReceiptHandle that only the SQS
 * handler fills in.
 */
namespace MSMQ
{
    public class MessageDto
    {
        public string Id { get; set; }
        public object Body { get; set; }
        public string ReceiptHandle { get; set; }
    }
}
