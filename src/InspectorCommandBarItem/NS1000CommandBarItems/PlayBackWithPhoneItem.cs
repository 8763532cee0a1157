/*
 * Adds an inspector command bar button that hands a sound attachment's file name to the
 * UmaManager's CallUma. The constructor takes the sound file list from the bar's
 * FilePathCollection, and Initialize turns each file into an item of a context menu labelled by
 * GetVoiceMessageType. A click on a SOUND_CONVERT message opens that menu under the button so the
 * user picks a file; any other message type plays the first file directly. Deinitialize disposes
 * the menu before deinitializing the base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.NS1000CommandBarItems
{
	class PlayBackWithPhoneItem : AbstractInspectorCommandBarNS1000Item, IDisposable
	{
		#region [ field ]
		
		/// <summary>
		/// Set once in the constructor; it stays null when the bar, its collection or the SOUND key
		/// is missing, and then clicks and menu building do nothing.
		/// </summary>
		private List<FileInfo> soundPathList = null;
		/// <summary>
		/// Filled only by PopulateMenu and shown only for SOUND_CONVERT messages.
		/// </summary>
		private ContextMenuStrip contextMenu = new ContextMenuStrip();

		#endregion [ field ]

		#region [ constructor ]

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="commandBar">the owning inspector command bar</param>
		/// <param name="addSeparator">whether a separator is added before the item</param>
		public PlayBackWithPhoneItem(InspectorNS1000CommandBar commandBar, bool addSeparator)
			: base(commandBar, addSeparator)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
			FeatureName = "NS1000.PlayBackWithPhone";
			Image = Resources.playbackphone_bmp;
			Mask = Resources.playbackphone_mask_bmp;
			Tag = "CA_ins_PlayBackWithPhone";
			if (commandBar != null)
			{
				if (commandBar.FilePathCollection != null)
				{
					if (commandBar.FilePathCollection.ContainsKey(FileType.SOUND))
					{
						this.soundPathList = commandBar.FilePathCollection[FileType.SOUND];
					}
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}
		#endregion

		#region [ methods ]
		#region	{ public }
		/// <summary>
		/// Initializes the item and populates the playback menu.
		/// </summary>
		public override void Initialize()
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			base.Initialize();
			// Items are appended without clearing, so a second call would list every file twice.
			PopulateMenu();

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Called from ThisAddIn_ShutDown
		/// </summary>
		public override void Deinitialize()
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
			// After this the context menu is disposed, so ShowMenu must not run again for this
			// item.
			this.Dispose();
			base.Deinitialize();

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}
		#endregion	{public}

		#region	{ protected }
		/// <summary>
		/// Update language.
		/// </summary>
		protected override void UpdateLanguage()
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
			Caption = OILanguageController.GetInstance.NS1000.PlaybackWithPhone;
			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}
		/// <summary>
        /// It is invoked when user press this CommandBarButton.
        /// </summary>
        /// <param name="ctrl">The this CommandBarButton</param>
        /// <param name="cancelDefault">whether the default action is cancelled</param>
		protected override void ButtonClicked(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			///Is pressed my button
			if (ctrl != null && String.Compare(ctrl.Parameter, this.
				parameter) == 0)
			{
				// Reached only when ctrl.Parameter equals this item's parameter (String.Compare,
				// case-sensitive); an empty or null list ignores the click.
				if (this.soundPathList != null && this.soundPathList.Count > 0)
				{
					// With files a.wav and b.wav listed, a SOUND_CONVERT message shows both in the
					// menu, while any other type plays only a.wav.
					if(this.MessageType == MessageType.SOUND_CONVERT)
					{
						ShowMenu(ctrl);
					}
					else
					{
                        try
                        {
                            // Only the bare file name is passed, not the full path of the saved
                            // file.
                            CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UmaManager.CallUma(soundPathList[0].Name);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
                        }
					}
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}

		#endregion	{ protected }

		#region	{ private }
		private void PopulateMenu()
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
			if (IsControlExist())
			{
				if (CommandBar != null)
				{
					try
					{
						if (this.soundPathList != null && soundPathList.Count > 0)
						{
							foreach (FileInfo fileInfo in this.soundPathList)
							{
                                try
                                {
                                    // If the description lookup throws, this file gets no menu
                                    // item and the loop continues with the next file.
                                    string description = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UmaManager.GetVoiceMessageType(fileInfo.Name);
                                    ToolStripMenuItem menuItem = new ToolStripMenuItem(description);
                                    // Each handler captures its own copy of the name, so clicking
                                    // the second item plays the second file.
                                    String fileName = fileInfo.Name;
                                    menuItem.Click += (sender, e) => { ToolStripMenuItemClicked(ref fileName, sender, e); };
                                    contextMenu.Items.Add(menuItem);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
                                }
							}
						}
					}
					catch (Exception ex)
					{
						// Unlike the inner catch, this log call passes only the message, not the
						// exception.
						ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message);
					}
				}
			}
			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}

		private void ToolStripMenuItemClicked(ref String fileName, object sender, EventArgs e)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			// An empty name is ignored rather than passed on.
			if (!String.IsNullOrEmpty(fileName))
			{
				try
				{
                    CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UmaManager.CallUma(fileName);
				}
				catch (Exception ex)
				{
					ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
				}
			}

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}

		private void ShowMenu(Microsoft.Office.Core.CommandBarButton Ctrl)
		{
			DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

			// Places the menu at the button's bottom-left corner, e.g. Top 100 and Height 22 give
			// y = 122 with x = Left.
			int top = Ctrl.Top + Ctrl.Height;
			int left = Ctrl.Left;
			contextMenu.Show(left, top);

			DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
		}

		#endregion	{ private }

		#endregion
	
		#region { IDisposable }

		protected virtual void Dispose(bool disposing)
		{
			// With disposing false nothing is released.
			if (disposing)
			{
				// Closes and frees the menu. Dispose is reached through Deinitialize before the base
				// class is deinitialized.
				contextMenu.Close();
				contextMenu.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already released the menu, so finalization of this object is
			// suppressed.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
