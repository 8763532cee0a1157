using System;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    /// <summary>
    /// Constants shared by the add-in's bars.
    /// </summary>
    public static class Constant
    {
        /// <summary>The "argument omitted" value for Office methods (Type.Missing).</summary>
        public static readonly object Missing = Type.Missing;

        /// <summary>Inspector window constants.</summary>
        public static class Inspector
        {
            /// <summary>Command-bar control tags.</summary>
            public static class Tag
            {
                /// <summary>
                /// Tags of the add-in's inspector controls; controls left over with these tags are
                /// hidden on every new inspector before its bars are built.
                /// </summary>
                public static readonly string[] InspectorItems = new string[]
                {
                    "CA_ins_Contact",
                    "CA_ins_CallStatus",
                    "CA_ins_Answer",
                    "CA_ins_HangUpCall",
                    "CA_ins_RedirectCall",
                    "CA_ins_TransferCallComboBox",
                    "CA_ins_HoldCall",
                    "CA_ins_ParkCall",
                    "CA_ins_RecordToVM",
                    "CA_ins_TransferToVM",
                    "CA_ins_WriteMemo",
                    "CA_ins_ViewFax",
                    "CA_ins_PlayBackWithPhone",
                    "CA_ins_PlayBackWithPC",
                    "CA_ins_Settings",
                };
            }
        }
    }
}
