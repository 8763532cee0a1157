// Stand-in for the phone system's desktop client (the "CA" that runs on the user's PC)
// and for the PBX it drives. The add-in connects to it over TCP on 127.0.0.1 (port: LORVOLIN_CA_PORT, default
// 47110) and exchanges ConnectorMessage lines with it. It keeps the PBX's state for one extension: login,
// calls and their states, the buttons each state allows, park slots (a parked call stays the extension's call,
// on hold, until it is picked up or rings back under a new id), conferences, call history, presence, the
// feature table, the language, the Web MC URL and the dial and transfer histories. It carries out the add-in's
// requests on that state and sends the results; typed commands play the far end and the client's user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace PhoneClient
{
    /// <summary>
    /// The client and PBX state, the listening socket and the typed commands. Usable in-process:
    /// Start(port), Execute("ring 0301234"), Stop().
    /// </summary>
    public class PhoneSystem
    {
        #region Constants
        /// <summary>The user's extension.</summary>
        public const string Extension = "201";
        /// <summary>Where RedirectCall sends a ringing call (the extension's redirect destination).</summary>
        private const string RedirectDestination = "100";
        private const string WebMCUrl = "http://127.0.0.1/WebMC/";
        private const int ParkSlotCount = 4;
        private const int NumberHistoryLength = 10;
        /// <summary>How long a call waits in a park slot before it rings back at the extension (Recall).</summary>
        private const int ParkRecallSeconds = 60;

        /// <summary>Every feature of the table, in the order the add-in's items use them.</summary>
        private static readonly string[] FeatureNames =
        {
            "Call.Outgoing", "Call.HangUp", "Call.CallStatusWindow", "Call.CallHistory", "Call.ParkRetrieve",
            "Common.Contact", "Presence.Setting", "Presence.Presence",
            "Call.Control.Answer", "Call.Control.HangUp", "Call.Control.Park", "Call.Control.Status",
            "Call.Control.Hold", "Call.Control.Memo", "Call.Control.Redirect", "Call.Control.RecordToVM",
            "Call.Control.Transfer", "Call.Control.TransferToVM",
            "NS1000.ViewFax", "NS1000.PlayBackWithPhone", "NS1000.PlayBackWithPC", "NS1000.Settings"
        };

        private static readonly string[] PresenceNames = { "Available", "Busy", "Away", "Meeting", "Vacation" };
        private static readonly string[] Languages = { "en", "de" };

        private const string HelpText =
            "commands:\n" +
            "  ring <number>               a call from <number> rings at the extension (asks Outlook for the caller's name)\n" +
            "  answer [id]                 the far end answers an outgoing call (default: the oldest ringing one)\n" +
            "  hangup [id]                 the far end hangs up (default: the talking call, else the oldest)\n" +
            "  recall [id]                 a parked call rings back now (default: the one parked longest)\n" +
            "  conference                  the talking call and a held one join into a conference\n" +
            "  calls                       list login, calls, park slots and presence\n" +
            "  presence <status> [message] set the own presence (" + "Available, Busy, Away, Meeting, Vacation" + ")\n" +
            "  feature [<name> on|off]     switch a feature of the table on or off (no arguments: list the table)\n" +
            "  logout | login              log the client out of / into the PBX\n" +
            "  lang en|de                  switch the client's language\n" +
            "  help                        this list\n" +
            "  quit                        stop";
        #endregion

        #region Private types
        private sealed class PbxCall
        {
            public string Id;
            public string Number;
            public string State;
            public bool Incoming;
            public bool Answered;
            public bool Recording;
            public DateTime Started;
            public DateTime ParkedAt;
            /// <summary>The call continues another one under this new id; its next update says so (IsCallIdChanged).</summary>
            public bool IdChanged;
            public Timer RecallTimer;
        }

        private sealed class HistoryEntry
        {
            public DateTime Time;
            public bool Incoming;
            public string Number;
            public string Outcome;
        }
        #endregion

        #region Private Attributes
        private readonly object sync = new object();
        private readonly object outputLock = new object();
        private readonly TextWriter output;
        private readonly List<string> printedLines = new List<string>();
        [ThreadStatic] private static List<string> capturedLines;

        private TcpListener listener;
        private Thread acceptThread;
        private TcpClient addIn;
        private StreamWriter addInWriter;
        private Thread readerThread;
        private volatile bool stopping;

        private bool loggedIn = true;
        private string language = "en";
        private readonly Dictionary<string, bool> featureSwitch = new Dictionary<string, bool>();
        private readonly List<PbxCall> calls = new List<PbxCall>();
        private readonly PbxCall[] parkSlots = new PbxCall[ParkSlotCount];
        private readonly List<HistoryEntry> callHistory = new List<HistoryEntry>();
        private int nextCallId = 1;
        private PresenceStatus ownPresence = new PresenceStatus { Status = "Available" };
        private readonly List<string> dialHistory = new List<string>();
        private readonly List<string> transferHistory = new List<string>();
        #endregion

        /// <param name="output">Where the console lines go (Console.Out for the program, TextWriter.Null in a test).</param>
        public PhoneSystem(TextWriter output)
        {
            this.output = output ?? TextWriter.Null;
            foreach (string name in FeatureNames)
            {
                featureSwitch[name] = true;
            }
        }

        #region Public members
        /// <summary>True while an add-in is connected.</summary>
        public bool IsAddInConnected
        {
            get
            {
                lock (sync)
                {
                    return addInWriter != null;
                }
            }
        }

        /// <summary>The port it listens on (after Start; Start(0) takes a free one).</summary>
        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port for the add-in (one at a time; a new one replaces the old).</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Port = port;
            stopping = false;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "client stand-in accept" };
            acceptThread.Start();
            Print(string.Format(CultureInfo.InvariantCulture, "phone system stand-in: extension {0}, listening on {1}:{2}", Extension, ConnectionSettings.Host, port));
        }

        /// <summary>Closes the add-in's connection and stops listening.</summary>
        public void Stop()
        {
            stopping = true;
            if (listener != null)
            {
                listener.Stop();
            }
            Thread reader;
            lock (sync)
            {
                CloseAddIn();
                reader = readerThread;
            }
            if (acceptThread != null)
            {
                acceptThread.Join(5000);
                acceptThread = null;
            }
            if (reader != null)
            {
                reader.Join(5000);
            }
            listener = null;
        }

        /// <summary>
        /// Runs one typed command (see "help") and returns the lines it printed. Answers that come later from
        /// the add-in (e.g. the caller's Outlook name after "ring") are printed when they arrive; see WaitForOutput.
        /// </summary>
        public string Execute(string commandLine)
        {
            capturedLines = new List<string>();
            try
            {
                lock (sync)
                {
                    RunCommand(commandLine ?? string.Empty);
                }
                return string.Join("\n", capturedLines);
            }
            finally
            {
                capturedLines = null;
            }
        }

        /// <summary>Waits until a printed line contains text (also lines printed before the call); false after the timeout.</summary>
        public bool WaitForOutput(string text, int timeoutMilliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (outputLock)
            {
                while (!printedLines.Any(line => line.Contains(text)))
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(outputLock, left);
                }
                return true;
            }
        }
        #endregion

        #region Typed commands
        private void RunCommand(string commandLine)
        {
            string[] words = commandLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string argument = words.Length > 1 ? words[1] : null;

            switch (words[0].ToLowerInvariant())
            {
                case "help":
                    Print(HelpText);
                    break;
                case "calls":
                    PrintState();
                    break;
                case "ring":
                    Ring(argument);
                    break;
                case "answer":
                    FarEndAnswers(argument);
                    break;
                case "hangup":
                    FarEndHangsUp(argument);
                    break;
                case "recall":
                    RecallCommand(argument);
                    break;
                case "conference":
                    Conference();
                    break;
                case "presence":
                    SetPresence(argument, words.Length > 2 ? string.Join(" ", words, 2, words.Length - 2) : null);
                    break;
                case "feature":
                    SwitchFeature(argument, words.Length > 2 ? words[2] : null);
                    break;
                case "logout":
                    LogOut();
                    break;
                case "login":
                    LogIn();
                    break;
                case "lang":
                    SwitchLanguage(argument);
                    break;
                case "quit":
                    Print("stopping");
                    break;
                default:
                    Print("unknown command '" + words[0] + "'; type help");
                    break;
            }
        }

        private void Ring(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                Print("usage: ring <number>");
            }
            else if (!loggedIn)
            {
                Print("logged out: the PBX delivers no calls to extension " + Extension);
            }
            else if (number == Extension)
            {
                Print("that is the own extension");
            }
            else
            {
                PbxCall call = NewCall(number, true, CallState.IncomingRinging);
                Print(string.Format("call {0} from {1} rings at extension {2}", call.Id, number, Extension));
                if (Send(new ConnectorMessage { Command = ConnectorCommand.GetOutlookContactName, Number = number }))
                {
                    Print("asked Outlook for the name of " + number);
                }
                SendCall(call);
            }
        }

        private void FarEndAnswers(string callId)
        {
            PbxCall call = callId != null ? FindCall(callId) : calls.FirstOrDefault(c => c.State == CallState.OutgoingRinging);
            if (call == null)
            {
                Print(callId != null ? "no call " + callId : "no outgoing call is ringing");
            }
            else if (call.State != CallState.OutgoingRinging)
            {
                Print(string.Format("call {0} is {1}; the far end answers only an outgoing ringing call", call.Id, call.State));
            }
            else
            {
                HoldTalkingCall(call);
                SetState(call, CallState.Talking);
                Print(string.Format("{0} answered call {1}", call.Number, call.Id));
            }
        }

        private void FarEndHangsUp(string callId)
        {
            PbxCall call = callId != null ? FindCall(callId)
                : calls.FirstOrDefault(c => c.State == CallState.Talking) ?? calls.FirstOrDefault();
            if (call == null)
            {
                Print(callId != null ? "no call " + callId : "no call");
            }
            else
            {
                Print(string.Format("{0} hung up call {1}", call.Number, call.Id));
                EndCall(call, EndedOutcome(call));
                List<PbxCall> conference = calls.Where(c => c.State == CallState.Conferenced).ToList();
                if (conference.Count == 1)
                {
                    SetState(conference[0], CallState.Talking);
                    Print(string.Format("call {0} with {1} is a plain call again", conference[0].Id, conference[0].Number));
                }
            }
        }

        private void RecallCommand(string callId)
        {
            PbxCall parked = callId != null ? FindCall(callId) : LongestParked();
            if (parked == null || !IsParked(parked))
            {
                Print(callId != null ? "no parked call " + callId : "no call is parked");
            }
            else
            {
                Recall(parked);
            }
        }

        /// <summary>The talking call and the held call that waited longest join into a conference.</summary>
        private void Conference()
        {
            PbxCall talking = calls.FirstOrDefault(c => c.State == CallState.Talking);
            PbxCall held = calls.FirstOrDefault(c => c.State == CallState.Hold && !IsParked(c));
            if (talking == null || held == null)
            {
                Print("a conference needs a talking call and a held one");
                return;
            }
            SetState(talking, CallState.Conferenced);
            SetState(held, CallState.Conferenced);
            Print(string.Format("calls {0} with {1} and {2} with {3} joined into a conference", talking.Id, talking.Number, held.Id, held.Number));
        }

        private void SetPresence(string status, string message)
        {
            string name = PresenceNames.FirstOrDefault(p => string.Equals(p, status, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                Print("usage: presence <status> [message]; status one of " + string.Join(", ", PresenceNames));
                return;
            }
            ownPresence = new PresenceStatus { Status = name, AbsentMessage = message };
            Print("presence: " + DescribePresence(ownPresence));
            Send(new ConnectorMessage { Command = ConnectorCommand.OwnPresence, Presence = ownPresence });
        }

        private void SwitchFeature(string feature, string onOff)
        {
            if (feature == null)
            {
                foreach (FeatureState state in FeatureTable())
                {
                    Print(string.Format("  {0,-26} {1}{2}", state.Name, state.Supported ? "on" : "off",
                        state.Supported && !state.Enabled ? " (disabled: logged out)" : string.Empty));
                }
                return;
            }
            string name = FeatureNames.FirstOrDefault(f => string.Equals(f, feature, StringComparison.OrdinalIgnoreCase));
            string value = onOff == null ? null : onOff.ToLowerInvariant();
            if (name == null || (value != "on" && value != "off"))
            {
                Print("usage: feature <name> on|off; names: " + string.Join(" ", FeatureNames));
                return;
            }
            featureSwitch[name] = value == "on";
            Print(string.Format("feature {0} {1}", name, value));
            SendFeatures();
        }

        private void LogOut()
        {
            if (!loggedIn)
            {
                Print("already logged out");
                return;
            }
            foreach (PbxCall call in calls.ToList())
            {
                Print(string.Format("call {0} with {1} ends: the extension logs out", call.Id, call.Number));
                EndCall(call, "ended by logout");
            }
            loggedIn = false;
            Print("logged out of the PBX");
            SendFeatures();
            Send(new ConnectorMessage { Command = ConnectorCommand.LoginStatus, LoginStatus = "Log Out" });
        }

        private void LogIn()
        {
            if (loggedIn)
            {
                Print("already logged in");
                return;
            }
            loggedIn = true;
            Print("logged in to the PBX as extension " + Extension);
            SendFeatures();
            Send(new ConnectorMessage { Command = ConnectorCommand.LoginStatus, LoginStatus = "Log In" });
        }

        private void SwitchLanguage(string code)
        {
            string name = Languages.FirstOrDefault(l => string.Equals(l, code, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                Print("usage: lang " + string.Join("|", Languages));
                return;
            }
            language = name;
            Print("language: " + language);
            Send(new ConnectorMessage { Command = ConnectorCommand.Language, Language = language });
        }

        private void PrintState()
        {
            Print(string.Format("extension {0}: {1}, language {2}, presence {3}, add-in {4}", Extension,
                loggedIn ? "logged in" : "logged out", language, DescribePresence(ownPresence),
                addInWriter != null ? "connected" : "not connected"));
            if (calls.Count == 0)
            {
                Print("  no calls");
            }
            foreach (PbxCall call in calls)
            {
                Print(string.Format("  call {0}  {1,-15} {2} {3}{4}{5}", call.Id, call.State, call.Incoming ? "from" : "to",
                    call.Number, call.Recording ? "  (recording to voice mail)" : string.Empty, IsParked(call) ? "  (parked)" : string.Empty));
            }
            for (int slot = 0; slot < ParkSlotCount; slot++)
            {
                if (parkSlots[slot] != null)
                {
                    Print(string.Format("  park slot {0}: call {1} with {2} since {3:HH:mm:ss}", slot + 1, parkSlots[slot].Id, parkSlots[slot].Number, parkSlots[slot].ParkedAt));
                }
            }
        }
        #endregion

        #region The add-in's requests
        private void HandleRequest(ConnectorMessage message)
        {
            Print("<- " + Describe(message));
            switch (message.Command)
            {
                case ConnectorCommand.OutlookContactName:
                    Print(string.IsNullOrEmpty(message.Text)
                        ? "   Outlook has no contact with number " + message.Number
                        : string.Format("   Outlook contact for {0}: {1}", message.Number, message.Text));
                    return;
                case ConnectorCommand.OutlookContactNameList:
                    PrintCallHistory(message.NameMap ?? new Dictionary<string, string>());
                    return;
                case ConnectorCommand.UpdateDialedNumber:
                    AddToHistory(dialHistory, message.Number);
                    Send(new ConnectorMessage { Command = ConnectorCommand.DialedNumbers, Numbers = dialHistory.ToList() });
                    return;
                case ConnectorCommand.UpdateTransferNumber:
                    AddToHistory(transferHistory, message.Number);
                    Send(new ConnectorMessage { Command = ConnectorCommand.TransferNumbers, Numbers = transferHistory.ToList() });
                    return;
                case ConnectorCommand.GetVoiceMessageType:
                    string type = (language == "de" ? "Sprachnachricht " : "Voice message ") + Path.GetFileNameWithoutExtension(message.Text ?? string.Empty);
                    Print("   voice message type: " + type);
                    Send(new ConnectorMessage { Command = ConnectorCommand.VoiceMessageType, RequestId = message.RequestId, Text = type });
                    return;
                case ConnectorCommand.ShowCallHistoryWindow:
                    ShowCallHistory();
                    return;
            }

            if (!loggedIn)
            {
                Print("   refused: logged out of the PBX");
                return;
            }

            switch (message.Command)
            {
                case ConnectorCommand.MakeCall:
                    MakeCall(message.Number);
                    break;
                case ConnectorCommand.AnswerCall:
                    AnswerCall(message.CallId);
                    break;
                case ConnectorCommand.HangUpCall:
                    HangUpCall(message.CallId);
                    break;
                case ConnectorCommand.HoldCall:
                    WithCall(message.CallId, call => call.State == CallState.Talking, "Talking", call =>
                    {
                        SetState(call, CallState.Hold);
                        Print(string.Format("   call {0} on hold", call.Id));
                    });
                    break;
                case ConnectorCommand.RetrieveCall:
                    WithCall(message.CallId, call => call.State == CallState.Hold && !IsParked(call), "Hold", call =>
                    {
                        HoldTalkingCall(call);
                        SetState(call, CallState.Talking);
                        Print(string.Format("   call {0} retrieved", call.Id));
                    });
                    break;
                case ConnectorCommand.ParkCall:
                    WithCall(message.CallId, IsConnected, "Talking or Hold", ParkCall);
                    break;
                case ConnectorCommand.ParkRetrieve:
                    ParkRetrieve();
                    break;
                case ConnectorCommand.RedirectCall:
                    WithCall(message.CallId, IsRingingIn, "IncomingRinging or Recall", call =>
                    {
                        Print(string.Format("   call {0} from {1} redirected to {2}", call.Id, call.Number, RedirectDestination));
                        EndCall(call, "redirected to " + RedirectDestination);
                    });
                    break;
                case ConnectorCommand.RecordToVM:
                    WithCall(message.CallId, call => call.State == CallState.Talking || (call.State == CallState.Hold && call.Recording), "Talking", call =>
                    {
                        call.Recording = !call.Recording;
                        Print(string.Format("   call {0}: recording to voice mail {1}", call.Id, call.Recording ? "started" : "stopped"));
                        SendCall(call);
                    });
                    break;
                case ConnectorCommand.TransferToVM:
                    WithCall(message.CallId, call => call.State != CallState.OutgoingRinging && !IsParked(call), "ringing in, Talking or Hold", call =>
                    {
                        Print(string.Format("   call {0} with {1} transferred to the voice mail of {2}", call.Id, call.Number, Extension));
                        EndCall(call, "transferred to voice mail");
                    });
                    break;
                case ConnectorCommand.TransferCall:
                    if (string.IsNullOrEmpty(message.Number))
                    {
                        Print("   refused: no number to transfer to");
                        break;
                    }
                    WithCall(message.CallId, IsConnected, "Talking or Hold", call =>
                    {
                        Print(string.Format("   call {0} with {1} transferred to {2}", call.Id, call.Number, message.Number));
                        EndCall(call, "transferred to " + message.Number);
                    });
                    break;
                case ConnectorCommand.WriteMemo:
                    WithCall(message.CallId, call => true, null, call =>
                        Print(string.Format("   memo window opened for call {0} with {1}", call.Id, call.Number)));
                    break;
                case ConnectorCommand.SetPresenceStatus:
                    SetPresence(message.Presence != null ? message.Presence.Status : null, message.Presence != null ? message.Presence.AbsentMessage : null);
                    break;
                case ConnectorCommand.CallUma:
                    Print(string.Format("   unified messaging plays {0} on extension {1}", message.Text, Extension));
                    break;
                default:
                    Print("   unknown request");
                    break;
            }
        }

        private void MakeCall(string number)
        {
            number = (number ?? string.Empty).Trim();
            if (number.Length == 0)
            {
                Print("   refused: no number");
            }
            else if (number == Extension)
            {
                Print("   refused: that is the own extension");
            }
            else
            {
                HoldTalkingCall(null);
                PbxCall call = NewCall(number, false, CallState.OutgoingRinging);
                Print(string.Format("   call {0} to {1} rings (the far end answers with: answer {0})", call.Id, number));
                SendCall(call);
            }
        }

        private void AnswerCall(string callId)
        {
            PbxCall call = string.IsNullOrEmpty(callId) ? calls.FirstOrDefault(IsRingingIn) : FindCall(callId);
            if (call == null || !IsRingingIn(call))
            {
                Print(string.IsNullOrEmpty(callId) ? "   refused: no call is ringing" : "   refused: call " + callId + " is not ringing in");
                return;
            }
            HoldTalkingCall(call);
            SetState(call, CallState.Talking);
            Print(string.Format("   call {0} from {1} answered", call.Id, call.Number));
        }

        private void HangUpCall(string callId)
        {
            PbxCall call = string.IsNullOrEmpty(callId)
                ? calls.FirstOrDefault(c => c.State == CallState.Talking || c.State == CallState.Conferenced)
                    ?? calls.FirstOrDefault(c => c.State == CallState.OutgoingRinging || IsRingingIn(c))
                    ?? calls.FirstOrDefault()
                : FindCall(callId);
            if (call == null)
            {
                Print(string.IsNullOrEmpty(callId) ? "   refused: no call" : "   refused: no call " + callId);
                return;
            }
            List<PbxCall> ended = call.State == CallState.Conferenced ? calls.Where(c => c.State == CallState.Conferenced).ToList() : new List<PbxCall> { call };
            foreach (PbxCall endedCall in ended)
            {
                Print(string.Format("   call {0} with {1} hung up", endedCall.Id, endedCall.Number));
                EndCall(endedCall, endedCall.Incoming && !endedCall.Answered ? "rejected" : EndedOutcome(endedCall));
            }
        }

        private void ParkCall(PbxCall call)
        {
            int slot = Array.IndexOf(parkSlots, null);
            if (slot < 0)
            {
                Print("   refused: every park slot is taken");
                return;
            }
            call.ParkedAt = DateTime.Now;
            call.Recording = false;
            parkSlots[slot] = call;
            call.RecallTimer = new Timer(state => { lock (sync) { if (IsParked(call)) Recall(call); } }, null, ParkRecallSeconds * 1000, Timeout.Infinite);
            Print(string.Format("   call {0} with {1} parked in slot {2}; it rings back in {3} s", call.Id, call.Number, slot + 1, ParkRecallSeconds));
            SetState(call, CallState.Hold);
        }

        private void ParkRetrieve()
        {
            PbxCall parked = LongestParked();
            if (parked == null)
            {
                Print("   refused: no call is parked");
                return;
            }
            HoldTalkingCall(null);
            PbxCall call = ContinueCall(parked, CallState.Talking);
            Print(string.Format("   call {0} with {1} taken from park slot {2}: continues as call {3} Talking", parked.Id, call.Number, Array.IndexOf(parkSlots, parked) + 1, call.Id));
            SendCall(call);
            RemoveCall(parked);
        }

        /// <summary>A call left in its park slot rings back at the extension under a new id.</summary>
        private void Recall(PbxCall parked)
        {
            PbxCall call = ContinueCall(parked, CallState.Recall);
            Print(string.Format("call {0} with {1} was left in park slot {2}: rings back as call {3} (Recall)", parked.Id, call.Number, Array.IndexOf(parkSlots, parked) + 1, call.Id));
            SendCall(call);
            RemoveCall(parked);
        }

        private void ShowCallHistory()
        {
            Print("   call history window:");
            if (callHistory.Count == 0)
            {
                Print("     (empty)");
                return;
            }
            PrintCallHistory(null);
            if (Send(new ConnectorMessage { Command = ConnectorCommand.GetOutlookContactNameList, Numbers = callHistory.Select(h => h.Number).Distinct().ToList() }))
            {
                Print("   asked Outlook for the names of the call history's numbers");
            }
        }

        private void PrintCallHistory(Dictionary<string, string> names)
        {
            if (names != null)
            {
                Print("   call history with Outlook names:");
            }
            foreach (HistoryEntry entry in callHistory)
            {
                string name;
                string who = names != null && names.TryGetValue(entry.Number, out name) && !string.IsNullOrEmpty(name)
                    ? string.Format("{0} ({1})", entry.Number, name) : entry.Number;
                Print(string.Format("     {0:yyyy-MM-dd HH:mm:ss}  {1} {2}: {3}", entry.Time, entry.Incoming ? "from" : "to  ", who, entry.Outcome));
            }
        }
        #endregion

        #region PBX state
        private PbxCall NewCall(string number, bool incoming, string state)
        {
            PbxCall call = new PbxCall
            {
                Id = (nextCallId++).ToString(CultureInfo.InvariantCulture),
                Number = number,
                Incoming = incoming,
                State = state,
                Started = DateTime.Now
            };
            calls.Add(call);
            return call;
        }

        private PbxCall FindCall(string callId)
        {
            return calls.FirstOrDefault(c => c.Id == callId);
        }

        private bool IsConnected(PbxCall call)
        {
            return (call.State == CallState.Talking || call.State == CallState.Hold) && !IsParked(call);
        }

        private static bool IsRingingIn(PbxCall call)
        {
            return call.State == CallState.IncomingRinging || call.State == CallState.Recall;
        }

        private bool IsParked(PbxCall call)
        {
            return Array.IndexOf(parkSlots, call) >= 0;
        }

        /// <summary>The call that has waited longest in a park slot, or null.</summary>
        private PbxCall LongestParked()
        {
            return parkSlots.Where(p => p != null).OrderBy(p => p.ParkedAt).FirstOrDefault();
        }

        /// <summary>The same conversation under a new id (picked up from a park slot, or ringing back).</summary>
        private PbxCall ContinueCall(PbxCall previous, string state)
        {
            PbxCall call = NewCall(previous.Number, previous.Incoming, state);
            call.Answered = previous.Answered;
            call.Started = previous.Started;
            call.IdChanged = true;
            return call;
        }

        /// <summary>Runs the action on the call with the id when its state fits, else prints why not.</summary>
        private void WithCall(string callId, Func<PbxCall, bool> fits, string needed, Action<PbxCall> action)
        {
            PbxCall call = FindCall(callId);
            if (call == null)
            {
                Print("   refused: no call " + callId);
            }
            else if (!fits(call))
            {
                Print(string.Format("   refused: call {0} is {1}, not {2}", call.Id, call.State, needed));
            }
            else
            {
                action(call);
            }
        }

        /// <summary>One call talks at a time: the talking call (other than except) goes on hold.</summary>
        private void HoldTalkingCall(PbxCall except)
        {
            foreach (PbxCall call in calls.Where(c => c != except && (c.State == CallState.Talking || c.State == CallState.Conferenced)).ToList())
            {
                SetState(call, CallState.Hold);
                Print(string.Format("   call {0} with {1} put on hold", call.Id, call.Number));
            }
        }

        private void SetState(PbxCall call, string state)
        {
            call.State = state;
            if (state == CallState.Talking)
            {
                call.Answered = true;
            }
            SendCall(call);
        }

        private static string EndedOutcome(PbxCall call)
        {
            if (call.Answered)
            {
                return "answered";
            }
            return call.Incoming ? "missed" : "not answered";
        }

        /// <summary>The call ends: it goes into the call history and the add-in gets it as Idle.</summary>
        private void EndCall(PbxCall call, string outcome)
        {
            callHistory.Insert(0, new HistoryEntry { Time = call.Started, Incoming = call.Incoming, Number = call.Number, Outcome = outcome });
            RemoveCall(call);
        }

        /// <summary>The call leaves the extension (ended, or continued under a new id); it leaves its park slot: the add-in gets it as Idle.</summary>
        private void RemoveCall(PbxCall call)
        {
            int slot = Array.IndexOf(parkSlots, call);
            if (slot >= 0)
            {
                parkSlots[slot] = null;
                call.RecallTimer.Dispose();
            }
            calls.Remove(call);
            call.State = CallState.Idle;
            call.Recording = false;
            SendCall(call);
        }

        /// <summary>The histories are kept oldest first (the add-in's boxes list them newest first); the oldest go past the length.</summary>
        private static void AddToHistory(List<string> history, string number)
        {
            number = (number ?? string.Empty).Trim();
            if (number.Length > 0)
            {
                history.Remove(number);
                history.Add(number);
                if (history.Count > NumberHistoryLength)
                {
                    history.RemoveRange(0, history.Count - NumberHistoryLength);
                }
            }
        }

        /// <summary>Supported: switched on; Enabled: supported and, for the features that need the PBX, logged in.</summary>
        private List<FeatureState> FeatureTable()
        {
            return FeatureNames.Select(name => new FeatureState
            {
                Name = name,
                Supported = featureSwitch[name],
                Enabled = featureSwitch[name] && (loggedIn || !NeedsLogin(name))
            }).ToList();
        }

        private static bool NeedsLogin(string featureName)
        {
            return featureName.StartsWith("Call.", StringComparison.Ordinal)
                || featureName.StartsWith("Presence.", StringComparison.Ordinal)
                || featureName == "NS1000.PlayBackWithPhone";
        }

        /// <summary>
        /// The call as the add-in sees it, with the buttons its state allows; a parked call can only be hung up
        /// (or given a memo) from its window. The first update of a call that continues another says so.
        /// </summary>
        private CallControlInfo ToCallControlInfo(PbxCall call)
        {
            CallControlInfo info = new CallControlInfo { CallId = call.Id, CallerNumber = call.Number, CallStatus = call.State, IsCallIdChanged = call.IdChanged };
            Action<CallControlButtonType, bool, bool> set = (button, visible, enabled) =>
                info.CallControlButton[button] = new CallControlButtonState { Visible = visible, Enabled = visible && enabled };

            bool ringingIn = IsRingingIn(call);
            bool talking = call.State == CallState.Talking;
            bool hold = call.State == CallState.Hold;
            bool active = call.State != CallState.Idle;
            bool onPhone = active && !IsParked(call);

            set(CallControlButtonType.Status, active, active);
            set(CallControlButtonType.Answer, onPhone, ringingIn);
            set(CallControlButtonType.HangUp, active, active);
            set(CallControlButtonType.Redirect_Direct, onPhone, ringingIn);
            set(CallControlButtonType.Memo, active, active);
            set(CallControlButtonType.Hold, onPhone && !hold, talking);
            set(CallControlButtonType.Retrieve, onPhone && hold, hold);
            set(CallControlButtonType.Park, onPhone, talking || hold);
            set(CallControlButtonType.IN_TRANSFER, onPhone, talking || hold);
            set(CallControlButtonType.TransferToVM, onPhone, ringingIn || talking || hold);
            set(CallControlButtonType.RecordToVM, onPhone && !call.Recording, talking);
            set(CallControlButtonType.StopRecordToVM, onPhone && call.Recording, talking || hold);
            return info;
        }
        #endregion

        #region Connection
        private void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    if (!stopping)
                    {
                        Print("accepting the add-in failed: " + ex.Message);
                    }
                    return;
                }

                StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                Thread reader = new Thread(() => ReadLoop(client)) { IsBackground = true, Name = "client stand-in reader" };
                lock (sync)
                {
                    if (addIn != null)
                    {
                        Print("a new add-in connection replaces the old one");
                        CloseAddIn();
                    }
                    addIn = client;
                    addInWriter = writer;
                    readerThread = reader;
                    Print("add-in connected; sending login, features, language, presence, histories and calls");
                    SendState();
                }
                reader.Start();
            }
        }

        private void ReadLoop(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    ConnectorMessage message;
                    try
                    {
                        message = ConnectorMessageSerializer.Deserialize(line);
                    }
                    catch (Exception ex)
                    {
                        Print("unreadable message from the add-in (" + ex.Message + "): " + line);
                        continue;
                    }
                    lock (sync)
                    {
                        HandleRequest(message);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!stopping)
                {
                    Print("connection to the add-in broke: " + ex.Message);
                }
            }

            lock (sync)
            {
                if (addIn == client)
                {
                    CloseAddIn();
                    if (!stopping)
                    {
                        Print("add-in disconnected");
                    }
                }
            }
        }

        /// <summary>Everything the add-in needs to know, sent when it connects; the login status comes last.</summary>
        private void SendState()
        {
            Send(new ConnectorMessage { Command = ConnectorCommand.Language, Language = language });
            SendFeatures();
            Send(new ConnectorMessage { Command = ConnectorCommand.WebMCUrl, Text = WebMCUrl });
            Send(new ConnectorMessage { Command = ConnectorCommand.DialedNumbers, Numbers = dialHistory.ToList() });
            Send(new ConnectorMessage { Command = ConnectorCommand.TransferNumbers, Numbers = transferHistory.ToList() });
            Send(new ConnectorMessage
            {
                Command = ConnectorCommand.PresenceList,
                PresenceList = PresenceNames.Select(name => new PresenceStatus { Status = name }).ToList()
            });
            Send(new ConnectorMessage { Command = ConnectorCommand.OwnPresence, Presence = ownPresence });
            Send(new ConnectorMessage { Command = ConnectorCommand.Calls, Calls = calls.Select(ToCallControlInfo).ToList() });
            Send(new ConnectorMessage { Command = ConnectorCommand.LoginStatus, LoginStatus = loggedIn ? "Log In" : "Log Out" });
        }

        private void SendFeatures()
        {
            Send(new ConnectorMessage { Command = ConnectorCommand.Features, Features = FeatureTable() });
        }

        private void SendCall(PbxCall call)
        {
            Send(new ConnectorMessage { Command = ConnectorCommand.CallUpdate, Call = ToCallControlInfo(call) });
            call.IdChanged = false;
        }

        /// <summary>Sends to the add-in (called under sync); false when none is connected.</summary>
        private bool Send(ConnectorMessage message)
        {
            if (addInWriter == null)
            {
                return false;
            }
            try
            {
                addInWriter.WriteLine(ConnectorMessageSerializer.Serialize(message));
                return true;
            }
            catch (Exception ex)
            {
                Print("sending to the add-in failed: " + ex.Message);
                CloseAddIn();
                return false;
            }
        }

        private void CloseAddIn()
        {
            if (addIn != null)
            {
                try
                {
                    addIn.Client.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // Already closed by the other side.
                }
                addIn.Close();
            }
            addIn = null;
            addInWriter = null;
        }
        #endregion

        #region Output
        private void Print(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                lock (outputLock)
                {
                    printedLines.Add(line);
                    Monitor.PulseAll(outputLock);
                }
                if (capturedLines != null)
                {
                    capturedLines.Add(line);
                }
                output.WriteLine(line);
            }
        }

        private static string DescribePresence(PresenceStatus presence)
        {
            return string.IsNullOrEmpty(presence.AbsentMessage) ? presence.Status : presence.Status + " \"" + presence.AbsentMessage + "\"";
        }

        private static string Describe(ConnectorMessage message)
        {
            StringBuilder text = new StringBuilder(message.Command ?? "(no command)");
            if (message.CallId != null)
            {
                text.Append(" call=").Append(message.CallId.Length > 0 ? message.CallId : "(current)");
            }
            if (message.Number != null)
            {
                text.Append(" number=").Append(message.Number);
            }
            if (message.Text != null)
            {
                text.Append(" text=").Append(message.Text);
            }
            if (message.Presence != null)
            {
                text.Append(" presence=").Append(DescribePresence(message.Presence));
            }
            if (message.NameMap != null)
            {
                text.Append(" names=").Append(string.Join(", ", message.NameMap.Select(entry => entry.Key + ":" + entry.Value)));
            }
            return text.ToString();
        }
        #endregion
    }
}
