using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PhoneClient;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The phone system's client stand-in, started in the test on a port of its own that the add-in is pointed at.
    /// </summary>
    internal sealed class Client : IDisposable
    {
        private static int port;

        /// <summary>Points the add-in's connection setting at a free port of this machine, once for the test run.</summary>
        public static int UseTestPort()
        {
            lock (typeof(Client))
            {
                if (port == 0)
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    Environment.SetEnvironmentVariable(ConnectionSettings.PortVariable, port.ToString());
                }
                return port;
            }
        }

        public Client()
        {
            PhoneSystem = new PhoneSystem(TextWriter.Null);
            PhoneSystem.Start(UseTestPort());
        }

        public PhoneSystem PhoneSystem { get; }

        public string Execute(string commandLine)
        {
            return PhoneSystem.Execute(commandLine);
        }

        public void Dispose()
        {
            PhoneSystem.Stop();
        }
    }
}
