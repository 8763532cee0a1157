// Stand-in for the phone system's desktop client and the PBX (see PhoneSystem.cs): the console program.
// Usage: mono PhoneClient.exe   (port: LORVOLIN_CA_PORT, default 47110); then type "help".
using System;
using System.Threading;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;

namespace PhoneClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            PhoneSystem phoneSystem = new PhoneSystem(Console.Out);
            try
            {
                phoneSystem.Start(ConnectionSettings.Port);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("cannot listen on port {0}: {1}", ConnectionSettings.Port, ex.Message);
                return 1;
            }
            phoneSystem.Execute("help");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                phoneSystem.Execute(line);
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                {
                    phoneSystem.Stop();
                    return 0;
                }
            }

            // Without a console to read (standard input closed) it keeps serving until it is killed.
            Console.WriteLine("standard input closed; serving until stopped");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
