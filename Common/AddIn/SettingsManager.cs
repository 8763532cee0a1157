using System.Collections.Generic;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    public delegate void NumberListUpdatedEventHandler(List<string> numbers);

    /// <summary>
    /// The client's settings the add-in uses: dial and transfer histories and the Web MC URL.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>Raised when the client sends a new transfer history (static: the inspector combo boxes subscribe without an instance).</summary>
        public static event NumberListUpdatedEventHandler TransferNumbersUpdated;
        /// <summary>Raised when the client sends a new dial history.</summary>
        public event NumberListUpdatedEventHandler DialedNumbersUpdated;

        public List<string> GetDialedNumbers() { throw new System.NotImplementedException(); }
        public void UpdateDialedNumber(string number) { throw new System.NotImplementedException(); }
        public List<string> GetTransferNumbers() { throw new System.NotImplementedException(); }
        public void UpdateTransferNumber(string number) { throw new System.NotImplementedException(); }
        /// <summary>The Web MC URL, or empty when the client has none.</summary>
        public string GetWebMCUrl { get { throw new System.NotImplementedException(); } }
    }
}
