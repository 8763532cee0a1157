/*
 * Adds a park/retrieve button to an explorer command bar, and its click forwards straight to the
 * call manager's ParkRetrieve. Initialize creates the temporary Office button once, tags it, sets
 * its images and grouping, and then runs base initialization. Deinitialize runs base teardown and
 * forgets the button. The caption is read from the language controller whenever UpdateLanguage
 * runs.
 */
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.LoggerIF;
using System;
using System.Reflection;
using Microsoft.Office.Core;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class ParkRetrieveItem : AbstractExplorerCommandBarItem
    {
        private CommandBarButton button;

        public ParkRetrieveItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            this.FeatureName = "Call.ParkRetrieve";
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Setup happens only once and only when a command bar exists. Unlike the click
            // handler, nothing here catches exceptions, so a failure from Office reaches the
            // caller.
            if ((null == this.button) && (null != CommandBar) && (null != this.CommandBar.CommandBar))
            {
                this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton,
                                                                                         Constant.Missing,
                                                                                         Constant.Missing,
                                                                                         Constant.Missing,
                                                                                         true);
                this.button.Tag = "CA_exp_ParkRetrieve";
                // The base class uses the same tag as the Office button.
                this.Tag = this.button.Tag;
                this.button.Click += ButtonClicked;

                this.Style = MsoButtonStyle.msoButtonAutomatic;
                this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.ParkRetrieve_bmp);
                this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.ParkRetrieve_mask_bmp);
                // BeginGroup draws a separator before the button when the constructor asked for
                // one.
                this.BeginGroup = this.AddSeparator;

                base.Initialize();
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Guarded by the button field, so teardown runs once and only after Initialize created
            // the button.
            if (null != this.button)
            {
                base.Deinitialize();
                this.button = null;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            this.Caption = OILanguageController.GetInstance.Call.ParkPickup;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // No call state is checked here, so the choice between parking and retrieving is
                // left to the call manager. Any exception it throws is logged and not rethrown.
                CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.ParkRetrieve();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
    }
}
