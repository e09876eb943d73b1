using System;
using System.IO;
using dotNETApiForJiraLib.Jira;
using JiraStandIn;

namespace ReqPro2Requirements.Tests
{
    /// <summary>
    /// starts the stand-ins with their sample data
    /// </summary>
    internal static class StandIns
    {
        /// <summary>
        /// the client and the services wait for answers on the thread pool's threads; a pool that
        /// starts large spares every test the seconds the pool takes to grow
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void GrowThreadPool()
        {
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }

        public const string JiraUser = "admin";
        public const string JiraPassword = "secret";

        public static JiraServer StartJira()
        {
            var server = new JiraServer(Path.Combine(AppContext.BaseDirectory, "sample.json"), JiraUser, JiraPassword);
            server.Start(0);
            return server;
        }

        public static Client JiraClient(JiraServer server, string password = JiraPassword)
        {
            return new Client(server.BaseUrl) { UserName = JiraUser, Password = password };
        }
    }
}
