/*
 * Provides the "play on PC" button on an inspector's voice-attachment command bar. The constructor
 * takes the SOUND entry from the command bar's file-path collection. Initialize then fills a
 * context menu with one entry per file, each labelled with its voice message type. On a click, a
 * VMU message opens that menu under the button, and any other message type opens the first sound
 * file in its default application. A failed launch shows a modal error box. Deinitialize closes
 * and frees the menu before the base cleanup runs.
 */
using System;
using System.Collections.Generic;
using Office=Microsoft.Office.Core;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.NS1000CommandBarItems
{
    /// <summary>
    /// 「再生(PC)」アイテムクラス
    /// </summary>
    class PlayBackWithPCItem : AbstractInspectorCommandBarNS1000Item, IDisposable
    {
        #region プライベートメンバ変数

        /// <summary>
        /// サウンドパスリスト
        /// </summary>
        private List<FileInfo> soundPathList;

        /// <summary>
        /// コンテキストメニュー
        /// </summary>
        private ContextMenuStrip contextMenu = new ContextMenuStrip();

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="commandBar">ボイス添付ファイルのインスペクタコマンドバー</param>
        /// <param name="addSeparator">セパレータを付けるか</param>
        public PlayBackWithPCItem(InspectorCommandBar.InspectorNS1000CommandBar commandBar, bool addSeparator)
            :base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureName = "NS1000.PlayBackWithPC";    //機能名
            Image = Properties.Resources.playbackPC_bmp;    //アイテムアイコン画像
            Mask = Properties.Resources.playbackPC_mask_bmp;    //アイテムマスク画像
            Tag = "CA_ins_PlayBackWithPC";    //テキスト

            //サウンドパスリストを設定する
            if (commandBar != null && commandBar.FilePathCollection != null)
            {
                // The key check avoids a lookup exception; when no SOUND entry exists,
                // soundPathList stays null and clicks on this button do nothing.
                if (commandBar.FilePathCollection.ContainsKey(FileType.SOUND))
                {
                    soundPathList = commandBar.FilePathCollection[FileType.SOUND];
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region 各種作成、設定処理


        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            base.Initialize();

            // Runs after base initialization; the menu gets items only when IsControlExist()
            // returns true and CommandBar is set, otherwise it stays empty.
            PopulateMenu();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());

        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // The context menu is closed and freed here, before the base class tears down its own
            // state.
            Dispose();
            base.Deinitialize();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// 言語設定に合わせてキャプションを更新する
        /// </summary>
        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.NS1000.PlaybackWithPC;    //キャプション

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// ボタンクリック時の処理。VMUの場合はメニューを表示し、それ以外は先頭のボイスファイルを既定のアプリケーションで再生する。
        /// </summary>
        /// <param name="ctrl">クリックされたボタン</param>
        /// <param name="cancelDefault">既定の処理をキャンセルするか</param>
        protected override void ButtonClicked(Office.CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // The button's Parameter must match this item's parameter (string.Compare returning
            // 0), so clicks carrying another control's parameter are ignored.
            if (ctrl != null && string.Compare(ctrl.Parameter, parameter) == 0)
            {
                // A null or empty sound list makes the click a no-op, with no message shown.
                if (soundPathList != null && soundPathList.Count > 0)
                {
                    // Only VMU messages offer a choice of files; for other types with, say, three
                    // sound files, only soundPathList[0] is opened.
                    if (this.MessageType == MessageType.VMU)
                    {
                        // VMUのみ
                        this.ShowMenu(ctrl);
                    }
                    else
                    {
                        // VMU専用では無い
                        if (false == ProcessHelper.Instance.StartDefaultApplication(soundPathList[0].FullName))
                        {
                            // StartDefaultApplication returning false is the only failure signal
                            // handled; the user gets a modal error box under the error category.
                            MessageBoxManager.Instance.ShowModalMessageBox(OILanguageController.GetInstance.ErrorMessage.Category, OILanguageController.GetInstance.ErrorMessage.ErrorFailedToPlaySound);
                        }
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// メニューアイテムクリック時の処理
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolStripMenuItemClicked(ref string filePath, object sender, EventArgs e)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // A null or empty path is skipped silently, with no error box.
            if (!string.IsNullOrEmpty(filePath))
            {
                if (false == ProcessHelper.Instance.StartDefaultApplication(filePath))
                {
                    MessageBoxManager.Instance.ShowModalMessageBox(OILanguageController.GetInstance.ErrorMessage.Category, OILanguageController.GetInstance.ErrorMessage.ErrorFailedToPlaySound);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// ボイスファイル名のみ格納されたコレクションをもとにメニューアイテムを生成する
        /// </summary>
        private void PopulateMenu()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (IsControlExist())
            {
                if (CommandBar != null)
                {
                    try
                    {
                        if (soundPathList != null)
                        {
                            if (soundPathList.Count > 0)
                            {
                                foreach (FileInfo fileInfo in soundPathList)
                                {
                                    try
                                    {
                                        // The menu label is derived from the file name alone
                                        // (fileInfo.Name), not from the full path.
                                        string vmType = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UmaManager.GetVoiceMessageType(fileInfo.Name);
                                        ToolStripMenuItem item = new ToolStripMenuItem(vmType);
                                        // Copying the path into a local declared inside the loop
                                        // gives each lambda its own variable, so each menu item
                                        // opens its own file.
                                        string path = fileInfo.FullName;
                                        item.Click += (sender, e) => { ToolStripMenuItemClicked(ref path, sender, e); };
                                        this.contextMenu.Items.Add(item);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure for one file is logged with its exception, and
                                        // the loop moves on, so the other files still get menu
                                        // entries.
                                        ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This outer catch logs only the message text, without the exception
                        // object.
                        ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// メニューアイテムを表示させる
        /// </summary>
        /// <param name="Ctrl">再生ボタンのインスタンス</param>
        private void ShowMenu(Office.CommandBarButton Ctrl)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Viewer を真下に開くために必要
            int top = Ctrl.Top + Ctrl.Height;
            // Top plus Height gives the button's bottom edge, for example Top 100 and Height 22
            // put the menu at y = 122, just below the button.
            int left = Ctrl.Left;

            // Show(x, y) takes screen coordinates, so left is passed before top.
            this.contextMenu.Show(left, top);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released; only the public Dispose passes true.
            if (disposing)
            {
                // The menu is closed and freed with its items.
                this.contextMenu.Close();
                this.contextMenu.Dispose();
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public new void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization follows the standard dispose pattern after the menu has
            // been freed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
