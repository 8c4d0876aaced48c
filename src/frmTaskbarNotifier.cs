/*
 * A borderless, topmost popup slides up from the bottom-right of the screen's working area to
 * announce new items in a Channel, stays a while, then slides down and closes itself. A single
 * WinForms Timer drives a state machine in timer_Tick through Hidden, Appearing, Visible and
 * Disappearing. Show derives the step sizes and intervals, places the window and starts the cycle,
 * and can be called again to restart the visible period. The background image and text are drawn
 * once into an off-screen bitmap that every later paint reuses, and closing disposes the timer and
 * raises Exit.
 */
namespace BlogReader {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class frmTaskbarNotifier : Form {
        private IContainer components;
        private Timer timer;
        protected int _AppearingInterval;
        /// <summary>
        /// Set by mouse enter and leave; while true, the Visible state keeps repeating instead of
        /// starting to disappear.
        /// </summary>
        protected bool _IsMouseOverForm;
        /// <summary>
        /// Cached rendering of background and text, built on the first background paint and
        /// disposed together with its Graphics.
        /// </summary>
        private Bitmap _offscreenBitmap;
        private Graphics _offScreenGraphics;
        protected int _DisappearingInterval;
        /// <summary>
        /// Pixels added or removed per tick, computed in Show from the requested durations.
        /// </summary>
        protected int _IncrementAppearing;
        protected int _IncrementDisappearing;
        protected TaskbarStates _TaskbarState;
        protected Rectangle _WorkAreaRectangle;
        private Channel _Channel;
        private int _newItemCount;
        protected int _VisibleInterval;
        [DllImport("user32.dll", EntryPoint="ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            // The bitmap is freed in the same branch because OnPaintBackground creates it together
            // with the Graphics.
            if (disposing && (this._offScreenGraphics != null)) {
                this._offScreenGraphics.Dispose();
                this._offscreenBitmap.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.components = new Container();
            ResourceManager resources = new ResourceManager(typeof(frmTaskbarNotifier));
            this.timer = new Timer(this.components);
            this.timer.Enabled = true;
            this.timer.Interval = 200;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.AutoScaleBaseSize = new Size(6, 14);
            this.BackgroundImage = (Image) resources.GetObject("$this.BackgroundImage");
            base.ClientSize = new Size(292, 73);
            base.Name = "frmTaskbarNotifier";
            base.ShowInTaskbar = false;
            this.Text = "frmTaskbarNotifier";
            base.TopMost = true;
            base.Closed += new EventHandler(this.frmTaskbarNotifier_Closed);
        }
        public event EventHandler Exit;
        /// <summary>
        /// Reached from the Disappearing branch of timer_Tick or any other close; it frees the
        /// timer and then raises Exit.
        /// </summary>
        private void frmTaskbarNotifier_Closed(object sender, EventArgs e) {
            if (this.timer != null) {
                this.timer.Dispose();
            }
            if (this.Exit != null) {
                this.Exit(this, e);
            }
        }
        private void timer_Tick(object sender, EventArgs e) {
            switch (this._TaskbarState) {
                case TaskbarStates.Appearing:
                    // Each tick moves the top up and grows the height by the same amount, so the
                    // bottom edge stays put while the popup rises; the last step can overshoot and
                    // is clamped to the image height.
                    if (base.Height < this.BackgroundImage.Height) {
                        base.SetBounds(base.Left, base.Top - this._IncrementAppearing, base.Width, base.Height + this._IncrementAppearing);
                        return;
                    }
                    this.timer.Stop();
                    base.Height = this.BackgroundImage.Height;
                    this.timer.Interval = this._VisibleInterval;
                    this._TaskbarState = TaskbarStates.Visible;
                    this.timer.Start();
                    return;

                // With the mouse over the form the state stays Visible and is checked again after
                // each disappearing interval, so the popup waits until the pointer leaves.
                case TaskbarStates.Visible:
                    this.timer.Stop();
                    this.timer.Interval = this._DisappearingInterval;
                    if (!this._IsMouseOverForm) {
                        this._TaskbarState = TaskbarStates.Disappearing;
                    }
                    this.timer.Start();
                    return;

                case TaskbarStates.Disappearing:
                    // Shrinks from the top until no more than one step is left, then closes.
                    if (base.Height > this._IncrementDisappearing) {
                        base.SetBounds(base.Left, base.Top + this._IncrementDisappearing, base.Width, base.Height - this._IncrementDisappearing);
                        return;
                    }
                    // Close triggers frmTaskbarNotifier_Closed, which disposes the timer and
                    // raises Exit.
                    base.Close();
                    return;

                case TaskbarStates.Hidden:
                    return;
            }
        }

        /// <summary>
        /// The form stays hidden in the Hidden state until Show is called; its size comes from
        /// BackgroundImage, so InitializeComponent must have loaded it.
        /// </summary>
        public frmTaskbarNotifier(Channel channel, int newItemCount) {
            this._TaskbarState = TaskbarStates.Hidden;
            this._IsMouseOverForm = false;
            this._Channel = null;
            this._newItemCount = 0;
            this._offScreenGraphics = null;
            this._offscreenBitmap = null;
            base.Hide();
            this.InitializeComponent();
            base.Width = this.BackgroundImage.Width;
            base.Height = this.BackgroundImage.Height;
            base.FormBorderStyle = FormBorderStyle.None;
            this._Channel = channel;
            this._newItemCount = newItemCount;
        }


        protected override void OnMouseEnter(EventArgs ea) {
            base.OnMouseEnter(ea);
            this._IsMouseOverForm = true;
            base.Refresh();
        }

        protected override void OnMouseLeave(EventArgs ea) {
            base.OnMouseLeave(ea);
            this._IsMouseOverForm = false;
            base.Refresh();
        }

        public void Show(int index, int TimeToAppearing, int TimeToVisible, int TimeToDisappearing) {
            int minInterval = 35;
            // Picks the working area of the screen holding the stored rectangle, which is empty at
            // the origin on the first call.
            this._WorkAreaRectangle = Screen.GetWorkingArea(this._WorkAreaRectangle);
            this._VisibleInterval = TimeToVisible;
            Graphics graphics = base.CreateGraphics();
            graphics.Dispose();
            // Splits the duration into ticks of at least 35 ms, and never more ticks than image
            // pixels. For example, with 500 ms and a 73-pixel image there are 500/35 = 14 steps:
            // 500/14 = 35 ms per tick and 73/14 = 5 pixels per tick. At or below 35 ms the whole
            // height arrives in one tick.
            if (TimeToAppearing > minInterval) {
                int appearingSteps = Math.Min(TimeToAppearing / minInterval, this.BackgroundImage.Height);
                this._AppearingInterval = TimeToAppearing / appearingSteps;
                this._IncrementAppearing = this.BackgroundImage.Height / appearingSteps;
            }
            else {
                this._AppearingInterval = minInterval;
                this._IncrementAppearing = this.BackgroundImage.Height;
            }
            if (TimeToDisappearing > minInterval) {
                int disappearingSteps = Math.Min(TimeToDisappearing / minInterval, this.BackgroundImage.Height);
                this._DisappearingInterval = TimeToDisappearing / disappearingSteps;
                this._IncrementDisappearing = this.BackgroundImage.Height / disappearingSteps;
            }
            else {
                this._DisappearingInterval = minInterval;
                this._IncrementDisappearing = this.BackgroundImage.Height;
            }
            switch (this._TaskbarState) {
                case TaskbarStates.Hidden:
                    this._TaskbarState = TaskbarStates.Appearing;
                    // Starts at zero height. With image height H, popup n ends with its bottom
                    // edge at bottom − (H+4)·n, so index 0 touches the working-area bottom and
                    // each higher index stacks H+4 pixels above.
                    base.SetBounds(((this._WorkAreaRectangle.Right - this.BackgroundImage.Width) - 2), (this._WorkAreaRectangle.Bottom - ((this.BackgroundImage.Height + 4) * index)), this.BackgroundImage.Width, 0);
                    this.timer.Interval = this._AppearingInterval;
                    this.timer.Start();
                    // Command 4 shows the window without activating it, so the popup does not take
                    // focus.
                    ShowWindow(base.Handle, 4);
                    return;

                // Only repaints; the new increments apply from the next tick, but the timer keeps
                // its current interval.
                case TaskbarStates.Appearing:
                    base.Refresh();
                    return;

                // Restarts the full visible period from now.
                case TaskbarStates.Visible:
                    this.timer.Stop();
                    this.timer.Interval = this._VisibleInterval;
                    this.timer.Start();
                    base.Refresh();
                    return;

                // Showing again while sliding out restores full size at the index's place and
                // restarts the visible period.
                case TaskbarStates.Disappearing:
                    this.timer.Stop();
                    this._TaskbarState = TaskbarStates.Visible;
                    base.SetBounds(((this._WorkAreaRectangle.Right - this.BackgroundImage.Width) - 2), ((this._WorkAreaRectangle.Bottom - ((this.BackgroundImage.Height + 4) * index)) - this.BackgroundImage.Height), this.BackgroundImage.Width, this.BackgroundImage.Height);
                    this.timer.Interval = this._VisibleInterval;
                    this.timer.Start();
                    base.Refresh();
                    return;
            }
        }
        /// <summary>
        /// Defaults are 500 ms to appear, 3000 ms visible and 500 ms to disappear.
        /// </summary>
        public void Show(int index) {
            this.Show(index, 500, 3000, 500);
        }

        protected override void OnPaintBackground(PaintEventArgs pea) {
            Graphics graphics = pea.Graphics;
            graphics.PageUnit = GraphicsUnit.Pixel;
            // Built once; later paints, including the Refresh calls on mouse enter and leave, only
            // copy this bitmap.
            if (this._offScreenGraphics == null) {
                this._offscreenBitmap = new Bitmap(this.BackgroundImage.Width, this.BackgroundImage.Height);
                this._offScreenGraphics = Graphics.FromImage(this._offscreenBitmap);
                if (this.BackgroundImage != null) {
                    this._offScreenGraphics.DrawImage(this.BackgroundImage, 0, 0, this.BackgroundImage.Width, this.BackgroundImage.Height);
                }
                this.DrawText(this._offScreenGraphics);
            }
            graphics.DrawImage(this._offscreenBitmap, 0, 0);
        }

        private void DrawText(Graphics graphics) {
            using (Font titleFont = new Font("SimSun", 10.5f, FontStyle.Regular, GraphicsUnit.Point))
            using (Brush titleBrush = new SolidBrush(Color.Purple))
                graphics.DrawString(this._Channel.Title, titleFont, titleBrush, 8f, 8f);
            // Title in purple at the top left, then the new-item count with a fixed suffix at the
            // top right.
            Font font = new Font("SimSun", 9f, FontStyle.Regular, GraphicsUnit.Point);
            Brush brush = new SolidBrush(Color.Black);
            graphics.DrawString(this._newItemCount.ToString() + "新增项", font, brush, 240f, 8f);
            // Shows up to three titles taken from the end of Channel.Items, newest last. Items
            // must hold at least one entry, and at least min(newItemCount, 3) entries.
            graphics.DrawString(this._Channel.Items[this._Channel.Items.Count - 1].Title, font, brush, 15f, 31f);
            if (this._newItemCount >= 2) {
                graphics.DrawString(this._Channel.Items[this._Channel.Items.Count - 2].Title, font, brush, 15f, 45f);
            }
            if (this._newItemCount >= 3) {
                graphics.DrawString(this._Channel.Items[this._Channel.Items.Count - 3].Title, font, brush, 15f, 59f);
            }
            font.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// The order timer_Tick follows is Hidden, Appearing, Visible, Disappearing, and then the
        /// form closes.
        /// </summary>
        public enum TaskbarStates {
            Hidden,
            Appearing,
            Visible,
            Disappearing
        }
    }
}
