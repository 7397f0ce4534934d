// Stand-in for SQL Server (stubs/SqlServer): SQL Server cannot be had on these machines, so this small console program
// speaks TDS 7.4 on 127.0.0.1 to System.Data.SqlClient and keeps each database as a SQLite file in a data folder.
// Usage: SqlServer --port N --data DIR [--user sa] [--password P] [--load db=file.sql ...]
//   --load runs a T-SQL script (GO-separated batches) into a database that does not exist yet when the program starts;
//   a database that already exists keeps its data and its scripts are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433; string data = "data", user = "sa", password = null;
            var loads = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--port": port = int.Parse(v); i++; break;
                    case "--data": data = v; i++; break;
                    case "--user": user = v; i++; break;
                    case "--password": password = v; i++; break;
                    case "--load":
                        {
                            int eq = v?.IndexOf('=') ?? -1;
                            if (eq <= 0) { Console.Error.WriteLine("--load takes db=file.sql"); return 2; }
                            loads.Add(new KeyValuePair<string, string>(v.Substring(0, eq), v.Substring(eq + 1))); i++; break;
                        }
                    default:
                        Console.Error.WriteLine("usage: SqlServer --port N --data DIR [--user sa] [--password P] [--load db=file.sql ...]");
                        return 2;
                }
            }
            var fresh = new HashSet<string>(loads.Select(l => l.Key).Where(db => !File.Exists(Server.PathOf(data, db))), StringComparer.OrdinalIgnoreCase);
            var server = new Server(data, user, password);
            foreach (var db in fresh) if (!server.Exists(db)) server.Create(db);
            foreach (var l in loads)
            {
                if (!fresh.Contains(l.Key)) { Console.WriteLine("database " + l.Key + " exists; not loading " + l.Value); continue; }
                var session = new Session(server, l.Key);
                try { session.ExecuteBatch(File.ReadAllText(l.Value), null); }
                catch (SqlError e)
                {
                    Console.Error.WriteLine(l.Value + ": error " + e.Number + ": " + e.Message);
                    session.Close();
                    foreach (var db in fresh) if (server.Exists(db)) server.Drop(db);
                    return 1;
                }
                finally { session.Close(); }
                Console.WriteLine("loaded " + l.Value + " into " + l.Key);
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + ", data in " + server.DataDir);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsConnection(client, server).Run) { IsBackground = true }.Start();
            }
        }
    }
}
