namespace Lorvolin.CA.OutlookIntegrationCommon.Contact
{
    /// <summary>
    /// One address of a mail to compose.
    /// </summary>
    public class EmailInfo
    {
        public EmailInfo(string email)
        {
            Email = email;
        }

        public string Email { get; private set; }
    }
}
