namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    /// <summary>
    /// Gets and displays current caller information
    /// in NS1000 Inspector Window
    /// </summary>
    public class InspectorContactNS1000Item : InspectorContactItem
    {
        /// <summary>
        /// Initializes a new instance of the InspectorContactNS1000Item class
        /// </summary>
        /// <param name="commandBar">Inspector NS1000 Object</param>
        /// <param name="addSeparator">To add Seperator</param>
        public InspectorContactNS1000Item(Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar.AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Check if caller item is enabled
        /// </summary>
        /// <returns>true if enabled; otherwise false</returns>
        protected override bool CheckEnabled()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                // Items that are not mail items, such as meetings, leave the button disabled.
                Microsoft.Office.Interop.Outlook.MailItem msg = this.CommandBar.WrappedInspector.Inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                if (msg != null)
                {
                    // The button is enabled only when the message carries a non-empty Caller-ID
                    // header.
                    if (!string.IsNullOrEmpty(ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(msg.MAPIOBJECT, "Caller-ID")))
                    {
                        return true;
                    }
                }
            }
            catch (System.NullReferenceException ex)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            catch (System.Exception ex)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            // Every failure path, and any message without a caller id, ends here as disabled.
            return false;
        }
    }
}
