/*
 * Builds the "Lorvolin PBX" toolbar for an Outlook explorer window from a fixed set of command-bar
 * items. The constructor sets the fixed toolbar name and adds nine items in a set order, each
 * given this bar as its owner. Through the UpdateLanguage override, the visible caption comes from
 * the current language settings instead.
 */
using System.Windows.Forms;
using Office=Microsoft.Office.Core;
using Outlook=Microsoft.Office.Interop.Outlook;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.Explorer;
using Lorvolin.CA.OutlookIntegration2003.Common;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars
{
    /// <summary>
    /// エクスプローラコマンドバークラス
    /// </summary>
    class ExplorerCommandBar : AbstractExplorerCommandBar
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="wrappedExplorer">OIエクスプローラ</param>
        internal ExplorerCommandBar(WrappedExplorer wrappedExplorer)
            :base(wrappedExplorer)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            // Name is a fixed string that does not change with language; only Caption, set in
            // UpdateLanguage, is localized.
            Name = "Lorvolin PBX";	// ツールバー名

            //　「ダイアル」アイテム作成
            CommandBarItems.Add(new DialItem(this, false));

            //　「応答」アイテム作成
            CommandBarItems.Add(new AnswerItem(this, false));

            // 「切断」アイテム作成
            CommandBarItems.Add(new HangUpItem(this, false));

            //　「発着信履歴」アイテム作成
            CommandBarItems.Add(new CallHistoryItem(this, false));

            //　「保留転送」アイテム作成
            CommandBarItems.Add(new ParkRetrieveItem(this, false));

            //　「通話コントロール」アイテム作成
            CommandBarItems.Add(new CallControlItem(this, false));

            //　「連絡先」アイテム作成
            CommandBarItems.Add(new ContactItem(this, false));

            //　「プレゼンス設定」アイテム作成
            CommandBarItems.Add(new PresenceSettingItem(this, true));

            //　「在席情報」アイテム作成
            CommandBarItems.Add(new PresenceItem(this, false));

            // Only the presence-setting item passes true as its second constructor argument; every
            // other item passes false.
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// 言語設定に合わせてキャプションを更新する
        /// </summary>
        protected override void UpdateLanguage()
        {
            // The caption is re-read from the language controller on each call, so calling this
            // again after a language change refreshes the label.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // キャプション
            Caption = OILanguageController.GetInstance.Common.LorvolinPBX;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
