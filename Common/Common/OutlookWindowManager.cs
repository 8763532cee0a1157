using System;
using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    /// <summary>
    /// Which unified messaging (NS1000) button shows for which kind of phone-system mail.
    /// </summary>
    public sealed class OutlookWindowManager
    {
        #region Private Attributes
        private static readonly OutlookWindowManager instance = new OutlookWindowManager();

        /// <summary>
        /// NS1000 window: feature name -> message type -> display. A message type that is not
        /// listed hides the button; UNKNOWN (attachments that fit no type) shows the attachment
        /// buttons disabled.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<MessageType, DisplayType>> ns1000Table =
            new Dictionary<string, Dictionary<MessageType, DisplayType>>(StringComparer.OrdinalIgnoreCase)
        {
            {
                "NS1000.ViewFax", new Dictionary<MessageType, DisplayType>
                {
                    { MessageType.FaxMessage, DisplayType.Enable },
                    { MessageType.AutoAttendantMessage, DisplayType.Enable },
                    { MessageType.UNKNOWN, DisplayType.Disable },
                }
            },
            {
                "NS1000.PlayBackWithPhone", new Dictionary<MessageType, DisplayType>
                {
                    { MessageType.VoiceMailMessage, DisplayType.Enable },
                    { MessageType.ConfirmationMessage, DisplayType.Enable },
                    { MessageType.AutoAttendantMessage, DisplayType.Enable },
                    { MessageType.UNKNOWN, DisplayType.Disable },
                }
            },
            {
                "NS1000.PlayBackWithPC", new Dictionary<MessageType, DisplayType>
                {
                    { MessageType.VoiceMailMessage, DisplayType.Enable },
                    { MessageType.ConfirmationMessage, DisplayType.Enable },
                    { MessageType.AutoAttendantMessage, DisplayType.Enable },
                    { MessageType.UNKNOWN, DisplayType.Disable },
                }
            },
            {
                "NS1000.Settings", new Dictionary<MessageType, DisplayType>
                {
                    { MessageType.VoiceMailMessage, DisplayType.Enable },
                    { MessageType.ConfirmationMessage, DisplayType.Enable },
                    { MessageType.AutoAttendantMessage, DisplayType.Enable },
                    { MessageType.FaxMessage, DisplayType.Enable },
                    { MessageType.UNKNOWN, DisplayType.Enable },
                }
            },
        };
        #endregion

        #region Constructors
        private OutlookWindowManager()
        {
        }
        #endregion

        #region Public properties
        public static OutlookWindowManager Instance
        {
            get { return instance; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// How the feature's button shows in a window of the given type for a mail of the given
        /// message type. Type names are parsed to their values, so alias names (MailSent/NS1000,
        /// SOUND/VoiceMailMessage, ...) give the same answer. A feature the phone system does not
        /// support is hidden, one it has disabled is at most disabled.
        /// </summary>
        /// <param name="windowType">a WindowType name</param>
        /// <param name="featureName">e.g. "NS1000.ViewFax"</param>
        /// <param name="messageType">a MessageType name</param>
        public DisplayType CheckDisplay(string windowType, string featureName, string messageType)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            DisplayType display = DisplayType.Hide;
            WindowType window;
            MessageType message;
            Dictionary<MessageType, DisplayType> byMessageType;

            if (Enum.TryParse(windowType, true, out window) && (window & WindowType.NS1000) == WindowType.NS1000
                && Enum.TryParse(messageType, true, out message)
                && featureName != null && ns1000Table.TryGetValue(featureName, out byMessageType)
                && byMessageType.TryGetValue(message, out display))
            {
                if (!FeatureManager.CheckSupported(featureName))
                {
                    display = DisplayType.Hide;
                }
                else if (display == DisplayType.Enable && !FeatureManager.CheckEnabled(featureName))
                {
                    display = DisplayType.Disable;
                }
            }
            else
            {
                display = DisplayType.Hide;
            }

            DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), windowType, featureName, messageType, "->", display);
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return display;
        }
        #endregion
    }
}
