/*
 * Hides and restores the control next to this splitter, either at once or animated in steps by a
 * WinForms timer. ToggleState uses IsCollapsed to choose Collapse or Expand. Each of these either
 * finishes at once through EndCollapse/EndExpand, or sets a transient state and starts the timer.
 * The timer's ticks then shrink or grow the control until the matching End method stops it.
 * _ControlSize is the full extent shared across these calls, and IsVertical chooses whether the
 * extent is width or height. OnPaint draws a border and a centred grip in one of five styles.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BlogReader
{
	/// <summary>
	/// A splitter that folds away the control beside it (ControlToHide) and brings it back. Its
	/// state follows ControlToHide.Visible. A click only raises Click; the owner decides whether
	/// to call ToggleState. While expanded it drags to resize like any Splitter.
	/// </summary>
	[Designer(typeof(CollapsibleSplitterDesigner))]
	public class CollapsibleSplitter : Splitter
	{
		private Control _ControlToHide = null;
		private bool _UseAnimations = false;
		private int _AnimationDelay = 20;
		private int _AnimationStep = 20;
		private bool _ExpandParentForm = false;
		private VisualStyles _VisualStyle = VisualStyles.Mozilla;
		private Border3DStyle _BorderStyle3D = Border3DStyle.Flat;
		private SplitterState _State = SplitterState.Expanded;
		//展开时ControlToHide的大小
		private int _ControlSize = 0;
		/// <summary>
		/// Started by StartAnimation; each tick moves the extent by one _AnimationStep until an End
		/// method stops it.
		/// </summary>
		private Timer _AnimationTimer = new Timer();

		public CollapsibleSplitter()
		{
			this.Width = 8;
			this.Height = 8;
			this._AnimationTimer.Tick += new EventHandler(this.AnimationTimer_Tick);
		}

		#region 属性

		[Category("Collapsing Options"), Description("折叠时隐藏的控件")]
		public Control ControlToHide
		{
			get { return _ControlToHide; }
			set { _ControlToHide = value; }
		}

		/// <summary>
		/// True while ControlToHide is hidden or folding away.
		/// </summary>
		[Browsable(false)]
		public bool IsCollapsed
		{
			get
			{
				// While collapsing, the control is still Visible, so only the transient state
				// gives the direction; a toggle then reverses the animation.
				if (_State == SplitterState.Collapsing || _State == SplitterState.Expanding)
					return _State == SplitterState.Collapsing;
				// With no ControlToHide this is false.
				return _ControlToHide != null && !_ControlToHide.Visible;
			}
		}

		[Category("Collapsing Options"), Description("折叠和展开时是否使用动画"), DefaultValue(false)]
		public bool UseAnimations
		{
			get { return _UseAnimations; }
			set { _UseAnimations = value; }
		}

		[Category("Collapsing Options"), Description("动画每步之间的毫秒数"), DefaultValue(20)]
		public int AnimationDelay
		{
			get { return _AnimationDelay; }
			set { _AnimationDelay = value; }
		}

		[Category("Collapsing Options"), Description("动画每步的像素数"), DefaultValue(20)]
		public int AnimationStep
		{
			get { return _AnimationStep; }
			set { _AnimationStep = value; }
		}

		[Category("Collapsing Options"), Description("折叠和展开时改变父窗体的大小"), DefaultValue(false)]
		public bool ExpandParentForm
		{
			get { return _ExpandParentForm; }
			set { _ExpandParentForm = value; }
		}

		[Category("Collapsing Options"), Description("中间把手的样式"), DefaultValue(VisualStyles.Mozilla)]
		public VisualStyles VisualStyle
		{
			get { return _VisualStyle; }
			set { _VisualStyle = value; Invalidate(); }
		}

		[Category("Collapsing Options"), Description("边框的3D样式"), DefaultValue(Border3DStyle.Flat)]
		public Border3DStyle BorderStyle3D
		{
			get { return _BorderStyle3D; }
			set { _BorderStyle3D = value; Invalidate(); }
		}

		#endregion

		#region 折叠和展开

		/// <summary>
		/// Collapses ControlToHide when it shows, expands it back to its size when it is hidden.
		/// A toggle during an animation turns the animation around.
		/// </summary>
		public void ToggleState()
		{
			if (_ControlToHide == null)
				return;
			if (IsCollapsed)
				Expand();
			else
				Collapse();
		}

		private void Collapse()
		{
			// When a collapse interrupts an expansion, the current extent is partial, so the size
			// remembered when the expansion began is kept.
			if (_State != SplitterState.Expanding)
				_ControlSize = GetExtent();
			if (_UseAnimations)
			{
				_State = SplitterState.Collapsing;
				StartAnimation();
			}
			else
				EndCollapse();
		}

		private void Expand()
		{
			// A hidden control still holds its full extent (EndCollapse restores it), so that
			// extent is read back before showing it.
			if (!_ControlToHide.Visible)
			{
				_ControlSize = GetExtent();
				// Animated expansion starts from zero so the control grows into view.
				if (_UseAnimations)
					SetExtent(0);
				_ControlToHide.Visible = true;
				if (_ExpandParentForm)
					ResizeParentForm(_ControlSize);
			}
			// Reached directly when reversing a collapse: the control is still visible and
			// _ControlSize still holds the size from Collapse.
			if (_UseAnimations)
			{
				_State = SplitterState.Expanding;
				StartAnimation();
			}
			else
				EndExpand();
		}

		private void EndCollapse()
		{
			_AnimationTimer.Stop();
			_ControlToHide.Visible = false;
			// The control is hidden first and then given back its full extent, so the next Expand
			// can read that size from it.
			SetExtent(_ControlSize);
			if (_ExpandParentForm)
				ResizeParentForm(-_ControlSize);
			_State = SplitterState.Collapsed;
			Invalidate();
		}

		private void EndExpand()
		{
			_AnimationTimer.Stop();
			SetExtent(_ControlSize);
			_State = SplitterState.Expanded;
			Invalidate();
		}

		private void StartAnimation()
		{
			// Timer.Interval must be at least 1, so a zero or negative delay is raised to 1 ms.
			_AnimationTimer.Interval = Math.Max(1, _AnimationDelay);
			_AnimationTimer.Start();
		}

		private void AnimationTimer_Tick(object sender, EventArgs e)
		{
			int extent = GetExtent();
			if (_State == SplitterState.Collapsing)
			{
				// Example with step 20 and extent 50: collapsing sets 30, then 10, and 10 - 20 <=
				// 0 ends the collapse. Expanding to 50 from 0 sets 20, then 40, and 40 + 20 >= 50
				// ends with the exact size 50.
				if (extent - _AnimationStep <= 0)
					EndCollapse();
				else
					SetExtent(extent - _AnimationStep);
			}
			else if (_State == SplitterState.Expanding)
			{
				if (extent + _AnimationStep >= _ControlSize)
					EndExpand();
				else
					SetExtent(extent + _AnimationStep);
			}
			else
				_AnimationTimer.Stop();
		}

		private bool IsVertical
		{
			// Left or right docking means the control beside the splitter is sized by width; every
			// other Dock value uses height.
			get { return Dock == DockStyle.Left || Dock == DockStyle.Right; }
		}

		private int GetExtent()
		{
			// Needs ControlToHide to be set; ToggleState checks this before any path gets here.
			return IsVertical ? _ControlToHide.Width : _ControlToHide.Height;
		}

		private void SetExtent(int extent)
		{
			if (IsVertical)
				_ControlToHide.Width = extent;
			else
				_ControlToHide.Height = extent;
		}

		private void ResizeParentForm(int change)
		{
			// When the splitter is not on a form, nothing is resized.
			Form form = FindForm();
			if (form == null)
				return;
			if (IsVertical)
				form.Width += change;
			else
				form.Height += change;
		}

		#endregion

		#region 鼠标和绘制

		/// <summary>
		/// base.OnMouseDown starts the drag, so skipping it while collapsed stops resizing a hidden
		/// control.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			//折叠时不能拖动
			if (!IsCollapsed)
				base.OnMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle r = ClientRectangle;
			ControlPaint.DrawBorder3D(g, r, _BorderStyle3D);

			//把手位于中间
			int length = Math.Min(115, IsVertical ? r.Height : r.Width);
			// The grip is inset 1 px on the short side and centred on the long side. For example,
			// a vertical splitter 8 wide and 300 high gives a grip 6 wide and 115 long, starting
			// 92 px down.
			Rectangle grip = IsVertical
				? new Rectangle(r.X + 1, r.Y + (r.Height - length) / 2, r.Width - 2, length)
				: new Rectangle(r.X + (r.Width - length) / 2, r.Y + 1, length, r.Height - 2);
			// A splitter 2 px or narrower leaves no room for a grip.
			if (grip.Width <= 0 || grip.Height <= 0)
				return;

			switch (_VisualStyle)
			{
				case VisualStyles.Mozilla:
					g.FillRectangle(SystemBrushes.ControlLightLight, grip);
					DrawDots(g, grip, 3, 0, SystemBrushes.ControlDark, SystemBrushes.ControlLightLight);
					break;
				case VisualStyles.XP:
					g.FillRectangle(SystemBrushes.ControlLight, grip);
					DrawDots(g, grip, 5, 0, SystemBrushes.ControlDarkDark, Brushes.White);
					break;
				case VisualStyles.Win9x:
					ControlPaint.DrawBorder3D(g, grip, Border3DStyle.Raised);
					break;
				case VisualStyles.DoubleDots:
					DrawDots(g, grip, 3, -1, SystemBrushes.ControlDark, SystemBrushes.ControlLightLight);
					DrawDots(g, grip, 3, 2, SystemBrushes.ControlDark, SystemBrushes.ControlLightLight);
					break;
				case VisualStyles.Lines:
					// One-pixel lines every 2 px across the grip.
					for (int i = 0; i < length; i += 2)
						if (IsVertical)
							g.DrawLine(SystemPens.ControlDark, grip.Left, grip.Top + i, grip.Right - 1, grip.Top + i);
						else
							g.DrawLine(SystemPens.ControlDark, grip.Left + i, grip.Top, grip.Left + i, grip.Bottom - 1);
					break;
			}
		}

		/// <summary>
		/// A row of 2x2 dots along the grip, every step pixels, offset from its middle line.
		/// </summary>
		private void DrawDots(Graphics g, Rectangle grip, int step, int offset, Brush dark, Brush light)
		{
			int length = IsVertical ? grip.Height : grip.Width;
			// The minus 1 centres a 2 px dot on the middle line; offset moves the row, and
			// DoubleDots uses -1 and 2 to draw two rows 3 px apart.
			int middle = (IsVertical ? grip.Left + grip.Width / 2 : grip.Top + grip.Height / 2) - 1 + offset;
			// Starting at 1 and stopping before length - 2 keeps each dot and its 1 px highlight
			// inside the grip.
			for (int i = 1; i < length - 2; i += step)
			{
				int x = IsVertical ? middle : grip.Left + i;
				int y = IsVertical ? grip.Top + i : middle;
				// The light dot is drawn first and shifted by one, so the dark dot covers it
				// except at the lower-right edge.
				g.FillRectangle(light, x + 1, y + 1, 2, 2);
				g.FillRectangle(dark, x, y, 2, 2);
			}
		}

		#endregion
	}
}
