// Stand-in for Outlook 2003's object model (the PIA Microsoft.Office.Interop.Outlook): its interfaces, event
// interfaces, delegates and enums under the PIA's names, with only the members the add-in and the host use.
// As in the PIA, a coclass interface (Application, Explorer, Inspector, ContactItem ...) combines the default
// interface (_X) with the event interface; where a method and an event share a name (Close, Activate), using
// the member through the coclass interface is ambiguous (CS0467) and subscribing needs the event interface.
// The classes that implement them are in ApplicationClass.cs and ItemClasses.cs. No type here is named
// Exception (the PIA's Exception interface is left out on purpose).
using System;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    #region Enums

    public enum OlItemType
    {
        olMailItem = 0,
        olContactItem = 2,
        olDistributionListItem = 7
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6,
        olFolderContacts = 10
    }

    public enum OlDisplayType
    {
        olUser = 0,
        olDistList = 1
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    #endregion

    #region Delegates

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();

    #endregion

    #region Application, NameSpace, folders

    /// <summary>
    /// These are plain managed interfaces, while the PIA's interfaces carry ComImport and Guid
    /// attributes and are backed by Outlook's COM objects; here a call reaches only the managed
    /// class that implements the interface, and no COM marshalling or reference counting takes
    /// place.
    /// </summary>
    public interface _Application
    {
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
        /// <summary>The active window: an Explorer or an Inspector.</summary>
        object ActiveWindow();
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
    }

    /// <summary>
    /// In the PIA the Application coclass interface also inherits the application event interface
    /// (with events such as NewMail and ItemSend); here it adds nothing to _Application, so no
    /// application-level event can be subscribed through it.
    /// </summary>
    public interface Application : _Application
    {
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore);
        Recipient CreateRecipient(string RecipientName);
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        string StoreID { get; }
        Items Items { get; }
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        object this[object Index] { get; }
    }

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
        event ItemsEvents_ItemChangeEventHandler ItemChange;
        event ItemsEvents_ItemRemoveEventHandler ItemRemove;
    }

    public interface Items : _Items, ItemsEvents_Event
    {
    }

    #endregion

    #region Windows

    public interface _Explorers : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        Explorer this[object Index] { get; }
    }

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        Inspector this[object Index] { get; }
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    public interface _Explorer
    {
        CommandBars CommandBars { get; }
        Selection Selection { get; }
        MAPIFolder CurrentFolder { get; set; }
        string Caption { get; }
        void Activate();
        void Close();
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface _Inspector
    {
        CommandBars CommandBars { get; }
        /// <summary>The item shown; null once the inspector is closed.</summary>
        object CurrentItem { get; }
        string Caption { get; }
        bool IsWordMail();
        void Activate();
        void Close(OlInspectorClose SaveMode);
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        object this[object Index] { get; }
    }

    #endregion

    #region Items

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
    }

    public interface _ContactItem
    {
        Application Application { get; }
        string EntryID { get; }
        DateTime CreationTime { get; }
        string FullName { get; set; }
        string FileAs { get; set; }
        string Email1Address { get; set; }
        string Email1AddressType { get; set; }
        string Email2Address { get; set; }
        string Email2AddressType { get; set; }
        string Email3Address { get; set; }
        string Email3AddressType { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string ISDNNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        void Display(object Modal);
        void Close(OlInspectorClose SaveMode);
        void Save();
        void Delete();
    }

    public interface ContactItem : _ContactItem, ItemEvents_10_Event
    {
    }

    public interface _MailItem
    {
        Application Application { get; }
        string EntryID { get; }
        DateTime CreationTime { get; }
        string Subject { get; set; }
        bool Sent { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        /// <summary>The message's IMAPIProp (see OutlookHost.IMAPIProp).</summary>
        object MAPIOBJECT { get; }
        void Display(object Modal);
        void Close(OlInspectorClose SaveMode);
        void Delete();
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface _DistListItem
    {
        Application Application { get; }
        string EntryID { get; }
        DateTime CreationTime { get; }
        string DLName { get; set; }
        int MemberCount { get; }
        /// <summary>1-based.</summary>
        Recipient GetMember(int Index);
        void AddMember(Recipient Recipient);
        void Display(object Modal);
        void Close(OlInspectorClose SaveMode);
        void Save();
        void Delete();
    }

    public interface DistListItem : _DistListItem, ItemEvents_10_Event
    {
    }

    #endregion

    #region Recipients, address entries, attachments

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        /// <summary>1-based.</summary>
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface Recipient
    {
        Application Application { get; }
        string Name { get; }
        string Address { get; }
        /// <summary>An OlMailRecipientType value.</summary>
        int Type { get; set; }
        OlDisplayType DisplayType { get; }
        bool Resolved { get; }
        /// <summary>null until the recipient is resolved.</summary>
        AddressEntry AddressEntry { get; }
        bool Resolve();
    }

    public interface AddressEntries : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        AddressEntry this[object Index] { get; }
    }

    public interface AddressEntry
    {
        Application Application { get; }
        string Name { get; }
        string Address { get; }
        /// <summary>The address type: "SMTP", or "EX" for an entry of the Exchange address book.</summary>
        string Type { get; }
        /// <summary>The members of a distribution list; null for a single address.</summary>
        AddressEntries Members { get; }
        /// <summary>The entry's IMAPIProp (see OutlookHost.IMAPIProp).</summary>
        object MAPIOBJECT { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        Attachment this[object Index] { get; }
        /// <summary>Attaches a copy of the file at Source (a path).</summary>
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Attachment
    {
        string FileName { get; }
        void SaveAsFile(string Path);
    }

    #endregion
}
