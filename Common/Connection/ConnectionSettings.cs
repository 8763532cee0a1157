using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegrationCommon.Connection
{
    /// <summary>
    /// Where the phone system's desktop client listens: 127.0.0.1 and the port in the environment variable
    /// LORVOLIN_CA_PORT, or 47110 when it is not set. The client stand-in reads the same setting.
    /// </summary>
    public static class ConnectionSettings
    {
        public const string Host = "127.0.0.1";
        public const string PortVariable = "LORVOLIN_CA_PORT";
        public const int DefaultPort = 47110;

        /// <summary>The port of LORVOLIN_CA_PORT, or DefaultPort when it is unset or not a port number.</summary>
        public static int Port
        {
            get
            {
                int port;
                string value = Environment.GetEnvironmentVariable(PortVariable);
                if (!string.IsNullOrEmpty(value)
                    && int.TryParse(value.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out port)
                    && port > 0 && port <= 65535)
                {
                    return port;
                }
                return DefaultPort;
            }
        }
    }

    /// <summary>
    /// One ConnectorMessage as one line of JSON (DataContractJsonSerializer writes no line breaks).
    /// </summary>
    public static class ConnectorMessageSerializer
    {
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        public static string Serialize(ConnectorMessage message)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ConnectorMessage));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, message);
                return Utf8.GetString(stream.ToArray());
            }
        }

        public static ConnectorMessage Deserialize(string line)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ConnectorMessage));
            using (MemoryStream stream = new MemoryStream(Utf8.GetBytes(line)))
            {
                return (ConnectorMessage)serializer.ReadObject(stream);
            }
        }
    }
}
