using System.Reflection;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Login
{
    /// <summary>"Log In" or "Log Out".</summary>
    public delegate void LoginStatusChangeEventHandler(string loginStatus);

    /// <summary>
    /// The client's login state ("Log Out" while not connected to the client).
    /// </summary>
    public class AccountManager
    {
        public const string LogIn = "Log In";
        public const string LogOut = "Log Out";

        /// <summary>Raised on the UI thread with exactly "Log In" or "Log Out" when the state changes.</summary>
        public event LoginStatusChangeEventHandler LoginStatusChanged;

        public string LoginStatus { get; private set; } = LogOut;

        /// <summary>
        /// Takes the state the client reports (anything but "Log In" counts as "Log Out") and raises
        /// LoginStatusChanged when it changes.
        /// </summary>
        internal void UpdateLoginStatus(string loginStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            string status = loginStatus == LogIn ? LogIn : LogOut;
            if (status != LoginStatus)
            {
                LoginStatus = status;
                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "login status: " + status);
                LoginStatusChangeEventHandler handler = LoginStatusChanged;
                if (handler != null)
                {
                    handler(status);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
