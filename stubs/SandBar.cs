// Stand-in for the TD.SandBar UI library (menu bar and tool bars), which can't be had here:
// only the members BlogReader's frmMain uses, handed on to Windows Forms' MenuStrip/ToolStrip.
// Bars don't float or move between containers; a container stacks its bars in the order added.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandBar
{
    /// <summary>Ties a form to the containers its bars sit in.</summary>
    public class SandBarManager : Component
    {
        public Form OwnerForm { get; set; }
        public ToolBarContainer TopContainer { get; set; }
        public ToolBarContainer BottomContainer { get; set; }
        public ToolBarContainer LeftContainer { get; set; }
        public ToolBarContainer RightContainer { get; set; }
    }

    /// <summary>A docked strip of the form holding bars, one under another, full width,
    /// in the order they were added (first on top). A top or bottom container fits its height to its bars.</summary>
    public class ToolBarContainer : Control
    {
        public SandBarManager Manager { get; set; }

        // Each bar docks to the top of the container; a bar added later is brought to the front
        // so that it is docked after (below) the bars added before it.
        protected override void OnControlAdded(ControlEventArgs e)
        {
            e.Control.Dock = DockStyle.Top;
            base.OnControlAdded(e);
            e.Control.BringToFront();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int height = 0;
            foreach (Control bar in Controls) height += bar.Height;
            if (Controls.Count > 0 && (Dock == DockStyle.Top || Dock == DockStyle.Bottom) && Height != height)
                Height = height;
        }
    }

    /// <summary>The padding of a tool bar item; a class so that frmMain can set its sides one by one.</summary>
    public class ItemPadding
    {
        private int left, top, right, bottom;
        internal event EventHandler Changed;

        public int Left { get { return left; } set { left = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public int Top { get { return top; } set { top = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public int Right { get { return right; } set { right = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public int Bottom { get { return bottom; } set { bottom = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    /// <summary>The items of a bar or a menu; every change is written through to the strip items.</summary>
    public class ItemCollection<T> : Collection<T> where T : ToolbarItemBase
    {
        private readonly ToolStripItemCollection target;

        internal ItemCollection(ToolStripItemCollection target) { this.target = target; }

        public void AddRange(T[] items)
        {
            foreach (T item in items) Items.Add(item);
            Sync();
        }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Sync(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Sync(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Sync(); }
        protected override void ClearItems() { base.ClearItems(); Sync(); }

        private void Sync()
        {
            target.Clear();
            target.AddRange(this.SelectMany(item => item.StripItems).ToArray());
        }
    }

    /// <summary>What every bar and menu item has. A separator goes before it when BeginGroup is set;
    /// a click on it (or PerformClick) raises Activate.</summary>
    public abstract class ToolbarItemBase
    {
        private readonly ToolStripSeparator separator = new ToolStripSeparator();
        private bool enabled = true;

        protected ToolbarItemBase() { separator.Available = false; }

        /// <summary>The strip item that carries Text and ToolTipText.</summary>
        protected abstract ToolStripItem MainItem { get; }

        /// <summary>The strip items this item shows, after its separator.</summary>
        protected virtual ToolStripItem[] OwnItems { get { return new[] { MainItem }; } }

        internal ToolStripItem[] StripItems { get { return new ToolStripItem[] { separator }.Concat(OwnItems).ToArray(); } }

        public virtual string Text { get { return MainItem.Text; } set { MainItem.Text = value; } }

        public string ToolTipText { get { return MainItem.ToolTipText; } set { MainItem.ToolTipText = value; } }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; foreach (ToolStripItem item in OwnItems) item.Enabled = value; }
        }

        public bool BeginGroup { get { return separator.Available; } set { separator.Available = value; } }

        public event EventHandler Activate;

        protected virtual void OnActivate(EventArgs e) { Activate?.Invoke(this, e); }

        /// <summary>Does what a click does: raises Activate, unless the item is disabled.</summary>
        public void PerformClick()
        {
            if (enabled) OnActivate(EventArgs.Empty);
        }

        protected void RaiseActivateOnClick(ToolStripItem item)
        {
            item.Click += delegate (object sender, EventArgs e) { if (enabled) OnActivate(e); };
        }
    }

    /// <summary>A push button on a tool bar.</summary>
    public class ButtonItem : ToolbarItemBase
    {
        private readonly ToolStripButton button = new ToolStripButton();

        public ButtonItem() { RaiseActivateOnClick(button); }

        protected override ToolStripItem MainItem { get { return button; } }
    }

    /// <summary>An editable combo box on a tool bar, with Text as a label before it.</summary>
    public class ComboBoxItem : ToolbarItemBase
    {
        private readonly ToolStripLabel label = new ToolStripLabel();
        private readonly ToolStripComboBox box = new ToolStripComboBox();

        public ComboBoxItem()
        {
            label.Available = false;
            box.DropDownStyle = ComboBoxStyle.DropDown;
            Padding = new ItemPadding();
            Padding.Changed += delegate
            {
                box.Margin = new System.Windows.Forms.Padding(Padding.Left, Padding.Top, Padding.Right, Padding.Bottom);
            };
        }

        protected override ToolStripItem MainItem { get { return box; } }
        protected override ToolStripItem[] OwnItems { get { return new ToolStripItem[] { label, box }; } }

        /// <summary>The label shown before the box.</summary>
        public override string Text
        {
            get { return label.Text; }
            set { label.Text = value; label.Available = !string.IsNullOrEmpty(value); }
        }

        /// <summary>The text in the box.</summary>
        public string ControlText { get { return box.Text; } set { box.Text = value ?? ""; } }

        public int ControlWidth { get { return box.Width; } set { box.Width = value; } }

        public ItemPadding Padding { get; private set; }
    }

    /// <summary>A top-level menu of a menu bar.</summary>
    public class MenuBarItem : ToolbarItemBase
    {
        private readonly ToolStripMenuItem item = new ToolStripMenuItem();

        public MenuBarItem()
        {
            RaiseActivateOnClick(item);
            MenuItems = new ItemCollection<MenuButtonItem>(item.DropDownItems);
        }

        protected override ToolStripItem MainItem { get { return item; } }

        public ItemCollection<MenuButtonItem> MenuItems { get; private set; }
    }

    /// <summary>An entry of a menu; with MenuItems of its own it opens a submenu.</summary>
    public class MenuButtonItem : ToolbarItemBase
    {
        private readonly ToolStripMenuItem item = new ToolStripMenuItem();

        public MenuButtonItem()
        {
            RaiseActivateOnClick(item);
            MenuItems = new ItemCollection<MenuButtonItem>(item.DropDownItems);
        }

        protected override ToolStripItem MainItem { get { return item; } }

        public ItemCollection<MenuButtonItem> MenuItems { get; private set; }

        /// <summary>Shown as a check mark; frmMain toggles it itself.</summary>
        public bool Checked { get { return item.Checked; } set { item.Checked = value; } }
    }

    /// <summary>The menu bar: a MenuStrip whose top menus are the Buttons.</summary>
    public class MenuBar : MenuStrip
    {
        public MenuBar()
        {
            Buttons = new ItemCollection<ToolbarItemBase>(Items);
        }

        public ItemCollection<ToolbarItemBase> Buttons { get; private set; }

        public Guid Guid { get; set; }

        // The form's menu: Alt and the &-mnemonics reach it.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Form form = FindForm();
            if (form != null && form.MainMenuStrip == null) form.MainMenuStrip = this;
        }
    }

    /// <summary>A tool bar: a ToolStrip holding the Buttons (overflowing into a drop-down when too narrow).</summary>
    public class ToolBar : ToolStrip
    {
        public ToolBar()
        {
            GripStyle = ToolStripGripStyle.Hidden;
            Buttons = new ItemCollection<ToolbarItemBase>(Items);
        }

        public ItemCollection<ToolbarItemBase> Buttons { get; private set; }

        public Guid Guid { get; set; }

        /// <summary>The row of its container the bar sits in; kept, not used: bars stack in the order added.</summary>
        public int DockLine { get; set; }
    }
}
