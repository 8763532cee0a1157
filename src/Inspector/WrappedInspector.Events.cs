using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003.Inspector
{
    /// <summary>
    /// Inspector wrapper: the inspector events it listens to.
    /// </summary>
    public partial class WrappedInspector
    {
        #region Inspector events
        /// <summary>
        /// Called by the constructor; InspectorClose disconnects again.
        /// </summary>
        private void ConnectEvents()
        {
            ((Outlook.InspectorEvents_10_Event)inspector).Close += InspectorClose;
        }

        private void DisconnectEvents()
        {
            ((Outlook.InspectorEvents_10_Event)inspector).Close -= InspectorClose;
        }
        #endregion
    }
}
