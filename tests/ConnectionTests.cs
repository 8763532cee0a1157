using System.IO;
using Lorvolin.CA.OutlookIntegration2003;
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The add-in connected to the phone system's client stand-in: login, feature availability and language.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void ItemsFollowTheFeatureTableAndTheLogin()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallHistory", "visible=true enabled=true")));
                Assert.True(host.Shows("CA_exp_CallComboBox", "visible=true enabled=true"));

                client.Execute("logout");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallHistory", "visible=true enabled=false")));
                Assert.True(host.Shows("CA_exp_CallComboBox", "enabled=false"));
                // LoginStatus is read through UiThread.Run. The host's add-in is cast to ThisAddIn
                // to reach its controller.
                Assert.Equal("Log Out", UiThread.Run(() => ((ThisAddIn)host.AddIn).Controller.AccountManager.LoginStatus));

                client.Execute("login");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallHistory", "visible=true enabled=true")));

                // Turning the Call.CallHistory feature off hides the item, where a logout only
                // disabled it.
                client.Execute("feature Call.CallHistory off");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_CallHistory", "visible=false")));
            }
        }

        [Fact]
        public void LanguageSwitchRecaptionsTheToolbar()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_Answer", "caption=\"Answer\" visible=true")));
                // The whole English bars dump is kept, so switching back to en can be checked for
                // an exact match.
                string english = host.Execute("bars");

                client.Execute("lang de");
                Assert.True(UiThread.WaitFor(() => !host.Execute("bars").Contains("caption=\"Answer\"")));
                string german = host.Execute("bars");
                // The German captions are checked only by the absence of the English ones, the bar
                // title included.
                Assert.DoesNotContain("caption=\"Call History\"", german);
                Assert.DoesNotContain("caption=\"Lorvolin PBX\"", german);

                client.Execute("lang en");
                Assert.True(UiThread.WaitFor(() => host.Execute("bars") == english));
            }
        }

        [Fact]
        public void ClientStartedAfterTheHostIsConnectedAndItsLossMakesItemsUnavailable()
        {
            using (Host host = new Host())
            {
                Assert.True(host.Shows("CA_exp_Answer", "visible=false"));
                using (Client client = new Client())
                {
                    Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_Answer", "visible=true enabled=true")));
                }
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_Answer", "visible=false")));
            }
        }

        [Fact]
        public void CallerNumberIsAnsweredWithTheOutlookContactName()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                host.Execute("contact \"Erika Mustermann\" \"+49 30 1234\" erika@example.com");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
                client.Execute("ring 49301234");
                Assert.True(UiThread.WaitFor(() => client.PhoneSystem.WaitForOutput("Outlook contact for 49301234: Erika Mustermann", 0)));
            }
        }

        [Fact]
        public void VoiceMailWindowOffersPlaybackAndHidesViewFax()
        {
            string wav = Path.Combine(Path.GetTempPath(), "lorvolin-test-message.wav");
            // The attachment only has to exist as a file; its content is the four characters RIFF.
            File.WriteAllText(wav, "RIFF");
            using (Client client = new Client())
            using (Host host = new Host())
            {
                // The X-Mailer and Caller-ID headers go with a voice message, which gets the
                // Unified Messaging bar with playback shown and ViewFax hidden.
                host.Execute("mail vm@pbx \"Voice mail\" X-Mailer:NS1000 Caller-ID:0301234 attach:" + wav);
                host.Execute("folder inbox");
                host.Execute("open 1");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_ins_PlayBackWithPhone", "visible=true enabled=true")));
                Assert.True(host.Shows("CA_ins_ViewFax", "visible=false"));
                Assert.Contains("bar \"Unified Messaging\"", host.Execute("bars"));

                host.Execute("click CA_ins_PlayBackWithPhone");
                Assert.True(UiThread.WaitFor(() => client.PhoneSystem.WaitForOutput("plays lorvolin-test-message.wav", 0)));
            }
        }
    }
}
