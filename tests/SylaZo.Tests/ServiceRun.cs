using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SylaZo;

namespace SylaZo.Tests
{
    /// <summary>
    /// Starts the stand-in service on a free port on 127.0.0.1 with a local and a remote folder
    /// and a profile database in a temporary folder, and points the program at it.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SylaZo.Tests." + Guid.NewGuid().ToString("N"));
        public readonly string LocalRoot;
        public readonly string RemoteRoot;
        private readonly SylaZoService.Service Service;

        public ServiceRun()
        {
            LocalRoot = Directory.CreateDirectory(Path.Combine(Folder, "local")).FullName;
            RemoteRoot = Directory.CreateDirectory(Path.Combine(Folder, "remote")).FullName;
            Class_DataCenter.ProfileDB = Path.Combine(Folder, "ProfileDB.db");
            Class_DataCenter.ServiceURL = "http://127.0.0.1:" + FreePort() + "/";
            Service = new SylaZoService.Service(Class_DataCenter.ServiceURL, LocalRoot, RemoteRoot, Class_DataCenter.ProfileDB, "REMOTE-PC");
            Service.Start();
        }

        public static int FreePort()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            return Port;
        }

        /// <summary>
        /// Adds an account as the account page does and logs in to the remote computer with it.
        /// </summary>
        public bool Login(string ID, string PW, int Permission)
        {
            if (!File.Exists(Class_DataCenter.ProfileDB))
                Class_SQLite.CreateSQlite_ProfileDB().Wait();
            Class_SQLite.ExecuteSQliteData_ProfileDB(SQLiteTests.ProfileInsert(ID, PW, Permission - 1)).Wait();
            // The remote computer as the service reports it: "ComputerName|MachineID|ExternalIPPort|InternalIP".
            string[] Remote = Class_WebClient.GetOnlineUser().Result.Split('|');
            return Class_WebClient.Login(ID, PW, Remote[1], Remote[2], Remote[3]).Result;
        }

        public void Dispose()
        {
            Service.Dispose();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
