/*
 * Checks with the host and a phone system client that opening a received mail shows the Unified
 * Messaging toolbar only when its X-Mailer header marks it as the phone system's, and that its
 * Contact button then stays disabled.
 */
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// Which received mails get the phone system's toolbar: the X-Mailer and Caller-ID headers read through MAPI.
    /// </summary>
    public class MailTests
    {
        [Fact]
        public void OnlyPhoneSystemMailsGetTheUnifiedMessagingBarAndTheContactNeedsACallerId()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                host.Execute("mail bob@example.com Hello");
                // Message 2 has an X-Mailer header but no Caller-ID, so its Contact button should
                // be visible but disabled.
                host.Execute("mail vm@pbx Fax X-Mailer:NS1000");
                host.Execute("folder inbox");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));

                host.Execute("open 1");
                Assert.DoesNotContain("Unified Messaging", host.Execute("bars"));
                host.Execute("close");

                host.Execute("open 2");
                Assert.True(UiThread.WaitFor(() => host.Execute("bars").Contains("tag=\"CA_ins_Contact\" caption=\"Contact\" visible=true enabled=false")));
            }
        }
    }
}
