/*
 * Starts the Jira stand-in (see README.md):
 *   dotnet run --project stubs/JiraStandIn -- [--port 8080] [--user admin] [--password admin] [--data sample.json]
 */
using System;
using System.IO;

namespace JiraStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            string user = "admin";
            string password = "admin";
            string data = Path.Combine(AppContext.BaseDirectory, "sample.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    default: throw new ArgumentException(args[i]);
                }
            }
            using (var server = new JiraServer(data, user, password))
            {
                server.Start(port);
                Console.WriteLine("Jira stand-in on {0} (user {1}); Ctrl+C stops it.", server.BaseUrl, user);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
