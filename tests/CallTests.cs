using System.Linq;
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// Calls through the toolbars, with the client stand-in playing the PBX and the far end.
    /// </summary>
    public class CallTests
    {
        /// <summary>A call from 0301234 rings and is answered from its contact window's toolbar.</summary>
        private static void AnswerIncomingCall(Client client, Host host)
        {
            Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
            client.Execute("ring 0301234");
            // Answer must be both visible and enabled before the click, so the click hits a
            // control that is live for this call.
            Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_Answer", "visible=true enabled=true")));
            host.Execute("click CA_ins_Answer");
        }

        [Fact]
        public void IncomingCallPopsTheContactAndIsAnsweredAndHungUpFromTheToolbars()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                // The contact exists before the ring, so 0301234 can be matched to it and its
                // contact window opened.
                host.Execute("contact \"Erika Mustermann\" 0301234");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));

                client.Execute("ring 0301234");
                // The window listing is matched as text: the contact's inspector caption followed
                // by active, meaning the popped-up window has focus.
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("inspector \"Erika Mustermann - Contact\" active")));
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Incoming Call\"")));

                host.Execute("click CA_ins_Answer");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Connected\"")));
                Assert.Contains("Talking", client.Execute("calls"));

                // Window 1 is the main window, whose CA_exp_ controls act on the same call as the
                // contact window's CA_ins_ controls.
                host.Execute("activate 1");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_HangUp", "visible=true enabled=true")));
                host.Execute("click CA_exp_HangUp");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_HangUp", "enabled=false")));
                Assert.DoesNotContain("Talking", client.Execute("calls"));
            }
        }

        [Fact]
        public void DialBoxCallsTheNumberAndListsTheDialHistoryNewestFirst()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallComboBox", "visible=true enabled=true")));
                host.Execute("type CA_exp_CallComboBox 111");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("OutgoingRinging to 111")));
                // The ringing call opens its contact window; the dial box is in the main window.
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("inspector")));
                // The ringing call's contact window took focus, so focus goes back to window 1
                // before the dial box history is read.
                host.Execute("activate 1");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallComboBox", "items=[\"111\"]")));

                host.Execute("type CA_exp_CallComboBox 222");
                // Window 3 appearing shows the second call has been placed. Window 2 belongs to
                // the first call.
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("window 3")));
                host.Execute("activate 1");
                // The history lists the newest number first, so 222 comes before 111.
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallComboBox", "items=[\"222\",\"111\"]")));
            }
        }

        /// <summary>The talking call is parked from its contact window, which stays on it.</summary>
        private static void ParkTalkingCall(Client client, Host host)
        {
            Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_ParkCall", "visible=true enabled=true")));
            host.Execute("click CA_ins_ParkCall");
            Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"On Hold\"")));
            Assert.Contains("(parked)", client.Execute("calls"));
        }

        /// <summary>
        /// The parked call is picked up from the main window; it continues under a new id, and its contact window
        /// follows it.
        /// </summary>
        private static void PickUpParkedCall(Host host, int window)
        {
            host.Execute("activate 1");
            // Retrieve is clicked in the main window. Focus then moves to the given contact
            // window, whose status must return to Connected. Callers pass 2 or 3, depending on how
            // many call windows are already open.
            host.Execute("click CA_exp_ParkRetrieve");
            host.Execute("activate " + window);
            Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Connected\"")));
        }

        [Fact]
        public void HeldCallIsRetrievedAndParkedCallIsPickedUpAgain()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                AnswerIncomingCall(client, host);
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_HoldCall", "caption=\"Hold\" visible=true enabled=true")));

                host.Execute("click CA_ins_HoldCall");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_HoldCall", "caption=\"Retrieve\"")));
                Assert.Contains("Hold", client.Execute("calls"));
                host.Execute("click CA_ins_HoldCall");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("Talking")));

                ParkTalkingCall(client, host);
                PickUpParkedCall(host, 2);
                // The picked-up call is listed as call 2, its new id, and the contact window's
                // Hold then acts on that id.
                Assert.Contains("call 2  Talking", client.Execute("calls"));
                host.Execute("click CA_ins_HoldCall");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("call 2  Hold")));
            }
        }

        [Fact]
        public void ContactWindowOfAnEndedCallDoesNotTakeOverACallPickedUpFromPark()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                AnswerIncomingCall(client, host);
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Connected\"")));
                // The far end hangs up the first call, but its window 2 stays open. The second
                // call then gets window 3, which is why the pickup activates 3.
                client.Execute("hangup");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("no calls")));

                client.Execute("ring 0305678");
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("window 3") && host.Shows("CA_ins_Answer", "visible=true enabled=true")));
                host.Execute("click CA_ins_Answer");
                ParkTalkingCall(client, host);
                PickUpParkedCall(host, 3);

                // The first call's window keeps no controls for the picked-up call.
                host.Execute("activate 2");
                // A hidden HangUpCall in window 2 shows that the old window did not attach to the
                // picked-up call.
                Assert.True(host.Shows("CA_ins_HangUpCall", "visible=false"));
            }
        }

        [Fact]
        public void ParkedCallLeftInItsSlotRingsBackAsRecallAndIsAnswered()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                AnswerIncomingCall(client, host);
                ParkTalkingCall(client, host);

                client.Execute("recall");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Recall\"")));
                Assert.DoesNotContain("window 3", host.Execute("windows"));
                host.Execute("click CA_ins_Answer");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("call 2  Talking")));
            }
        }

        [Fact]
        public void TalkingAndHeldCallsJoinIntoAConferenceThatAHangUpEnds()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                AnswerIncomingCall(client, host);
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_HoldCall", "visible=true enabled=true")));
                host.Execute("click CA_ins_HoldCall");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"On Hold\"")));
                host.Execute("activate 1");
                host.Execute("type CA_exp_CallComboBox 0305678");
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("window 3")));
                client.Execute("answer");

                // conference joins the held call and the talking call, after which the first
                // call's window shows Connected.
                client.Execute("conference");
                host.Execute("activate 2");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_CallStatus", "caption=\"Connected\"")));
                // In the conference, Hold stays on the bar but is disabled.
                Assert.True(host.Shows("CA_ins_HoldCall", "visible=true enabled=false"));
                host.Execute("click CA_ins_HangUpCall");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("no calls")));
            }
        }

        [Fact]
        public void PresenceIsChosenFromTheMenuAndFollowsTheClient()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                // The presence item's caption shows the current state, Available at start.
                // Clicking it opens a menu of states, which is read back with the menu command.
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Available\" visible=true enabled=true")));
                host.Execute("click CA_exp_PresenceSettingsItem");
                Assert.Contains("menuitem \"Busy\"", host.Execute("menu"));
                host.Execute("menuclick Busy");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Busy\"")));
                Assert.Contains("Busy", client.Execute("calls"));

                client.Execute("presence Away");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Away\"")));
            }
        }

        [Fact]
        public void CallIsRecordedAndTransferredFromTheContactWindow()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                AnswerIncomingCall(client, host);
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_RecordToVM", "visible=true enabled=true")));

                host.Execute("click CA_ins_RecordToVM");
                // Recording flips the RecordToVM caption to Stop Recording.
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_RecordToVM", "caption=\"Stop Recording\"")));

                host.Execute("type CA_ins_TransferCallComboBox 202");
                Assert.True(UiThread.WaitFor(() => !client.Execute("calls").Contains("0301234")));
            }
        }

        [Fact]
        public void ContactMenuOfTheSelectedContactCallsItsNumber()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                ContactTests.OpenTheContactMenuOfASelectedContact(client, host);
                string menu = host.Execute("menu");
                // The first menu line that mentions 0301234 is taken, and the text between its
                // first pair of double quotes is used. For a line such as menuitem "Call Business:
                // 0301234", that gives Call Business: 0301234.
                string call = menu.Split('\n').First(line => line.Contains("0301234")).Split('"')[1];
                // The caption is quoted again because it contains spaces.
                host.Execute("menuclick \"" + call + "\"");
                Assert.True(UiThread.WaitFor(() => client.Execute("calls").Contains("OutgoingRinging")));
            }
        }

        [Fact]
        public void CallHistoryWindowGetsTheOutlookNamesOfItsNumbers()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                host.Execute("contact \"Erika Mustermann\" 0301234");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
                client.Execute("ring 0301234");
                Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("inspector \"Erika Mustermann - Contact\"")));
                // The far end hangs up while the call is only ringing, so the history shows it as
                // missed.
                client.Execute("hangup");

                host.Execute("activate 1");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallHistory", "visible=true enabled=true")));
                host.Execute("click CA_exp_CallHistory");
                Assert.True(UiThread.WaitFor(() => client.PhoneSystem.WaitForOutput("0301234 (Erika Mustermann): missed", 0)));
            }
        }
    }
}
