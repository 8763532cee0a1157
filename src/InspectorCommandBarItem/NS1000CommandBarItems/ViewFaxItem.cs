/*
 * Adds an NS1000 button that opens the message's fax file in the default application for its file
 * type. The constructor sets the feature key, icon, mask and tag, and picks the fax file list from
 * the owning bar's file collection. A matching click opens the first file in that list. If the
 * launch fails, a modal, localized error box is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;


namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.NS1000CommandBarItems
{
    internal class ViewFaxItem : AbstractInspectorCommandBarNS1000Item
    {
        #region Member Variables
        /// <summary>
        /// Null when the bar has no file collection or no Fax entry, and in that case a click does
        /// nothing; it is read only once, in the constructor.
        /// </summary>
        private List<FileInfo> faxFilePath;
        #endregion

        #region ViewFaxItem Constructor

        public ViewFaxItem(InspectorNS1000CommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // <feature name>.<item name>
            FeatureName = "NS1000.ViewFax";

            Image = Resources.fax_bmp;
            Mask = Resources.fax_mask_bmp;

            Tag = "CA_ins_ViewFax";

            // Both the bar and its collection may be null; the Fax key is checked first, so a
            // missing entry never throws.
            if (commandBar != null && commandBar.FilePathCollection != null)
            {
                if (commandBar.FilePathCollection.ContainsKey(FileType.Fax))
                {
                    faxFilePath = commandBar.FilePathCollection[FileType.Fax];
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region ViewFaxItem Method

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.NS1000.ViewFax;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void ButtonClicked(CommandBarButton ctrl, ref bool CancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (ctrl != null && String.Compare(ctrl.Parameter, parameter) == 0)
            {
                // Only the first file is opened; with two fax files, only faxFilePath[0] is
                // launched.
                if (faxFilePath != null && faxFilePath.Count > 0)
                {
                    // A false return from the launch produces the error box; nothing is retried.
                    if (!ProcessHelper.Instance.StartDefaultApplication(faxFilePath[0].FullName))
                    {
                        MessageBoxManager.Instance.ShowModalMessageBox(OILanguageController.GetInstance.ErrorMessage.Category, OILanguageController.GetInstance.ErrorMessage.ErrorFailedToViewFax);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion


    }
}
