using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lorvolin.CA.OutlookIntegrationDataContracts
{
    /// <summary>
    /// Buttons of the call control toolbar whose state the phone system sends with each call.
    /// </summary>
    [DataContract]
    public enum CallControlButtonType
    {
        [EnumMember] Answer,
        [EnumMember] HangUp,
        [EnumMember] Park,
        [EnumMember] Status,
        [EnumMember] Hold,
        [EnumMember] Retrieve,
        [EnumMember] Memo,
        [EnumMember] Redirect_Direct,
        [EnumMember] RecordToVM,
        [EnumMember] StopRecordToVM,
        [EnumMember] IN_TRANSFER,
        [EnumMember] TransferToVM
    }

    /// <summary>
    /// Visible/Enabled state of one call control button.
    /// </summary>
    [DataContract]
    public class CallControlButtonState
    {
        [DataMember] public bool Visible { get; set; }
        [DataMember] public bool Enabled { get; set; }
    }

    /// <summary>
    /// One call as the phone system reports it: id, far end, status and the buttons its state allows.
    /// </summary>
    [DataContract]
    public class CallControlInfo : IComparable<CallControlInfo>
    {
        [DataMember] public string CallId { get; set; }
        [DataMember] public string CallerNumber { get; set; }
        [DataMember] public string CallStatus { get; set; }
        [DataMember] public bool IsCallIdChanged { get; set; }
        [DataMember] public Dictionary<CallControlButtonType, CallControlButtonState> CallControlButton { get; set; } = new Dictionary<CallControlButtonType, CallControlButtonState>();

        /// <summary>For the logs: "call &lt;id&gt; &lt;number&gt; &lt;status&gt;".</summary>
        public override string ToString()
        {
            return string.Format("call {0} {1} {2}{3}", CallId, CallerNumber, CallStatus, IsCallIdChanged ? " (id changed)" : string.Empty);
        }

        /// <summary>
        /// 0 when id, number, status and every button state are the same.
        /// </summary>
        public int CompareTo(CallControlInfo other)
        {
            if (other == null) return 1;
            int result = string.CompareOrdinal(CallId, other.CallId);
            if (result == 0) result = string.CompareOrdinal(CallerNumber, other.CallerNumber);
            if (result == 0) result = string.CompareOrdinal(CallStatus, other.CallStatus);
            if (result == 0 && IsCallIdChanged != other.IsCallIdChanged) result = IsCallIdChanged ? 1 : -1;
            if (result == 0)
            {
                result = (CallControlButton?.Count ?? 0).CompareTo(other.CallControlButton?.Count ?? 0);
                if (result == 0 && CallControlButton != null)
                {
                    foreach (KeyValuePair<CallControlButtonType, CallControlButtonState> button in CallControlButton)
                    {
                        CallControlButtonState otherState;
                        if (!other.CallControlButton.TryGetValue(button.Key, out otherState) ||
                            otherState.Visible != button.Value.Visible || otherState.Enabled != button.Value.Enabled)
                        {
                            return 1;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A presence status the user can choose, and the user's own current one.
    /// </summary>
    [DataContract]
    public class PresenceStatus
    {
        [DataMember] public string Status { get; set; }
        [DataMember] public string AbsentMessage { get; set; }
        [IgnoreDataMember] public System.Drawing.Image PresenceImage { get; set; }
        [IgnoreDataMember] public System.Drawing.Image PresenceImageMask { get; set; }
    }
}
