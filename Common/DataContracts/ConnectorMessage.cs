using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lorvolin.CA.OutlookIntegrationDataContracts
{
    /// <summary>
    /// One feature of the phone system's feature table: whether the phone system has it (Supported) and
    /// whether it can be used now (Enabled).
    /// </summary>
    [DataContract]
    public class FeatureState
    {
        /// <summary>Feature name, "&lt;area&gt;.&lt;item&gt;", e.g. "Call.Outgoing".</summary>
        [DataMember] public string Name { get; set; }
        [DataMember] public bool Supported { get; set; }
        [DataMember] public bool Enabled { get; set; }
    }

    /// <summary>
    /// One message between the add-in and the phone system's desktop client; each message is one line of
    /// JSON on the connection. Command says what it is (see ConnectorCommand) and which other members it carries.
    /// </summary>
    [DataContract]
    public class ConnectorMessage
    {
        [DataMember(EmitDefaultValue = false)] public string Command { get; set; }
        /// <summary>Non-zero in a request that waits for its answer; the answer carries the same id.</summary>
        [DataMember(EmitDefaultValue = false)] public int RequestId { get; set; }
        [DataMember(EmitDefaultValue = false)] public string CallId { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Number { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Text { get; set; }
        [DataMember(EmitDefaultValue = false)] public CallControlInfo Call { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<CallControlInfo> Calls { get; set; }
        [DataMember(EmitDefaultValue = false)] public PresenceStatus Presence { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<PresenceStatus> PresenceList { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<string> Numbers { get; set; }
        [DataMember(EmitDefaultValue = false)] public Dictionary<string, string> NameMap { get; set; }
        [DataMember(EmitDefaultValue = false)] public List<FeatureState> Features { get; set; }
        [DataMember(EmitDefaultValue = false)] public string Language { get; set; }
        [DataMember(EmitDefaultValue = false)] public string LoginStatus { get; set; }
    }

    /// <summary>
    /// The values of ConnectorMessage.Command.
    /// </summary>
    public static class ConnectorCommand
    {
        #region Notices from the client to the add-in
        /// <summary>LoginStatus: "Log In" or "Log Out".</summary>
        public const string LoginStatus = "LoginStatus";
        /// <summary>Features: the whole feature table.</summary>
        public const string Features = "Features";
        /// <summary>Language: the client's language code ("en", "de").</summary>
        public const string Language = "Language";
        /// <summary>Text: the Web MC URL (empty when there is none).</summary>
        public const string WebMCUrl = "WebMCUrl";
        /// <summary>Numbers: the dial history, oldest first.</summary>
        public const string DialedNumbers = "DialedNumbers";
        /// <summary>Numbers: the transfer history, oldest first.</summary>
        public const string TransferNumbers = "TransferNumbers";
        /// <summary>PresenceList: the statuses the user can choose.</summary>
        public const string PresenceList = "PresenceList";
        /// <summary>Presence: the user's own status.</summary>
        public const string OwnPresence = "OwnPresence";
        /// <summary>Calls: every call of the extension (sent when the add-in connects).</summary>
        public const string Calls = "Calls";
        /// <summary>Call: one call's new state (an ended call has CallStatus "Idle").</summary>
        public const string CallUpdate = "CallUpdate";
        /// <summary>Number: which Outlook contact has this number? The add-in answers OutlookContactName.</summary>
        public const string GetOutlookContactName = "GetOutlookContactName";
        /// <summary>Numbers: which Outlook contacts have these numbers? The add-in answers OutlookContactNameList.</summary>
        public const string GetOutlookContactNameList = "GetOutlookContactNameList";
        /// <summary>RequestId, Text: the answer to GetVoiceMessageType.</summary>
        public const string VoiceMessageType = "VoiceMessageType";
        #endregion

        #region Requests from the add-in to the client
        /// <summary>Number.</summary>
        public const string MakeCall = "MakeCall";
        /// <summary>CallId (empty: the ringing call).</summary>
        public const string AnswerCall = "AnswerCall";
        /// <summary>CallId (empty: the current call).</summary>
        public const string HangUpCall = "HangUpCall";
        /// <summary>CallId.</summary>
        public const string HoldCall = "HoldCall";
        /// <summary>CallId.</summary>
        public const string RetrieveCall = "RetrieveCall";
        /// <summary>CallId.</summary>
        public const string ParkCall = "ParkCall";
        /// <summary>No argument: the client takes the call waiting longest in a park slot.</summary>
        public const string ParkRetrieve = "ParkRetrieve";
        /// <summary>CallId.</summary>
        public const string RedirectCall = "RedirectCall";
        /// <summary>CallId: starts recording, or stops it when recording.</summary>
        public const string RecordToVM = "RecordToVM";
        /// <summary>CallId.</summary>
        public const string TransferToVM = "TransferToVM";
        /// <summary>CallId, Number.</summary>
        public const string TransferCall = "TransferCall";
        /// <summary>CallId.</summary>
        public const string WriteMemo = "WriteMemo";
        /// <summary>No argument.</summary>
        public const string ShowCallHistoryWindow = "ShowCallHistoryWindow";
        /// <summary>Number; the client answers DialedNumbers.</summary>
        public const string UpdateDialedNumber = "UpdateDialedNumber";
        /// <summary>Number; the client answers TransferNumbers.</summary>
        public const string UpdateTransferNumber = "UpdateTransferNumber";
        /// <summary>Presence; the client answers OwnPresence.</summary>
        public const string SetPresenceStatus = "SetPresenceStatus";
        /// <summary>Text: the voice file's name.</summary>
        public const string CallUma = "CallUma";
        /// <summary>RequestId, Text: the voice file's name; the client answers VoiceMessageType.</summary>
        public const string GetVoiceMessageType = "GetVoiceMessageType";
        /// <summary>Number, Text: the answer to GetOutlookContactName (empty name: no contact).</summary>
        public const string OutlookContactName = "OutlookContactName";
        /// <summary>NameMap: the answer to GetOutlookContactNameList (number to name, empty: no contact).</summary>
        public const string OutlookContactNameList = "OutlookContactNameList";
        #endregion
    }

    /// <summary>
    /// The values of CallControlInfo.CallStatus.
    /// </summary>
    public static class CallState
    {
        public const string IncomingRinging = "IncomingRinging";
        public const string OutgoingRinging = "OutgoingRinging";
        public const string Recall = "Recall";
        public const string Talking = "Talking";
        public const string Hold = "Hold";
        public const string Conferenced = "Conferenced";
        /// <summary>The call has ended.</summary>
        public const string Idle = "Idle";
    }
}
