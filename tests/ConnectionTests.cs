using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The add-in connected to the phone system's client stand-in: login, feature availability and language.
    /// </summary>
    public class ConnectionTests
    {
        private static bool Shows(Host host, string tag, string state)
        {
            string bars = host.Execute("bars");
            int at = bars.IndexOf("tag=\"" + tag + "\"");
            return at >= 0 && bars.Substring(at, bars.IndexOf('\n', at) - at).Contains(state);
        }

        [Fact]
        public void ItemsFollowTheFeatureTableAndTheLogin()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(UiThread.WaitFor(() => Shows(host, "CA_exp_CallHistory", "visible=true enabled=true")));
                Assert.True(Shows(host, "CA_exp_CallComboBox", "visible=true enabled=true"));

                client.Execute("logout");
                Assert.True(UiThread.WaitFor(() => Shows(host, "CA_exp_CallHistory", "visible=true enabled=false")));
                Assert.True(Shows(host, "CA_exp_CallComboBox", "enabled=false"));

                client.Execute("login");
                Assert.True(UiThread.WaitFor(() => Shows(host, "CA_exp_CallHistory", "visible=true enabled=true")));

                client.Execute("feature Call.CallHistory off");
                Assert.True(UiThread.WaitFor(() => Shows(host, "CA_exp_CallHistory", "visible=false")));
            }
        }

        [Fact]
        public void LanguageSwitchRecaptionsTheToolbar()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                Assert.True(UiThread.WaitFor(() => Shows(host, "CA_exp_Answer", "caption=\"Answer\" visible=true")));
                string english = host.Execute("bars");

                client.Execute("lang de");
                Assert.True(UiThread.WaitFor(() => !host.Execute("bars").Contains("caption=\"Answer\"")));
                string german = host.Execute("bars");
                Assert.DoesNotContain("caption=\"Call History\"", german);
                Assert.DoesNotContain("caption=\"Lorvolin PBX\"", german);

                client.Execute("lang en");
                Assert.True(UiThread.WaitFor(() => host.Execute("bars") == english));
            }
        }
    }
}
