/*
 * Defines the redirect button on an inspector's call-control command bar. The constructor sets its
 * feature name, images and tag, UpdateLanguage sets its caption, and a click asks the add-in's
 * call manager to redirect the current call. The click acts only when the clicked control's
 * Parameter matches this item's parameter and the inherited currentCallControlInfo holds a
 * non-empty call id.
 */
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    /// -----------------------------------------------------------------------
    /// <summary>
    /// <remarks>
    /// Redirect Call button
    /// </remarks>
    /// </summary>
    /// -----------------------------------------------------------------------
    public class RedirectCallItem : AbstractInspectorCommandBarCallControlItem
    {
		/// <summary>
		/// コンストラクター
		/// </summary>
		/// <param name="commandBar">コマンドバー</param>
		public RedirectCallItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.Redirect_Direct)
		{
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            this.FeatureName = "Call.Control.Redirect";
            this.Image = Resources.redirect_bmp;
            this.Mask = Resources.redirect_mask_bmp;
            this.Tag = "CA_ins_RedirectCall";

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		/// <summary>
		/// 言語の更新。<br/>
		/// </summary>
		protected override void UpdateLanguage()
		{
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

			// The caption is read from the language controller on every call, so calling this
			// again after a language switch relabels the button.
			this.Caption = OILanguageController.GetInstance.Call.RedirectCall;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

        /// <summary>
        /// ボタン押下時処理<br/>
        /// </summary>
        /// <param name="ctrl">クリックされたボタン</param>
        /// <param name="cancelDefault">ボタン推下処理をキャンセルするかどうか</param>
        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // string.Compare here is case-sensitive and culture-sensitive, and two null strings
            // compare equal, so a null Parameter matches a null parameter.
            if (ctrl != null && string.Compare(ctrl.Parameter, this.parameter) == 0)
            {
                try
                {
                    // 直前の通話制御情報が取得できていなければ依頼しない。
                    if (this.currentCallControlInfo != null && !string.IsNullOrEmpty(this.currentCallControlInfo.CallId))
                    {
                        // 転送要求を行う.
                        this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.RedirectCall(this.currentCallControlInfo.CallId);
                    }
                }
                catch (System.Exception exception)
                {
                    // The exception is logged and swallowed, so the handler returns normally and
                    // cancelDefault is left as it came in.
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), exception.Message, exception);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
