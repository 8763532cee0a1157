/*
 * Adds a call-status button to an explorer command bar and keeps its icon, caption and drop-down
 * list of calls in step with the call manager. Initialize creates the button once, hands the
 * add-in's controller to the call menu and subscribes to CallAvailabilityUpdated. It then runs
 * that handler once, so the button starts with the current state. Every availability change
 * rebuilds the menu from the call list and redraws the button, both marshalled to the UI thread
 * when the event is raised elsewhere. Clicking opens the menu only while calls are active, and
 * Deinitialize undoes the subscription and clears the menu.
 */
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class CallControlItem : AbstractExplorerCommandBarItem
    {
        private CommandBarButton button;
        /// <summary>
        /// Holds one entry per active call. It is rebuilt from scratch on each availability change
        /// rather than updated in place.
        /// </summary>
        private CallMenu callMenu = new CallMenu();

        public CallControlItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            this.FeatureName = "Call.CallStatusWindow";
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // The null button check turns a repeated Initialize into a no-op, and a missing
                // command bar skips all setup.
                if ((null == this.button) && (null != CommandBar) && (null != this.CommandBar.CommandBar))
                {
                    // The last argument marks the control as temporary, so Office discards it when
                    // the application closes.
                    this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton,
                                                                                             Constant.Missing,
                                                                                             Constant.Missing,
                                                                                             Constant.Missing,
                                                                                             true);
                    this.button.Tag = "CA_exp_CallStatus";
                    // The base class receives the same tag as the Office button.
                    this.Tag = this.button.Tag;
                    this.button.Click += ButtonClicked;

                    this.Style = MsoButtonStyle.msoButtonAutomatic;
                    this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.no_call_bmp);
                    this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.no_call_mask_bmp);
                    this.BeginGroup = this.AddSeparator;

                    callMenu.SetController(this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller);
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.CallAvailabilityUpdated += CallManagerCallAvailabiltyUpdated;

                    // Called directly once so the menu and icon reflect calls that already exist
                    // before the first event arrives.
                    CallManagerCallAvailabiltyUpdated();

                    base.Initialize();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. Because the button field may already be
                // set by then, a later Initialize call will not retry the setup.
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // Teardown runs only when Initialize created a button, and clearing the field at
                // the end makes a second call a no-op.
                if (null != this.button)
                {
                    base.Deinitialize();
                    this.callMenu.ClearAll();
                    this.callMenu.ResetController();
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.CallAvailabilityUpdated -= CallManagerCallAvailabiltyUpdated;
                    this.button = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void UpdateUI()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // When called from a non-UI thread, the method re-queues itself on the UI thread
                // with BeginInvoke and returns at once. This way the command bar is only touched
                // on that thread, and the caller does not wait.
                if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke((MethodInvoker)(() => this.UpdateUI()));
                    return;
                }

                // Nothing is drawn when the control is not present.
                if (IsControlExist())
                {
                    if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.HasActiveCalls)
                    {
                        this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.active_call_bmp);
                        this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.active_call_mask_bmp);
                        this.Caption = OILanguageController.GetInstance.Call.ActiveCall;
                    }
                    else
                    {
                        this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.no_call_bmp);
                        this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.no_call_mask_bmp);
                        this.Caption = OILanguageController.GetInstance.Call.NoCall;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// The caption depends on whether calls are active, so a language change redraws through
        /// UpdateUI instead of setting one fixed caption.
        /// </summary>
        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            UpdateUI();

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void ButtonClicked(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // A click does nothing while there are no active calls.
                if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.HasActiveCalls)
                {
                    // The menu opens just below the button, at screen coordinates (Left, Top
                    // + Height); for example, Top 100 and Height 22 give a row of 122.
                    int top = Ctrl.Top + Ctrl.Height;
                    int left = Ctrl.Left;

                    callMenu.Show(left, top);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void CallManagerCallAvailabiltyUpdated()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // Uses the same marshalling as UpdateUI, because the availability event may be
                // raised off the UI thread.
                if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke((MethodInvoker)(() => this.CallManagerCallAvailabiltyUpdated()));
                    return;
                }

                // Clearing first and refilling only when calls are active leaves the menu empty
                // once the last call ends, with no stale entries.
                ClearContextMenu();

                if(CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.HasActiveCalls)
                {
                    PopulateContextMenu();
                }

                // The icon is redrawn after the menu, so both reflect the same call state.
                UpdateUI();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void PopulateContextMenu()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                if (IsControlExist())
                {
                    // Adds one menu entry per value in the call list, in the dictionary's
                    // enumeration order.
                    foreach (CallControlInfo info in CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.CallList.Values)
                    {
                        callMenu.AddCall(info);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void ClearContextMenu()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            callMenu.ClearAll();

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
    }
}
