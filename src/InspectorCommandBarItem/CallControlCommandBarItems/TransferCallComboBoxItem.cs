/*
 * Drives a toolbar combo box that transfers the current call to a typed or chosen number.
 * Initialize loads the saved transfer numbers into the list, and the settings manager's
 * TransferNumbersUpdated event refreshes it later. When the combo box text changes,
 * ComboBoxChanged sends the transfer, saves the number and starts a timer whose Elapsed handler
 * blanks the text. ConnectEvents and DisconnectEvents attach and detach the same two handlers as a
 * pair.
 */
using System;
using System.Reflection;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using System.Collections.Generic;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Timer = System.Timers.Timer;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
	public class TransferCallComboBoxItem : AbstractInspectorCommandBarComboBoxItem
	{
		public TransferCallComboBoxItem(AbstractInspectorCommandBar commandBar, bool addSeparator):
			base(commandBar, addSeparator, CallControlButtonType.IN_TRANSFER)
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			FeatureName = "Call.Control.Transfer";
			Tag = @"CA_ins_TransferCallComboBox";
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		public override void Initialize()
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			base.Initialize();
			
			// The field must be set before UpdateTransferList runs, because that method ignores
			// updates while the stored list is null.
			transferItemList = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.SettingsManager.GetTransferNumbers();
			UpdateTransferList(transferItemList);
			
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		protected override void ConnectEvents()
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			base.ConnectEvents();
			SettingsManager.TransferNumbersUpdated += UpdateTransferList;
			timerClearTransferComboBox.Elapsed += TimerClearTransferComboBoxElapsed;
			// Elapsed then runs on the UI thread, which owns the toolbar.
			timerClearTransferComboBox.SynchronizingObject = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor;
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		protected override void DisconnectEvents()
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			base.DisconnectEvents();
			SettingsManager.TransferNumbersUpdated -= UpdateTransferList;
			timerClearTransferComboBox.Elapsed -= TimerClearTransferComboBoxElapsed;
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		protected override void UpdateLanguage()
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			Caption = OILanguageController.GetInstance.Call.TransferCall;
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		protected override void ComboBoxChanged(Microsoft.Office.Core.CommandBarComboBox ctrl)
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

			// Events whose Parameter differs from this item's own parameter are ignored.
			if (ctrl != null && string.Compare(ctrl.Parameter, parameter) == 0)
			{
				try
				{
					// Appending an empty string turns a null Text into an empty string, so Trim
					// cannot fail.
					var transfernumber = (ctrl.Text + string.Empty).Trim();

					if (!string.IsNullOrEmpty(transfernumber) && currentCallControlInfo != null && !string.IsNullOrEmpty(currentCallControlInfo.CallId))
					{
						// Longer entries are cut to 32 characters and trimmed again; a
						// 40-character entry keeps its first 32 characters, minus any trailing
						// spaces.
						if (transfernumber.Length > 32)
						{
							transfernumber = transfernumber.Substring(0, 32).Trim();
						}

						// If TransferCall throws, the number is not saved and the timer is not
						// started, because the catch below only logs.
						CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.TransferCall(currentCallControlInfo.CallId, transfernumber);
						CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.SettingsManager.UpdateTransferNumber(transfernumber);
						timerClearTransferComboBox.Start();
						Text = transfernumber;
					}
				}
				catch (Exception ex)
				{
					ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
				}
			}
			
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}

		private void TimerClearTransferComboBoxElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Stopping here makes the timer clear the text once per Start.
			timerClearTransferComboBox.Stop();
			Text = string.Empty;
		}
		
		private void UpdateTransferList(List<string> transferNumbers)
		{
			DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
			
			// A null stored list leaves the combo box as it is.
			if (transferItemList != null)
			{
				this.transferItemList = transferNumbers;
				
				// Clearing first keeps entries from an earlier load from being listed twice.
				Clear();
				foreach (var number in transferItemList)
				{
					AddComboBoxItem(number, 1);
				}
			}
			
			DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
		}
				
		private List<string> transferItemList;
		/// <summary>
		/// One timer per window's item; its 5000 ms interval means the entered text clears about
		/// five seconds after a transfer.
		/// </summary>
		private Timer timerClearTransferComboBox = new Timer(5000d);
	}
}
