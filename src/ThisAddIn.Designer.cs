namespace Lorvolin.CA.OutlookIntegration2003
{
    /// <summary>
    /// The generated half of the add-in: the host application and the start-up hook.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddIn
    {
        /// <summary>
        /// The Outlook application that hosts the add-in.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.Application Application;

        /// <summary>
        /// Called by the host before it raises Startup.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.HostApplication;
            Globals.ThisAddIn = this;
            this.InternalStartup();
        }
    }

    /// <summary>
    /// Global access to the add-in object.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
