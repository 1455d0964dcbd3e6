/*
 * Starts the deep-search WebSocket service: DBQueryManagerWebSocketBehavior at /DBQueryManager on
 * the address of the setting "Address" (App.config), searching the databases under the folder given as
 * argument or, without one, the database folder of MELTALIX.Search.ini (as the server plug-in stores them).
 */
using System;
using System.Configuration;
using System.IO;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.Query;
using WebSocketSharp.Server;

namespace MELTALIX.Search.Service
{
    public static class Program
    {
        public const string ServicePath = "/DBQueryManager";

        public static WebSocketServer Start(string address, string databaseFolder)
        {
            var server = new WebSocketServer(address);
            server.AddWebSocketService<DBQueryManagerWebSocketBehavior>(ServicePath, behavior => behavior.DatabaseFolder = databaseFolder);
            server.Start();
            return server;
        }

        public static void Main(string[] args)
        {
            string address = ConfigurationManager.AppSettings["Address"];
            string databaseFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : new SettingsIniManager().GetDatabasePath();
            var server = Start(address, databaseFolder);
            Console.WriteLine("Deep search service on {0}{1}, databases in {2}; press Enter to stop", address, ServicePath, databaseFolder);
            Console.ReadLine();
            server.Stop();
        }
    }
}
