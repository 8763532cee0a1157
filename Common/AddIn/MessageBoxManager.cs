using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Common.MessageBox;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// Shows the add-in's message boxes: one modeless notice at a time and modal boxes. Call it on
    /// the UI thread.
    /// </summary>
    public sealed class MessageBoxManager
    {
        #region Private Attributes
        private static readonly MessageBoxManager instance = new MessageBoxManager();
        private MessageBoxForm modelessMessageBox;
        #endregion

        #region Constructors
        private MessageBoxManager()
        {
        }
        #endregion

        #region Public properties
        public static MessageBoxManager Instance
        {
            get { return instance; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Shows a notice without buttons and returns at once; it replaces an open notice and stays
        /// until CloseModelessMessageBox.
        /// </summary>
        public void ShowModelessMessageBox(string category, string message, string title)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            CloseModelessMessageBox();
            modelessMessageBox = new MessageBoxForm(title, category, message, MessageBoxForm.ButtonType.None, MessageBoxForm.IconType.Information);
            modelessMessageBox.Show();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Closes the notice of ShowModelessMessageBox, if one is open.
        /// </summary>
        public void CloseModelessMessageBox()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (modelessMessageBox != null)
            {
                modelessMessageBox.Close();
                modelessMessageBox.Dispose();
                modelessMessageBox = null;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Shows an error box with an OK button and returns when the user closes it.
        /// </summary>
        public void ShowModalMessageBox(string category, string message)
        {
            ShowModalMessageBox(category, message, MessageBoxForm.ButtonType.OK, MessageBoxForm.IconType.Error);
        }

        /// <summary>
        /// Shows a modal box titled with the product name and returns when the user closes it.
        /// </summary>
        public void ShowModalMessageBox(string category, string message, MessageBoxForm.ButtonType buttonType, MessageBoxForm.IconType iconType)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            using (MessageBoxForm messageBox = new MessageBoxForm(OILanguageController.GetInstance.Common.LorvolinPBX, category, message, buttonType, iconType))
            {
                messageBox.ShowDialog();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
