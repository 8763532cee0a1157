using System.Collections;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegrationCommon.Call
{
    public delegate void CallControlDelegateEventHandler(CallControlInfo callControlInfo);
    public delegate void CallAvailabilityUpdatedEventHandler();

    /// <summary>
    /// The calls of the user's extension, as the phone system reports them, and the call actions.
    /// </summary>
    public class CallManager
    {
        /// <summary>Raised for every call update (new, changed, ended).</summary>
        public event CallControlDelegateEventHandler CallControlCommandReceived;
        /// <summary>Raised when HasActiveCalls or CallList changes.</summary>
        public event CallAvailabilityUpdatedEventHandler CallAvailabilityUpdated;

        /// <summary>Call id -> CallControlInfo of the calls that are not idle.</summary>
        public Hashtable CallList { get; } = new Hashtable();
        public bool HasActiveCalls { get { return CallList.Count > 0; } }

        public void MakeCall(string number) { throw new System.NotImplementedException(); }
        /// <summary>An empty call id means the ringing call.</summary>
        public void AnswerCall(string callId) { throw new System.NotImplementedException(); }
        /// <summary>An empty call id means the current call.</summary>
        public void HangUpCall(string callId) { throw new System.NotImplementedException(); }
        public void HoldCall(string callId) { throw new System.NotImplementedException(); }
        public void RetrieveCall(string callId) { throw new System.NotImplementedException(); }
        public void ParkCall(string callId) { throw new System.NotImplementedException(); }
        public void ParkRetrieve() { throw new System.NotImplementedException(); }
        public void RedirectCall(string callId) { throw new System.NotImplementedException(); }
        /// <summary>Starts recording to voice mail, or stops it when recording.</summary>
        public void RecordToVM(string callId) { throw new System.NotImplementedException(); }
        public void TransferToVM(string callId) { throw new System.NotImplementedException(); }
        public void TransferCall(string callId, string number) { throw new System.NotImplementedException(); }
        public void WriteMemo(string callId) { throw new System.NotImplementedException(); }
        public void ShowCallHistoryWindow() { throw new System.NotImplementedException(); }
    }
}
