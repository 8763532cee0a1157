namespace Lorvolin.CA.OutlookIntegrationCommon.Login
{
    /// <summary>"Log In" or "Log Out".</summary>
    public delegate void LoginStatusChangeEventHandler(string loginStatus);

    /// <summary>
    /// The client's login state.
    /// </summary>
    public class AccountManager
    {
        public const string LogIn = "Log In";
        public const string LogOut = "Log Out";

        /// <summary>Raised with exactly "Log In" or "Log Out".</summary>
        public event LoginStatusChangeEventHandler LoginStatusChanged;

        public string LoginStatus { get; private set; } = LogOut;
    }
}
