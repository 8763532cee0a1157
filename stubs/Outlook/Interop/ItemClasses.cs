// Stand-in for Outlook 2003's object model: the items (contact, mail, distribution list), their recipients,
// address entries and attachments, behaving as Outlook does for what the add-in relies on: Display() opens an
// inspector and raises NewInspector before it returns; Save() raises Write, then ItemAdd (first save, into
// Contacts) or ItemChange; Delete() raises BeforeDelete, then ItemRemove; Close() raises the item's Close, then
// the inspector's Close.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;

namespace OutlookHost
{
    /// <summary>
    /// What all items share: identity (EntryID once saved, CreationTime), the folder they are
    /// saved in, the inspector they are open in, and the item events.
    /// </summary>
    public abstract class OutlookItem : ItemEvents_10_Event
    {
        private readonly ApplicationClass app;
        private ItemEvents_10_OpenEventHandler open;
        private ItemEvents_10_CloseEventHandler close;
        private ItemEvents_10_WriteEventHandler write;
        private ItemEvents_10_BeforeDeleteEventHandler beforeDelete;

        protected OutlookItem(ApplicationClass app)
        {
            this.app = app;
            EntryID = string.Empty;
            CreationTime = DateTime.Now;
        }

        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open
        {
            add { lock (HostEvents.Sync) { open += value; } }
            remove { lock (HostEvents.Sync) { open -= value; } }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { lock (HostEvents.Sync) { close += value; } }
            remove { lock (HostEvents.Sync) { close -= value; } }
        }

        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write
        {
            add { lock (HostEvents.Sync) { write += value; } }
            remove { lock (HostEvents.Sync) { write -= value; } }
        }

        event ItemEvents_10_BeforeDeleteEventHandler ItemEvents_10_Event.BeforeDelete
        {
            add { lock (HostEvents.Sync) { beforeDelete += value; } }
            remove { lock (HostEvents.Sync) { beforeDelete -= value; } }
        }

        public Microsoft.Office.Interop.Outlook.Application Application
        {
            get
            {
                return app;
            }
        }

        /// <summary>Empty until the item is saved.</summary>
        public string EntryID { get; private set; }

        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// Opens the item in a new inspector: NewInspector, then the item's Open (Cancel closes
        /// it again), then the inspector becomes the active window (Activate). An item already
        /// open only has its inspector activated.
        /// </summary>
        public void Display(object Modal)
        {
            if (Inspector != null)
            {
                Inspector.Activate();
                return;
            }
            InspectorClass inspector = new InspectorClass(app, this, app.NextInspectorSlot());
            Inspector = inspector;
            app.OpenInspector(inspector);
            if ((bool)HostEvents.Raise(open, false)[0])
            {
                CloseWindow();
            }
            else if (Inspector == inspector)
            {
                app.ActivateWindow(inspector);
            }
        }

        /// <summary>
        /// Closes the item's inspector: the item's Close (Cancel keeps it open), saving or
        /// discarding the changes, then the inspector's Close. An item not open is only saved or
        /// reverted.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (Inspector != null && (bool)HostEvents.Raise(close, false)[0])
            {
                return;
            }
            if (SaveMode == OlInspectorClose.olSave)
            {
                Save();
            }
            else if (Folder != null)
            {
                Revert();
            }
            CloseWindow();
        }

        /// <summary>
        /// Write (Cancel stops the save), then the first save puts the item into its folder
        /// (EntryID assigned, ItemAdd) and a later one raises ItemChange.
        /// </summary>
        public void Save()
        {
            if ((bool)HostEvents.Raise(write, false)[0])
            {
                return;
            }
            Commit();
            if (Folder != null)
            {
                Folder.ItemsClass.Change(this);
            }
            else if (DefaultFolder != null)
            {
                AddTo(DefaultFolder);
            }
        }

        /// <summary>BeforeDelete (Cancel stops it), ItemRemove, then an open inspector closes.</summary>
        public void Delete()
        {
            if ((bool)HostEvents.Raise(beforeDelete, this, false)[1])
            {
                return;
            }
            MAPIFolderClass folder = Folder;
            Folder = null;
            if (folder != null)
            {
                folder.ItemsClass.Remove(this);
                app.ItemRemoved(this);
            }
            CloseWindow();
        }

        internal MAPIFolderClass Folder { get; private set; }

        internal InspectorClass Inspector { get; private set; }

        internal ApplicationClass App
        {
            get
            {
                return app;
            }
        }

        /// <summary>The inspector's caption.</summary>
        internal abstract string Caption { get; }

        /// <summary>Stores a new item in a folder (EntryID assigned) and raises ItemAdd.</summary>
        internal void AddTo(MAPIFolderClass folder)
        {
            EntryID = NewEntryId();
            Folder = folder;
            folder.ItemsClass.Add(this);
        }

        internal static string NewEntryId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "0700" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        /// <summary>Where Save() puts a new item; null: nowhere.</summary>
        protected virtual MAPIFolderClass DefaultFolder
        {
            get
            {
                return null;
            }
        }

        /// <summary>Keeps the current values as the saved ones.</summary>
        protected virtual void Commit()
        {
        }

        /// <summary>Goes back to the saved values (Close with olDiscard).</summary>
        protected virtual void Revert()
        {
        }

        private void CloseWindow()
        {
            InspectorClass inspector = Inspector;
            if (inspector != null)
            {
                Inspector = null;
                inspector.Closed();
            }
        }
    }

    /// <summary>
    /// Splits "Name &lt;address&gt;" or a bare address into name and address.
    /// </summary>
    internal static class NameAndAddress
    {
        internal static void Split(string text, out string name, out string address)
        {
            text = (text ?? string.Empty).Trim();
            int open = text.IndexOf('<');
            int end = text.IndexOf('>');
            if (open >= 0 && end > open)
            {
                address = text.Substring(open + 1, end - open - 1).Trim();
                name = text.Substring(0, open).Trim().Trim('"');
                if (name.Length == 0)
                {
                    name = address;
                }
            }
            else
            {
                name = text;
                address = text;
            }
        }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A contact; its properties are kept by name, with the last saved values for olDiscard.</summary>
    public class ContactItemClass : OutlookItem, ContactItem
    {
        private Dictionary<string, string> values = new Dictionary<string, string>();
        private Dictionary<string, string> saved = new Dictionary<string, string>();

        internal ContactItemClass(ApplicationClass app)
            : base(app)
        {
        }

        public string FullName { get { return Get(); } set { Set(value); } }
        public string FileAs { get { return Get(); } set { Set(value); } }
        public string Email1Address { get { return Get(); } set { Set(value); } }
        public string Email1AddressType { get { return Get(); } set { Set(value); } }
        public string Email2Address { get { return Get(); } set { Set(value); } }
        public string Email2AddressType { get { return Get(); } set { Set(value); } }
        public string Email3Address { get { return Get(); } set { Set(value); } }
        public string Email3AddressType { get { return Get(); } set { Set(value); } }
        public string AssistantTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Business2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CallbackTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CarTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CompanyMainTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string HomeTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Home2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string ISDNNumber { get { return Get(); } set { Set(value); } }
        public string MobileTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string OtherTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string PrimaryTelephoneNumber { get { return Get(); } set { Set(value); } }

        internal override string Caption
        {
            get
            {
                return (FullName.Length == 0 ? "Untitled" : FullName) + " - Contact";
            }
        }

        protected override MAPIFolderClass DefaultFolder
        {
            get
            {
                return App.SessionClass.Contacts;
            }
        }

        /// <summary>As Outlook does on save: FileAs defaults to the full name, an address's type to SMTP.</summary>
        protected override void Commit()
        {
            lock (HostEvents.Sync)
            {
                if (Get("FileAs").Length == 0)
                {
                    values["FileAs"] = Get("FullName");
                }
                foreach (string n in new[] { "1", "2", "3" })
                {
                    if (Get("Email" + n + "Address").Length > 0 && Get("Email" + n + "AddressType").Length == 0)
                    {
                        values["Email" + n + "AddressType"] = "SMTP";
                    }
                }
                saved = new Dictionary<string, string>(values);
            }
        }

        protected override void Revert()
        {
            lock (HostEvents.Sync)
            {
                values = new Dictionary<string, string>(saved);
            }
        }

        private string Get([CallerMemberName] string name = null)
        {
            lock (HostEvents.Sync)
            {
                string value;
                return values.TryGetValue(name, out value) ? value : string.Empty;
            }
        }

        private void Set(string value, [CallerMemberName] string name = null)
        {
            lock (HostEvents.Sync)
            {
                values[name] = value ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// A mail: a new one from CreateItem (not sent), or a received one the host puts into the
    /// Inbox (sent, with internet headers that MAPIOBJECT answers).
    /// </summary>
    public class MailItemClass : OutlookItem, MailItem
    {
        private readonly RecipientsClass recipients;
        private readonly AttachmentsClass attachments = new AttachmentsClass();

        internal MailItemClass(ApplicationClass app)
            : base(app)
        {
            recipients = new RecipientsClass(app);
            Subject = string.Empty;
            SenderName = string.Empty;
            SenderEmailAddress = string.Empty;
            SenderEmailType = string.Empty;
        }

        public string Subject { get; set; }
        public bool Sent { get; internal set; }
        public string SenderName { get; internal set; }
        public string SenderEmailAddress { get; internal set; }
        public string SenderEmailType { get; internal set; }

        public Recipients Recipients
        {
            get
            {
                return recipients;
            }
        }

        public Attachments Attachments
        {
            get
            {
                return attachments;
            }
        }

        /// <summary>Answers PR_TRANSPORT_MESSAGE_HEADERS (received mails only).</summary>
        public object MAPIOBJECT
        {
            get
            {
                return new MapiPropObject(TransportHeaders, null);
            }
        }

        /// <summary>The internet headers, "Name: value\r\n" lines; null for a new mail.</summary>
        internal string TransportHeaders { get; set; }

        internal RecipientsClass RecipientsClass
        {
            get
            {
                return recipients;
            }
        }

        internal override string Caption
        {
            get
            {
                return (Subject.Length == 0 ? "Untitled" : Subject) + " - Message";
            }
        }
    }

    public class DistListItemClass : OutlookItem, DistListItem
    {
        private readonly List<Recipient> members = new List<Recipient>();

        internal DistListItemClass(ApplicationClass app)
            : base(app)
        {
            DLName = string.Empty;
        }

        public string DLName { get; set; }

        public int MemberCount
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return members.Count;
                }
            }
        }

        public Recipient GetMember(int Index)
        {
            lock (HostEvents.Sync)
            {
                if (Index < 1 || Index > members.Count)
                {
                    throw new ArgumentException("Invalid procedure call or argument: index " + Index);
                }
                return members[Index - 1];
            }
        }

        /// <summary>Adds a recipient, which must resolve.</summary>
        public void AddMember(Recipient Recipient)
        {
            if (!Recipient.Resolve())
            {
                throw new ArgumentException("The recipient " + Recipient.Name + " could not be resolved");
            }
            lock (HostEvents.Sync)
            {
                members.Add(Recipient);
            }
        }

        internal override string Caption
        {
            get
            {
                return (DLName.Length == 0 ? "Untitled" : DLName) + " - Distribution List";
            }
        }

        protected override MAPIFolderClass DefaultFolder
        {
            get
            {
                return App.SessionClass.Contacts;
            }
        }
    }

    public class RecipientsClass : Recipients
    {
        private readonly ApplicationClass app;
        private readonly List<RecipientClass> list = new List<RecipientClass>();

        internal RecipientsClass(ApplicationClass app)
        {
            this.app = app;
        }

        public int Count
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return list.Count;
                }
            }
        }

        public Recipient this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return list[Convert.ToInt32(Index) - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (HostEvents.Sync)
            {
                return list.ToArray().GetEnumerator();
            }
        }

        /// <summary>Adds an unresolved recipient (type To).</summary>
        public Recipient Add(string Name)
        {
            RecipientClass recipient = new RecipientClass(app, Name);
            lock (HostEvents.Sync)
            {
                list.Add(recipient);
            }
            return recipient;
        }

        public void Remove(int Index)
        {
            lock (HostEvents.Sync)
            {
                list.RemoveAt(Index - 1);
            }
        }

        /// <summary>Resolves every recipient; true when all resolved.</summary>
        public bool ResolveAll()
        {
            bool all = true;
            foreach (RecipientClass recipient in this)
            {
                all &= recipient.Resolve();
            }
            return all;
        }

        internal void Add(RecipientClass recipient)
        {
            lock (HostEvents.Sync)
            {
                list.Add(recipient);
            }
        }
    }

    /// <summary>
    /// A recipient. Resolve() finds the name (name or X.500 address) in the session's address
    /// book, else (full name, file-as name or e-mail address) among the contacts, or takes an SMTP
    /// address ("a@b" or "Name &lt;a@b&gt;") as it is.
    /// </summary>
    public class RecipientClass : Recipient
    {
        private readonly ApplicationClass app;
        private AddressEntryClass entry;

        internal RecipientClass(ApplicationClass app, string name)
        {
            this.app = app;
            Name = name ?? string.Empty;
            Type = (int)OlMailRecipientType.olTo;
        }

        public Application Application
        {
            get
            {
                return app;
            }
        }

        public string Name { get; private set; }

        public string Address
        {
            get
            {
                return entry == null ? string.Empty : entry.Address;
            }
        }

        public int Type { get; set; }

        /// <summary>olDistList for a server distribution list of the address book, else olUser.</summary>
        public OlDisplayType DisplayType
        {
            get
            {
                return entry != null && entry.Members != null ? OlDisplayType.olDistList : OlDisplayType.olUser;
            }
        }

        public bool Resolved
        {
            get
            {
                return entry != null;
            }
        }

        public AddressEntry AddressEntry
        {
            get
            {
                return entry;
            }
        }

        public bool Resolve()
        {
            if (entry != null)
            {
                return true;
            }
            entry = app.SessionClass.FindAddressEntry(Name);
            if (entry != null)
            {
                Name = entry.Name;
                return true;
            }
            foreach (ContactItemClass contact in app.SessionClass.Contacts.ItemsClass.Snapshot().OfType<ContactItemClass>())
            {
                string[] emails = { contact.Email1Address, contact.Email2Address, contact.Email3Address };
                string matched = emails.FirstOrDefault(e => e.Length > 0 && string.Equals(e, Name, StringComparison.OrdinalIgnoreCase));
                if (matched == null && (string.Equals(contact.FullName, Name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(contact.FileAs, Name, StringComparison.OrdinalIgnoreCase)))
                {
                    matched = emails.FirstOrDefault(e => e.Length > 0);
                }
                if (matched != null)
                {
                    Name = contact.FullName;
                    entry = app.SessionClass.FindAddressEntry(matched) ?? new AddressEntryClass(app, contact.FullName, matched);
                    return true;
                }
            }
            string name;
            string address;
            NameAndAddress.Split(Name, out name, out address);
            if (address.Contains("@"))
            {
                Name = name;
                entry = new AddressEntryClass(app, name, address);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// An address: an SMTP one, or an entry of the session's address book (an Exchange user or a
    /// server distribution list, type "EX" with an X.500 address), which the host adds.
    /// </summary>
    public class AddressEntryClass : AddressEntry
    {
        private readonly ApplicationClass app;
        private readonly AddressEntriesClass members;

        internal AddressEntryClass(ApplicationClass app, string name, string address)
            : this(app, name, address, "SMTP", address, null)
        {
        }

        /// <param name="members">the members of a server distribution list; null for a user</param>
        internal AddressEntryClass(ApplicationClass app, string name, string address, string type, string smtpAddress, AddressEntriesClass members)
        {
            this.app = app;
            Name = name;
            Address = address;
            Type = type;
            SmtpAddress = smtpAddress;
            this.members = members;
        }

        public Application Application
        {
            get
            {
                return app;
            }
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public string Type { get; private set; }

        public AddressEntries Members
        {
            get
            {
                return members;
            }
        }

        /// <summary>Answers PR_SMTP_ADDRESS (a server distribution list has none here).</summary>
        public object MAPIOBJECT
        {
            get
            {
                return new MapiPropObject(null, SmtpAddress);
            }
        }

        internal string SmtpAddress { get; private set; }
    }

    /// <summary>The members of a server distribution list.</summary>
    public class AddressEntriesClass : AddressEntries
    {
        private readonly AddressEntry[] entries;

        internal AddressEntriesClass(IEnumerable<AddressEntry> entries)
        {
            this.entries = entries.ToArray();
        }

        public int Count
        {
            get
            {
                return entries.Length;
            }
        }

        public AddressEntry this[object Index]
        {
            get
            {
                return entries[Convert.ToInt32(Index) - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }

    public class AttachmentsClass : Attachments
    {
        private readonly List<AttachmentClass> list = new List<AttachmentClass>();

        internal AttachmentsClass()
        {
        }

        public int Count
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return list.Count;
                }
            }
        }

        public Attachment this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return list[Convert.ToInt32(Index) - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (HostEvents.Sync)
            {
                return list.ToArray().GetEnumerator();
            }
        }

        /// <summary>The mail keeps a copy of the file's bytes, as Outlook does.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            string path = Convert.ToString(Source);
            AttachmentClass attachment = new AttachmentClass(System.IO.Path.GetFileName(path), File.ReadAllBytes(path));
            lock (HostEvents.Sync)
            {
                list.Add(attachment);
            }
            return attachment;
        }
    }

    public class AttachmentClass : Attachment
    {
        private readonly byte[] content;

        internal AttachmentClass(string fileName, byte[] content)
        {
            FileName = fileName;
            this.content = content;
        }

        public string FileName { get; private set; }

        /// <summary>Writes the attached file to Path.</summary>
        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, content);
        }
    }
}
