using System;
using System.Diagnostics;
using System.Net.Sockets;
using MSMQ;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Services
{
    // MSMQ on Mono is System.Messaging over Mono.Messaging.RabbitMQ (the default provider), so it needs Debian's
    // rabbitmq-server on 127.0.0.1:5672. Uses a running one, else starts one bound to 127.0.0.1 and stops it when the test
    // run ends (the provider keeps its connection: a broker stopped after one test class breaks the next one's).
    public sealed class RabbitMqFixture
    {
        public RabbitMqFixture()
        {
            if (Listening()) return;
            Run("rabbitmq-server", "-detached");
            EventHandler stop = (s, e) => { Run("rabbitmqctl", "stop"); Run("epmd", "-kill"); };
            AppDomain.CurrentDomain.DomainUnload += stop;   // the tests' domain (xunit's own on .NET Framework)
            AppDomain.CurrentDomain.ProcessExit += stop;
            var until = DateTime.UtcNow.AddSeconds(90);
            while (!Listening() && DateTime.UtcNow < until) System.Threading.Thread.Sleep(500);
            if (!Listening()) throw new InvalidOperationException("rabbitmq-server did not start on 127.0.0.1:5672 (apt-get install rabbitmq-server; run as root)");
            Run("rabbitmqctl", "await_startup");
        }

        private static bool Listening()
        {
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 5672); return true; } }
            catch (SocketException) { return false; }
        }

        private static void Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["RABBITMQ_NODE_IP_ADDRESS"] = "127.0.0.1";
            psi.EnvironmentVariables["ERL_EPMD_ADDRESS"] = "127.0.0.1";
            psi.EnvironmentVariables["RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS"] = "-kernel inet_dist_use_interface {127,0,0,1}";
            using (var p = Process.Start(psi)) { p.StandardOutput.ReadToEnd(); p.WaitForExit(120000); }
        }
    }

    // 002's sync jobs go to "jobqueue" through MessageHandlerFactory; when not AWS-hosted that is MSMQHandler.
    public class JobQueueTests : IClassFixture<RabbitMqFixture>
    {
        [Fact]
        public void Msmq_JobSentToTheQueue_IsReceivedBack()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(false);
            while (handler.ReceiveMessage("jobqueue", TimeSpan.FromMilliseconds(300)) != null) { }

            Assert.True(handler.SendMessage("jobqueue", new { JobId = 42, Name = "Sync" }), "" + handler.ClientException);
            MessageDto received = handler.ReceiveMessage("jobqueue", TimeSpan.FromSeconds(10));
            Assert.NotNull(received);
            Assert.Equal(42, (int)((JObject)received.Body)["JobId"]);
            Assert.False(string.IsNullOrEmpty(received.Id));
        }

        [Fact]
        public void Msmq_EmptyQueue_ReceivesNothingAndKeepsTheError()
        {
            IMessageHandler handler = MessageHandlerFactory.GetMessageHandler(false);
            while (handler.ReceiveMessage("emptyqueue", TimeSpan.FromMilliseconds(300)) != null) { }
            Assert.Null(handler.ReceiveMessage("emptyqueue", TimeSpan.FromMilliseconds(500)));
            Assert.IsType<System.Messaging.MessageQueueException>(handler.ClientException);
        }
    }
}
