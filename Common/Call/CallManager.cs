using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Call
{
    public delegate void CallControlDelegateEventHandler(CallControlInfo callControlInfo);
    public delegate void CallAvailabilityUpdatedEventHandler();

    /// <summary>
    /// The calls of the user's extension, as the phone system reports them, and the call actions
    /// (requests to the phone system; dropped with a log line while not connected).
    /// </summary>
    public class CallManager
    {
        #region Private Attributes
        /// <summary>Ids of the calls that have been talked on (Talking, Hold or Conferenced) since they started.</summary>
        private readonly HashSet<string> answeredCalls = new HashSet<string>();
        #endregion

        #region Events
        /// <summary>Raised on the UI thread for every call update (new, changed, ended).</summary>
        public event CallControlDelegateEventHandler CallControlCommandReceived;
        /// <summary>Raised on the UI thread when HasActiveCalls or CallList changes.</summary>
        public event CallAvailabilityUpdatedEventHandler CallAvailabilityUpdated;
        #endregion

        #region Properties
        /// <summary>Call id -> CallControlInfo of the calls that are not idle.</summary>
        public Hashtable CallList { get; } = new Hashtable();
        public bool HasActiveCalls { get { return CallList.Count > 0; } }
        #endregion

        #region Call actions
        public void MakeCall(string number)
        {
            Request(ConnectorCommand.MakeCall, null, number);
        }

        /// <summary>An empty call id means the ringing call.</summary>
        public void AnswerCall(string callId)
        {
            Request(ConnectorCommand.AnswerCall, callId ?? string.Empty, null);
        }

        /// <summary>An empty call id means the current call.</summary>
        public void HangUpCall(string callId)
        {
            Request(ConnectorCommand.HangUpCall, callId ?? string.Empty, null);
        }

        public void HoldCall(string callId)
        {
            Request(ConnectorCommand.HoldCall, callId, null);
        }

        public void RetrieveCall(string callId)
        {
            Request(ConnectorCommand.RetrieveCall, callId, null);
        }

        public void ParkCall(string callId)
        {
            Request(ConnectorCommand.ParkCall, callId, null);
        }

        /// <summary>Takes the call that has waited longest in a park slot.</summary>
        public void ParkRetrieve()
        {
            Request(ConnectorCommand.ParkRetrieve, null, null);
        }

        public void RedirectCall(string callId)
        {
            Request(ConnectorCommand.RedirectCall, callId, null);
        }

        /// <summary>Starts recording to voice mail, or stops it when recording.</summary>
        public void RecordToVM(string callId)
        {
            Request(ConnectorCommand.RecordToVM, callId, null);
        }

        public void TransferToVM(string callId)
        {
            Request(ConnectorCommand.TransferToVM, callId, null);
        }

        public void TransferCall(string callId, string number)
        {
            Request(ConnectorCommand.TransferCall, callId, number);
        }

        /// <summary>Opens the client's memo window for the call.</summary>
        public void WriteMemo(string callId)
        {
            Request(ConnectorCommand.WriteMemo, callId, null);
        }

        /// <summary>Opens the client's call history window.</summary>
        public void ShowCallHistoryWindow()
        {
            Request(ConnectorCommand.ShowCallHistoryWindow, null, null);
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Takes a call update from the client: keeps CallList (an "Idle" call leaves it) and raises
        /// CallControlCommandReceived and CallAvailabilityUpdated. Returns whether the call was new to the list
        /// (isNew) and, for an ended call, whether it had been answered.
        /// </summary>
        internal void UpdateCall(CallControlInfo callControlInfo, out bool isNew, out bool answered)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), callControlInfo, "call update");

            string callId = callControlInfo.CallId ?? string.Empty;
            isNew = !CallList.Contains(callId);
            switch (callControlInfo.CallStatus)
            {
                case CallState.Talking:
                case CallState.Hold:
                case CallState.Conferenced:
                    answeredCalls.Add(callId);
                    break;
            }
            answered = answeredCalls.Contains(callId);

            if (callControlInfo.CallStatus == CallState.Idle)
            {
                CallList.Remove(callId);
                answeredCalls.Remove(callId);
            }
            else
            {
                CallList[callId] = callControlInfo;
            }

            CallControlDelegateEventHandler received = CallControlCommandReceived;
            if (received != null)
            {
                received(callControlInfo);
            }
            RaiseCallAvailabilityUpdated();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Empties CallList (the connection is gone) and returns the calls it held; raises CallAvailabilityUpdated.
        /// </summary>
        internal List<CallControlInfo> Clear()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<CallControlInfo> calls = new List<CallControlInfo>();
            foreach (CallControlInfo info in CallList.Values)
            {
                calls.Add(info);
            }
            CallList.Clear();
            answeredCalls.Clear();
            if (calls.Count > 0)
            {
                RaiseCallAvailabilityUpdated();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return calls;
        }
        #endregion

        #region Private methods
        private void Request(string command, string callId, string number)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage { Command = command, CallId = callId, Number = number });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void RaiseCallAvailabilityUpdated()
        {
            CallAvailabilityUpdatedEventHandler handler = CallAvailabilityUpdated;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion
    }
}
