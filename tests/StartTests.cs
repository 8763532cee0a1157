/*
 * Runs the host with the add-in loaded to check several things: the main toolbar's controls and
 * captions, removal of that toolbar on shutdown, the warning for too many contacts at start, a
 * separate toolbar for each main window, and that a closed window's toolbar ignores later call,
 * login and presence events. Most tests start a phone system client only after the host and wait
 * for "add-in connected" before acting.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The host loads the add-in and starts ThisAddIn as Outlook would (with no phone system client running unless
    /// a test starts one); main windows opened later.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Runs before the first test of this class, so UseTestPort is called before any Client is
        /// created here.
        /// </summary>
        static StartTests()
        {
            Client.UseTestPort();
        }

        [Fact]
        public void StartBuildsTheMainToolbarAndShutdownRemovesIt()
        {
            using (Host host = new Host())
            {
                Assert.Contains("add-in loaded", host.StartOutput);

                string bars = host.Execute("bars");
                Assert.Contains("bar \"Lorvolin PBX\" caption=\"Lorvolin PBX\" visible=true", bars);
                // Keeps the lines after the "Lorvolin PBX" bar header that start with two spaces
                // and stops at the first unindented line; each kept line's tag is the text between
                // its first pair of quotes, e.g. `  tag="CA_exp_Answer" ...` gives CA_exp_Answer.
                string[] controls = bars.Substring(bars.IndexOf("bar \"Lorvolin PBX\""))
                    .Split('\n').Skip(1).TakeWhile(line => line.StartsWith("  ")).ToArray();
                // Assert.Equal compares the arrays element by element, so the toolbar must list
                // its controls in exactly this order.
                Assert.Equal(new[] { "CA_exp_CallComboBox", "CA_exp_Answer", "CA_exp_HangUp", "CA_exp_CallHistory",
                    "CA_exp_ParkRetrieve", "CA_exp_CallStatus", "CA_exp_Contact", "CA_exp_PresenceSettingsItem", "CA_exp_Presence" },
                    controls.Select(line => line.Split('"')[1]).ToArray());
                // Captions come from the language tables; without the client every feature is unavailable.
                Assert.Contains("tag=\"CA_exp_Answer\" caption=\"Answer\" visible=false", bars);
                Assert.Contains("tag=\"CA_exp_CallHistory\" caption=\"Call History\" visible=false", bars);

                // StopAddIn leaves the windows open, so the bars can still be listed afterwards;
                // Dispose then skips the quit command.
                host.StopAddIn();
                Assert.DoesNotContain("Lorvolin PBX", host.Execute("bars"));
            }
        }

        [Fact]
        public void MoreThan5000ContactsAtStartShowTheRetrievingBoxThenTheWarning()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Writes 5001 commands, one more than the 5000 limit, e.g. `contact "Contact 1"
                // 03001`; the host runs them before the add-in loads.
                File.WriteAllLines(file, Enumerable.Range(1, 5001).Select(i => "contact \"Contact " + i + "\" 0300" + i));
                using (Host host = new Host(file))
                {
                    Assert.Contains("Retrieving Outlook contacts", host.StartOutput);
                    // The warning appears after the retrieving box, so the windows are polled
                    // until it shows.
                    Assert.True(UiThread.WaitFor(() => host.Execute("windows").Contains("The limit of 5000 Outlook contacts was reached")));
                    host.Execute("press OK");
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file never outlives the
                // test.
                File.Delete(file);
            }
        }

        [Fact]
        public void ASecondMainWindowGetsItsOwnToolbarAndOneOpenedAfterItClosedFollowsThePresence()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
                // Opens a second main window, which must get its own toolbar showing the client's
                // presence.
                Assert.Contains("window 2 explorer \"Contacts - Microsoft Outlook\"", host.Execute("explorer contacts"));
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Available\" visible=true")));

                host.Execute("close");
                // Closing window 2 makes window 1 active again.
                Assert.StartsWith("window 1 explorer \"Inbox - Microsoft Outlook\" active\n", host.Execute("windows"));
                host.Execute("explorer");
                client.Execute("presence Away");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Away\"")));
            }
        }

        [Fact]
        public void AClosedMainWindowsToolbarNoLongerHandlesCallUpdatesAndLogin()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
                host.Execute("explorer contacts");
                host.Execute("close");

                // Captures error output while the closed window's toolbar receives events; the
                // finally block restores it for later tests.
                TextWriter standardError = Console.Error;
                StringWriter errors = new StringWriter();
                Console.SetError(errors);
                try
                {
                    client.Execute("ring 0301234");
                    client.Execute("logout");
                    client.Execute("login");
                    // The presence comes after the login, so its caption tells that the login was handled.
                    client.Execute("presence Away");
                    // Shows reads the active window's bar, so window 1 is activated first.
                    host.Execute("activate 1");
                    Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_PresenceSettingsItem", "caption=\"Away\"")));
                }
                finally
                {
                    Console.SetError(standardError);
                }
                // A null reference message in the captured errors would mean the closed window's
                // toolbar still handled an event.
                Assert.DoesNotContain("Object reference", errors.ToString());
            }
        }
    }
}
