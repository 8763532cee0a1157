/*
 * Serves as the base for buttons on the NS1000 command bar. The constructor copies the bar's
 * message type. Initialize creates the button once from the Tag, Image and Mask that subclasses
 * set in their constructors, and routes its Click to the abstract ButtonClicked. CheckSupported
 * asks OutlookWindowManager whether the feature is on for the NS1000 window type and this message
 * type. Deinitialize hands teardown to the base class and drops the button so that it can be
 * created again.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using MsoTriState = Microsoft.Office.Core.MsoTriState;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Microsoft.Office.Core;
using System.Reflection;
using Lorvolin.LoggerIF;


namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.NS1000CommandBarItems
{
    /// <summary>
    ///　Abstract Inspector CommandBar NS1000 Item
    /// </summary>
    public abstract class AbstractInspectorCommandBarNS1000Item : AbstractInspectorCommandBarItem
    {
        #region property
        /// <summary>
        /// Taken once from the owning bar in the constructor; CheckSupported passes its name as the
        /// message-type key.
        /// </summary>
        protected MessageType MessageType { get; set; }
        /// <summary>
        /// Null until Initialize creates the button and null again after Deinitialize; both methods
        /// use it as the "created" flag.
        /// </summary>
        protected CommandBarButton Button { get; set; }

        #endregion

        #region AbstractInspectorCommandBarNS1000Item (Constructor)

        protected AbstractInspectorCommandBarNS1000Item(InspectorNS1000CommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            MessageType = commandBar.MessageType;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region AbstractInspectorCommandBarNS1000Item Method

        #region Initialize

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // If the button has not been created yet and the command bar exists.
                if (Button == null && CommandBar != null && CommandBar.CommandBar != null)
                {
                    // A new GUID for each creation; subclass click handlers accept only controls
                    // whose Parameter matches it.
                    parameter = Guid.NewGuid().ToString();

                    // Commandbar Instance new Addition
                    Button = (CommandBarButton)CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, parameter, Constant.Missing, true);

                    // Subclasses must set Tag in their constructor, because it is copied onto the
                    // button here.
                    Button.Tag = Tag;
                    Button.Click += ButtonClicked;
                    Style = MsoButtonStyle.msoButtonAutomatic;

                    // Image and Mask are optional; when either is null, no picture or mask is
                    // assigned.
                    if (Image != null)
                    {
                        SetImage = IPictureDispConverter.GetIPictureDispFromPicture(Image);
                    }

                    if (Mask != null)
                    {
                        SetMask = IPictureDispConverter.GetIPictureDispFromPicture(Mask);
                    }

                    // show a separator line before the button if requested
                    BeginGroup = AddSeparator;

                    // Called last, after the button exists and its properties are set.
                    base.Initialize();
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

        #endregion

        #region Dispose
        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                if (Button != null)
                {
                    // Runs only for a button that was created; a thrown exception is logged and
                    // Button keeps its value.
                    base.Deinitialize();

                    Button = null;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region CheckSupported
        /// <summary>
        /// Check whether the feature of the NS1000 plug-in is enabled for the current message type.
        /// </summary>
        /// <returns>True:Enabled False:Disabled.</returns>
        protected override bool CheckSupported()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            bool retVal = false;

            try
            {
                // The lookup uses three string keys: the NS1000 window-type name, the feature name
                // set by the subclass, and the message type's name.
                DisplayType displayType = OutlookWindowManager.Instance.CheckDisplay(WindowType.NS1000.ToString(), FeatureName, MessageType.ToString());

                // Only Enable maps to true; Disable, any other value, or an exception from the
                // lookup leaves the result false.
                switch (displayType)
                {
                    case DisplayType.Disable:
                        retVal = false;
                        break;
                    case DisplayType.Enable:
                        retVal = true;
                        break;
                    default:
                        retVal = false;
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());

            return retVal;
        }
        #endregion

        #region ButtonClicked
        /// <summary>
        /// Receives clicks on the button; the implementations shown act only when ctrl.Parameter
        /// matches this item's parameter.
        /// </summary>
        protected abstract void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault);
        #endregion


        #endregion

    }
}
