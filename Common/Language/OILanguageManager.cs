using System.Reflection;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Language
{
    /// <summary>
    /// The current display language ("en" or "de"), which the phone system's client can switch.
    /// </summary>
    public static class OILanguageManager
    {
        #region Delegates and events
        public delegate void LanguageChangeEventHandler();

        /// <summary>Raised after the language has changed; OILanguageController then gives the new strings.</summary>
        public static event LanguageChangeEventHandler LanguageChanged;
        #endregion

        #region Private Attributes
        private static readonly object syncRoot = new object();
        private static string currentLanguage = OILanguageController.DefaultLanguage;
        #endregion

        #region Public properties
        public static string CurrentLanguage
        {
            get { return currentLanguage; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Switches to the language with the given code ("en", "de"; case-insensitive) and raises
        /// LanguageChanged when it differs from the current one. An unknown code is ignored with a
        /// warning.
        /// </summary>
        public static void ChangeLanguage(string languageCode)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            string code = (languageCode ?? string.Empty).Trim().ToLowerInvariant();
            bool changed = false;
            if (!OILanguageController.HasLanguage(code))
            {
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "Unknown language code: " + languageCode);
            }
            else
            {
                lock (syncRoot)
                {
                    if (code != currentLanguage)
                    {
                        currentLanguage = code;
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "Language changed to", code);
                LanguageChangeEventHandler handler = LanguageChanged;
                if (handler != null)
                {
                    handler();
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
