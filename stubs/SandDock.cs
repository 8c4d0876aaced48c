// Stand-in for the TD.SandDock docking library, which can't be had here: only the members
// BlogReader's frmMain uses. Docking itself (floating, tabs, dragging windows about) is not
// rebuilt: a container shows the dock controls of its layout filling it, each under a caption,
// and its inner edge can be dragged to resize it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandDock
{
    /// <summary>Ties a form to its dock containers.</summary>
    public class SandDockManager : Component
    {
        public Form OwnerForm { get; set; }
    }

    /// <summary>How a container arranges its dock controls.</summary>
    public abstract class LayoutSystemBase
    {
        protected LayoutSystemBase(int width, int height) { WorkingSize = new Size(width, height); }

        public Size WorkingSize { get; set; }

        /// <summary>All dock controls of this layout, depth first.</summary>
        public abstract IEnumerable<DockControl> AllControls { get; }
    }

    /// <summary>A layout splitting its area among child layouts.</summary>
    public class SplitLayoutSystem : LayoutSystemBase
    {
        public SplitLayoutSystem(int width, int height) : this(width, height, Orientation.Horizontal, new LayoutSystemBase[0]) { }

        public SplitLayoutSystem(int width, int height, Orientation splitMode, LayoutSystemBase[] layoutSystems) : base(width, height)
        {
            SplitMode = splitMode;
            LayoutSystems = new List<LayoutSystemBase>(layoutSystems ?? new LayoutSystemBase[0]);
        }

        public Orientation SplitMode { get; set; }
        public List<LayoutSystemBase> LayoutSystems { get; private set; }

        public override IEnumerable<DockControl> AllControls { get { return LayoutSystems.SelectMany(l => l.AllControls); } }
    }

    /// <summary>A layout holding dock controls (as tabs in the original; here they all fill the container).</summary>
    public class ControlLayoutSystem : LayoutSystemBase
    {
        public ControlLayoutSystem(int width, int height, DockControl[] controls, DockControl selectedControl) : base(width, height)
        {
            Controls = new List<DockControl>(controls ?? new DockControl[0]);
            SelectedControl = selectedControl;
        }

        public List<DockControl> Controls { get; private set; }
        public DockControl SelectedControl { get; set; }

        public override IEnumerable<DockControl> AllControls { get { return Controls; } }
    }

    /// <summary>A docked area of the form showing the dock controls of its layout, filling it.
    /// When it has content, a grip along its inner edge resizes it.</summary>
    public class DockContainer : ScrollableControl
    {
        private const int Grip = 4;
        private LayoutSystemBase layoutSystem;
        private int dragFrom = -1;

        public SandDockManager Manager { get; set; }
        public Guid Guid { get; set; }

        public LayoutSystemBase LayoutSystem
        {
            get { return layoutSystem; }
            set
            {
                layoutSystem = value;
                if (value == null) return;
                foreach (DockControl dc in value.AllControls)
                    if (!Controls.Contains(dc)) Controls.Add(dc);
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            e.Control.Dock = DockStyle.Fill;
            base.OnControlAdded(e);
            UpdateGrip();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            UpdateGrip();
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            UpdateGrip();
        }

        // The grip is padding on the side facing the middle of the form.
        private void UpdateGrip()
        {
            int g = Controls.Count > 0 ? Grip : 0;
            switch (Dock)
            {
                case DockStyle.Left: Padding = new Padding(0, 0, g, 0); Cursor = g > 0 ? Cursors.VSplit : Cursors.Default; break;
                case DockStyle.Right: Padding = new Padding(g, 0, 0, 0); Cursor = g > 0 ? Cursors.VSplit : Cursors.Default; break;
                case DockStyle.Top: Padding = new Padding(0, 0, 0, g); Cursor = g > 0 ? Cursors.HSplit : Cursors.Default; break;
                case DockStyle.Bottom: Padding = new Padding(0, g, 0, 0); Cursor = g > 0 ? Cursors.HSplit : Cursors.Default; break;
                default: Padding = Padding.Empty; Cursor = Cursors.Default; break;
            }
        }

        private bool Horizontal { get { return Dock == DockStyle.Left || Dock == DockStyle.Right; } }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && Controls.Count > 0)
            {
                dragFrom = Horizontal ? e.X : e.Y;
                Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragFrom < 0) return;
            int delta = (Horizontal ? e.X : e.Y) - dragFrom;
            Control parent = Parent;
            int limit = parent == null ? int.MaxValue : (Horizontal ? parent.ClientSize.Width : parent.ClientSize.Height) - 50;
            switch (Dock)
            {
                case DockStyle.Left: Width = Clamp(Width + delta, limit); dragFrom = e.X; break;
                case DockStyle.Top: Height = Clamp(Height + delta, limit); dragFrom = e.Y; break;
                case DockStyle.Right: Width = Clamp(Width - delta, limit); break;
                case DockStyle.Bottom: Height = Clamp(Height - delta, limit); break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragFrom = -1;
            Capture = false;
        }

        private static int Clamp(int size, int limit) { return Math.Max(Grip + 20, Math.Min(size, Math.Max(Grip + 20, limit))); }
    }

    /// <summary>A docked window: its Text is shown as a caption over its content.</summary>
    public class DockControl : ScrollableControl
    {
        private const int CaptionHeight = 18;

        public DockControl()
        {
            Padding = new Padding(0, CaptionHeight, 0, 0);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Guid Guid { get; set; }
        public bool Closable { get; set; } = true;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(new Rectangle(0, 0, Width, CaptionHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle caption = new Rectangle(0, 0, Width, CaptionHeight);
            using (Brush back = new SolidBrush(SystemColors.InactiveCaption))
                e.Graphics.FillRectangle(back, caption);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - 8, CaptionHeight), SystemColors.InactiveCaptionText,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
        }
    }
}
