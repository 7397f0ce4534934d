using System;
using MSMQ;
using Newtonsoft.Json.Linq;
using Stubs.Sqs;
using Xunit;

namespace Tests.Small
{
    // Starts the SQS stand-in on a free 127.0.0.1 port and points the AWS SDK at it, as the README's run does.
    public sealed class SqsStandInFixture : IDisposable
    {
        public readonly SqsServer Server = new SqsServer(SqsServer.FreePort());

        public SqsStandInFixture()
        {
            Server.Start();
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SQS", Server.Endpoint);
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
            Environment.SetEnvironmentVariable("AWS_EC2_METADATA_DISABLED", "true");
        }

        public void Dispose() { Server.Dispose(); }
    }

    // 002's SyncJobService/EcomIntgrJob send their job to "jobqueue" through MessageHandlerFactory.
    public class MessageHandlerTests : IClassFixture<SqsStandInFixture>
    {
        [Fact]
        public void Factory_HandsOutSqsHandlerWhenAwsHosted_ElseMsmq()
        {
            Assert.IsType<SqSHandler>(MessageHandlerFactory.GetMessageHandler(true));
            Assert.IsType<MSMQHandler>(MessageHandlerFactory.GetMessageHandler(false));
        }

        [Fact]
        public void Sqs_SendReceiveDelete_RoundTripsTheJob()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(true);
            Assert.True(handler.SendMessage("jobqueue", new { JobId = 42, Name = "Sync" }), "" + handler.ClientException);
            Assert.Equal(1, handler.GetMessagesCount("jobqueue"));

            MessageDto received = handler.ReceiveFirstMessage<object>("jobqueue");
            Assert.NotNull(received);
            Assert.Equal(42, (int)((JObject)received.Body)["JobId"]);
            Assert.False(string.IsNullOrEmpty(received.ReceiptHandle));

            Assert.True(handler.DeleteMessage("jobqueue", received));
            Assert.Equal(0, handler.GetMessagesCount("jobqueue"));
        }

        public class Job { public int JobId; }

        [Fact]
        public void Sqs_ReceiveFirstMessage_GivesTheBodyAsTheTypeAsked()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(true);
            Assert.True(handler.SendMessage("typedqueue", new Job { JobId = 7 }), "" + handler.ClientException);
            Assert.Equal(7, Assert.IsType<Job>(handler.ReceiveFirstMessage<Job>("typedqueue").Body).JobId);
        }

        [Fact]
        public void Sqs_JobLongerThan20480Characters_IsReceivedWhole()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(true);
            Assert.True(handler.SendMessage("bigqueue", new { JobId = 9, Name = new string('x', 30000) }), "" + handler.ClientException);
            MessageDto received = handler.ReceiveFirstMessage<object>("bigqueue");
            Assert.NotNull(received);
            Assert.Equal(30000, ((string)((JObject)received.Body)["Name"]).Length);
        }

        [Fact]
        public void Sqs_EachReceiveTakesOneJobAndLeavesTheNextForTheNextReceive()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(true);
            for (int jobId = 1; jobId <= 3; jobId++)
                Assert.True(handler.SendMessage("threequeue", new Job { JobId = jobId }), "" + handler.ClientException);
            Assert.Equal(1, Assert.IsType<Job>(handler.ReceiveFirstMessage<Job>("threequeue").Body).JobId);
            Assert.Equal(2, (int)Assert.IsType<JObject>(handler.ReceiveMessage("threequeue", TimeSpan.FromSeconds(1)).Body)["JobId"]);
            Assert.Equal(3, (int)Assert.IsType<JObject>(handler.ReceiveMessage("threequeue", TimeSpan.FromSeconds(1)).Body)["JobId"]);
        }

        [Fact]
        public void Sqs_UnknownQueue_ReturnsNothingAndKeepsTheError()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(true);
            Assert.Null(handler.ReceiveFirstMessage<object>("noqueue"));
            Assert.IsType<Amazon.SQS.Model.QueueDoesNotExistException>(handler.ClientException);
            Assert.False(handler.ClearAllMessages("noqueue"));
        }
    }
}
