/*
 * Base class for one item on an Outlook explorer command bar. It holds no control reference of its
 * own: each setter and combo-box method looks up the controls that carry its Tag and applies the
 * change to every one of them. Initialize applies the current language and availability, then
 * subscribes to the language-change and feature-availability events, and Deinitialize unsubscribes
 * them. UpdateAvailability moves itself onto the UI thread and sets visibility and enablement from
 * FeatureManager combined with the subclass checks. It then calls the UpdateUI or DisableUI hook,
 * followed by RefreshUI.
 */
using Lorvolin.LoggerIF;

using System;
using System.Reflection;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using stdole;

using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;

using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public abstract class AbstractExplorerCommandBarItem
    {
        /// <summary>
        /// Key passed to FeatureManager.CheckSupported and CheckEnabled in UpdateAvailability and
        /// RefreshUI; the base class never assigns it, so it must be set before availability is
        /// evaluated.
        /// </summary>
        protected string FeatureName
        {
            get;
            set;
        }

        /// <summary>
        /// Enable or disable the item.
        /// </summary>
        private bool enabled = false;
        /// <summary>
        /// The getter returns the cached field, not the live controls, so it reflects the last
        /// value set through this property. The setter stores the value first and then pushes it to
        /// every control GetAllControls finds. While Tag or CommandBar is unset, only the cache
        /// changes.
        /// </summary>
        protected bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.Enabled = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Show or hide the item.
        /// </summary>
        private bool visible = false;
        /// <summary>
        /// Works the same way as Enabled. UpdateAvailability and RefreshUI read this cached value
        /// back right after setting it to decide whether enablement should be touched at all.
        /// </summary>
        protected bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.Visible = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text to show on the MenuItem
        /// </summary>
        private string caption;
        /// <summary>
        /// Follows the same cache-then-apply pattern, so a caption set while no control matches is
        /// remembered here but never reaches a control unless it is set again.
        /// </summary>
        protected string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.Caption = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write-only with no cache: the text exists only on the controls matched at the moment of
        /// the set, and nothing re-applies it to controls that match later.
        /// </summary>
        protected string TooltipText
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.TooltipText = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; true makes Office start a new group before each matched control.
        /// </summary>
        protected bool BeginGroup
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.BeginGroup = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the combo box style.
        /// </summary>
        protected Office.MsoComboStyle ComboBoxStyle
        {
            // The foreach casts each matched control to CommandBarComboBox, so this setter and the
            // other combo-box members below expect the Tag to match only combo boxes.
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                    {
                        if (commandBarComboBox != null)
                        {
                            commandBarComboBox.Style = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the button style.
        /// </summary>
        protected Office.MsoButtonStyle Style
        {
            // This setter, like State, Picture and Mask below, casts each matched control to
            // CommandBarButton, so the Tag is expected to match only buttons.
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarButton commandBarButton in commandBarControls)
                    {
                        if (commandBarButton != null)
                        {
                            commandBarButton.Style = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the button state.
        /// </summary>
        protected Office.MsoButtonState State
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarButton commandBarButton in commandBarControls)
                    {
                        if (commandBarButton != null)
                        {
                            commandBarButton.State = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the button picture.
        /// </summary>
        protected IPictureDisp Picture
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarButton commandBarButton in commandBarControls)
                    {
                        if (commandBarButton != null)
                        {
                            commandBarButton.Picture = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the button mask.
        /// </summary>
        protected IPictureDisp Mask
        {
            // Sets the mask image Office uses with Picture to decide which parts of the button
            // face are transparent.
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarButton commandBarButton in commandBarControls)
                    {
                        if (commandBarButton != null)
                        {
                            commandBarButton.Mask = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the combo box width.
        /// </summary>
        protected int Width
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                    {
                        if (commandBarComboBox != null)
                        {
                            commandBarComboBox.Width = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the combo box list index.
        /// </summary>
        protected int ListIndex
        {
            // Selects the same list position on every combo box carrying the Tag in this explorer.
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                    {
                        if (commandBarComboBox != null)
                        {
                            commandBarComboBox.ListIndex = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the combo box drop down width.
        /// </summary>
        protected int DropDownWidth
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                    {
                        if (commandBarComboBox != null)
                        {
                            commandBarComboBox.DropDownWidth = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the combo box text.
        /// </summary>
        protected string Text
        {
            set
            {
                Office.CommandBarControls commandBarControls = this.GetAllControls();
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                    {
                        if (commandBarComboBox != null)
                        {
                            commandBarComboBox.Text = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear combo box
        /// </summary>
        protected void Clear()
        {
            // Removes the list entries of each matched combo box; with no Tag or no match it only
            // logs.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Office.CommandBarControls commandBarControls = this.GetAllControls();
            if (commandBarControls != null)
            {
                foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                {
                    if (commandBarComboBox != null)
                    {
                        commandBarComboBox.Clear();
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Add items to the combo box
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        protected void AddItem(string text, object index)
        {
            // The index is handed straight to Office AddItem for each matched combo box, so every
            // copy of the control receives the same entry at the same position.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Office.CommandBarControls commandBarControls = this.GetAllControls();
            if (commandBarControls != null)
            {
                foreach (Office.CommandBarComboBox commandBarComboBox in commandBarControls)
                {
                    if (commandBarComboBox != null)
                    {
                        commandBarComboBox.AddItem(text, index);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected bool AddSeparator { get; set; }
        /// <summary>
        /// Key used to locate this item's controls. While it is null or empty, GetAllControls
        /// returns null and every setter either only updates its cache or does nothing.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Owning bar. Its WrappedExplorer supplies both the explorer whose CommandBars are
        /// searched and the UI-thread accessor used by UpdateAvailability.
        /// </summary>
        protected AbstractExplorerCommandBar CommandBar { get; set; }

        protected AbstractExplorerCommandBarItem(AbstractExplorerCommandBar commandBar)
        {
            this.CommandBar = commandBar;
        }

        /// <summary>
        /// Searches the explorer's whole CommandBars collection, not just the owning bar, for
        /// controls with this Tag. Type and visibility are passed as Type.Missing, so hidden
        /// controls are found too, which the Visible setter needs in order to show them again. A
        /// new COM collection is built on every call, and null is returned when CommandBar or Tag
        /// is missing.
        /// </summary>
        public Office.CommandBarControls GetAllControls()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (CommandBar != null && !String.IsNullOrEmpty(Tag))
            {
                object missing = System.Type.Missing;

                var commandBarControls = CommandBar.WrappedExplorer.Explorer.CommandBars.FindControls(missing, 1, Tag, missing);

                DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
                return commandBarControls;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return null;
        }

        /// <summary>
        /// Language and availability are applied once before subscribing, so the controls are
        /// correct even if neither event ever fires. Each call adds another pair of subscriptions,
        /// so each Initialize should be matched by one Deinitialize.
        /// </summary>
        public virtual void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            UpdateLanguage();
            UpdateAvailability();

            ConnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only unsubscribes; the controls keep whatever caption, visibility and enablement they
        /// last received.
        /// </summary>
        public virtual void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            DisconnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Both events are reached through their type names, so the handlers keep this item
        /// reachable until DisconnectEvents removes them. Overrides that add their own
        /// subscriptions should still call this base method.
        /// </summary>
        protected virtual void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            OILanguageManager.LanguageChanged += new OILanguageManager.LanguageChangeEventHandler(UpdateLanguage);
            FeatureManager.AvailabilityUpdated += new AvailabilityEventHandler(UpdateAvailability);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Each -= removes one matching subscription and does nothing if none is left, so an extra
        /// call is harmless.
        /// </summary>
        protected virtual void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureManager.AvailabilityUpdated -= UpdateAvailability;
            OILanguageManager.LanguageChanged -= UpdateLanguage;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Subclass hook that is ANDed with FeatureManager.CheckEnabled(FeatureName); returning
        /// false disables the controls even when the feature itself is enabled.
        /// </summary>
        protected virtual bool CheckEnabled()
        {
            return true;
        }

        /// <summary>
        /// Subclass hook that is ANDed with FeatureManager.CheckSupported(FeatureName); returning
        /// false hides the controls even when the feature is supported.
        /// </summary>
        protected virtual bool CheckSupported()
        {
            return true;
        }

        /// <summary>
        /// When called off the UI thread, it queues itself with BeginInvoke and returns at once, so
        /// the real work runs later on the UI thread. Any exception raised there is logged rather
        /// than thrown. Example: feature unsupported gives Visible false, leaves Enabled untouched,
        /// calls no hook, and still runs RefreshUI.
        /// </summary>
        protected virtual void UpdateAvailability()
        {
            try
            {
                if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke((MethodInvoker)(() => UpdateAvailability()));
                }
                else
                {
                    // Nothing is evaluated when no control carries the Tag, so the cached Visible
                    // and Enabled values keep their previous state.
                    if (IsControlExist())
                    {
                        // The Visible setter runs before the check below, so that check reads the
                        // value just computed and pushed to the controls.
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
                                // Reached only when the item is visible but disabled; a hidden
                                // item gets neither UpdateUI nor DisableUI.
                                DisableUI();
                            }
                        }

                        // When screen is running at English UI, sometimes, 
                        // Enabled and Visible are not applied for some reason.
                        // Refresh the UI to make sure it is applied correctly.
                        RefreshUI();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
        }

        /// <summary>
        /// Hook called by UpdateAvailability only when the item is both visible and enabled.
        /// </summary>
        protected virtual void UpdateUI()
        {
        }

        /// <summary>
        /// Hook called by UpdateAvailability when the item is visible but not enabled.
        /// </summary>
        protected virtual void DisableUI()
        {
        }

        /// <summary>
        /// Hook called once by Initialize and again on every LanguageChanged event; the base
        /// version does nothing.
        /// </summary>
        protected virtual void UpdateLanguage()
        {
        }

        /// <summary>
        /// Computes the expected enablement and compares it with the cached Enabled before touching
        /// anything. Visible is always re-applied, but Enabled and Visible are pushed again only
        /// when the cache differs. Example: cached Enabled is true and the feature is now disabled,
        /// so isChangedUIStatus is true and the controls get Enabled false and Visible true. If the
        /// cache already matches, only the Visible assignment runs.
        /// </summary>
        protected void RefreshUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool isEnabled = FeatureManager.CheckEnabled(FeatureName) && CheckEnabled();
            bool isChangedUIStatus = !(Enabled == isEnabled);
            //
            // If the feature is supported, show button
            //
            Visible = FeatureManager.CheckSupported(FeatureName) && CheckSupported();
            if (Visible)
            {
                // change only when it's necessarily. Special for DTPControl
                if (isChangedUIStatus)
                {
                    Enabled = isEnabled;
                    Visible = true;
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Reports whether GetAllControls returned a collection, which first requires both
        /// CommandBar and Tag to be set; each call performs a full FindControls search.
        /// </summary>
        protected bool IsControlExist()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            if (this.GetAllControls() != null)
            {
                return true;
            }

            return false;
        }
    }
}
