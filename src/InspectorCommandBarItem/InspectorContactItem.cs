/*
 * Adds a contact button to an inspector's command bar and shows a contact menu under it when
 * clicked. Initialize creates the button only once, gives it a fresh GUID as its parameter plus a
 * tag, click handler, icon, mask and separator, and then calls the base initialization. Each
 * matching click builds a new menu for the inspector's current item. Mail items get the email
 * menu; every other item gets the contact menu. Deinitialize only acts while a button exists, so
 * calling it more than once is harmless.
 */
using System;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Outlook = Microsoft.Office.Interop.Outlook;
using CommandBarButton = Microsoft.Office.Core.CommandBarButton;
using MsoButtonStyle = Microsoft.Office.Core.MsoButtonStyle;
using System.Reflection;
using Lorvolin.LoggerIF;
using Microsoft.Office.Core;



namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    public class InspectorContactItem : AbstractInspectorCommandBarItem
    {
        #region Member Variables
        private CommandBarButton contactButton;
        /// <summary>
        /// Given the add-in controller in Initialize, then replaced on every click by the menu that
        /// PopulateContactMenu returns.
        /// </summary>
        private ContactMenu contactMenu = new ContactMenu();
        #endregion

        #region InspectorContactItem Constructor
        public InspectorContactItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // <feature name>.<item name>
            FeatureName = "Common.Contact";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region InspectorContactItem Method

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                if (CommandBar != null)
                {
                    // Runs on every Initialize, even when the button already exists.
                    contactMenu.SetController(CommandBar.WrappedInspector.Manager.ThisAddIn.Controller);

                    // Prevents a second button from being added when Initialize is called again.
                    if (contactButton == null)
                    {
                        // A new GUID for each created button; ContactButtonClicked compares the
                        // clicked control's Parameter against it.
                        parameter = Guid.NewGuid().ToString();

                        // The final true is the Temporary argument of CommandBarControls.Add, so
                        // Office does not keep the button once the application closes.
                        contactButton = (CommandBarButton)CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, parameter, Constant.Missing, true);

                        contactButton.Tag = "CA_ins_Contact";
                        Tag = contactButton.Tag;
                        contactButton.Click += ContactButtonClicked;

                        Style = MsoButtonStyle.msoButtonAutomatic;

                        SetImage = IPictureDispConverter.GetIPictureDispFromPicture(Resources.contact_bmp);
                        SetMask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.contact_mask_bmp);

                        // Button group, true:Button with separator line, false:Button without separator line
                        BeginGroup = AddSeparator;

                        // Runs last, after style, images and separator have been set on the new
                        // button.
                        base.Initialize();
                    }
                }
            }
            catch (NullReferenceException e)
            {
                ErrorLog.Instance.Warning(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (contactButton != null)
            {
                // Base teardown only runs while a button exists; nulling the field lets a later
                // Initialize create a new button.
                base.Deinitialize();
                contactButton = null;
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.Call.Contact;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void ContactButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (ctrl != null && String.Compare(ctrl.Parameter, parameter) == 0)
            {
                try
                {
                    // The as cast gives null if the result is not a ContactMenu; the Show call
                    // below then throws, and the catch logs it.
                    contactMenu = this.CommandBar.WrappedInspector.Manager.ThisAddIn.ContactMenuManager.PopulateContactMenu(CommandBar.WrappedInspector.Inspector.CurrentItem) as ContactMenu;

                    // Calculate the location of context menu
                    int topPosition = ctrl.Top + ctrl.Height;
                    // For example, a button with Top 100 and Height 22 at Left 40 opens the menu
                    // at (40, 122), just under its left edge.
                    int leftPosition = ctrl.Left;

                    // Only MailItem gets the email menu; appointments, contacts and any other item
                    // type use the contact menu, with false as its third argument.
                    if (CommandBar.WrappedInspector.Inspector.CurrentItem is Outlook.MailItem)
                    {
                        contactMenu.ShowEmailContextMenu(leftPosition, topPosition);
                    }
                    else
                    {
                        contactMenu.ShowContactContextMenu(leftPosition, topPosition, false);
                    }

                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message);
                }
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion
    }
}
