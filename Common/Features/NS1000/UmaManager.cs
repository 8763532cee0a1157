using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000
{
    /// <summary>
    /// The phone system's unified messaging: plays a voice mail on the user's phone.
    /// </summary>
    public class UmaManager
    {
        /// <summary>How long GetVoiceMessageType waits for the client's answer.</summary>
        private const int AnswerTimeoutMilliseconds = 3000;

        /// <summary>Asks the phone system to play the voice mail file (bare file name) on the user's phone.</summary>
        public void CallUma(string fileName)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage { Command = ConnectorCommand.CallUma, Text = fileName });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The message type the phone system gives for the voice file (bare file name); empty when the client
        /// is not connected or does not answer within 3 seconds. Blocks the caller until then.
        /// </summary>
        public string GetVoiceMessageType(string fileName)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            ConnectorMessage answer = DataConnectorManager.Instance.Request(
                new ConnectorMessage { Command = ConnectorCommand.GetVoiceMessageType, Text = fileName }, AnswerTimeoutMilliseconds);
            string type = answer != null && answer.Text != null ? answer.Text : string.Empty;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return type;
        }
    }
}
