using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    public delegate void NumberListUpdatedEventHandler(List<string> numbers);

    /// <summary>
    /// The client's settings the add-in uses: dial and transfer histories and the Web MC URL.
    /// All are empty while not connected to the client.
    /// </summary>
    public class SettingsManager
    {
        #region Private Attributes
        private List<string> dialedNumbers = new List<string>();
        private List<string> transferNumbers = new List<string>();
        private string webMCUrl = string.Empty;
        #endregion

        #region Events
        /// <summary>Raised when the client sends a new transfer history (static: the inspector combo boxes subscribe without an instance).</summary>
        public static event NumberListUpdatedEventHandler TransferNumbersUpdated;
        /// <summary>Raised when the client sends a new dial history.</summary>
        public event NumberListUpdatedEventHandler DialedNumbersUpdated;
        #endregion

        #region Public methods
        /// <summary>A copy of the client's dial history, oldest first (the dial box lists it newest first).</summary>
        public List<string> GetDialedNumbers()
        {
            return new List<string>(dialedNumbers);
        }

        /// <summary>Adds the number to the client's dial history; the client answers with the new history (DialedNumbersUpdated).</summary>
        public void UpdateDialedNumber(string number)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage { Command = ConnectorCommand.UpdateDialedNumber, Number = number });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>A copy of the client's transfer history, oldest first (the transfer box lists it newest first).</summary>
        public List<string> GetTransferNumbers()
        {
            return new List<string>(transferNumbers);
        }

        /// <summary>Adds the number to the client's transfer history; the client answers with the new history (TransferNumbersUpdated).</summary>
        public void UpdateTransferNumber(string number)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage { Command = ConnectorCommand.UpdateTransferNumber, Number = number });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>The Web MC URL, or empty when the client has none.</summary>
        public string GetWebMCUrl { get { return webMCUrl; } }
        #endregion

        #region Internal methods
        internal void SetDialedNumbers(List<string> numbers)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            dialedNumbers = numbers != null ? new List<string>(numbers) : new List<string>();
            NumberListUpdatedEventHandler handler = DialedNumbersUpdated;
            if (handler != null)
            {
                handler(GetDialedNumbers());
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        internal void SetTransferNumbers(List<string> numbers)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            transferNumbers = numbers != null ? new List<string>(numbers) : new List<string>();
            NumberListUpdatedEventHandler handler = TransferNumbersUpdated;
            if (handler != null)
            {
                handler(GetTransferNumbers());
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        internal void SetWebMCUrl(string url)
        {
            webMCUrl = url ?? string.Empty;
        }

        /// <summary>Forgets the client's settings (the connection is gone); raises nothing.</summary>
        internal void Clear()
        {
            dialedNumbers = new List<string>();
            transferNumbers = new List<string>();
            webMCUrl = string.Empty;
        }
        #endregion
    }
}
