// Stand-in for Amazon SQS: runs SqsServer on 127.0.0.1 until Enter or the process is stopped.
// Usage: mono SqsStandIn.exe [port]   then point the SDK at it with AWS_ENDPOINT_URL_SQS=http://127.0.0.1:<port>
using System;
using System.Threading;

namespace Stubs.Sqs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 19324;
            using (var server = new SqsServer(port))
            {
                server.Start();
                Console.WriteLine("SQS stand-in listening on " + server.Endpoint);
                if (Console.IsInputRedirected) Thread.Sleep(Timeout.Infinite);
                Console.ReadLine();
            }
        }
    }
}
