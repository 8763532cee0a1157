using System;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Login;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    /// <summary>
    /// Base for the items of the call-control toolbar. The item follows the call the window was
    /// activated for (WrappedInspector.ActivateCallControlRequest) and its updates; it is shown and
    /// enabled as that call's state allows for the item's button type. A logout, or the call reaching
    /// "Idle", drops the call.
    /// </summary>
    public abstract class AbstractInspectorCommandBarCallControlItem : AbstractInspectorCommandBarItem
    {
        #region Members

        /// <summary>
        /// The followed call, null while there is none.
        /// </summary>
        protected CallControlInfo currentCallControlInfo;

        private readonly CallControlButtonType buttonType;
        private CommandBarControl control;

        #endregion

        #region Constructor

        protected AbstractInspectorCommandBarCallControlItem(AbstractInspectorCommandBar commandBar, bool addSeparator, CallControlButtonType buttonType)
            : base(commandBar, addSeparator)
        {
            this.buttonType = buttonType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the item's control once, when the toolbar exists.
        /// </summary>
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                if (control == null && CommandBar != null && CommandBar.CommandBar != null)
                {
                    // A fresh GUID per control lets the handlers tell their own control apart from
                    // others with the same Tag.
                    parameter = Guid.NewGuid().ToString();

                    control = AddControl();
                    control.Tag = Tag;

                    Style = MsoButtonStyle.msoButtonAutomatic;
                    if (Image != null)
                    {
                        SetImage = IPictureDispConverter.GetIPictureDispFromPicture(Image);
                    }
                    if (Mask != null)
                    {
                        SetMask = IPictureDispConverter.GetIPictureDispFromPicture(Mask);
                    }
                    BeginGroup = AddSeparator;

                    base.Initialize();
                }
            }
            catch (NullReferenceException e)
            {
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), e.Message, e);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                if (control != null)
                {
                    RemoveControlEvents(control);
                    base.Deinitialize();
                    control = null;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Adds a button to the toolbar and connects its Click.
        /// </summary>
        protected virtual CommandBarControl AddControl()
        {
            CommandBarButton button = (CommandBarButton)CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, parameter, Constant.Missing, true);
            button.Click += ButtonClicked;
            return button;
        }

        /// <summary>
        /// Disconnects what AddControl connected.
        /// </summary>
        protected virtual void RemoveControlEvents(CommandBarControl control)
        {
            ((CommandBarButton)control).Click -= ButtonClicked;
        }

        /// <summary>
        /// Click of any button with the item's Tag; handlers compare ctrl.Parameter with parameter.
        /// </summary>
        protected abstract void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault);

        /// <summary>
        /// Supported while the followed call shows the item's button.
        /// </summary>
        protected override bool CheckSupported()
        {
            return currentCallControlInfo != null
                && currentCallControlInfo.CallControlButton != null
                && currentCallControlInfo.CallControlButton.ContainsKey(buttonType)
                && currentCallControlInfo.CallControlButton[buttonType].Visible;
        }

        /// <summary>
        /// Enabled while the followed call enables the item's button.
        /// </summary>
        protected override bool CheckEnabled()
        {
            return currentCallControlInfo != null
                && currentCallControlInfo.CallControlButton != null
                && currentCallControlInfo.CallControlButton.ContainsKey(buttonType)
                && currentCallControlInfo.CallControlButton[buttonType].Enabled;
        }

        #endregion

        #region Events

        protected override void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            base.ConnectEvents();

            CommandBar.WrappedInspector.ActivateCallControlRequest += new CallControlDelegateEventHandler(Activate);
            CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived += new CallControlDelegateEventHandler(OnCallControlCommandReceived);
            CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged += new LoginStatusChangeEventHandler(AccountManagerLoginStatusChanged);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            CommandBar.WrappedInspector.ActivateCallControlRequest -= Activate;
            CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived -= OnCallControlCommandReceived;
            CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged -= AccountManagerLoginStatusChanged;

            base.DisconnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The window was activated for a call: the item follows that call from now on.
        /// </summary>
        private void Activate(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (callControlInfo != null)
            {
                currentCallControlInfo = callControlInfo;
                UpdateAvailability();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Updates of the followed call (also when its id changed) replace the stored call; the
        /// item is refreshed when the data differs. A call that reached "Idle" is dropped, so no
        /// later call is taken over.
        /// </summary>
        private void OnCallControlCommandReceived(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if ((currentCallControlInfo != null) && (callControlInfo != null))
            {
                if ((string.Compare(callControlInfo.CallId, currentCallControlInfo.CallId) == 0) || callControlInfo.IsCallIdChanged)
                {
                    bool isUpdated = (callControlInfo.CompareTo(currentCallControlInfo) != 0);
                    currentCallControlInfo = (callControlInfo.CallStatus == "Idle") ? null : callControlInfo;
                    if (isUpdated)
                    {
                        UpdateAvailability();
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// "Log Out" drops the followed call.
        /// </summary>
        private void AccountManagerLoginStatusChanged(string loginStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (loginStatus == "Log Out")
            {
                currentCallControlInfo = null;
                UpdateAvailability();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
