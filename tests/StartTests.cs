using System.Linq;
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The host loads the add-in and starts ThisAddIn as Outlook would, with no phone system client running.
    /// </summary>
    public class StartTests
    {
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
                string[] controls = bars.Substring(bars.IndexOf("bar \"Lorvolin PBX\""))
                    .Split('\n').Skip(1).TakeWhile(line => line.StartsWith("  ")).ToArray();
                Assert.Equal(new[] { "CA_exp_CallComboBox", "CA_exp_Answer", "CA_exp_HangUp", "CA_exp_CallHistory",
                    "CA_exp_ParkRetrieve", "CA_exp_CallStatus", "CA_exp_Contact", "CA_exp_PresenceSettingsItem", "CA_exp_Presence" },
                    controls.Select(line => line.Split('"')[1]).ToArray());
                // Captions come from the language tables; without the client every feature is unavailable.
                Assert.Contains("tag=\"CA_exp_Answer\" caption=\"Answer\" visible=false", bars);
                Assert.Contains("tag=\"CA_exp_CallHistory\" caption=\"Call History\" visible=false", bars);

                host.StopAddIn();
                Assert.DoesNotContain("Lorvolin PBX", host.Execute("bars"));
            }
        }
    }
}
