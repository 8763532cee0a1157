/*
 * Puts a contact button on an Outlook explorer command bar and opens a contact or e-mail context
 * menu for the current selection. Initialize adds the button once, hooks its Click and the
 * explorer's SelectionChange, and starts a one-second timer that turns the button off whenever
 * nothing is selected. SelectionChange calls the inherited UpdateAvailability. CheckEnabled
 * records in isMailitem whether the selection was a single mail, and Button_Click uses that flag
 * to pick a menu after PopulateContactMenu has rebuilt it. Deinitialize and Dispose stop the
 * timer.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class ContactItem : AbstractExplorerCommandBarItem, IDisposable
    {
        /// <summary>
        /// Null until Initialize creates it, and null again after Deinitialize. Initialize uses it
        /// as a guard so the button is added only once.
        /// </summary>
        private CommandBarButton button;
        /// <summary>
        /// Replaced on each click by the menu the add-in's ContactMenuManager builds. The initial
        /// instance only receives the controller in Initialize.
        /// </summary>
        private ContactMenu contactMenu = new ContactMenu();
        /// <summary>
        /// Written by CheckEnabled and read by Button_Click. It is true for a single selected mail
        /// and false once a contact is found; otherwise it keeps its last value.
        /// </summary>
        private bool isMailitem = false;
        /// <summary>
        /// Polling timer. Deinitialize disposes it and puts a fresh, unstarted one in its place.
        /// </summary>
        private Timer checkSelectionTimer = new Timer();
        #region Constructor
        public ContactItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            this.FeatureName = "Common.Contact";
            
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Initializing the control item
        /// </summary>
        public override void Initialize()
        {
            try
            {
                // The button must be absent and the host command bar must exist; a second call
                // with a button already present does nothing.
                if ((this.button == null) && (this.CommandBar != null) && (this.CommandBar.CommandBar != null))
                {
                    contactMenu.SetController(this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller);
                    // Passing true as the last argument makes the control temporary, so Office
                    // does not keep it past the session.
                    this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, Constant.Missing, Constant.Missing, true);
                    this.button.Tag = "CA_exp_Contact";

                    this.Tag = this.button.Tag;
                    this.button.Click += Button_Click;
                    ((ExplorerEvents_10_Event)this.CommandBar.WrappedExplorer.Explorer).SelectionChange += Explorer_SelectionChange;
                    this.Style = MsoButtonStyle.msoButtonIcon;
                    this.Picture = Properties.Resources.contact_bmp.GetIPictureDispFromPicture();
                    this.Mask = Properties.Resources.contact_mask_bmp.GetIPictureDispFromPicture();

                    this.BeginGroup = this.AddSeparator;

                    base.Initialize();
                    checkSelectionTimer.Stop();
                    // With AutoReset and a 1000 ms interval, Elapsed fires about once per second
                    // on a thread-pool thread until the timer is stopped.
                    checkSelectionTimer.AutoReset = true;
                    checkSelectionTimer.Interval = 1000;
                    checkSelectionTimer.Elapsed += CheckSelectionTimer_Elapsed;
                    checkSelectionTimer.Start();
                }
            }
            catch (System.Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }
            
        }

        /// <summary>
        /// De-initializing the control
        /// </summary>
        public override void Deinitialize()
        {
            // The base is deinitialized only when a button exists. The timer is stopped and
            // disposed in every case, and a new one waits for a later Initialize.
            if (this.button != null)
            {
                base.Deinitialize();
                this.button = null;
            }
            checkSelectionTimer.Stop();
            checkSelectionTimer.Dispose();
            checkSelectionTimer = new Timer();
        }

        /// <summary>
        /// Update the caption of each command bar item
        /// </summary>
        protected override void UpdateLanguage()
        {
            this.Caption = OILanguageController.GetInstance.Call.Contact;
        }

        /// <summary>
        /// Disable Control item on Explorer Command Bar
        /// </summary>
        /// <returns></returns>
        protected override bool CheckEnabled()
        {
            bool enabled = false;
            try
            {
                // Outlook's Selection is 1-based, hence the loop from 1 to Count.
                Selection selection = this.CommandBar.WrappedExplorer.Explorer.Selection;
                if (selection != null)
                {
                    for (int i = 1; i <= selection.Count; ++i)
                    {
                        // A mail counts only when it is the sole item. In a multi-item selection,
                        // mails are skipped and the loop goes on looking for a contact.
                        if ((selection[i] is MailItem) && (selection.Count == 1))
                        {
                            this.isMailitem = true;
                            enabled = true;
                            MailItem explorerSelectedMailItem = (MailItem)selection[i];

                            string XMailer = ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(explorerSelectedMailItem.MAPIOBJECT, "X-Mailer");
                            // A mail whose X-Mailer header contains NS1000 but which has no
                            // Caller-ID header leaves the button disabled, though isMailitem stays
                            // true.
                            if ((!string.IsNullOrEmpty(XMailer) && XMailer.Contains("NS1000")) && (string.IsNullOrEmpty(ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(explorerSelectedMailItem.MAPIOBJECT, "Caller-ID"))))
                            {
                                enabled = false;
                            }
                            Marshal.ReleaseComObject(explorerSelectedMailItem);
                            explorerSelectedMailItem = null;
                            break;
                        }

                        // The first contact found enables the button and selects the contact menu,
                        // whatever else is selected.
                        if (selection[i] is Microsoft.Office.Interop.Outlook.ContactItem)
                        {
                            isMailitem = false;
                            enabled = true;
                            
                            break;
                        }
                    }
                }
                Marshal.ReleaseComObject(selection);
                selection = null;
                return enabled;
            }

            catch (System.Exception)
            {
                // A failure returns whatever enabled held at that point, so an exception while
                // reading a header after a single mail was found still returns true.
                return enabled;
            }
        }
        #endregion

        void CheckSelectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Selection selection = this.CommandBar.WrappedExplorer.Explorer.Selection;
                // Only an empty selection is acted on; a non-empty one leaves Enabled unchanged.
                if (selection.Count == 0)
                {
                    this.Enabled = false;
                }
                Marshal.ReleaseComObject(selection);
                selection = null;

            }

            catch (System.Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }
        }
        #region Events
        /// <summary>
        /// ContactItem button click event.
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void Button_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            Selection selection = this.CommandBar.WrappedExplorer.Explorer.Selection;

            if (selection != null)
            {
                this.PopulateContactMenu(selection);
            }
            // The menu opens at the button's left edge, just below it: Top 40 and Height 22 give a
            // top of 62.
            var top = Ctrl.Top + Ctrl.Height;
            var left = Ctrl.Left;

            // isMailitem comes from the last CheckEnabled run, not from this selection.
            if (isMailitem)
            {
                this.contactMenu.ShowEmailContextMenu(left, top);
            }
            else
            {
                this.contactMenu.ShowContactContextMenu(left, top, true);
            }
            Marshal.ReleaseComObject(selection);
            selection = null;
        }
        private void Explorer_SelectionChange()
        {
            this.UpdateAvailability();
        }
        #endregion

        #region Helpers
        private void PopulateContactMenu(Selection selection)
        {
            // Nothing is rebuilt when the control is gone or the selection is empty, and the
            // previous menu is kept.
            if ((selection != null) && this.IsControlExist())
            {
                if (1 == selection.Count)
                {
                    // With one item, the manager builds and returns the menu directly.
                    this.contactMenu = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.ContactMenuManager.PopulateContactMenu(selection[1]) as ContactMenu;
                }
                else if (selection.Count > 1)
                {
                    // Several items are gathered into the manager's list, which is cleared first
                    // so earlier entries do not carry over; the combined menu is fetched
                    // afterwards.
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.ContactMenuManager.ClearListItems();

                    for (int i = 1; i <= selection.Count; i++)
                    {
                        this.CommandBar.WrappedExplorer.Manager.ThisAddIn.ContactMenuManager.PopulateContactMenuForContacts(selection[i]);
                    }

                    this.contactMenu = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.ContactMenuManager.GetContactMenu() as ContactMenu;
                }
            }
        }
        #endregion

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {

            // Only the managed timer is released, so the false path does nothing.
            if (disposing)
            {
                this.checkSelectionTimer.Close();
            }
        }
        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);

        }
        #endregion
    }
}
