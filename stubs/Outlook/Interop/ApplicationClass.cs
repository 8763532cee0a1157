// Stand-in for Outlook 2003's object model: the application, its session (one store with an Inbox and a
// Contacts folder, and an Exchange address book), folders and their Items, and the windows (explorers and inspectors), behaving as Outlook
// does for what the add-in relies on. Objects are managed, not COM: Marshal.ReleaseComObject throws on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using OutlookHost;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook's Application. A new one has a session with an Inbox and a Contacts folder and one
    /// open main explorer showing the Inbox, which is the active window.
    /// </summary>
    public class ApplicationClass : Application
    {
        private readonly NameSpaceClass session;
        private readonly ExplorersClass explorers = new ExplorersClass();
        private readonly InspectorsClass inspectors = new InspectorsClass();
        /// <summary>Open windows, the most recently activated first.</summary>
        private readonly List<object> recentWindows = new List<object>();
        private int inspectorSlot;
        private int explorerSlot;

        public ApplicationClass()
        {
            session = new NameSpaceClass(this);
            ExplorerClass main = new ExplorerClass(this, session.Inbox, explorerSlot++);
            explorers.List.Add(main);
            recentWindows.Add(main);
        }

        public NameSpace Session
        {
            get
            {
                return session;
            }
        }

        public Explorers Explorers
        {
            get
            {
                return explorers;
            }
        }

        public Inspectors Inspectors
        {
            get
            {
                return inspectors;
            }
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Only the MAPI namespace exists", "Type");
            }
            return session;
        }

        /// <summary>A new, unsaved item; a contact or list goes to Contacts on Save().</summary>
        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olContactItem:
                    return new ContactItemClass(this);
                case OlItemType.olMailItem:
                    return new MailItemClass(this);
                case OlItemType.olDistributionListItem:
                    return new DistListItemClass(this);
                default:
                    // Only contacts, mails and distribution lists can be created here; other types
                    // such as appointments, tasks or notes throw ArgumentException, whereas
                    // Outlook creates them.
                    throw new ArgumentException("Item type " + ItemType + " is not supported by this stand-in");
            }
        }

        public object ActiveWindow()
        {
            lock (HostEvents.Sync)
            {
                return recentWindows.FirstOrDefault();
            }
        }

        public Explorer ActiveExplorer()
        {
            lock (HostEvents.Sync)
            {
                return recentWindows.OfType<ExplorerClass>().FirstOrDefault();
            }
        }

        public Inspector ActiveInspector()
        {
            lock (HostEvents.Sync)
            {
                return recentWindows.OfType<InspectorClass>().FirstOrDefault();
            }
        }

        internal NameSpaceClass SessionClass
        {
            get
            {
                return session;
            }
        }

        /// <summary>Open explorers and inspectors, explorers first, each in opening order.</summary>
        internal object[] Windows
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return explorers.List.Cast<object>().Concat(inspectors.List).ToArray();
                }
            }
        }

        internal IEnumerable<CommandBarsClass> AllCommandBars()
        {
            lock (HostEvents.Sync)
            {
                return explorers.List.Select(e => e.Bars).Concat(inspectors.List.Select(i => i.Bars)).ToArray();
            }
        }

        /// <summary>Makes the window the active one; raises its Activate when it was not.</summary>
        internal void ActivateWindow(object window)
        {
            lock (HostEvents.Sync)
            {
                if (!recentWindows.Contains(window) || recentWindows[0] == window)
                {
                    return;
                }
                recentWindows.Remove(window);
                recentWindows.Insert(0, window);
            }
            RaiseActivate(window);
        }

        internal void RaiseActivate(object window)
        {
            ExplorerClass explorer = window as ExplorerClass;
            if (explorer != null)
            {
                explorer.RaiseActivate();
            }
            else
            {
                ((InspectorClass)window).RaiseActivate();
            }
        }

        /// <summary>Adds a new inspector (not yet active) and raises NewInspector.</summary>
        internal void OpenInspector(InspectorClass inspector)
        {
            lock (HostEvents.Sync)
            {
                inspectors.List.Add(inspector);
                recentWindows.Add(inspector);
            }
            inspectors.RaiseNewInspector(inspector);
        }

        /// <summary>
        /// Opens another main window showing the folder: NewExplorer, then the window becomes the
        /// active one (Activate).
        /// </summary>
        internal ExplorerClass OpenExplorer(MAPIFolder folder)
        {
            ExplorerClass explorer;
            lock (HostEvents.Sync)
            {
                explorer = new ExplorerClass(this, (MAPIFolderClass)folder, explorerSlot++);
                explorers.List.Add(explorer);
                recentWindows.Add(explorer);
            }
            explorers.RaiseNewExplorer(explorer);
            ActivateWindow(explorer);
            return explorer;
        }

        /// <summary>Removes a closed window; the window used before it becomes active again.</summary>
        internal void WindowClosed(object window)
        {
            object next = null;
            lock (HostEvents.Sync)
            {
                bool wasActive = recentWindows.FirstOrDefault() == window;
                recentWindows.Remove(window);
                explorers.List.Remove(window as ExplorerClass);
                inspectors.List.Remove(window as InspectorClass);
                if (wasActive)
                {
                    next = recentWindows.FirstOrDefault();
                }
            }
            if (next != null)
            {
                RaiseActivate(next);
            }
        }

        internal int NextInspectorSlot()
        {
            lock (HostEvents.Sync)
            {
                return inspectorSlot++;
            }
        }

        /// <summary>A deleted item leaves every explorer's selection.</summary>
        internal void ItemRemoved(object item)
        {
            foreach (ExplorerClass explorer in Windows.OfType<ExplorerClass>())
            {
                explorer.Deselect(item);
            }
        }
    }

    /// <summary>
    /// The MAPI session: one store holding the Inbox and Contacts folders, and the Exchange
    /// server's address book (Global Address List) of users and server distribution lists.
    /// </summary>
    public class NameSpaceClass : NameSpace
    {
        /// <summary>The start of the X.500 addresses of the Exchange organisation's recipients.</summary>
        private const string RecipientsContainer = "/o=Example/ou=First Administrative Group/cn=Recipients/cn=";

        private readonly ApplicationClass app;
        private readonly List<AddressEntryClass> addressBook = new List<AddressEntryClass>();

        internal NameSpaceClass(ApplicationClass app)
        {
            this.app = app;
            StoreID = "0000000038A1BB1005E5101AA1BB08002B2A56C20000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Inbox = new MAPIFolderClass("Inbox", StoreID);
            Contacts = new MAPIFolderClass("Contacts", StoreID);
        }

        internal string StoreID { get; private set; }
        internal MAPIFolderClass Inbox { get; private set; }
        internal MAPIFolderClass Contacts { get; private set; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox:
                    return Inbox;
                case OlDefaultFolders.olFolderContacts:
                    return Contacts;
                default:
                    // Only the Inbox and Contacts folders exist here, so any other default folder,
                    // such as Calendar, Sent Items or Deleted Items, throws this COMException;
                    // Outlook returns those folders.
                    throw new COMException("The operation failed.", unchecked((int)0x8004010F));
            }
        }

        /// <summary>The saved item with that EntryID; a COMException (MAPI_E_NOT_FOUND) when none.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            if (HostEvents.IsMissing(EntryIDStore) || string.Equals(Convert.ToString(EntryIDStore), StoreID, StringComparison.OrdinalIgnoreCase))
            {
                foreach (MAPIFolderClass folder in new[] { Inbox, Contacts })
                {
                    OutlookItem item = folder.ItemsClass.Snapshot().OfType<OutlookItem>().FirstOrDefault(
                        i => !string.IsNullOrEmpty(EntryIDItem) && string.Equals(i.EntryID, EntryIDItem, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        return item;
                    }
                }
            }
            throw new COMException("The operation failed. An object could not be found.", unchecked((int)0x8004010F));
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new RecipientClass(app, RecipientName);
        }

        /// <summary>
        /// Adds an Exchange user (members null) or a server distribution list of address book
        /// entries; its address is an X.500 one of type "EX" made from the alias.
        /// </summary>
        internal AddressEntryClass AddAddressEntry(string name, string alias, string smtpAddress, IEnumerable<AddressEntry> members)
        {
            string address = RecipientsContainer + alias;
            lock (HostEvents.Sync)
            {
                if (FindAddressEntry(name) != null || FindAddressEntry(address) != null)
                {
                    throw new ArgumentException("The address book already has " + name + " or " + address);
                }
                AddressEntryClass entry = new AddressEntryClass(app, name, address, "EX", smtpAddress,
                    members == null ? null : new AddressEntriesClass(members));
                addressBook.Add(entry);
                return entry;
            }
        }

        /// <summary>The address book entry with that name or X.500 address; null when none.</summary>
        internal AddressEntryClass FindAddressEntry(string nameOrAddress)
        {
            lock (HostEvents.Sync)
            {
                return addressBook.FirstOrDefault(e => string.Equals(e.Name, nameOrAddress, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.Address, nameOrAddress, StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    public class MAPIFolderClass : MAPIFolder
    {
        internal MAPIFolderClass(string name, string storeId)
        {
            Name = name;
            StoreID = storeId;
            EntryID = OutlookItem.NewEntryId();
            ItemsClass = new ItemsClass();
        }

        public string Name { get; private set; }
        public string EntryID { get; private set; }
        public string StoreID { get; private set; }

        public Items Items
        {
            get
            {
                return ItemsClass;
            }
        }

        internal ItemsClass ItemsClass { get; private set; }
    }

    /// <summary>A folder's items (one object per folder, so all its subscribers get the events).</summary>
    public class ItemsClass : Items
    {
        private readonly List<object> list = new List<object>();

        internal ItemsClass()
        {
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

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

        public object this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    // The index is always converted to a number here, so a non-numeric string
                    // throws FormatException, whereas Outlook also accepts a value to match
                    // against the item's default property.
                    int i = Convert.ToInt32(Index);
                    if (i < 1 || i > list.Count)
                    {
                        throw new COMException("Array index out of bounds.", unchecked((int)0x80020009));
                    }
                    return list[i - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Snapshot().GetEnumerator();
        }

        internal object[] Snapshot()
        {
            lock (HostEvents.Sync)
            {
                return list.ToArray();
            }
        }

        internal void Add(object item)
        {
            lock (HostEvents.Sync)
            {
                list.Add(item);
            }
            HostEvents.Raise(ItemAdd, item);
        }

        internal void Change(object item)
        {
            HostEvents.Raise(ItemChange, item);
        }

        internal void Remove(object item)
        {
            lock (HostEvents.Sync)
            {
                list.Remove(item);
            }
            HostEvents.Raise(ItemRemove);
        }
    }

    public class ExplorersClass : Explorers
    {
        internal readonly List<ExplorerClass> List = new List<ExplorerClass>();

        internal ExplorersClass()
        {
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return List.Count;
                }
            }
        }

        public Explorer this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    // An index outside 1 to Count throws ArgumentOutOfRangeException from the list
                    // here, not the COMException Outlook raises for a bad index.
                    return List[Convert.ToInt32(Index) - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (HostEvents.Sync)
            {
                return List.ToArray().GetEnumerator();
            }
        }

        internal void RaiseNewExplorer(ExplorerClass explorer)
        {
            HostEvents.Raise(NewExplorer, explorer);
        }
    }

    public class InspectorsClass : Inspectors
    {
        internal readonly List<InspectorClass> List = new List<InspectorClass>();

        internal InspectorsClass()
        {
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return List.Count;
                }
            }
        }

        public Inspector this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    // An index outside 1 to Count throws ArgumentOutOfRangeException from the list
                    // here, not the COMException Outlook raises for a bad index.
                    return List[Convert.ToInt32(Index) - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (HostEvents.Sync)
            {
                return List.ToArray().GetEnumerator();
            }
        }

        internal void RaiseNewInspector(InspectorClass inspector)
        {
            HostEvents.Raise(NewInspector, inspector);
        }
    }

    /// <summary>A folder window. Its Selection is a copy taken when read.</summary>
    public class ExplorerClass : Explorer
    {
        private readonly ApplicationClass app;
        private readonly CommandBarsClass bars;
        private readonly List<object> selection = new List<object>();
        private MAPIFolderClass folder;
        private bool closed;
        private ExplorerEvents_10_ActivateEventHandler activate;
        private ExplorerEvents_10_SelectionChangeEventHandler selectionChange;
        private ExplorerEvents_10_CloseEventHandler close;

        internal ExplorerClass(ApplicationClass app, MAPIFolderClass folder, int slot)
        {
            this.app = app;
            this.folder = folder;
            Rectangle bounds = new Rectangle(20 * slot, 20 * slot, 800, 600);
            bars = new CommandBarsClass(() => bounds, app.AllCommandBars);
        }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate
        {
            add { lock (HostEvents.Sync) { activate += value; } }
            remove { lock (HostEvents.Sync) { activate -= value; } }
        }

        event ExplorerEvents_10_SelectionChangeEventHandler ExplorerEvents_10_Event.SelectionChange
        {
            add { lock (HostEvents.Sync) { selectionChange += value; } }
            remove { lock (HostEvents.Sync) { selectionChange -= value; } }
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { lock (HostEvents.Sync) { close += value; } }
            remove { lock (HostEvents.Sync) { close -= value; } }
        }

        public CommandBars CommandBars
        {
            get
            {
                return bars;
            }
        }

        public Selection Selection
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return new SelectionClass(selection.ToArray());
                }
            }
        }

        /// <summary>Switching folders empties the selection and raises SelectionChange.</summary>
        public MAPIFolder CurrentFolder
        {
            get
            {
                return folder;
            }
            set
            {
                // Switching folders raises only SelectionChange here; Outlook also raises the
                // explorer's BeforeFolderSwitch and FolderSwitch events.
                folder = (MAPIFolderClass)value;
                Select(new object[0]);
            }
        }

        public string Caption
        {
            get
            {
                return folder.Name + " - Microsoft Outlook";
            }
        }

        public void Activate()
        {
            app.ActivateWindow(this);
        }

        /// <summary>Raises Close, then the window is gone.</summary>
        public void Close()
        {
            if (!closed)
            {
                closed = true;
                HostEvents.Raise(close);
                app.WindowClosed(this);
            }
        }

        internal CommandBarsClass Bars
        {
            get
            {
                return bars;
            }
        }

        internal void RaiseActivate()
        {
            HostEvents.Raise(activate);
        }

        /// <summary>Replaces the selection (items of the current folder) and raises SelectionChange.</summary>
        internal void Select(IEnumerable<object> items)
        {
            lock (HostEvents.Sync)
            {
                selection.Clear();
                selection.AddRange(items);
            }
            HostEvents.Raise(selectionChange);
        }

        internal void Deselect(object item)
        {
            bool removed;
            lock (HostEvents.Sync)
            {
                removed = selection.Remove(item);
            }
            if (removed)
            {
                HostEvents.Raise(selectionChange);
            }
        }
    }

    /// <summary>An item window. Closing it makes CurrentItem null.</summary>
    public class InspectorClass : Inspector
    {
        private readonly ApplicationClass app;
        private readonly CommandBarsClass bars;
        private OutlookItem item;
        private InspectorEvents_10_ActivateEventHandler activate;
        private InspectorEvents_10_CloseEventHandler close;

        internal InspectorClass(ApplicationClass app, OutlookItem item, int slot)
        {
            this.app = app;
            this.item = item;
            Rectangle bounds = new Rectangle(60 + 30 * (slot % 8), 60 + 30 * (slot % 8), 640, 480);
            bars = new CommandBarsClass(() => bounds, app.AllCommandBars);
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { lock (HostEvents.Sync) { activate += value; } }
            remove { lock (HostEvents.Sync) { activate -= value; } }
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { lock (HostEvents.Sync) { close += value; } }
            remove { lock (HostEvents.Sync) { close -= value; } }
        }

        public CommandBars CommandBars
        {
            get
            {
                return bars;
            }
        }

        public object CurrentItem
        {
            get
            {
                return item;
            }
        }

        public string Caption
        {
            get
            {
                OutlookItem current = item;
                return current == null ? string.Empty : current.Caption;
            }
        }

        public bool IsWordMail()
        {
            // This always returns false here, whereas Outlook returns true when the item is being
            // edited with Word as the mail editor.
            return false;
        }

        public void Activate()
        {
            app.ActivateWindow(this);
        }

        /// <summary>Closes the window as its item's Close(SaveMode) does.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            OutlookItem current = item;
            if (current != null)
            {
                current.Close(SaveMode);
            }
        }

        internal CommandBarsClass Bars
        {
            get
            {
                return bars;
            }
        }

        internal void RaiseActivate()
        {
            HostEvents.Raise(activate);
        }

        /// <summary>Raises Close (CurrentItem still set), then the window is gone.</summary>
        internal void Closed()
        {
            HostEvents.Raise(close);
            item = null;
            app.WindowClosed(this);
        }
    }

    public class SelectionClass : Selection
    {
        private readonly object[] items;

        internal SelectionClass(object[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get
            {
                return items.Length;
            }
        }

        public object this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > items.Length)
                {
                    throw new COMException("Array index out of bounds.", unchecked((int)0x80020009));
                }
                return items[i - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
