using System.Collections.Generic;

namespace Lorvolin.CA.OutlookIntegrationCommon.Connection
{
    public delegate void GetOutlookContactNameEventHandler(string callerNumber);
    public delegate void GetOutlookContactNameListEventHandler(List<string> callerNumbers);

    /// <summary>
    /// The client's questions about Outlook contacts, and the add-in's answers.
    /// </summary>
    public class ContactConnector
    {
        /// <summary>The client asks which Outlook contact has this number.</summary>
        public event GetOutlookContactNameEventHandler NotifyGetOutlookContactName;
        /// <summary>The client asks which Outlook contacts have these numbers.</summary>
        public event GetOutlookContactNameListEventHandler NotifyGetOutlookContactNameList;

        public void GetOutlookContactNameResponse(string callerNumber, string name) { throw new System.NotImplementedException(); }
        public void GetOutlookContactNameListResponse(Dictionary<string, string> numberToName) { throw new System.NotImplementedException(); }
    }

    /// <summary>
    /// The connection to the phone system's desktop client (TCP on localhost, one JSON message a line).
    /// </summary>
    public class DataConnectorManager
    {
        private static readonly DataConnectorManager instance = new DataConnectorManager();
        public static DataConnectorManager Instance { get { return instance; } }

        public ContactConnector ContactConnector { get; } = new ContactConnector();
    }
}
