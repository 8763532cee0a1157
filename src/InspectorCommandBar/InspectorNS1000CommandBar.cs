/*
 * Builds the inspector command bar for a message opened in NS1000 mode. It classifies the current
 * item by message type and gathers the voice and fax attachment file paths the item holds into a
 * dictionary keyed by file type. It then adds the contact, fax-view, phone playback, PC playback
 * and settings buttons, each constructed with this bar, which exposes MessageType and
 * FilePathCollection. A failure during construction is logged and leaves the bar with whatever was
 * set up before the exception. The caption is refreshed from the language controller when the
 * language changes.
 */
using System.Collections.Generic;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar
{
    // <summary>
    // NS1000 inspector command bar
    // </summary>
    public class InspectorNS1000CommandBar : AbstractInspectorCommandBar
    {
        /// <summary>
        /// The file path collection saved in the email
        /// </summary>
        private Dictionary<Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.FileType, List<System.IO.FileInfo>> filePathCollection;

        /// <summary>
        /// Email message type.
        /// </summary>
        /// <value>One of the NS1000.MessageType</value>
        public Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType MessageType { get; set; }

        /// <summary>
        /// Get the file path collection in the email
        /// </summary>
        public Dictionary<Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.FileType, List<System.IO.FileInfo>> FilePathCollection
        {
            get
            {
                // Returns the live dictionary, not a copy, and it holds only the keys the
                // constructor filled; indexing an absent key throws KeyNotFoundException.
                return this.filePathCollection;
            }
        }

        /// <summary>
        /// Initializes a new instance of the InspectorNS1000CommandBar class
        /// On NS1000 mode, Reply, Reply to All, and Forward will move to Message Dedicated Inspector's Wrapper
        /// </summary>
        /// <param name="wrappedInspector">the Inspector Wrapper object</param>
        public InspectorNS1000CommandBar(Lorvolin.CA.OutlookIntegration2003.Inspector.WrappedInspector wrappedInspector)
            : base(wrappedInspector)
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                this.Name = "Unified Messaging";
                // The message type is determined first because it decides which attachment paths
                // are collected below.
                this.MessageType = wrappedInspector.Manager.ThisAddIn.EmailManager.AttachmentManager.GetMessageType(wrappedInspector.Inspector.CurrentItem);
                this.filePathCollection = new Dictionary<Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.FileType, List<System.IO.FileInfo>>();

                // Voice, confirmation and auto attendant messages get a Voice entry, and fax and
                // auto attendant messages get a Fax entry, so an auto attendant message has both
                // keys and any other type has neither.
                if (this.MessageType == Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType.VoiceMailMessage ||
                    this.MessageType == Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType.ConfirmationMessage ||
                    this.MessageType == Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType.AutoAttendantMessage)
                {
                    this.filePathCollection[Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.FileType.Voice] = wrappedInspector.Manager.ThisAddIn.EmailManager.AttachmentManager.GetAttachedSoundPath(wrappedInspector.Inspector.CurrentItem);
                }

                if (this.MessageType == Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType.FaxMessage ||
                    this.MessageType == Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.MessageType.AutoAttendantMessage)
                {
                    this.filePathCollection[Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000.FileType.Fax] = wrappedInspector.Manager.ThisAddIn.EmailManager.AttachmentManager.GetAttachedFaxPath(wrappedInspector.Inspector.CurrentItem);
                }

                // Buttons are added only after the dictionary is filled; if an earlier step
                // throws, none of them are added and the dictionary may be null or partly filled.
                this.CommandBarItems.Add(new InspectorCommandBarItem.InspectorContactNS1000Item(this, false));
                this.CommandBarItems.Add(new InspectorCommandBarItem.NS1000CommandBarItems.ViewFaxItem(this, false));
                this.CommandBarItems.Add(new InspectorCommandBarItem.NS1000CommandBarItems.PlayBackWithPhoneItem(this, false));
                this.CommandBarItems.Add(new InspectorCommandBarItem.NS1000CommandBarItems.PlayBackWithPCItem(this, false));
                this.CommandBarItems.Add(new InspectorCommandBarItem.NS1000CommandBarItems.SettingsItem(this, false));
            }
            catch (System.Exception ex)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message);
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Update inspector command bar language
        /// </summary>
        protected override void UpdateLanguage()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            // Only the caption is refreshed here; Name keeps the fixed value set in the
            // constructor.
            this.Caption = Lorvolin.CA.OutlookIntegrationCommon.Language.OILanguageController.GetInstance.Common.LorvolinPBX;
            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
