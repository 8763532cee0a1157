/*
 * Adds a park-call button to the call-control bar. The constructor sets the feature key, icon,
 * mask and tag, and passes the Park button type to the base class. The caption comes from the
 * current language strings. A matching click parks the current call by its id through the add-in's
 * call manager.
 */
using System;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Microsoft.Office.Core;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.CA.OutlookIntegration2003.Properties;



namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    public class CallParkItem : AbstractInspectorCommandBarCallControlItem
    {
        #region CallParkItem Constructor
        public CallParkItem( AbstractInspectorCommandBar commandBar, bool addSeparator) : base(commandBar, addSeparator, CallControlButtonType.Park)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // <feature name>.<item name>
            FeatureName = "Call.Control.Park";

            Image = Resources.callPark_bmp;
            Mask = Resources.callPark_mask;
            Tag = "CA_ins_ParkCall";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region CallParkItem Method

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Read each time UpdateLanguage runs, so the caption follows the language currently
            // selected.
            Caption = OILanguageController.GetInstance.Call.ParkCall;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Only clicks whose Parameter equals this item's parameter are handled; clicks from
            // other controls fall through and do nothing.
            if (ctrl != null && String.Compare(ctrl.Parameter, parameter) == 0)
            {
                try
                {
                    //If the current item is not null and its call id number isn't null or empty.
                    if (currentCallControlInfo != null && !String.IsNullOrEmpty(currentCallControlInfo.CallId))
                    {
                        // Park the call
                        CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.ParkCall(currentCallControlInfo.CallId);
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
                }
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

    }
}
