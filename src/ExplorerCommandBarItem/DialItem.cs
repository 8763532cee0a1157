/*
 * Shows a combo box on the explorer command bar where the user types or picks a number to dial.
 * When the box text changes to a non-empty value, the number is trimmed, cut to 32 characters,
 * dialed through the call manager and recorded by the settings manager. The drop-down mirrors the
 * settings manager's dialed-number history: it is loaded on Initialize, reloaded on login and
 * replaced on each DialedNumbersUpdated event. A five-second timer forgets the last dialed number,
 * and list rebuilds are marshalled onto the UI thread because timer and event callbacks can arrive
 * on other threads. Deinitialize unhooks the events and drops the timers, and it must run before
 * Initialize can build a new box.
 */
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Office.Core;
using System;
using System.Linq;
using System.Timers;
using Lorvolin.LoggerIF;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Control;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.CommandBarControlWrapper;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class DialItem : AbstractExplorerCommandBarItem, IDisposable
    {
        /// <summary>
        /// Combo box created by Initialize. While it is non-null the item counts as initialized.
        /// </summary>
        private CommandBarComboBox comboBox = null;
        private Dictionary<int, CommandBarComboBox> comboBoxDic = new Dictionary<int, CommandBarComboBox>(); // not only one thread will visit
        /// <summary>
        /// Started and stopped by UpdateUI depending on visibility and enabled state. Deinitialize
        /// sets it to null, so later uses check for null first.
        /// </summary>
        private System.Timers.Timer timerFindControls = new System.Timers.Timer(1000); // Once/second
        /// <summary>
        /// Local copy of the history shown in the drop-down. It is replaced on load, on login and
        /// on update events, and it is emptied when any other login status arrives.
        /// </summary>
        private List<string> dialHistoryList = new List<string>();
        /// <summary>
        /// Last number dialed. While it is non-empty, each list rebuild writes it back into the box
        /// text, and the clear timer resets it to empty five seconds after a dial.
        /// </summary>
        private string dialedNumber = null;
        /// <summary>
        /// The Elapsed handler stops this timer, so it fires only once per Start.
        /// </summary>
        private System.Timers.Timer timerDialClear = new System.Timers.Timer(5000);

        public DialItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            this.FeatureName = "Call.Outgoing";
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (this.comboBox == null && this.CommandBar != null && this.CommandBar.CommandBar != null)
                {
                    // Appends a temporary combo box at the end of the bar, the same way AnswerItem
                    // adds its button.
                    this.comboBox = (CommandBarComboBox)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlComboBox, Constant.Missing, Constant.Missing, Constant.Missing, true);
                    this.comboBox.Tag = "CA_exp_CallComboBox";
                    this.Tag = this.comboBox.Tag;
                    this.comboBox.Change += ComboBoxChanged;
                    // Deinitialize also drops the clear timer, so a new one is made for the new box.
                    if (this.timerDialClear == null)
                    {
                        this.timerDialClear = new System.Timers.Timer(5000);
                    }
                    // The handler is attached on every Initialize. After a Deinitialize the timer
                    // is a new instance, so the handler is not attached twice to the same timer.
                    this.timerDialClear.Elapsed += timerDialClearElapsed;

                    // The label style shows the caption in front of the edit field. The box itself
                    // is narrow, and its drop-down list is wider so long history entries stay
                    // readable.
                    this.ComboBoxStyle = MsoComboStyle.msoComboLabel;
                    this.BeginGroup = this.AddSeparator;
                    this.Width = 143;
                    this.DropDownWidth = 330;

                    // History is loaded only after base initialization, because
                    // UpdateDialedHistory fills the list only when IsControlExist reports the
                    // control as present.
                    base.Initialize();

                    this.dialHistoryList = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.SettingsManager.GetDialedNumbers();
                    this.UpdateDialedHistory();
                    // Both subscriptions are removed in Deinitialize. Keep the two methods paired
                    // when adding events.
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged += AccountManagerLoginStatusChanged;
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.SettingsManager.DialedNumbersUpdated += SettingsManagerDialedNumbersUpdated;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (this.comboBox != null)
                {
                    base.Deinitialize();
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged -= AccountManagerLoginStatusChanged;
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.SettingsManager.DialedNumbersUpdated -= SettingsManagerDialedNumbersUpdated;
                    this.comboBox = null;
                }
                // The timers are stopped and dropped even if no box was ever created.
                this.timerDialClear.Stop();
                this.timerFindControls.Stop();
                this.timerDialClear = null;
                this.timerFindControls = null;

                // The dictionary is emptied and released along with the timers.
                if (this.comboBoxDic != null)
                {
                    this.comboBoxDic.Clear();
                    this.comboBoxDic = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            this.Caption = OILanguageController.GetInstance.Call.Dial;
            this.TooltipText = OILanguageController.GetInstance.Call.Dial;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        protected override void UpdateUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // The find-controls timer runs only while the box is both visible and enabled.
            this.StartStopFindControlsTimer(this.Visible && this.Enabled);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void UpdateDialedHistory()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // If called off the UI thread, it queues itself onto the UI thread with
                // BeginInvoke and returns, so the list is only ever rebuilt on that thread.
                if (this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke(
                        new MethodInvoker(delegate ()
                        {
                            this.UpdateDialedHistory();
                        }
                    ));
                    return;
                }

                if (this.IsControlExist())
                {
                    // Rebuilds the list from scratch. Each non-empty entry is inserted at position
                    // 1, so later entries end up above earlier ones: a history of A, B, C shows as
                    // C, B, A.
                    this.Clear();
                    if (this.dialHistoryList != null)
                    {
                        foreach (string str in this.dialHistoryList)
                        {
                            if (!string.IsNullOrEmpty(str))
                            {
                                this.AddItem(str, 1);
                            }
                        }
                    }

                    // Clear also wipes the box text, so a recently dialed number is put back in
                    // until the clear timer empties it.
                    if (!string.IsNullOrEmpty(this.dialedNumber))
                    {
                        this.Text = this.dialedNumber;
                    }

                    this.RefreshUI();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void AccountManagerLoginStatusChanged(string loginStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Only the exact status "Log In" reloads and redraws the list. Any other status
            // empties the cached list but leaves the drop-down unchanged until the next rebuild.
            if (loginStatus == "Log In")
            {
                this.dialHistoryList = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.SettingsManager.GetDialedNumbers();
                this.UpdateDialedHistory();
            }
            else
            {
                this.dialHistoryList.Clear();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void timerDialClearElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs on a thread-pool thread. UpdateDialedHistory moves the rebuild onto the UI
                // thread, and with the number now empty the box text is not restored.
                this.timerDialClear.Stop();
                this.dialedNumber = string.Empty;
                this.UpdateDialedHistory();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message);
            }
        }

        private void SettingsManagerDialedNumbersUpdated(List<string> dialedNumbers)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // copy
                this.dialHistoryList = dialedNumbers.ToList<string>();
                // If the list is null, ToList throws. The error is logged, and the previous
                // history stays in place.
                this.UpdateDialedHistory();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void ComboBoxChanged(CommandBarComboBox ctrl)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // clear dialing number if time run out 5 seconds
                this.timerDialClear.Stop();

                // Appending an empty string turns a null Text into "" before Trim. For example, "
                // 555 " becomes "555", and a blank box dials nothing.
                string enteredNumber = (ctrl.Text + string.Empty).Trim();

                if (!string.IsNullOrEmpty(enteredNumber))
                {
                    this.dialedNumber = enteredNumber;
                    // For example, a 40-character entry keeps its first 32 characters and is
                    // trimmed again in case the cut ends on a space. Both MakeCall and
                    // UpdateDialedNumber receive the shortened number.
                    if (this.dialedNumber.Length > 32)
                    {
                        this.dialedNumber = this.dialedNumber.Substring(0, 32).Trim();
                    }
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.MakeCall(this.dialedNumber);
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.SettingsManager.UpdateDialedNumber(this.dialedNumber);

                    // restart timer
                    this.timerDialClear.Start();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void StartStopFindControlsTimer(bool start)
        {
            // The timer is null after Deinitialize, and in that case starting or stopping does
            // nothing.
            if (this.timerFindControls != null)
            {
                if (start)
                {
                    // Start and Stop are called only when the timer's current state differs from
                    // the requested one.
                    if (!this.timerFindControls.Enabled)
                    {
                        this.timerFindControls.Start();
                    }
                }
                else
                {
                    if (this.timerFindControls.Enabled)
                    {
                        this.timerFindControls.Stop();
                    }
                }
            }
        }
        /// <summary>
        /// There is no finalizer, so a call with disposing false does nothing. The null checks
        /// cover timers already dropped by Deinitialize.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // dispose managed object
                if (timerFindControls != null)
                {
                    timerFindControls.Close();
                }
                if (timerDialClear != null)
                {
                    timerDialClear.Close();
                }
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime not to finalize this object, since its timers have already been
            // closed.
            GC.SuppressFinalize(this);
        }
    }
}
