// Stand-in for the Office 2003 command bars (Microsoft.Office.Core in office.dll) as Outlook 2003 gives them to
// an add-in: the interfaces under the PIA's names with the members the add-in uses, and classes that behave as
// Office does for them. Each Outlook window (explorer, inspector) has its own CommandBars.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OutlookHost;
using stdole;

namespace Microsoft.Office.Core
{
    #region Enums

    public enum MsoBarPosition
    {
        msoBarTop = 1,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlComboBox = 4
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum MsoComboStyle
    {
        msoComboNormal = 0,
        msoComboLabel = 1
    }

    public enum MsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1
    }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    #endregion

    #region Delegates and interfaces

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    public interface CommandBars : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based index or the bar's name.</summary>
        CommandBar this[object Index] { get; }
        CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
        /// <summary>The window's controls that match every given criterion; null when none does.</summary>
        CommandBarControls FindControls(object Type, object Id, object Tag, object Visible);
    }

    public interface CommandBar
    {
        int Id { get; }
        string Name { get; set; }
        string NameLocal { get; set; }
        bool Visible { get; set; }
        int RowIndex { get; set; }
        MsoBarPosition Position { get; }
        CommandBarControls Controls { get; }
        void Delete();
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
    }

    public interface CommandBarControl
    {
        int Id { get; }
        MsoControlType Type { get; }
        CommandBar Parent { get; }
        string Caption { get; set; }
        string TooltipText { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
        bool BeginGroup { get; set; }
        string Tag { get; set; }
        string Parameter { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        /// <summary>Screen coordinate of the control's top edge.</summary>
        int Top { get; }
        /// <summary>Screen coordinate of the control's left edge.</summary>
        int Left { get; }
    }

    public interface _CommandBarButton : CommandBarControl
    {
        MsoButtonStyle Style { get; set; }
        MsoButtonState State { get; set; }
        IPictureDisp Picture { get; set; }
        IPictureDisp Mask { get; set; }
    }

    public interface _CommandBarButtonEvents_Event
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarButton : _CommandBarButton, _CommandBarButtonEvents_Event
    {
    }

    public interface _CommandBarComboBox : CommandBarControl
    {
        MsoComboStyle Style { get; set; }
        string Text { get; set; }
        /// <summary>1-based index of the list entry shown in the box, 0 when the text is none of them.</summary>
        int ListIndex { get; set; }
        int ListCount { get; }
        int DropDownWidth { get; set; }
        /// <summary>Adds an entry; Index (1-based) inserts before that entry, Missing appends.</summary>
        void AddItem(string Text, object Index);
        /// <summary>Empties the list and the text.</summary>
        void Clear();
        /// <summary>The list entry at the 1-based index (the PIA's indexed property List).</summary>
        string get_List(int Index);
    }

    public interface _CommandBarComboBoxEvents_Event
    {
        event _CommandBarComboBoxEvents_ChangeEventHandler Change;
    }

    public interface CommandBarComboBox : _CommandBarComboBox, _CommandBarComboBoxEvents_Event
    {
    }

    #endregion

    #region Classes

    /// <summary>
    /// The command bars of one window. The window gives its screen rectangle (for the controls'
    /// positions) and the command bars of all open windows (Click and Change reach every control
    /// with the same Tag in all of them, as in Office).
    /// </summary>
    public class CommandBarsClass : CommandBars
    {
        private static int nextBarId = 1;
        private readonly List<CommandBarClass> bars = new List<CommandBarClass>();
        private readonly Func<Rectangle> windowBounds;
        private readonly Func<IEnumerable<CommandBarsClass>> allWindows;

        internal CommandBarsClass(Func<Rectangle> windowBounds, Func<IEnumerable<CommandBarsClass>> allWindows)
        {
            this.windowBounds = windowBounds;
            this.allWindows = allWindows;

            // The built-in bars every Outlook window has; the add-in's bars dock below them.
            AddBar("Menu Bar", MsoBarPosition.msoBarMenuBar).Visible = true;
            // Each window gets only Menu Bar and Standard here, while Outlook windows have more
            // built-in bars than these two, so Count, 1-based indexes and the RowIndex of added
            // bars differ from Outlook's.
            AddBar("Standard", MsoBarPosition.msoBarTop).Visible = true;
        }

        public int Count
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return bars.Count;
                }
            }
        }

        public CommandBar this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    if (Index is string name)
                    {
                        CommandBarClass bar = bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (bar == null)
                        {
                            throw new ArgumentException("Invalid procedure call or argument: no command bar named " + name);
                        }
                        return bar;
                    }
                    int i = Convert.ToInt32(Index);
                    if (i < 1 || i > bars.Count)
                    {
                        throw new ArgumentException("Invalid procedure call or argument: index " + i);
                    }
                    return bars[i - 1];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Bars.GetEnumerator();
        }

        /// <summary>
        /// New bars are hidden, as in Office; a second bar with a name already in use is refused.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            // MenuBar and Temporary are ignored in this stub; in Office, MenuBar true makes the
            // new bar replace the active menu bar, and Temporary true makes the bar go away when
            // the application closes.
            MsoBarPosition position = HostEvents.IsMissing(Position) ? MsoBarPosition.msoBarTop : (MsoBarPosition)Convert.ToInt32(Position);
            lock (HostEvents.Sync)
            {
                string name = HostEvents.IsMissing(Name) ? "Custom " + (bars.Count + 1) : Convert.ToString(Name);
                if (bars.Any(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("Invalid procedure call or argument: a command bar named '" + name + "' exists");
                }
                return AddBar(name, position);
            }
        }

        public CommandBarControls FindControls(object Type, object Id, object Tag, object Visible)
        {
            lock (HostEvents.Sync)
            {
                List<CommandBarControlClass> found = bars.SelectMany(b => b.ControlList).Where(c =>
                    (HostEvents.IsMissing(Type) || (int)c.Type == Convert.ToInt32(Type))
                    && (HostEvents.IsMissing(Id) || c.Id == Convert.ToInt32(Id))
                    && (HostEvents.IsMissing(Tag) || c.Tag == Convert.ToString(Tag))
                    && (HostEvents.IsMissing(Visible) || !Convert.ToBoolean(Visible) || c.Visible)).ToList();
                return found.Count == 0 ? null : new CommandBarControlsClass(null, found);
            }
        }

        /// <summary>A copy of the bars, in creation order.</summary>
        internal CommandBarClass[] Bars
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return bars.ToArray();
                }
            }
        }

        internal IEnumerable<CommandBarsClass> AllWindows
        {
            get
            {
                return allWindows();
            }
        }

        internal void Remove(CommandBarClass bar)
        {
            lock (HostEvents.Sync)
            {
                bars.Remove(bar);
            }
        }

        /// <summary>
        /// Screen rectangle of a bar: visible docked bars take one row each below the title bar,
        /// in RowIndex order; other bars have no area.
        /// </summary>
        internal Rectangle BoundsOf(CommandBarClass bar)
        {
            Rectangle window = windowBounds();
            lock (HostEvents.Sync)
            {
                int top = window.Top + 24;
                // Each visible docked bar here takes a full row of its own, 26 pixels high, below
                // a fixed 24-pixel offset; Office puts several toolbars on one row where they fit
                // and takes the rows from the real window layout, so bar and control positions
                // here are estimates.
                foreach (CommandBarClass docked in bars.Where(b => b.Visible && b.Position != MsoBarPosition.msoBarPopup).OrderBy(b => b.RowIndex))
                {
                    if (docked == bar)
                    {
                        return new Rectangle(window.Left + 2, top, window.Width - 4, 26);
                    }
                    top += 26;
                }
            }
            return new Rectangle(window.Left, window.Top, 0, 0);
        }

        private CommandBarClass AddBar(string name, MsoBarPosition position)
        {
            // A docked bar gets a new row below the others; popups have no row.
            int row = position == MsoBarPosition.msoBarPopup ? 0
                : bars.Where(b => b.Position != MsoBarPosition.msoBarPopup).Select(b => b.RowIndex).DefaultIfEmpty(0).Max() + 1;
            CommandBarClass bar = new CommandBarClass(this, nextBarId++, name, position, row);
            bars.Add(bar);
            return bar;
        }
    }

    public class CommandBarClass : CommandBar
    {
        private readonly List<CommandBarControlClass> controls = new List<CommandBarControlClass>();
        private CommandBarsClass owner;

        internal CommandBarClass(CommandBarsClass owner, int id, string name, MsoBarPosition position, int rowIndex)
        {
            this.owner = owner;
            Id = id;
            Name = name;
            NameLocal = name;
            Position = position;
            RowIndex = rowIndex;
        }

        public int Id { get; private set; }
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public bool Visible { get; set; }
        public int RowIndex { get; set; }
        public MsoBarPosition Position { get; private set; }

        public CommandBarControls Controls
        {
            get
            {
                return new CommandBarControlsClass(this, controls);
            }
        }

        /// <summary>Removes the bar and its controls from the window.</summary>
        public void Delete()
        {
            // This removes any bar, the built-in Menu Bar and Standard included; Office refuses to
            // delete a built-in command bar and raises an error.
            if (owner != null)
            {
                owner.Remove(this);
                owner = null;
            }
        }

        internal CommandBarsClass Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>The live list of controls; callers hold HostEvents.Sync.</summary>
        internal List<CommandBarControlClass> ControlList
        {
            get
            {
                return controls;
            }
        }

        internal Rectangle Bounds
        {
            get
            {
                return owner == null ? Rectangle.Empty : owner.BoundsOf(this);
            }
        }

        /// <summary>Screen x of a control: visible controls are laid out left to right.</summary>
        internal int LeftOf(CommandBarControlClass control)
        {
            int left = Bounds.Left + 4;
            CommandBarControlClass[] copy;
            lock (HostEvents.Sync)
            {
                copy = controls.ToArray();
            }
            foreach (CommandBarControlClass c in copy)
            {
                if (c.BeginGroup)
                {
                    left += 6;
                }
                if (c == control)
                {
                    break;
                }
                if (c.Visible)
                {
                    left += c.Width;
                }
            }
            return left;
        }
    }

    /// <summary>
    /// The controls of one bar (Add works), or the result of FindControls (a fixed list).
    /// </summary>
    public class CommandBarControlsClass : CommandBarControls
    {
        private readonly CommandBarClass bar;
        private readonly List<CommandBarControlClass> list;

        internal CommandBarControlsClass(CommandBarClass bar, List<CommandBarControlClass> list)
        {
            this.bar = bar;
            this.list = list;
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

        public CommandBarControl this[object Index]
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    int i = Convert.ToInt32(Index);
                    if (i < 1 || i > list.Count)
                    {
                        throw new ArgumentException("Invalid procedure call or argument: index " + i);
                    }
                    return list[i - 1];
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

        /// <summary>
        /// Adds a button (Type msoControlButton or Missing) or a combo box; custom controls have Id 1.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            if (bar == null)
            {
                throw new NotSupportedException("Controls can only be added to a command bar's Controls");
            }
            MsoControlType type = HostEvents.IsMissing(Type) ? MsoControlType.msoControlButton : (MsoControlType)Convert.ToInt32(Type);
            // An Id other than 1 is only stored here on a blank control; in Office it adds the
            // built-in control with that Id, with its own caption, face and action. Temporary is
            // ignored here too, while in Office a temporary control goes away when the application
            // closes.
            int id = HostEvents.IsMissing(Id) ? 1 : Convert.ToInt32(Id);
            string parameter = HostEvents.IsMissing(Parameter) ? string.Empty : Convert.ToString(Parameter);
            CommandBarControlClass control;
            switch (type)
            {
                case MsoControlType.msoControlButton:
                    control = new CommandBarButtonClass(bar, id, parameter);
                    break;
                case MsoControlType.msoControlComboBox:
                    control = new CommandBarComboBoxClass(bar, id, parameter);
                    break;
                default:
                    // Office also adds the other control types, such as edit boxes, drop-downs and
                    // popups; this stub throws for every type but buttons and combo boxes.
                    throw new ArgumentException("Control type " + type + " is not supported by this stand-in");
            }
            lock (HostEvents.Sync)
            {
                int before = HostEvents.IsMissing(Before) ? list.Count + 1 : Convert.ToInt32(Before);
                list.Insert(Math.Max(0, Math.Min(list.Count, before - 1)), control);
            }
            return control;
        }
    }

    public abstract class CommandBarControlClass : CommandBarControl
    {
        private int width;

        protected CommandBarControlClass(CommandBarClass bar, MsoControlType type, int id, string parameter)
        {
            Bar = bar;
            Type = type;
            Id = id;
            Parameter = parameter;
            Caption = string.Empty;
            TooltipText = string.Empty;
            Tag = string.Empty;
            Enabled = true;
            Visible = true;
            Height = 22;
        }

        public int Id { get; private set; }
        public MsoControlType Type { get; private set; }
        public string Caption { get; set; }
        public string TooltipText { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public string Tag { get; set; }
        public string Parameter { get; set; }
        public int Height { get; set; }

        public CommandBar Parent
        {
            get
            {
                return Bar;
            }
        }

        public int Width
        {
            get
            {
                return width > 0 ? width : DefaultWidth;
            }
            set
            {
                width = value;
            }
        }

        public int Top
        {
            get
            {
                return Bar.Bounds.Top + 2;
            }
        }

        public int Left
        {
            get
            {
                return Bar.LeftOf(this);
            }
        }

        internal CommandBarClass Bar { get; private set; }

        /// <summary>Width when none was set, from the caption (about 6 pixels a character).</summary>
        protected abstract int DefaultWidth { get; }

        /// <summary>
        /// The controls of the same kind that share this control's Tag in all open windows
        /// (only this one when the Tag is empty).
        /// </summary>
        protected List<T> SameTag<T>() where T : CommandBarControlClass
        {
            List<T> result = new List<T>();
            CommandBarsClass owner = Bar.Owner;
            if (owner == null || string.IsNullOrEmpty(Tag))
            {
                result.Add((T)this);
                return result;
            }
            foreach (CommandBarsClass window in owner.AllWindows)
            {
                foreach (CommandBarClass bar in window.Bars)
                {
                    lock (HostEvents.Sync)
                    {
                        result.AddRange(bar.ControlList.OfType<T>().Where(c => c.Tag == Tag));
                    }
                }
            }
            return result;
        }
    }

    public class CommandBarButtonClass : CommandBarControlClass, CommandBarButton
    {
        internal CommandBarButtonClass(CommandBarClass bar, int id, string parameter)
            : base(bar, MsoControlType.msoControlButton, id, parameter)
        {
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style { get; set; }
        public MsoButtonState State { get; set; }
        public IPictureDisp Picture { get; set; }
        public IPictureDisp Mask { get; set; }

        protected override int DefaultWidth
        {
            get
            {
                // Office measures the caption in the toolbar font, so for the same caption the
                // Width here, and the Left of every control after it, can differ from Office's.
                int captionWidth = 8 + 6 * (Caption ?? string.Empty).Length;
                switch (Style)
                {
                    case MsoButtonStyle.msoButtonIcon:
                        return 23;
                    case MsoButtonStyle.msoButtonIconAndCaption:
                        return 23 + captionWidth;
                    case MsoButtonStyle.msoButtonCaption:
                        return captionWidth;
                    default:
                        return Picture != null ? 23 : captionWidth;
                }
            }
        }

        /// <summary>
        /// A user's click: Click is raised on every button with this Tag in all windows, each
        /// time with this button as Ctrl.
        /// </summary>
        public void Execute()
        {
            foreach (CommandBarButtonClass button in SameTag<CommandBarButtonClass>())
            {
                HostEvents.Raise(button.Click, this, false);
            }
        }
    }

    public class CommandBarComboBoxClass : CommandBarControlClass, CommandBarComboBox
    {
        private readonly List<string> items = new List<string>();
        private string text = string.Empty;

        internal CommandBarComboBoxClass(CommandBarClass bar, int id, string parameter)
            : base(bar, MsoControlType.msoControlComboBox, id, parameter)
        {
            DropDownWidth = -1;
        }

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        public MsoComboStyle Style { get; set; }
        public int DropDownWidth { get; set; }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value ?? string.Empty;
            }
        }

        public int ListIndex
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return items.IndexOf(text) + 1;
                }
            }
            set
            {
                lock (HostEvents.Sync)
                {
                    text = value >= 1 && value <= items.Count ? items[value - 1] : string.Empty;
                }
            }
        }

        public int ListCount
        {
            get
            {
                lock (HostEvents.Sync)
                {
                    return items.Count;
                }
            }
        }

        public void AddItem(string Text, object Index)
        {
            lock (HostEvents.Sync)
            {
                int index = HostEvents.IsMissing(Index) ? items.Count + 1 : Convert.ToInt32(Index);
                items.Insert(Math.Max(0, Math.Min(items.Count, index - 1)), Text ?? string.Empty);
            }
        }

        public void Clear()
        {
            lock (HostEvents.Sync)
            {
                items.Clear();
                text = string.Empty;
            }
        }

        public string get_List(int Index)
        {
            lock (HostEvents.Sync)
            {
                if (Index < 1 || Index > items.Count)
                {
                    throw new ArgumentException("Invalid procedure call or argument: index " + Index);
                }
                return items[Index - 1];
            }
        }

        protected override int DefaultWidth
        {
            get
            {
                // The combo box width is likewise a fixed estimate (100 pixels, or 106 plus 6 a
                // character with a label), not Office's measured layout.
                return Style == MsoComboStyle.msoComboLabel ? 106 + 6 * (Caption ?? string.Empty).Length : 100;
            }
        }

        /// <summary>
        /// A user's entry: sets Text and raises Change on every combo box with this Tag in all
        /// windows, each time with this one as Ctrl.
        /// </summary>
        public void Enter(string value)
        {
            Text = value;
            foreach (CommandBarComboBoxClass comboBox in SameTag<CommandBarComboBoxClass>())
            {
                HostEvents.Raise(comboBox.Change, this);
            }
        }
    }

    #endregion
}
