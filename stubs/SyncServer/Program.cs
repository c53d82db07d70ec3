// Stand-in for the two servers the program talks to over .NET Remoting (tcp://IP:PORT/server.rem):
// the data sync server (SharedTypes.IFileSynchronizationService, DataSyncService.cs), a plain
// stand-in for a server that commands its clients, and the licence server
// (SharedLicTypes.IFileSynchronizationService, LicenseService.cs), which always refuses.
// Usage: mono SyncServer.exe DATAPORT LICENSEPORT PASSWORD SERVERFOLDER [ACTIONSFILE]
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace SyncServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: SyncServer.exe DATAPORT LICENSEPORT PASSWORD SERVERFOLDER [ACTIONSFILE]");
                return;
            }
            DataSyncService.Password = args[2];
            DataSyncService.ServerFolder = args[3];
            if (args.Length > 4) DataSyncService.ActionsFile = args[4];
            Start(int.Parse(args[0]), int.Parse(args[1]));
            Console.WriteLine("Data sync server on port " + args[0] + ", licence server on port " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        // listens for both services, each on its own port; a well-known URI is one per application
        // domain, so the licence server gets a domain of its own
        public static void Start(int DataPort, int LicensePort)
        {
            Listen("DataSync", DataPort, typeof(DataSyncService));
            AppDomainSetup Setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(Program).Assembly.Location) };
            AppDomain License = AppDomain.CreateDomain("License", null, Setup);
            License.SetData("Port", LicensePort);
            License.DoCallBack(StartLicense);
        }

        static void StartLicense()
        {
            Listen("License", (int)AppDomain.CurrentDomain.GetData("Port"), typeof(LicenseService));
        }

        static void Listen(string Name, int Port, Type Service)
        {
            Hashtable Properties = new Hashtable { { "name", Name }, { "port", Port }, { "bindTo", "127.0.0.1" } };
            ChannelServices.RegisterChannel(new TcpChannel(Properties, null, null), false);
            RemotingConfiguration.RegisterWellKnownServiceType(Service, "server.rem", WellKnownObjectMode.Singleton);
        }
    }
}
