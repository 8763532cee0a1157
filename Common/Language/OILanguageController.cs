/*
 * Serves the add-in's display strings from two in-memory tables, "en" and "de", keyed by
 * "Section.Member". Each nested section class exposes one property per string, and each property
 * derives its key from its own name through CallerMemberName. Lookup then reads the table for
 * OILanguageManager.CurrentLanguage. It falls back to the English table and finally to the key
 * itself. Nothing is cached, so the first read after OILanguageManager.LanguageChanged already
 * returns the new language. Callers reach every section through the single shared instance, for
 * example GetInstance.Call.AnswerCall.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lorvolin.CA.OutlookIntegrationCommon.Language
{
    /// <summary>
    /// The add-in's display strings in the current language (OILanguageManager.CurrentLanguage),
    /// by section: GetInstance.Call.AnswerCall, GetInstance.ErrorMessage.Category, ...
    /// </summary>
    public sealed class OILanguageController
    {
        #region Sections
        /// <summary>Strings shared by all bars.</summary>
        public sealed class CommonSection
        {
            /// <summary>
            /// The key is "Common.LorvolinPBX", taken from this property's name, so renaming the
            /// property without renaming the table keys silently turns its text into the bare key.
            /// </summary>
            public string LorvolinPBX { get { return Text(); } }

            /// <summary>
            /// Inside a property getter, CallerMemberName passes the property's name. For
            /// LorvolinPBX, name is "LorvolinPBX", and the caller never supplies the argument.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                // The prefix must equal the section part of the table keys. A mismatch makes every
                // lookup in this section miss both tables and return the key.
                return Lookup("Common." + name);
            }
        }

        /// <summary>Captions of the call buttons and call states.</summary>
        public sealed class CallSection
        {
            /// <summary>
            /// Each property maps to the key "Call." plus its own name. For example, AnswerCall
            /// reads "Call.AnswerCall", which is "Answer" in English and "Annehmen" in German.
            /// </summary>
            public string AnswerCall { get { return Text(); } }
            public string HangUpCall { get { return Text(); } }
            public string ActiveCall { get { return Text(); } }
            public string NoCall { get { return Text(); } }
            public string CallHistory { get { return Text(); } }
            public string Contact { get { return Text(); } }
            public string Dial { get { return Text(); } }
            public string ParkPickup { get { return Text(); } }
            public string ParkCall { get { return Text(); } }
            /// <summary>
            /// The five Status* properties caption a call's state rather than a button; they follow
            /// the same key rule.
            /// </summary>
            public string StatusIncoming { get { return Text(); } }
            public string StatusRinging { get { return Text(); } }
            public string StatusRecall { get { return Text(); } }
            public string StatusConnected { get { return Text(); } }
            public string StatusHold { get { return Text(); } }
            public string RetrieveCall { get { return Text(); } }
            public string HoldCall { get { return Text(); } }
            public string WriteMemo { get { return Text(); } }
            public string RedirectCall { get { return Text(); } }
            public string StopRecording { get { return Text(); } }
            public string RecordToVM { get { return Text(); } }
            public string TransferCall { get { return Text(); } }
            public string TransferToVM { get { return Text(); } }

            /// <summary>
            /// A separate copy of the helper in each section keeps the prefix fixed per section, so
            /// one property name can appear in two sections without clashing.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                // Builds the full key, for example "Call." plus "HoldCall" gives "Call.HoldCall",
                // and hands it to the shared Lookup.
                return Lookup("Call." + name);
            }
        }

        /// <summary>Captions of the unified messaging (NS1000) buttons.</summary>
        public sealed class NS1000Section
        {
            /// <summary>
            /// The keys are "NS1000." plus the property name. Each of these four has an entry in
            /// both tables.
            /// </summary>
            public string PlaybackWithPhone { get { return Text(); } }
            public string PlaybackWithPC { get { return Text(); } }
            public string Settings { get { return Text(); } }
            public string ViewFax { get { return Text(); } }

            /// <summary>
            /// The prefix here must keep the exact spelling "NS1000." used by the table keys.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                return Lookup("NS1000." + name);
            }
        }

        /// <summary>Caption of the presence button.</summary>
        public sealed class PresenceSection
        {
            /// <summary>
            /// The property and its section share a name, so the key repeats it:
            /// "Presence.Presence".
            /// </summary>
            public string Presence { get { return Text(); } }

            /// <summary>
            /// Same derivation as the other sections, with the "Presence." prefix.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                return Lookup("Presence." + name);
            }
        }

        /// <summary>Entries of the contact menu; the *Format strings take string.Format arguments.</summary>
        public sealed class ContactMenuSection
        {
            /// <summary>{0} = phone kind (PhoneBusiness, ...), {1} = number.</summary>
            public string CallPhoneFormat { get { return Text(); } }
            /// <summary>{0} = number.</summary>
            public string CallNumberFormat { get { return Text(); } }
            /// <summary>{0} = e-mail address.</summary>
            public string SendEmailFormat { get { return Text(); } }
            /// <summary>
            /// Unlike the three *Format strings above, this one and NoContactInformation take no
            /// format arguments.
            /// </summary>
            public string SendEmailToAll { get { return Text(); } }
            public string NoContactInformation { get { return Text(); } }
            /// <summary>
            /// These kind labels fill {0} of CallPhoneFormat. For example, with English active,
            /// string.Format(CallPhoneFormat, PhoneMobile, "0123") gives "Call Mobile: 0123", and
            /// with German active it gives "Mobil anrufen: 0123".
            /// </summary>
            public string PhoneAssistant { get { return Text(); } }
            public string PhoneBusiness { get { return Text(); } }
            public string PhoneBusiness2 { get { return Text(); } }
            public string PhoneCallback { get { return Text(); } }
            public string PhoneCar { get { return Text(); } }
            public string PhoneCompanyMain { get { return Text(); } }
            public string PhoneHome { get { return Text(); } }
            public string PhoneHome2 { get { return Text(); } }
            public string PhoneISDNNumber { get { return Text(); } }
            public string PhoneMobile { get { return Text(); } }
            public string PhoneOther { get { return Text(); } }
            public string PhonePrimary { get { return Text(); } }

            /// <summary>
            /// The keys are "ContactMenu." plus the property name, so the Phone* labels here are
            /// kept apart from any same-named member elsewhere.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                return Lookup("ContactMenu." + name);
            }
        }

        /// <summary>Information message boxes.</summary>
        public sealed class InfoMessageSection
        {
            /// <summary>
            /// Each section has its own Category, so "InfoMessage.Category" and
            /// "ErrorMessage.Category" can differ ("Information" and "Error" in English).
            /// </summary>
            public string Category { get { return Text(); } }
            public string RetrievingContact { get { return Text(); } }
            public string ContactLimitReached { get { return Text(); } }

            /// <summary>
            /// Same derivation, with the "InfoMessage." prefix.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                return Lookup("InfoMessage." + name);
            }
        }

        /// <summary>Error message boxes.</summary>
        public sealed class ErrorMessageSection
        {
            /// <summary>
            /// The keys are "ErrorMessage." plus the property name, for example
            /// "ErrorMessage.ErrorFailedToViewFax".
            /// </summary>
            public string Category { get { return Text(); } }
            public string ErrorFailedToPlaySound { get { return Text(); } }
            public string ErrorWebMcURLNotAvailable { get { return Text(); } }
            public string ErrorFailedToViewFax { get { return Text(); } }

            /// <summary>
            /// Same derivation, with the "ErrorMessage." prefix.
            /// </summary>
            private static string Text([CallerMemberName] string name = null)
            {
                return Lookup("ErrorMessage." + name);
            }
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// This value is both the fallback table in Lookup and the starting language of
        /// OILanguageManager. It must stay a key of tables, or the fallback indexer in Lookup
        /// throws KeyNotFoundException.
        /// </summary>
        internal const string DefaultLanguage = "en";

        /// <summary>
        /// Created eagerly when the type initializes. Together with the private constructor, this
        /// instance is the only one.
        /// </summary>
        private static readonly OILanguageController instance = new OILanguageController();

        /// <summary>Language code -> "Section.Member" -> text.</summary>
        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "en", new Dictionary<string, string>
                {
                    { "Common.LorvolinPBX", "Lorvolin PBX" },

                    { "Call.AnswerCall", "Answer" },
                    { "Call.HangUpCall", "Hang Up" },
                    { "Call.ActiveCall", "Active Call" },
                    { "Call.NoCall", "No Call" },
                    { "Call.CallHistory", "Call History" },
                    { "Call.Contact", "Contact" },
                    { "Call.Dial", "Dial" },
                    { "Call.ParkPickup", "Park Pickup" },
                    { "Call.ParkCall", "Park" },
                    { "Call.StatusIncoming", "Incoming Call" },
                    { "Call.StatusRinging", "Ringing" },
                    { "Call.StatusRecall", "Recall" },
                    { "Call.StatusConnected", "Connected" },
                    { "Call.StatusHold", "On Hold" },
                    { "Call.RetrieveCall", "Retrieve" },
                    { "Call.HoldCall", "Hold" },
                    { "Call.WriteMemo", "Write Memo" },
                    { "Call.RedirectCall", "Redirect" },
                    { "Call.StopRecording", "Stop Recording" },
                    { "Call.RecordToVM", "Record to Voice Mail" },
                    { "Call.TransferCall", "Transfer" },
                    { "Call.TransferToVM", "Transfer to Voice Mail" },

                    { "NS1000.PlaybackWithPhone", "Play Back with Phone" },
                    { "NS1000.PlaybackWithPC", "Play Back with PC" },
                    { "NS1000.Settings", "Settings" },
                    { "NS1000.ViewFax", "View Fax" },

                    { "Presence.Presence", "Presence" },

                    { "ContactMenu.CallPhoneFormat", "Call {0}: {1}" },
                    { "ContactMenu.CallNumberFormat", "Call {0}" },
                    { "ContactMenu.SendEmailFormat", "Send E-mail: {0}" },
                    { "ContactMenu.SendEmailToAll", "Send E-mail to All" },
                    { "ContactMenu.NoContactInformation", "No contact information" },
                    { "ContactMenu.PhoneAssistant", "Assistant" },
                    { "ContactMenu.PhoneBusiness", "Business" },
                    { "ContactMenu.PhoneBusiness2", "Business 2" },
                    { "ContactMenu.PhoneCallback", "Callback" },
                    { "ContactMenu.PhoneCar", "Car" },
                    { "ContactMenu.PhoneCompanyMain", "Company Main" },
                    { "ContactMenu.PhoneHome", "Home" },
                    { "ContactMenu.PhoneHome2", "Home 2" },
                    { "ContactMenu.PhoneISDNNumber", "ISDN" },
                    { "ContactMenu.PhoneMobile", "Mobile" },
                    { "ContactMenu.PhoneOther", "Other" },
                    { "ContactMenu.PhonePrimary", "Primary" },

                    { "InfoMessage.Category", "Information" },
                    { "InfoMessage.RetrievingContact", "Retrieving Outlook contacts. Please wait..." },
                    { "InfoMessage.ContactLimitReached", "The limit of 5000 Outlook contacts was reached. Only the first 5000 are used to look up callers." },

                    { "ErrorMessage.Category", "Error" },
                    { "ErrorMessage.ErrorFailedToPlaySound", "The voice message could not be played." },
                    { "ErrorMessage.ErrorWebMcURLNotAvailable", "The Web MC URL is not available." },
                    { "ErrorMessage.ErrorFailedToViewFax", "The fax could not be displayed." },
                }
            },
            {
                "de", new Dictionary<string, string>
                {
                    { "Common.LorvolinPBX", "Lorvolin TK-Anlage" },

                    { "Call.AnswerCall", "Annehmen" },
                    { "Call.HangUpCall", "Auflegen" },
                    { "Call.ActiveCall", "Aktiver Anruf" },
                    { "Call.NoCall", "Kein Anruf" },
                    { "Call.CallHistory", "Anrufliste" },
                    { "Call.Contact", "Kontakt" },
                    { "Call.Dial", "Wählen" },
                    { "Call.ParkPickup", "Geparkten Anruf holen" },
                    { "Call.ParkCall", "Parken" },
                    { "Call.StatusIncoming", "Eingehender Anruf" },
                    { "Call.StatusRinging", "Klingelt" },
                    { "Call.StatusRecall", "Rückruf" },
                    { "Call.StatusConnected", "Verbunden" },
                    { "Call.StatusHold", "Gehalten" },
                    { "Call.RetrieveCall", "Zurückholen" },
                    { "Call.HoldCall", "Halten" },
                    { "Call.WriteMemo", "Notiz schreiben" },
                    { "Call.RedirectCall", "Umleiten" },
                    { "Call.StopRecording", "Aufnahme beenden" },
                    { "Call.RecordToVM", "In Voicemail aufnehmen" },
                    { "Call.TransferCall", "Weiterleiten" },
                    { "Call.TransferToVM", "An Voicemail weiterleiten" },

                    { "NS1000.PlaybackWithPhone", "Am Telefon abspielen" },
                    { "NS1000.PlaybackWithPC", "Am PC abspielen" },
                    { "NS1000.Settings", "Einstellungen" },
                    { "NS1000.ViewFax", "Fax anzeigen" },

                    { "Presence.Presence", "Anwesenheit" },

                    { "ContactMenu.CallPhoneFormat", "{0} anrufen: {1}" },
                    { "ContactMenu.CallNumberFormat", "{0} anrufen" },
                    { "ContactMenu.SendEmailFormat", "E-Mail senden: {0}" },
                    { "ContactMenu.SendEmailToAll", "E-Mail an alle senden" },
                    { "ContactMenu.NoContactInformation", "Keine Kontaktinformationen" },
                    { "ContactMenu.PhoneAssistant", "Assistent" },
                    { "ContactMenu.PhoneBusiness", "Geschäftlich" },
                    { "ContactMenu.PhoneBusiness2", "Geschäftlich 2" },
                    { "ContactMenu.PhoneCallback", "Rückmeldung" },
                    { "ContactMenu.PhoneCar", "Auto" },
                    { "ContactMenu.PhoneCompanyMain", "Firma" },
                    { "ContactMenu.PhoneHome", "Privat" },
                    { "ContactMenu.PhoneHome2", "Privat 2" },
                    { "ContactMenu.PhoneISDNNumber", "ISDN" },
                    { "ContactMenu.PhoneMobile", "Mobil" },
                    { "ContactMenu.PhoneOther", "Weitere" },
                    { "ContactMenu.PhonePrimary", "Haupttelefon" },

                    { "InfoMessage.Category", "Information" },
                    { "InfoMessage.RetrievingContact", "Outlook-Kontakte werden geladen. Bitte warten..." },
                    { "InfoMessage.ContactLimitReached", "Die Grenze von 5000 Outlook-Kontakten wurde erreicht. Nur die ersten 5000 werden zur Anruferkennung verwendet." },

                    { "ErrorMessage.Category", "Fehler" },
                    { "ErrorMessage.ErrorFailedToPlaySound", "Die Sprachnachricht konnte nicht abgespielt werden." },
                    { "ErrorMessage.ErrorWebMcURLNotAvailable", "Die Web-MC-URL ist nicht verfügbar." },
                    { "ErrorMessage.ErrorFailedToViewFax", "Das Fax konnte nicht angezeigt werden." },
                }
            },
        };

        /// <summary>
        /// Each section is created once, along with the instance. The sections hold no state, and
        /// their properties only call the static Lookup, so one shared object per section is
        /// enough.
        /// </summary>
        private readonly CommonSection common = new CommonSection();
        private readonly CallSection call = new CallSection();
        private readonly NS1000Section ns1000 = new NS1000Section();
        private readonly PresenceSection presence = new PresenceSection();
        private readonly ContactMenuSection contactMenu = new ContactMenuSection();
        private readonly InfoMessageSection infoMessage = new InfoMessageSection();
        private readonly ErrorMessageSection errorMessage = new ErrorMessageSection();
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor is private, so callers must go through GetInstance.
        /// </summary>
        private OILanguageController()
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Despite its method-like name, this is a property that returns the shared instance.
        /// </summary>
        public static OILanguageController GetInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// This and the six section properties below return the same object on every call.
        /// </summary>
        public CommonSection Common
        {
            get { return common; }
        }

        public CallSection Call
        {
            get { return call; }
        }

        public NS1000Section NS1000
        {
            get { return ns1000; }
        }

        public PresenceSection Presence
        {
            get { return presence; }
        }

        public ContactMenuSection ContactMenu
        {
            get { return contactMenu; }
        }

        public InfoMessageSection InfoMessage
        {
            get { return infoMessage; }
        }

        public ErrorMessageSection ErrorMessage
        {
            get { return errorMessage; }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The null check is needed because Dictionary.ContainsKey throws on a null key. The match
        /// is case-sensitive against the lowercase keys "en" and "de", which is why
        /// OILanguageManager trims and lowercases a code before asking.
        /// </summary>
        internal static bool HasLanguage(string languageCode)
        {
            return languageCode != null && tables.ContainsKey(languageCode);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The text in the current language (English when the table lacks it).
        /// </summary>
        private static string Lookup(string key)
        {
            // The two locals are filled by the TryGetValue calls below.
            string text;
            Dictionary<string, string> table;
            // TryGetValue keeps an unknown current language from throwing; the code simply moves
            // on to the fallback.
            if (tables.TryGetValue(OILanguageManager.CurrentLanguage, out table) && table.TryGetValue(key, out text))
            {
                // For example, with "de" current and the key "Call.Dial", this returns "Wählen".
                return text;
            }
            // The fallback runs on a miss in the current table. English is tried next, and the key
            // itself is returned last, so a key in neither table, such as "Call.Missing", shows up
            // on screen as "Call.Missing" instead of raising an exception.
            return tables[DefaultLanguage].TryGetValue(key, out text) ? text : key;
        }
        #endregion
    }
}
