/*
 * Opens a new Outlook mail window addressed to a list of contacts. Compose asks the add-in's
 * Application for a mail item, passes it through AddRecipient once per EmailInfo, then shows it
 * without blocking and releases the COM reference. The add-in reference is set at construction and
 * cleared by Deinitialize, and after that Compose only logs a warning. Failures inside Compose are
 * logged and not passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.LoggerIF;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    class EmailManager : IMessageManager
    {
        #region Private members
        /// <summary>
        /// Host add-in whose Application creates the mail items. It is null after Deinitialize, and
        /// Compose checks it before every use.
        /// </summary>
        private ThisAddIn thisAddIn;
        private readonly IAttachmentManager attachmentManager;
        #endregion

        #region Public members
        public IAttachmentManager AttachmentManager
        {
            get
            {
                return attachmentManager;
            }
        }
        #endregion

        internal EmailManager(ThisAddIn thisAddIn)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            if (this.thisAddIn == null)
            {
                this.thisAddIn = thisAddIn;
            }

            attachmentManager = new AttachmentManager();
            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        #region Public methods

        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Deinitialize
        /// </summary>
        public void Deinitialize()
        {
            if (this.thisAddIn != null)
            {
                this.thisAddIn = null;
            }
        }


        /// <summary>
        /// Composing the Email
        /// </summary>
        public void Compose(List<EmailInfo> emailInfoList)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                if ((this.thisAddIn != null) && (this.thisAddIn.Application != null))
                {
                    // CreateItem returns an object, so the cast to MailItem is needed to reach
                    // Recipients and Display.
                    Outlook.MailItem outgoingMail = (Outlook.MailItem)this.thisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
                    // A null list still yields an empty new mail window rather than an error.
                    if (emailInfoList != null)
                    {
                        foreach (EmailInfo emailInfo in emailInfoList)
                        {
                            // Each EmailInfo's Email is passed as the name, and every entry ends
                            // up as a To recipient.
                            outgoingMail = AddRecipient(outgoingMail, emailInfo, emailInfo.Email);
                        }
                    }

                    // Passing false shows the window non-modally, so Compose returns while the
                    // user is still editing the mail.
                    outgoingMail.Display(false);

                    // Releases the runtime callable wrapper once the window is shown, so the
                    // add-in keeps no reference to the item.
                    Marshal.ReleaseComObject(outgoingMail);
                    outgoingMail = null;
                }
                else
                {
                    ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), "thisAddin object is null");
                }
            }
            catch (Exception exception)
            {
                // Any COM or cast failure is logged and swallowed, so a caller never sees an
                // exception from Compose.
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a recipient to the e-mail
        /// </summary>
        /// <param name="outgoingMail"></param>
        /// <returns></returns>
        private static Outlook.MailItem AddRecipient(Outlook.MailItem outgoingMail, EmailInfo emailInfo, string name)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            // Add appends to the 1-based Recipients collection, so the new entry sits at index
            // Count.
            Outlook.Recipient recipient = outgoingMail.Recipients.Add(name);


            //For removing a unresolved names in Toolbar
            if (recipient != null)
            {
                // When the name does not resolve, the entry just added is removed by its index
                // Count and replaced with the EmailInfo's plain Email.
                if (!recipient.Resolve())
                {
                    outgoingMail.Recipients.Remove(outgoingMail.Recipients.Count);
                    recipient = outgoingMail.Recipients.Add(emailInfo.Email);
                }

                recipient.Type = (int)Outlook.OlMailRecipientType.olTo;
                // ResolveAll re-checks every recipient added so far, not just this one, so with n
                // entries it runs n times during one Compose.
                outgoingMail.Recipients.ResolveAll();
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());

            // The same MailItem is returned, so Compose's reassignment leaves its reference
            // unchanged.
            return outgoingMail;
        }
        #endregion
    }
}
