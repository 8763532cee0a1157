using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The contacts the add-in keeps in memory and the contact menu: names for the client, e-mails composed from
    /// the menu, Exchange senders and server distribution lists resolved through MAPI.
    /// </summary>
    public class ContactTests
    {
        /// <summary>Erika Mustermann (0301234, erika@example.com) is selected and the main window's contact menu opened.</summary>
        internal static void OpenTheContactMenuOfASelectedContact(Client client, Host host)
        {
            host.Execute("contact \"Erika Mustermann\" 0301234 erika@example.com");
            Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
            // The contact is selected only after the connection is reported. The Contact item must
            // then be usable before the click opens its menu.
            host.Execute("select-contact \"Erika Mustermann\"");
            Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_Contact", "visible=true enabled=true")));
            host.Execute("click CA_exp_Contact");
        }

        [Fact]
        public void MemoryListFollowsAChangedAndADeletedContact()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                host.Execute("contact \"Erika Mustermann\" 0301234");
                host.Execute("contact \"Max Muster\" 0305678");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));

                // Item 1 in the contacts folder is Erika Mustermann, created first. Her number
                // changes from 0301234 to 0309999 and is saved, and then Max Muster, item 2, is
                // deleted.
                host.Execute("folder contacts");
                host.Execute("open 1");
                host.Execute("set BusinessTelephoneNumber 0309999");
                host.Execute("save");
                host.Execute("close");
                host.Execute("select-contact \"Max Muster\"");
                host.Execute("delete 2");

                client.Execute("ring 0305678");
                // The deleted contact's number now finds no name, while the changed number finds
                // Erika Mustermann.
                Assert.True(UiThread.WaitFor(() => client.PhoneSystem.WaitForOutput("Outlook has no contact with number 0305678", 0)));
                client.Execute("ring 0309999");
                Assert.True(UiThread.WaitFor(() => client.PhoneSystem.WaitForOutput("Outlook contact for 0309999: Erika Mustermann", 0)));
            }
        }

        [Fact]
        public void SendEmailFromTheContactMenuOpensAMailToThatAddress()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                OpenTheContactMenuOfASelectedContact(client, host);
                host.Execute("menuclick \"Send E-mail: erika@example.com\"");
                Assert.Contains("recipients=[to:\"Erika Mustermann <erika@example.com>\"]", host.Execute("windows"));
            }
        }

        [Fact]
        public void MailFromAnExchangeUserToAServerListShowsSenderAndMembersBySmtpAddress()
        {
            using (Client client = new Client())
            using (Host host = new Host())
            {
                host.Execute("exchange-user \"Ann Lee\" ann@example.com");
                host.Execute("exchange-user \"Bob Stone\" bob@example.com");
                host.Execute("exchange-user \"Cleo Park\" cleo@example.com");
                host.Execute("exchange-list Sales \"Bob Stone\" \"Cleo Park\"");
                // Another name than the sender's: the sender is found by its SMTP address.
                host.Execute("contact \"Lee, Ann\" 5551234 \"Ann Lee\"");
                // The mail goes from Ann Lee to the Sales list, whose members are Bob Stone and
                // Cleo Park.
                host.Execute("mail \"Ann Lee\" Figures To:Sales");
                Assert.True(client.PhoneSystem.WaitForOutput("add-in connected", 10000));
                host.Execute("folder inbox");
                host.Execute("select 1");
                Assert.True(UiThread.WaitFor(() => host.Shows("CA_exp_Contact", "visible=true enabled=true")));

                host.Execute("click CA_exp_Contact");
                string menu = host.Execute("menu");
                // The sender appears under the contact's own name, Lee, Ann, as a disabled,
                // unchecked item directly followed by its call item. The e-mail items list the
                // sender and both list members by SMTP address.
                Assert.Contains("menuitem \"Lee, Ann\" enabled=false checked=false\nmenuitem \"Call Business: 5551234\"", menu);
                Assert.Contains("menuitem \"Send E-mail: ann@example.com\"", menu);
                Assert.Contains("menuitem \"Send E-mail: bob@example.com\"", menu);
                Assert.Contains("menuitem \"Send E-mail: cleo@example.com\"", menu);
            }
        }
    }
}
