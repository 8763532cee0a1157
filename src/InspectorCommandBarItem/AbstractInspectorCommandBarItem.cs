using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using stdole;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    /// <summary>
    /// Base for the items of an inspector toolbar. The item's own control is found by Tag in the
    /// inspector's command bars and told apart by its Parameter (a GUID the item gives it), so every
    /// setter touches only this item's control in this window. Until the control exists the setters
    /// do nothing.
    /// </summary>
    public abstract class AbstractInspectorCommandBarItem
    {
        #region Members

        /// <summary>
        /// Parameter of the item's control, a new GUID per control.
        /// </summary>
        protected string parameter;

        private bool enabled = false;
        private bool visible = false;

        #endregion

        #region Constructor

        protected AbstractInspectorCommandBarItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
        {
            this.CommandBar = commandBar;
            this.AddSeparator = addSeparator;
        }

        #endregion

        #region Properties

        protected AbstractInspectorCommandBar CommandBar { get; private set; }

        protected bool AddSeparator { get; private set; }

        /// <summary>
        /// &lt;feature name&gt;.&lt;item name&gt;, looked up in the feature table.
        /// </summary>
        protected string FeatureName { get; set; }

        protected string Tag { get; set; }

        /// <summary>
        /// Button image, applied when the button is created.
        /// </summary>
        protected System.Drawing.Image Image { get; set; }

        /// <summary>
        /// Button mask, applied when the button is created.
        /// </summary>
        protected System.Drawing.Image Mask { get; set; }

        protected IPictureDisp SetImage
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    CommandBarButton button = control as CommandBarButton;
                    if (button != null)
                    {
                        button.Picture = value;
                    }
                }
            }
        }

        protected IPictureDisp SetMask
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    CommandBarButton button = control as CommandBarButton;
                    if (button != null)
                    {
                        button.Mask = value;
                    }
                }
            }
        }

        protected MsoButtonStyle Style
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    CommandBarButton button = control as CommandBarButton;
                    if (button != null)
                    {
                        button.Style = value;
                    }
                }
            }
        }

        protected bool BeginGroup
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    control.BeginGroup = value;
                }
            }
        }

        protected string Caption
        {
            set
            {
                foreach (CommandBarControl control in GetOwnControls())
                {
                    control.Caption = value;
                }
            }
        }

        /// <summary>
        /// The backing field is kept even when no control is found.
        /// </summary>
        protected bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                foreach (CommandBarControl control in GetOwnControls())
                {
                    control.Enabled = value;
                }
            }
        }

        protected bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                foreach (CommandBarControl control in GetOwnControls())
                {
                    control.Visible = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called by the derived item once its control exists: captions, availability, then the
        /// events, so no change notice arrives mid-setup.
        /// </summary>
        public virtual void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            UpdateLanguage();
            UpdateAvailability();

            ConnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public virtual void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            DisconnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected abstract void UpdateLanguage();

        protected virtual bool CheckSupported()
        {
            return true;
        }

        protected virtual bool CheckEnabled()
        {
            return true;
        }

        protected virtual void UpdateUI()
        {
        }

        protected virtual void DisableUI()
        {
        }

        /// <summary>
        /// Shows the item when its feature is supported, and enables it when the feature is
        /// enabled. Notices can arrive on other threads; the call is re-posted to the UI thread.
        /// </summary>
        protected virtual void UpdateAvailability()
        {
            try
            {
                Control uiThreadAccessor = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor;
                if (uiThreadAccessor.InvokeRequired)
                {
                    uiThreadAccessor.BeginInvoke((MethodInvoker)(() => UpdateAvailability()));
                }
                else if (IsControlExist())
                {
                    Visible = FeatureManager.CheckSupported(FeatureName) && CheckSupported();
                    if (Visible)
                    {
                        Enabled = FeatureManager.CheckEnabled(FeatureName) && CheckEnabled();
                        if (Enabled)
                        {
                            UpdateUI();
                        }
                        else
                        {
                            DisableUI();
                        }
                    }

                    RefreshUI();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes Visible again, and Enabled only when the computed state differs from the stored
        /// one.
        /// </summary>
        protected void RefreshUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool isEnabled = FeatureManager.CheckEnabled(FeatureName) && CheckEnabled();
            bool isChangedUIStatus = (Enabled != isEnabled);

            Visible = FeatureManager.CheckSupported(FeatureName) && CheckSupported();
            if (Visible && isChangedUIStatus)
            {
                Enabled = isEnabled;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected bool IsControlExist()
        {
            return GetOwnControls().Count > 0;
        }

        /// <summary>
        /// The controls of this window that carry the item's Tag and Parameter.
        /// </summary>
        protected List<CommandBarControl> GetOwnControls()
        {
            List<CommandBarControl> ownControls = new List<CommandBarControl>();

            if (CommandBar != null && CommandBar.WrappedInspector != null && CommandBar.WrappedInspector.Inspector != null
                && !string.IsNullOrEmpty(Tag) && !string.IsNullOrEmpty(parameter))
            {
                object missing = System.Type.Missing;
                CommandBarControls commandBarControls = CommandBar.WrappedInspector.Inspector.CommandBars.FindControls(missing, 1, Tag, missing);
                if (commandBarControls != null)
                {
                    foreach (CommandBarControl control in commandBarControls)
                    {
                        if (control != null && string.Compare(control.Parameter, parameter) == 0)
                        {
                            ownControls.Add(control);
                        }
                    }
                }
            }

            return ownControls;
        }

        #endregion

        #region Events

        protected virtual void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            OILanguageManager.LanguageChanged += new OILanguageManager.LanguageChangeEventHandler(UpdateLanguage);
            FeatureManager.AvailabilityUpdated += new AvailabilityEventHandler(UpdateAvailability);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected virtual void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureManager.AvailabilityUpdated -= UpdateAvailability;
            OILanguageManager.LanguageChanged -= UpdateLanguage;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
