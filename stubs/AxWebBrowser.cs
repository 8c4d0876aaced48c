// Stand-in for AxSHDocVw, the wrapper of the Internet Explorer ActiveX control, which can't be
// had here (and Mono's AxHost can't host ActiveX): only the members BlogReader's frmMain uses.
// No page is rendered or fetched: Navigate shows the address and, for a local file, its source
// text, then reports the page as loaded through StatusTextChange and ProgressChange.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AxSHDocVw
{
    public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);

    public class DWebBrowserEvents2_StatusTextChangeEvent
    {
        public string text;
        public DWebBrowserEvents2_StatusTextChangeEvent(string text) { this.text = text; }
    }

    public delegate void DWebBrowserEvents2_ProgressChangeEventHandler(object sender, DWebBrowserEvents2_ProgressChangeEvent e);

    public class DWebBrowserEvents2_ProgressChangeEvent
    {
        public int progress;
        public int progressMax;
        public DWebBrowserEvents2_ProgressChangeEvent(int progress, int progressMax) { this.progress = progress; this.progressMax = progressMax; }
    }

    /// <summary>A plain browser pane: its only child is a read-only TextBox showing the address
    /// and, for a local file, the file's text.</summary>
    public class AxWebBrowser : Control, ISupportInitialize
    {
        private const int OpenInNewWindow = 1;
        private readonly TextBox page = new TextBox();

        public AxWebBrowser()
        {
            page.Multiline = true;
            page.ReadOnly = true;
            page.WordWrap = true;
            page.ScrollBars = ScrollBars.Both;
            Controls.Add(page);
        }

        // The page fills the control. Not by Dock: Mono would give the TextBox back the height
        // it was last given explicitly (one line) when its handle is created.
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            page.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
        }

        public ContainerControl ContainingControl { get; set; }

        /// <summary>The saved state of the ActiveX control; kept, not used (null is fine).</summary>
        public AxHost.State OcxState { get; set; }

        /// <summary>The address last shown: the URL as given, or file://full-path for a local file.</summary>
        public string LocationURL { get; private set; } = "";

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        public event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;
        public event DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;

        /// <summary>Shows url here, or in a new window when Flags is 1. May be called from any thread:
        /// the work moves onto this control's UI thread.</summary>
        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            string url = URL ?? "";
            string address = url;
            string source = null;
            try
            {
                if (url.Length > 0 && File.Exists(url))
                {
                    address = "file://" + Path.GetFullPath(url);
                    source = File.ReadAllText(url);
                }
            }
            catch (Exception e)
            {
                source = e.Message;
            }
            bool newWindow = Flags is int && ((int)Flags & OpenInNewWindow) != 0;

            MethodInvoker show = delegate
            {
                if (newWindow) ShowInNewWindow(url);
                else Show(address, source);
            };
            if (InvokeRequired)
            {
                try { Invoke(show); }
                catch (ObjectDisposedException) { }   // the form is closing
                catch (InvalidOperationException) { }
            }
            else show();
        }

        private void Show(string address, string source)
        {
            LocationURL = address;
            page.Text = source == null ? address : address + Environment.NewLine + Environment.NewLine + source;
            page.Select(0, 0);
            StatusTextChange?.Invoke(this, new DWebBrowserEvents2_StatusTextChangeEvent(address));
            ProgressChange?.Invoke(this, new DWebBrowserEvents2_ProgressChangeEvent(100, 100));
        }

        private void ShowInNewWindow(string url)
        {
            Form window = new Form();
            window.Text = url;
            window.Size = new System.Drawing.Size(640, 480);
            AxWebBrowser browser = new AxWebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.ContainingControl = window;
            window.Controls.Add(browser);
            object none = null;
            browser.Navigate(url, ref none, ref none, ref none, ref none);
            window.Show();
        }
    }
}
