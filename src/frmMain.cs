/*
 * Runs the main window of a feed reader: a tree of subscribed feeds and favorite folders, a list
 * of articles for the selected node, and an embedded browser that shows the selected article.
 * Selecting a tree node fills _ShowChannels from _MainChannels and rebuilds the list through
 * RefreshListView, which also stores the shown items in listView.Tag for filtering. Refreshes are
 * queued by RefreshChannels and started one per tick by timerTaskbarNotifier, capped at
 * AppSetting.MaxThread; worker threads report back through Refreshed and Ended, which use Invoke
 * for UI changes. New-item popups use a fixed array of slots, with overflow waiting in
 * _ChannelEventArgses. Closing hides to the tray unless an exit command was used, and the real
 * close saves channels, subscriptions, favorites and layout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net.Sockets;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BlogReader
{
	public class frmMain : System.Windows.Forms.Form
	{
		private TD.SandDock.DockControl dockControl2;
		private TD.SandDock.DockContainer leftSandDock;
		private TD.SandDock.DockContainer rightSandDock;
		private TD.SandDock.DockContainer bottomSandDock;
		private TD.SandDock.DockContainer topSandDock;
		private TD.SandDock.DockControl dockControl;
		private TD.SandBar.ToolBarContainer leftSandBarDock;
		private TD.SandBar.ToolBarContainer rightSandBarDock;
		private TD.SandBar.ToolBarContainer bottomSandBarDock;
		private TD.SandBar.ToolBarContainer topSandBarDock;
		private TD.SandBar.MenuBarItem muiFile;
		private TD.SandBar.MenuBarItem muiTool;
		private TD.SandBar.MenuBarItem muiHelp;
		private TD.SandBar.MenuButtonItem muiFileExportOpml;
		private TD.SandBar.MenuButtonItem muiExit;
		private TD.SandBar.MenuButtonItem muiToolFeedProperty;
		private TD.SandBar.MenuButtonItem muiToolFilter;
		private TD.SandBar.MenuButtonItem muiHelpAbout;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panelListView;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ColumnHeader chTitle;
		private System.Windows.Forms.ColumnHeader chDate;
		private System.Windows.Forms.ColumnHeader chAuthor;
		private System.Windows.Forms.ColumnHeader chSubject;
		private TD.SandDock.SandDockManager sandDockManager;
		private TD.SandBar.SandBarManager sandBarManager;
		private System.Windows.Forms.Button btnFilter;
		private System.Windows.Forms.ComboBox cobAge;
		private System.Windows.Forms.CheckBox ckbUnreadItem;
		private System.Windows.Forms.CheckBox ckbReadedItem;
		private System.Windows.Forms.Label lblAge;
		private System.Windows.Forms.TextBox txtFilter;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ImageList imageListLv;
		/// <summary>
		/// Every channel loaded from the subscription tree; the refresh timer, the save timer and
		/// the final close all walk this collection.
		/// </summary>
		private ChannelCollection _MainChannels = new ChannelCollection();
		/// <summary>
		/// Channels whose items the list shows now: one feed, every feed under a folder, or the
		/// single channel fetched by Go. ShowChannels may replace the instance with the folder's
		/// own result, so hold no reference to it across calls.
		/// </summary>
		private ChannelCollection _ShowChannels = new ChannelCollection();
		/// <summary>
		/// Fetches an address that is not subscribed, in the background; its Got event is wired in
		/// frmMain_Load and lands in GetChannelThread_Got.
		/// </summary>
		private GetChannelThread _getChannelThread = new GetChannelThread();
		/// <summary>
		/// Root of the subscription tree, set from AppSetting.LoadSubscriptions in frmMain_Load and
		/// null before that.
		/// </summary>
		private FeedCategory _RootFeedCategory = null;
		/// <summary>
		/// Address last fetched by Go or network search; btnSubscribe_Activate gives it to the new
		/// Feed.
		/// </summary>
		private string _Url = "";
		/// <summary>
		/// One comment window reused across commands; a new one is built only once the old one is
		/// disposed.
		/// </summary>
		private frmPostComment _frmPostComment = null;
		private System.Windows.Forms.ContextMenu niContextMenu;
		private System.Windows.Forms.MenuItem nimuiShowWindow;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem nimuiExit;
		private System.Windows.Forms.ContextMenu lvContextMenu;
		private System.Windows.Forms.MenuItem lvmuiMarkReaded;
		private System.Windows.Forms.MenuItem lvmuiMarkUnread;
		private System.Windows.Forms.MenuItem lvmuiDelete;
		private System.Windows.Forms.MenuItem lvmuiGroup;
		private System.Windows.Forms.MenuItem lvmuiGroup0;
		private System.Windows.Forms.MenuItem lvmuiGroup1;
		private System.Windows.Forms.MenuItem lvmuiGroup2;
		private System.Windows.Forms.MenuItem lvmuiGroup3;
		private System.Windows.Forms.MenuItem lvmuiGroup4;
		private System.Windows.Forms.MenuItem lvmuiGroup5;
		private System.Windows.Forms.MenuItem lvmuiGroup6;
		private System.Windows.Forms.MenuItem lvmuiGroup7;
		private System.Windows.Forms.MenuItem lvmuiGroup8;
		private System.Windows.Forms.MenuItem lvmuiGroup9;
		private System.Windows.Forms.MenuItem lvmuiGroupCancel;
		private System.Windows.Forms.MenuItem lvmuiFavorite;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem lvmuiOpenNewWindow;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem lvmuiMarkAllReaded;
		private System.Windows.Forms.MenuItem lvmuiMarkAllUnread;
		private System.Windows.Forms.MenuItem lvmuiDeleteAll;
		private System.Windows.Forms.MenuItem lvmuiSelectAll;
		/// <summary>
		/// New-item notices waiting for a free popup slot; RefreshChannelThread_Refreshed adds them
		/// and each tick of timerTaskbarNotifier shows at most one.
		/// </summary>
		private ChannelEventArgsCollection _ChannelEventArgses = new ChannelEventArgsCollection();
		/// <summary>
		/// One RefreshChannelThread per channel in _MainChannels, made by AddRefreshChannelThread;
		/// RefreshChannels finds a channel's worker here by comparing Channel.
		/// </summary>
		private RefreshChannelThreadCollection _RefreshChannelThreads = new RefreshChannelThreadCollection();
		/// <summary>
		/// Workers waiting to start, in queued order. It is also the lock object under which this
		/// queue, channel.IsRefreshing and _CurrentRefreshThreadCount are changed.
		/// </summary>
		private RefreshChannelThreadCollection _RefreshChannelThreadsQueue = new RefreshChannelThreadCollection();
		/// <summary>
		/// Workers started and not yet ended; the tick handler starts a queued one only while this
		/// is below AppSetting.MaxThread, and RefreshChannelThread_Ended lowers it, never below
		/// zero.
		/// </summary>
		private int _CurrentRefreshThreadCount = 0;
		private System.Windows.Forms.ImageList imageListTv;
		private System.Windows.Forms.ContextMenu tvContextMenu;
		private System.Windows.Forms.MenuItem tvmuiRefresh;
		private System.Windows.Forms.MenuItem tvmuiAddCategory;
		private System.Windows.Forms.MenuItem tvmuiRename;
		private System.Windows.Forms.MenuItem tvmuiDelete;
		private System.Windows.Forms.MenuItem tvmuiCopyLink;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem tvmuiMarkAllReaded;
		private System.Windows.Forms.MenuItem tvmuiMarkAllUnread;
		private System.Windows.Forms.MenuItem tvmuiDeleteAll;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem tvmuiSortByName;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem tvmuiProperty;
		/// <summary>
		/// Popup slots, sized to AppSetting.MaxNotifier on load and again after the option dialog.
		/// A null entry is a free slot; taskbarNotifier_Exit nulls a slot when its popup closes,
		/// and the slot index is passed to the popup's Show.
		/// </summary>
		private frmTaskbarNotifier[] _frmTaskbarNotifiers;
		/// <summary>
		/// Enabled from the start with a 1500 ms interval: each tick starts at most one queued
		/// refresh worker and shows at most one waiting notice.
		/// </summary>
		private System.Windows.Forms.Timer timerTaskbarNotifier;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Interval 150000 ms, that is 2.5 minutes, started at the end of frmMain_Load; each tick
        /// queues only channels whose RefreshRate in minutes has passed since LastRefresh.
        /// </summary>
        private System.Windows.Forms.Timer timerRefreshChannel;
        /// <summary>
        /// A one-shot 1500 ms delay: started when an unread item is selected, it marks the
        /// still-selected item read on its tick and then stops itself.
        /// </summary>
        private System.Windows.Forms.Timer timerListView;
        /// <summary>
        /// Enabled from the start; every 300000 ms (5 minutes) it saves changed channels and the
        /// subscription tree.
        /// </summary>
        private System.Windows.Forms.Timer timerSaveChannel;
        private System.Windows.Forms.StatusBar statusBar;
        private AxSHDocVw.AxWebBrowser axWebBrowser;
        private TD.SandBar.MenuBar menuBarMain;
        private TD.SandBar.ToolBar toolBarStandard;
        private TD.SandBar.ButtonItem btnRefresh;
        private TD.SandBar.ButtonItem btnSubscribe;
        private TD.SandBar.ComboBoxItem cobUrl;
        private TD.SandBar.ButtonItem btnGo;
        private CollapsibleSplitter splitterPropertyGrid;
        private CollapsibleSplitter splitterListView;
        private CollapsibleSplitter splitterFilter;
        private System.Windows.Forms.ProgressBar progressBrowser;
        private System.Windows.Forms.StatusBarPanel statusBarThread;
        private System.Windows.Forms.StatusBarPanel statusBarBrowser;
        private System.Windows.Forms.StatusBarPanel statusBarProgress;
        private System.Windows.Forms.MenuItem lvmuiCopy;
        private System.Windows.Forms.MenuItem lvmuiPostComment;
        private System.Windows.Forms.MenuItem lvmuiCopyLink;
        private System.Windows.Forms.MenuItem lvmuiCopyTitle;
        private System.Windows.Forms.MenuItem lvmuiCopyDescription;
        private TD.SandBar.MenuButtonItem muiFileImport;
        private TD.SandBar.MenuButtonItem muiFileImportOpml;
        private TD.SandBar.MenuButtonItem muiFileImportSharpReader;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cobGroup;
        private System.Windows.Forms.ColumnHeader chGroup;
        private TD.SandBar.ButtonItem btnSearch;
        private TD.SandBar.ButtonItem btnNetSearch;
        private TD.SandBar.MenuButtonItem muiToolOption;
        private TD.SandBar.ComboBoxItem cobKeyWord;
        /// <summary>
        /// Favorite folder the Favorite command adds to; updated through SetCurrentNode when a
        /// favorite node is selected or deleted.
        /// </summary>
        private FavoriteCategory _currentFavoriteCategory = null;
        /// <summary>
        /// Replaced by AppSetting.LoadFavorite in frmMain_Load, so this first instance is only used
        /// before loading.
        /// </summary>
        private FavoriteCategory _rootFavoriteCategory = new FavoriteCategory("收藏的全部Blogs");
        /// <summary>
        /// Set only by the exit commands; while it is false, frmMain_Closing cancels the close and
        /// hides the window to the tray.
        /// </summary>
        private bool _IsClosed = false;
        /// <summary>
        /// Order the next column click sorts in; it flips after every click, so repeated clicks
        /// alternate ascending and descending whichever column is clicked.
        /// </summary>
        private SortOrder _ListViewSort = SortOrder.Ascending;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Builds the controls only; subscriptions, favorites and channels are loaded later in
        /// frmMain_Load.
        /// </summary>
        public frmMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns the timers, image lists and tray icon built with it in
            // InitializeComponent, so disposing it releases them as well.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.dockControl2 = new TD.SandDock.DockControl();
            this.sandDockManager = new TD.SandDock.SandDockManager();
            this.leftSandDock = new TD.SandDock.DockContainer();
            this.dockControl = new TD.SandDock.DockControl();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageListTv = new System.Windows.Forms.ImageList(this.components);
            this.splitterPropertyGrid = new CollapsibleSplitter();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.rightSandDock = new TD.SandDock.DockContainer();
            this.bottomSandDock = new TD.SandDock.DockContainer();
            this.topSandDock = new TD.SandDock.DockContainer();
            this.sandBarManager = new TD.SandBar.SandBarManager();
            this.bottomSandBarDock = new TD.SandBar.ToolBarContainer();
            this.leftSandBarDock = new TD.SandBar.ToolBarContainer();
            this.rightSandBarDock = new TD.SandBar.ToolBarContainer();
            this.topSandBarDock = new TD.SandBar.ToolBarContainer();
            this.menuBarMain = new TD.SandBar.MenuBar();
            this.muiFile = new TD.SandBar.MenuBarItem();
            this.muiFileImport = new TD.SandBar.MenuButtonItem();
            this.muiFileImportOpml = new TD.SandBar.MenuButtonItem();
            this.muiFileImportSharpReader = new TD.SandBar.MenuButtonItem();
            this.muiFileExportOpml = new TD.SandBar.MenuButtonItem();
            this.muiExit = new TD.SandBar.MenuButtonItem();
            this.muiTool = new TD.SandBar.MenuBarItem();
            this.muiToolFeedProperty = new TD.SandBar.MenuButtonItem();
            this.muiToolFilter = new TD.SandBar.MenuButtonItem();
            this.muiToolOption = new TD.SandBar.MenuButtonItem();
            this.muiHelp = new TD.SandBar.MenuBarItem();
            this.muiHelpAbout = new TD.SandBar.MenuButtonItem();
            this.toolBarStandard = new TD.SandBar.ToolBar();
            this.btnRefresh = new TD.SandBar.ButtonItem();
            this.btnSubscribe = new TD.SandBar.ButtonItem();
            this.cobUrl = new TD.SandBar.ComboBoxItem();
            this.btnGo = new TD.SandBar.ButtonItem();
            this.btnSearch = new TD.SandBar.ButtonItem();
            this.cobKeyWord = new TD.SandBar.ComboBoxItem();
            this.btnNetSearch = new TD.SandBar.ButtonItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
            this.splitterListView = new CollapsibleSplitter();
            this.panelListView = new System.Windows.Forms.Panel();
            this.listView = new System.Windows.Forms.ListView();
            this.chTitle = new System.Windows.Forms.ColumnHeader();
            this.chDate = new System.Windows.Forms.ColumnHeader();
            this.chAuthor = new System.Windows.Forms.ColumnHeader();
            this.chSubject = new System.Windows.Forms.ColumnHeader();
            this.chGroup = new System.Windows.Forms.ColumnHeader();
            this.imageListLv = new System.Windows.Forms.ImageList(this.components);
            this.splitterFilter = new CollapsibleSplitter();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.cobGroup = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnFilter = new System.Windows.Forms.Button();
            this.cobAge = new System.Windows.Forms.ComboBox();
            this.ckbUnreadItem = new System.Windows.Forms.CheckBox();
            this.ckbReadedItem = new System.Windows.Forms.CheckBox();
            this.lblAge = new System.Windows.Forms.Label();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.niContextMenu = new System.Windows.Forms.ContextMenu();
            this.nimuiShowWindow = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.nimuiExit = new System.Windows.Forms.MenuItem();
            this.lvContextMenu = new System.Windows.Forms.ContextMenu();
            this.lvmuiPostComment = new System.Windows.Forms.MenuItem();
            this.lvmuiMarkReaded = new System.Windows.Forms.MenuItem();
            this.lvmuiMarkUnread = new System.Windows.Forms.MenuItem();
            this.lvmuiDelete = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup0 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup1 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup2 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup3 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup4 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup5 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup6 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup7 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup8 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroup9 = new System.Windows.Forms.MenuItem();
            this.lvmuiGroupCancel = new System.Windows.Forms.MenuItem();
            this.lvmuiFavorite = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.lvmuiCopy = new System.Windows.Forms.MenuItem();
            this.lvmuiCopyLink = new System.Windows.Forms.MenuItem();
            this.lvmuiCopyTitle = new System.Windows.Forms.MenuItem();
            this.lvmuiCopyDescription = new System.Windows.Forms.MenuItem();
            this.lvmuiOpenNewWindow = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.lvmuiMarkAllReaded = new System.Windows.Forms.MenuItem();
            this.lvmuiMarkAllUnread = new System.Windows.Forms.MenuItem();
            this.lvmuiDeleteAll = new System.Windows.Forms.MenuItem();
            this.lvmuiSelectAll = new System.Windows.Forms.MenuItem();
            this.tvContextMenu = new System.Windows.Forms.ContextMenu();
            this.tvmuiRefresh = new System.Windows.Forms.MenuItem();
            this.tvmuiAddCategory = new System.Windows.Forms.MenuItem();
            this.tvmuiRename = new System.Windows.Forms.MenuItem();
            this.tvmuiDelete = new System.Windows.Forms.MenuItem();
            this.tvmuiCopyLink = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.tvmuiMarkAllReaded = new System.Windows.Forms.MenuItem();
            this.tvmuiMarkAllUnread = new System.Windows.Forms.MenuItem();
            this.tvmuiDeleteAll = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.tvmuiSortByName = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.tvmuiProperty = new System.Windows.Forms.MenuItem();
            this.timerTaskbarNotifier = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.timerRefreshChannel = new System.Windows.Forms.Timer(this.components);
            this.timerListView = new System.Windows.Forms.Timer(this.components);
            this.timerSaveChannel = new System.Windows.Forms.Timer(this.components);
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarBrowser = new System.Windows.Forms.StatusBarPanel();
            this.statusBarProgress = new System.Windows.Forms.StatusBarPanel();
            this.statusBarThread = new System.Windows.Forms.StatusBarPanel();
            this.progressBrowser = new System.Windows.Forms.ProgressBar();
            this.leftSandDock.SuspendLayout();
            this.dockControl.SuspendLayout();
            this.topSandBarDock.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).BeginInit();
            this.panelListView.SuspendLayout();
            this.groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarBrowser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarThread)).BeginInit();
            this.SuspendLayout();
            // 
            // dockControl2
            // 
            this.dockControl2.Guid = new System.Guid("7b1a6e3f-5635-4ae8-b8c8-4a0695130501");
            this.dockControl2.Location = new System.Drawing.Point(0, 0);
            this.dockControl2.Name = "dockControl2";
            this.dockControl2.TabIndex = 0;
            this.dockControl2.Text = "dockControl2";
            // 
            // sandDockManager
            // 
            this.sandDockManager.OwnerForm = this;
            // 
            // leftSandDock
            // 
            this.leftSandDock.Controls.Add(this.dockControl);
            this.leftSandDock.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftSandDock.Guid = new System.Guid("6c207cba-befc-4a1a-8351-06e2318923d8");
            this.leftSandDock.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400, System.Windows.Forms.Orientation.Horizontal, new TD.SandDock.LayoutSystemBase[] {
																																				   new TD.SandDock.ControlLayoutSystem(250, 352, new TD.SandDock.DockControl[] {
																																																												this.dockControl}, this.dockControl)});
            this.leftSandDock.Location = new System.Drawing.Point(0, 52);
            this.leftSandDock.Manager = this.sandDockManager;
            this.leftSandDock.Name = "leftSandDock";
            this.leftSandDock.Size = new System.Drawing.Size(254, 352);
            this.leftSandDock.TabIndex = 0;
            // 
            // dockControl
            // 
            this.dockControl.Closable = false;
            this.dockControl.Controls.Add(this.treeView);
            this.dockControl.Controls.Add(this.splitterPropertyGrid);
            this.dockControl.Controls.Add(this.propertyGrid);
            this.dockControl.Guid = new System.Guid("7c70ae86-7cba-4a0c-8989-136bf0c5f327");
            this.dockControl.Location = new System.Drawing.Point(0, 18);
            this.dockControl.Name = "dockControl";
            this.dockControl.Size = new System.Drawing.Size(250, 310);
            this.dockControl.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.FullRowSelect = true;
            this.treeView.HideSelection = false;
            this.treeView.ImageList = this.imageListTv;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(250, 52);
            this.treeView.TabIndex = 1;
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
            this.treeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterExpand);
            this.treeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCollapse);
            this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView_AfterLabelEdit);
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
            this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            // 
            // imageListTv
            // 
            this.imageListTv.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListTv.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTv.ImageStream")));
            this.imageListTv.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // splitterPropertyGrid
            // 
            this.splitterPropertyGrid.AnimationDelay = 20;
            this.splitterPropertyGrid.AnimationStep = 20;
            this.splitterPropertyGrid.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.splitterPropertyGrid.ControlToHide = this.propertyGrid;
            this.splitterPropertyGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitterPropertyGrid.ExpandParentForm = false;
            this.splitterPropertyGrid.Location = new System.Drawing.Point(0, 52);
            this.splitterPropertyGrid.Name = "splitterPropertyGrid";
            this.splitterPropertyGrid.TabIndex = 2;
            this.splitterPropertyGrid.TabStop = false;
            this.splitterPropertyGrid.UseAnimations = true;
            this.splitterPropertyGrid.VisualStyle = VisualStyles.XP;
            this.splitterPropertyGrid.Click += new System.EventHandler(this.splitterPropertyGrid_Click);
            // 
            // propertyGrid
            // 
            this.propertyGrid.CommandsVisibleIfAvailable = true;
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.propertyGrid.LargeButtons = false;
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid.Location = new System.Drawing.Point(0, 60);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(250, 250);
            this.propertyGrid.TabIndex = 4;
            this.propertyGrid.Text = "propertyGrid1";
            this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
            this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
            this.propertyGrid.Visible = false;
            // 
            // rightSandDock
            // 
            this.rightSandDock.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightSandDock.Guid = new System.Guid("fbbe247e-be34-48ac-a449-0e1b70233e0d");
            this.rightSandDock.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400);
            this.rightSandDock.Location = new System.Drawing.Point(769, 52);
            this.rightSandDock.Manager = this.sandDockManager;
            this.rightSandDock.Name = "rightSandDock";
            this.rightSandDock.Size = new System.Drawing.Size(0, 352);
            this.rightSandDock.TabIndex = 1;
            // 
            // bottomSandDock
            // 
            this.bottomSandDock.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomSandDock.Guid = new System.Guid("6a4007f8-3a5c-46ef-b603-d8b37754b07c");
            this.bottomSandDock.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400);
            this.bottomSandDock.Location = new System.Drawing.Point(0, 404);
            this.bottomSandDock.Manager = this.sandDockManager;
            this.bottomSandDock.Name = "bottomSandDock";
            this.bottomSandDock.Size = new System.Drawing.Size(769, 0);
            this.bottomSandDock.TabIndex = 2;
            // 
            // topSandDock
            // 
            this.topSandDock.Dock = System.Windows.Forms.DockStyle.Top;
            this.topSandDock.Guid = new System.Guid("5ae9d1b2-9e51-4009-b997-e77e582d431c");
            this.topSandDock.LayoutSystem = new TD.SandDock.SplitLayoutSystem(250, 400);
            this.topSandDock.Location = new System.Drawing.Point(0, 52);
            this.topSandDock.Manager = this.sandDockManager;
            this.topSandDock.Name = "topSandDock";
            this.topSandDock.Size = new System.Drawing.Size(769, 0);
            this.topSandDock.TabIndex = 3;
            // 
            // sandBarManager
            // 
            this.sandBarManager.BottomContainer = this.bottomSandBarDock;
            this.sandBarManager.LeftContainer = this.leftSandBarDock;
            this.sandBarManager.OwnerForm = this;
            this.sandBarManager.RightContainer = this.rightSandBarDock;
            this.sandBarManager.TopContainer = this.topSandBarDock;
            // 
            // bottomSandBarDock
            // 
            this.bottomSandBarDock.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomSandBarDock.Location = new System.Drawing.Point(0, 404);
            this.bottomSandBarDock.Manager = this.sandBarManager;
            this.bottomSandBarDock.Name = "bottomSandBarDock";
            this.bottomSandBarDock.Size = new System.Drawing.Size(769, 0);
            this.bottomSandBarDock.TabIndex = 6;
            // 
            // leftSandBarDock
            // 
            this.leftSandBarDock.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftSandBarDock.Location = new System.Drawing.Point(0, 52);
            this.leftSandBarDock.Manager = this.sandBarManager;
            this.leftSandBarDock.Name = "leftSandBarDock";
            this.leftSandBarDock.Size = new System.Drawing.Size(0, 352);
            this.leftSandBarDock.TabIndex = 4;
            // 
            // rightSandBarDock
            // 
            this.rightSandBarDock.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightSandBarDock.Location = new System.Drawing.Point(769, 52);
            this.rightSandBarDock.Manager = this.sandBarManager;
            this.rightSandBarDock.Name = "rightSandBarDock";
            this.rightSandBarDock.Size = new System.Drawing.Size(0, 352);
            this.rightSandBarDock.TabIndex = 5;
            // 
            // topSandBarDock
            // 
            this.topSandBarDock.Controls.Add(this.menuBarMain);
            this.topSandBarDock.Controls.Add(this.toolBarStandard);
            this.topSandBarDock.Dock = System.Windows.Forms.DockStyle.Top;
            this.topSandBarDock.Location = new System.Drawing.Point(0, 0);
            this.topSandBarDock.Manager = this.sandBarManager;
            this.topSandBarDock.Name = "topSandBarDock";
            this.topSandBarDock.Size = new System.Drawing.Size(769, 52);
            this.topSandBarDock.TabIndex = 7;
            // 
            // menuBarMain
            // 
            this.menuBarMain.Buttons.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                                   this.muiFile,
                                                                                   this.muiTool,
                                                                                   this.muiHelp});
            this.menuBarMain.Guid = new System.Guid("261f326a-e8b1-451e-9ade-c0498cccd884");
            this.menuBarMain.Location = new System.Drawing.Point(2, 0);
            this.menuBarMain.Name = "menuBarMain";
            this.menuBarMain.Size = new System.Drawing.Size(767, 26);
            this.menuBarMain.TabIndex = 0;
            // 
            // muiFile
            // 
            this.muiFile.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
                                                                                this.muiFileImport,
                                                                                this.muiFileExportOpml,
                                                                                this.muiExit});
            this.muiFile.Text = "文件(&F)";
            // 
            // muiFileImport
            // 
            this.muiFileImport.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
                                                                                      this.muiFileImportOpml,
                                                                                      this.muiFileImportSharpReader});
            this.muiFileImport.Text = "导入";
            // 
            // muiFileImportOpml
            // 
            this.muiFileImportOpml.Text = "Opml文件";
            this.muiFileImportOpml.Activate += new System.EventHandler(this.muiFileImportOpml_Activate);
            // 
            // muiFileImportSharpReader
            // 
            this.muiFileImportSharpReader.Text = "SharpReader";
            this.muiFileImportSharpReader.Activate += new System.EventHandler(this.muiFileImportSharpReader_Activate);
            // 
            // muiFileExportOpml
            // 
            this.muiFileExportOpml.Text = "导出Opml文件";
            this.muiFileExportOpml.Activate += new System.EventHandler(this.muiFileExportOpml_Activate);
            // 
            // muiExit
            // 
            this.muiExit.BeginGroup = true;
            this.muiExit.Text = "退出(&E)";
            this.muiExit.Activate += new System.EventHandler(this.muiExit_Activate);
            // 
            // muiTool
            // 
            this.muiTool.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
                                                                                this.muiToolFeedProperty,
                                                                                this.muiToolFilter,
                                                                                this.muiToolOption});
            this.muiTool.Text = "工具(&T)";
            // 
            // muiToolFeedProperty
            // 
            this.muiToolFeedProperty.Text = "Feed属性";
            this.muiToolFeedProperty.Activate += new System.EventHandler(this.muiToolFeedProperty_Activate);
            // 
            // muiToolFilter
            // 
            this.muiToolFilter.Text = "过滤设置";
            this.muiToolFilter.Activate += new System.EventHandler(this.muiToolFilter_Activate);
            // 
            // muiToolOption
            // 
            this.muiToolOption.BeginGroup = true;
            this.muiToolOption.Text = "选项";
            this.muiToolOption.Activate += new System.EventHandler(this.muiToolOption_Activate);
            // 
            // muiHelp
            // 
            this.muiHelp.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
                                                                                this.muiHelpAbout});
            this.muiHelp.Text = "帮助(&H)";
            // 
            // muiHelpAbout
            // 
            this.muiHelpAbout.Text = "关于 BlogReader";
            this.muiHelpAbout.Activate += new System.EventHandler(this.muiHelpAbout_Activate);
            // 
            // toolBarStandard
            // 
            this.toolBarStandard.Buttons.AddRange(new TD.SandBar.ToolbarItemBase[] {
                                                                                       this.btnRefresh,
                                                                                       this.btnSubscribe,
                                                                                       this.cobUrl,
                                                                                       this.btnGo,
                                                                                       this.btnSearch,
                                                                                       this.cobKeyWord,
                                                                                       this.btnNetSearch});
            this.toolBarStandard.DockLine = 1;
            this.toolBarStandard.Guid = new System.Guid("60a4d98f-91e6-4050-9b5e-66b1e1f236f5");
            this.toolBarStandard.Location = new System.Drawing.Point(2, 26);
            this.toolBarStandard.Name = "toolBarStandard";
            this.toolBarStandard.Size = new System.Drawing.Size(790, 26);
            this.toolBarStandard.TabIndex = 1;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Text = "更新";	
            this.btnRefresh.ToolTipText = "更新全部频道";
            this.btnRefresh.Activate += new System.EventHandler(this.btnRefresh_Activate);
            // 
            // btnSubscribe
            // 
            this.btnSubscribe.Enabled = false;
            this.btnSubscribe.Text = "订阅";
            this.btnSubscribe.ToolTipText = "订阅地址对应频道";
            this.btnSubscribe.Activate += new System.EventHandler(this.btnSubscribe_Activate);
            // 
            // cobUrl
            // 
            this.cobUrl.BeginGroup = true;
            this.cobUrl.ControlWidth = 300;
            this.cobUrl.Padding.Bottom = 0;
            this.cobUrl.Padding.Left = 1;
            this.cobUrl.Padding.Right = 1;
            this.cobUrl.Padding.Top = 0;
            this.cobUrl.Text = "地址:";
            // 
            // btnGo
            // 
            this.btnGo.Text = "Go";
            this.btnGo.ToolTipText = "获取地址对应频道";
            this.btnGo.Activate += new System.EventHandler(this.btnGo_Activate);
            // 
            // btnSearch
            // 
            this.btnSearch.BeginGroup = true;
            this.btnSearch.Text = "搜索";
            this.btnSearch.ToolTipText = "搜索对话框";
            this.btnSearch.Activate += new System.EventHandler(this.btnSearch_Activate);
            // 
            // cobKeyWord
            // 
            this.cobKeyWord.BeginGroup = true;
            this.cobKeyWord.ControlWidth = 150;
            this.cobKeyWord.Padding.Bottom = 0;
            this.cobKeyWord.Padding.Left = 1;
            this.cobKeyWord.Padding.Right = 1;
            this.cobKeyWord.Padding.Top = 0;
            this.cobKeyWord.Text = "关键字：";
            // 
            // btnNetSearch
            // 
            this.btnNetSearch.Text = "网络搜索";
            this.btnNetSearch.Activate += new System.EventHandler(this.btnNetSearch_Activate);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.axWebBrowser);
            this.panel1.Controls.Add(this.splitterListView);
            this.panel1.Controls.Add(this.panelListView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(254, 52);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(515, 352);
            this.panel1.TabIndex = 8;
            // 
            // axWebBrowser
            // 
            this.axWebBrowser.ContainingControl = this;
            this.axWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axWebBrowser.Enabled = true;
            this.axWebBrowser.Location = new System.Drawing.Point(0, 208);
            this.axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser.OcxState")));
            this.axWebBrowser.Size = new System.Drawing.Size(515, 144);
            this.axWebBrowser.TabIndex = 2;
            this.axWebBrowser.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.axWebBrowser_StatusTextChange);
            this.axWebBrowser.ProgressChange += new AxSHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler(this.axWebBrowser_ProgressChange);
            // 
            // splitterListView
            // 
            this.splitterListView.AnimationDelay = 20;
            this.splitterListView.AnimationStep = 20;
            this.splitterListView.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.splitterListView.ControlToHide = this.panelListView;
            this.splitterListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterListView.ExpandParentForm = false;
            this.splitterListView.Location = new System.Drawing.Point(0, 200);
            this.splitterListView.Name = "splitterListView";
            this.splitterListView.TabIndex = 1;
            this.splitterListView.TabStop = false;
            this.splitterListView.UseAnimations = true;
            this.splitterListView.VisualStyle = VisualStyles.XP;
            // 
            // panelListView
            // 
            this.panelListView.Controls.Add(this.listView);
            this.panelListView.Controls.Add(this.splitterFilter);
            this.panelListView.Controls.Add(this.groupBox);
            this.panelListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelListView.Location = new System.Drawing.Point(0, 0);
            this.panelListView.Name = "panelListView";
            this.panelListView.Size = new System.Drawing.Size(515, 200);
            this.panelListView.TabIndex = 0;
            this.panelListView.SizeChanged += new System.EventHandler(this.panelListView_SizeChanged);
            // 
            // listView
            // 
            this.listView.AllowDrop = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                       this.chTitle,
                                                                                       this.chDate,
                                                                                       this.chAuthor,
                                                                                       this.chSubject,
                                                                                       this.chGroup});
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(0, 61);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(515, 139);
            this.listView.SmallImageList = this.imageListLv;
            this.listView.StateImageList = this.imageListLv;
            this.listView.TabIndex = 2;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_MouseDown);
            this.listView.ItemActivate += new System.EventHandler(this.listView_ItemActivate);
            this.listView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_MouseUp);
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            this.listView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView_ItemDrag);
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // chTitle
            // 
            this.chTitle.Text = "标题";
            this.chTitle.Width = 145;
            // 
            // chDate
            // 
            this.chDate.Text = "日期";
            this.chDate.Width = 145;
            // 
            // chAuthor
            // 
            this.chAuthor.Text = "作者";
            this.chAuthor.Width = 100;
            // 
            // chSubject
            // 
            this.chSubject.Text = "主题";
            this.chSubject.Width = 100;
            // 
            // chGroup
            // 
            this.chGroup.Text = "";
            this.chGroup.Width = 15;
            // 
            // imageListLv
            // 
            this.imageListLv.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListLv.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLv.ImageStream")));
            this.imageListLv.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // splitterFilter
            // 
            this.splitterFilter.AnimationDelay = 20;
            this.splitterFilter.AnimationStep = 20;
            this.splitterFilter.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.splitterFilter.ControlToHide = this.groupBox;
            this.splitterFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterFilter.ExpandParentForm = false;
            this.splitterFilter.Location = new System.Drawing.Point(0, 53);
            this.splitterFilter.Name = "splitterFilter";
            this.splitterFilter.TabIndex = 1;
            this.splitterFilter.TabStop = false;
            this.splitterFilter.UseAnimations = true;
            this.splitterFilter.VisualStyle = VisualStyles.XP;
            this.splitterFilter.Click += new System.EventHandler(this.splitterFilter_Click);
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.cobGroup);
            this.groupBox.Controls.Add(this.label2);
            this.groupBox.Controls.Add(this.btnFilter);
            this.groupBox.Controls.Add(this.cobAge);
            this.groupBox.Controls.Add(this.ckbUnreadItem);
            this.groupBox.Controls.Add(this.ckbReadedItem);
            this.groupBox.Controls.Add(this.lblAge);
            this.groupBox.Controls.Add(this.txtFilter);
            this.groupBox.Controls.Add(this.label1);
            this.groupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox.Location = new System.Drawing.Point(0, 0);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(515, 53);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "过滤设置";
            this.groupBox.Visible = false;
            // 
            // cobGroup
            // 
            this.cobGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobGroup.Items.AddRange(new object[] {
                                                          "0",
                                                          "1",
                                                          "2",
                                                          "3",
                                                          "4",
                                                          "5",
                                                          "6",
                                                          "7",
                                                          "8",
                                                          "9",
                                                          "全"});
            this.cobGroup.Location = new System.Drawing.Point(324, 24);
            this.cobGroup.Name = "cobGroup";
            this.cobGroup.Size = new System.Drawing.Size(42, 20);
            this.cobGroup.TabIndex = 15;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(300, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 15);
            this.label2.TabIndex = 14;
            this.label2.Text = "组：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnFilter
            // 
            this.btnFilter.Location = new System.Drawing.Point(474, 24);
            this.btnFilter.Name = "btnFilter";
            this.btnFilter.TabIndex = 13;
            this.btnFilter.Text = "应用设置";
            this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
            // 
            // cobAge
            // 
            this.cobAge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobAge.Items.AddRange(new object[] {
                                                        "全部显示",
                                                        "最近1小时",
                                                        "最近5小时",
                                                        "最近10小时",
                                                        "最近1天",
                                                        "最近5天",
                                                        "最近10天"});
            this.cobAge.Location = new System.Drawing.Point(204, 24);
            this.cobAge.Name = "cobAge";
            this.cobAge.Size = new System.Drawing.Size(90, 20);
            this.cobAge.TabIndex = 12;
            // 
            // ckbUnreadItem
            // 
            this.ckbUnreadItem.Checked = true;
            this.ckbUnreadItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbUnreadItem.Location = new System.Drawing.Point(378, 16);
            this.ckbUnreadItem.Name = "ckbUnreadItem";
            this.ckbUnreadItem.Size = new System.Drawing.Size(90, 16);
            this.ckbUnreadItem.TabIndex = 11;
            this.ckbUnreadItem.Text = "仅未读文章";
            // 
            // ckbReadedItem
            // 
            this.ckbReadedItem.Checked = true;
            this.ckbReadedItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbReadedItem.Location = new System.Drawing.Point(378, 34);
            this.ckbReadedItem.Name = "ckbReadedItem";
            this.ckbReadedItem.Size = new System.Drawing.Size(90, 16);
            this.ckbReadedItem.TabIndex = 10;
            this.ckbReadedItem.Text = "仅已读文章";
            // 
            // lblAge
            // 
            this.lblAge.Location = new System.Drawing.Point(162, 30);
            this.lblAge.Name = "lblAge";
            this.lblAge.Size = new System.Drawing.Size(50, 15);
            this.lblAge.TabIndex = 9;
            this.lblAge.Text = "时间：";
            this.lblAge.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(60, 24);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(96, 21);
            this.txtFilter.TabIndex = 8;
            this.txtFilter.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 7;
            this.label1.Text = "关键字：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // niContextMenu
            // 
            this.niContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this.nimuiShowWindow,
                                                                                          this.menuItem2,
                                                                                          this.nimuiExit});
            // 
            // nimuiShowWindow
            // 
            this.nimuiShowWindow.Index = 0;
            this.nimuiShowWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
            this.nimuiShowWindow.Text = "显示窗口(&S)";
            this.nimuiShowWindow.Click += new System.EventHandler(this.nimuiShowWindow_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // nimuiExit
            // 
            this.nimuiExit.Index = 2;
            this.nimuiExit.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
            this.nimuiExit.Text = "退出(&E)";
            this.nimuiExit.Click += new System.EventHandler(this.nimuiExit_Click);
            // 
            // lvContextMenu
            // 
            this.lvContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this.lvmuiPostComment,
                                                                                          this.lvmuiMarkReaded,
                                                                                          this.lvmuiMarkUnread,
                                                                                          this.lvmuiDelete,
                                                                                          this.lvmuiGroup,
                                                                                          this.lvmuiFavorite,
                                                                                          this.menuItem3,
                                                                                          this.lvmuiCopy,
                                                                                          this.lvmuiOpenNewWindow,
                                                                                          this.menuItem6,
                                                                                          this.lvmuiMarkAllReaded,
                                                                                          this.lvmuiMarkAllUnread,
                                                                                          this.lvmuiDeleteAll,
                                                                                          this.lvmuiSelectAll});
            // 
            // lvmuiPostComment
            // 
            this.lvmuiPostComment.Index = 0;
            this.lvmuiPostComment.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.lvmuiPostComment.Text = "回复评论(&P)";
            this.lvmuiPostComment.Click += new System.EventHandler(this.lvmuiPostComment_Click);
            // 
            // lvmuiMarkReaded
            // 
            this.lvmuiMarkReaded.Index = 1;
            this.lvmuiMarkReaded.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
            this.lvmuiMarkReaded.Text = "标记为已读(&R)";
            this.lvmuiMarkReaded.Click += new System.EventHandler(this.lvmuiMarkReaded_Click);
            // 
            // lvmuiMarkUnread
            // 
            this.lvmuiMarkUnread.Index = 2;
            this.lvmuiMarkUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
            this.lvmuiMarkUnread.Text = "标记为未读(&U)";
            this.lvmuiMarkUnread.Click += new System.EventHandler(this.lvmuiMarkUnread_Click);
            // 
            // lvmuiDelete
            // 
            this.lvmuiDelete.Index = 3;
            this.lvmuiDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.lvmuiDelete.Text = "删除(&D)";
            this.lvmuiDelete.Click += new System.EventHandler(this.lvmuiDelete_Click);
            // 
            // lvmuiGroup
            // 
            this.lvmuiGroup.Index = 4;
            this.lvmuiGroup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                       this.lvmuiGroup0,
                                                                                       this.lvmuiGroup1,
                                                                                       this.lvmuiGroup2,
                                                                                       this.lvmuiGroup3,
                                                                                       this.lvmuiGroup4,
                                                                                       this.lvmuiGroup5,
                                                                                       this.lvmuiGroup6,
                                                                                       this.lvmuiGroup7,
                                                                                       this.lvmuiGroup8,
                                                                                       this.lvmuiGroup9,
                                                                                       this.lvmuiGroupCancel});
            this.lvmuiGroup.Text = "分组(&G)";
            // 
            // lvmuiGroup0
            // 
            this.lvmuiGroup0.Index = 0;
            this.lvmuiGroup0.Shortcut = System.Windows.Forms.Shortcut.Ctrl0;
            this.lvmuiGroup0.Text = "0";
            this.lvmuiGroup0.Click += new System.EventHandler(this.lvmuiGroup0_Click);
            // 
            // lvmuiGroup1
            // 
            this.lvmuiGroup1.Index = 1;
            this.lvmuiGroup1.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
            this.lvmuiGroup1.Text = "1";
            this.lvmuiGroup1.Click += new System.EventHandler(this.lvmuiGroup1_Click);
            // 
            // lvmuiGroup2
            // 
            this.lvmuiGroup2.Index = 2;
            this.lvmuiGroup2.Shortcut = System.Windows.Forms.Shortcut.Ctrl2;
            this.lvmuiGroup2.Text = "2";
            this.lvmuiGroup2.Click += new System.EventHandler(this.lvmuiGroup2_Click);
            // 
            // lvmuiGroup3
            // 
            this.lvmuiGroup3.Index = 3;
            this.lvmuiGroup3.Shortcut = System.Windows.Forms.Shortcut.Ctrl3;
            this.lvmuiGroup3.Text = "3";
            this.lvmuiGroup3.Click += new System.EventHandler(this.lvmuiGroup3_Click);
            // 
            // lvmuiGroup4
            // 
            this.lvmuiGroup4.Index = 4;
            this.lvmuiGroup4.Shortcut = System.Windows.Forms.Shortcut.Ctrl4;
            this.lvmuiGroup4.Text = "4";
            this.lvmuiGroup4.Click += new System.EventHandler(this.lvmuiGroup4_Click);
            // 
            // lvmuiGroup5
            // 
            this.lvmuiGroup5.Index = 5;
            this.lvmuiGroup5.Shortcut = System.Windows.Forms.Shortcut.Ctrl5;
            this.lvmuiGroup5.Text = "5";
            this.lvmuiGroup5.Click += new System.EventHandler(this.lvmuiGroup5_Click);
            // 
            // lvmuiGroup6
            // 
            this.lvmuiGroup6.Index = 6;
            this.lvmuiGroup6.Shortcut = System.Windows.Forms.Shortcut.Ctrl6;
            this.lvmuiGroup6.Text = "6";
            this.lvmuiGroup6.Click += new System.EventHandler(this.lvmuiGroup6_Click);
            // 
            // lvmuiGroup7
            // 
            this.lvmuiGroup7.Index = 7;
            this.lvmuiGroup7.Shortcut = System.Windows.Forms.Shortcut.Ctrl7;
            this.lvmuiGroup7.Text = "7";
            this.lvmuiGroup7.Click += new System.EventHandler(this.lvmuiGroup7_Click);
            // 
            // lvmuiGroup8
            // 
            this.lvmuiGroup8.Index = 8;
            this.lvmuiGroup8.Shortcut = System.Windows.Forms.Shortcut.Ctrl8;
            this.lvmuiGroup8.Text = "8";
            this.lvmuiGroup8.Click += new System.EventHandler(this.lvmuiGroup8_Click);
            // 
            // lvmuiGroup9
            // 
            this.lvmuiGroup9.Index = 9;
            this.lvmuiGroup9.Shortcut = System.Windows.Forms.Shortcut.Ctrl9;
            this.lvmuiGroup9.Text = "9";
            this.lvmuiGroup9.Click += new System.EventHandler(this.lvmuiGroup9_Click);
            // 
            // lvmuiGroupCancel
            // 
            this.lvmuiGroupCancel.Index = 10;
            this.lvmuiGroupCancel.Text = "取消";
            this.lvmuiGroupCancel.Click += new System.EventHandler(this.lvmuiGroupCancel_Click);
            // 
            // lvmuiFavorite
            // 
            this.lvmuiFavorite.Index = 5;
            this.lvmuiFavorite.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.lvmuiFavorite.Text = "收藏(&F)";
            this.lvmuiFavorite.Click += new System.EventHandler(this.lvmuiFavorite_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 6;
            this.menuItem3.Text = "-";
            // 
            // lvmuiCopy
            // 
            this.lvmuiCopy.Index = 7;
            this.lvmuiCopy.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.lvmuiCopyLink,
                                                                                      this.lvmuiCopyTitle,
                                                                                      this.lvmuiCopyDescription});
            this.lvmuiCopy.Text = "复制到剪贴板(&C)";
            // 
            // lvmuiCopyLink
            // 
            this.lvmuiCopyLink.Index = 0;
            this.lvmuiCopyLink.Text = "链接";
            this.lvmuiCopyLink.Click += new System.EventHandler(this.lvmuiCopyLink_Click);
            // 
            // lvmuiCopyTitle
            // 
            this.lvmuiCopyTitle.Index = 1;
            this.lvmuiCopyTitle.Text = "文章标题作为链接";
            this.lvmuiCopyTitle.Click += new System.EventHandler(this.lvmuiCopyTitle_Click);
            // 
            // lvmuiCopyDescription
            // 
            this.lvmuiCopyDescription.Index = 2;
            this.lvmuiCopyDescription.Text = "文章描述";
            this.lvmuiCopyDescription.Click += new System.EventHandler(this.lvmuiCopyDescription_Click);
            // 
            // lvmuiOpenNewWindow
            // 
            this.lvmuiOpenNewWindow.Index = 8;
            this.lvmuiOpenNewWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.lvmuiOpenNewWindow.Text = "在新窗口打开链接(&S)";
            this.lvmuiOpenNewWindow.Click += new System.EventHandler(this.lvmuiOpenNewWindow_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 9;
            this.menuItem6.Text = "-";
            // 
            // lvmuiMarkAllReaded
            // 
            this.lvmuiMarkAllReaded.Index = 10;
            this.lvmuiMarkAllReaded.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
            this.lvmuiMarkAllReaded.Text = "标记全部文章已读";
            this.lvmuiMarkAllReaded.Click += new System.EventHandler(this.lvmuiMarkAllReaded_Click);
            // 
            // lvmuiMarkAllUnread
            // 
            this.lvmuiMarkAllUnread.Index = 11;
            this.lvmuiMarkAllUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftU;
            this.lvmuiMarkAllUnread.Text = "标记全部文章未读";
            this.lvmuiMarkAllUnread.Click += new System.EventHandler(this.lvmuiMarkAllUnread_Click);
            // 
            // lvmuiDeleteAll
            // 
            this.lvmuiDeleteAll.Index = 12;
            this.lvmuiDeleteAll.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
            this.lvmuiDeleteAll.Text = "删除全部文章(&I)";
            this.lvmuiDeleteAll.Click += new System.EventHandler(this.lvmuiDeleteAll_Click);
            // 
            // lvmuiSelectAll
            // 
            this.lvmuiSelectAll.Index = 13;
            this.lvmuiSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.lvmuiSelectAll.Text = "选中全部文章(&A)";
            this.lvmuiSelectAll.Click += new System.EventHandler(this.lvmuiSelectAll_Click);
            // 
            // tvContextMenu
            // 
            this.tvContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this.tvmuiRefresh,
                                                                                          this.tvmuiAddCategory,
                                                                                          this.tvmuiRename,
                                                                                          this.tvmuiDelete,
                                                                                          this.tvmuiCopyLink,
                                                                                          this.menuItem1,
                                                                                          this.tvmuiMarkAllReaded,
                                                                                          this.tvmuiMarkAllUnread,
                                                                                          this.tvmuiDeleteAll,
                                                                                          this.menuItem5,
                                                                                          this.tvmuiSortByName,
                                                                                          this.menuItem7,
                                                                                          this.tvmuiProperty});
            // 
            // tvmuiRefresh
            // 
            this.tvmuiRefresh.Index = 0;
            this.tvmuiRefresh.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.tvmuiRefresh.Text = "更新(&R)";
            this.tvmuiRefresh.Click += new System.EventHandler(this.tvmuiRefresh_Click);
            // 
            // tvmuiAddCategory
            // 
            this.tvmuiAddCategory.Index = 1;
            this.tvmuiAddCategory.Shortcut = System.Windows.Forms.Shortcut.ShiftIns;
            this.tvmuiAddCategory.Text = "添加目录(&C)";
            this.tvmuiAddCategory.Click += new System.EventHandler(this.tvmuiAddCategory_Click);
            // 
            // tvmuiRename
            // 
            this.tvmuiRename.Index = 2;
            this.tvmuiRename.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.tvmuiRename.Text = "改名(&E)";
            this.tvmuiRename.Click += new System.EventHandler(this.tvmuiRename_Click);
            // 
            // tvmuiDelete
            // 
            this.tvmuiDelete.Index = 3;
            this.tvmuiDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.tvmuiDelete.Text = "删除(&D)";
            this.tvmuiDelete.Click += new System.EventHandler(this.tvmuiDelete_Click);
            // 
            // tvmuiCopyLink
            // 
            this.tvmuiCopyLink.Index = 4;
            this.tvmuiCopyLink.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.tvmuiCopyLink.Text = "复制链接到剪贴板(&C)";
            this.tvmuiCopyLink.Click += new System.EventHandler(this.tvmuiCopyLink_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 5;
            this.menuItem1.Text = "-";
            // 
            // tvmuiMarkAllReaded
            // 
            this.tvmuiMarkAllReaded.Index = 6;
            this.tvmuiMarkAllReaded.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
            this.tvmuiMarkAllReaded.Text = "标记全部文章已读(&A)";
            this.tvmuiMarkAllReaded.Click += new System.EventHandler(this.tvmuiMarkAllReaded_Click);
            // 
            // tvmuiMarkAllUnread
            // 
            this.tvmuiMarkAllUnread.Index = 7;
            this.tvmuiMarkAllUnread.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftU;
            this.tvmuiMarkAllUnread.Text = "标记全部文章未读(&U)";
            this.tvmuiMarkAllUnread.Click += new System.EventHandler(this.tvmuiMarkAllUnread_Click);
            // 
            // tvmuiDeleteAll
            // 
            this.tvmuiDeleteAll.Index = 8;
            this.tvmuiDeleteAll.Shortcut = System.Windows.Forms.Shortcut.ShiftDel;
            this.tvmuiDeleteAll.Text = "删除全部文章(&I)";
            this.tvmuiDeleteAll.Click += new System.EventHandler(this.tvmuiDeleteAll_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 9;
            this.menuItem5.Text = "-";
            // 
            // tvmuiSortByName
            // 
            this.tvmuiSortByName.Index = 10;
            this.tvmuiSortByName.Text = "按名称排序(&B)";
            this.tvmuiSortByName.Click += new System.EventHandler(this.tvmuiSortByName_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 11;
            this.menuItem7.Text = "-";
            // 
            // tvmuiProperty
            // 
            this.tvmuiProperty.Index = 12;
            this.tvmuiProperty.Text = "属性(&P)";
            this.tvmuiProperty.Click += new System.EventHandler(this.tvmuiProperty_Click);
            // 
            // timerTaskbarNotifier
            // 
            this.timerTaskbarNotifier.Enabled = true;
            this.timerTaskbarNotifier.Interval = 1500;
            this.timerTaskbarNotifier.Tick += new System.EventHandler(this.timerTaskbarNotifier_Tick);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenu = this.niContextMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "BlogReader";
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // timerRefreshChannel
            // 
            this.timerRefreshChannel.Interval = 150000;
            this.timerRefreshChannel.Tick += new System.EventHandler(this.timerRefreshChannel_Tick);
            // 
            // timerListView
            // 
            this.timerListView.Interval = 1500;
            this.timerListView.Tick += new System.EventHandler(this.timerListView_Tick);
            // 
            // timerSaveChannel
            // 
            this.timerSaveChannel.Enabled = true;
            this.timerSaveChannel.Interval = 300000;
            this.timerSaveChannel.Tick += new System.EventHandler(this.timerSaveChannel_Tick);
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 404);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                                         this.statusBarBrowser,
                                                                                         this.statusBarProgress,
                                                                                         this.statusBarThread});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(769, 22);
            this.statusBar.TabIndex = 3;
            this.statusBar.Text = "statusBar";
            this.statusBar.LocationChanged += new System.EventHandler(this.statusBar_LocationChanged);
            // 
            // statusBarBrowser
            // 
            this.statusBarBrowser.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarBrowser.Width = 533;
            // 
            // statusBarProgress
            // 
            this.statusBarProgress.MinWidth = 120;
            this.statusBarProgress.Width = 120;
            // 
            // statusBarThread
            // 
            this.statusBarThread.MinWidth = 100;
            this.statusBarThread.Text = "线程数量：0/15";
            // 
            // progressBrowser
            // 
            this.progressBrowser.Location = new System.Drawing.Point(536, 407);
            this.progressBrowser.Name = "progressBrowser";
            this.progressBrowser.Size = new System.Drawing.Size(118, 18);
            this.progressBrowser.TabIndex = 9;
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(769, 426);
            this.Controls.Add(this.progressBrowser);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.leftSandDock);
            this.Controls.Add(this.rightSandDock);
            this.Controls.Add(this.bottomSandDock);
            this.Controls.Add(this.topSandDock);
            this.Controls.Add(this.leftSandBarDock);
            this.Controls.Add(this.rightSandBarDock);
            this.Controls.Add(this.bottomSandBarDock);
            this.Controls.Add(this.topSandBarDock);
            this.Controls.Add(this.statusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.Text = "BlogReader";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Closed += new System.EventHandler(this.frmMain_Closed);
            this.leftSandDock.ResumeLayout(false);
            this.dockControl.ResumeLayout(false);
            this.topSandBarDock.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).EndInit();
            this.panelListView.ResumeLayout(false);
            this.groupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarBrowser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarThread)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            // Runs the message loop on this thread; the STAThread attribute above is needed for
            // the embedded browser control and the clipboard calls.
            Application.Run(new frmMain());
        }

        


		/// <summary>
		/// Rebuilds the list from listView.Tag, the items last loaded by RefreshListView or the
		/// search dialog, keeping those that pass the read-state, age, keyword, error-row and group
		/// tests. When Tag is null, as after showing favorites, nothing changes.
		/// </summary>
		private void btnFilter_Click(object sender, System.EventArgs e)
		{
			ItemCollection items = new ItemCollection();
			ItemCollection searchedItems = listView.Tag as ItemCollection;
			if(searchedItems == null)return;

			// Puts the list in filtered mode: ReshowChannel stops inserting new items, the list's
			// Delete-all removes only the listed rows, and BrowseItem highlights keywords.
			_IsApplySearch = true;
			
			// Age limit in minutes for each entry of cobAge; index 0 or no selection means no
			// limit. Example: index 4 gives 1*60*24 = 1440 minutes, one day.
			int AgeValue=0;
			switch(cobAge.SelectedIndex)
			{
				case 0:
					AgeValue = int.MaxValue;break;
				case 1:
					AgeValue = 60;break;
				case 2:
					AgeValue = 5*60;break;
				case 3:
					AgeValue = 10*60;break;
				case 4:
					AgeValue = 1*60*24;break;
				case 5:
					AgeValue = 5*60*24;break;
				case 6:
					AgeValue = 10*60*24;break;
				default:
					AgeValue = int.MaxValue;break;
			}

			// Indexes 0 to 9 pick that group; index 10, or no selection, gives int.MaxValue, which
			// turns the group test off.
			int GroupValue=0;
			switch(cobGroup.SelectedIndex)
			{
				case 0:
					GroupValue = 0;break;
				case 1:
					GroupValue = 1;break;
				case 2:
					GroupValue = 2;break;
				case 3:
					GroupValue = 3;break;
				case 4:
					GroupValue = 4;break;
				case 5:
					GroupValue = 5;break;
				case 6:
					GroupValue = 6;break;
				case 7:
					GroupValue = 7;break;
				case 8:
					GroupValue = 8;break;
				case 9:
					GroupValue = 9;break;
				case 10:
					GroupValue = int.MaxValue;break;
				default:
					GroupValue = int.MaxValue;break;
			}

			bool IsReadedItem=ckbReadedItem.Checked;
			bool IsUnreadItem=ckbUnreadItem.Checked;
			string[] keywords = KeyWordSearch.GenerateKeyWords(txtFilter.Text);
			foreach(Item item in searchedItems)
			{
				// Both boxes start checked; unchecking one drops that read state, and unchecking
				// both leaves the result empty.
				if(!item.IsReaded && !IsUnreadItem)continue;
				if(item.IsReaded  && !IsReadedItem)continue;
				// Example: an item published 90 minutes ago passes the five-hour entry (300) but
				// fails the one-hour entry (60).
				TimeSpan ts = DateTime.Now - item.PubDate;
				if(ts.TotalMinutes>AgeValue)continue;
				// Rows whose Link is the text Error stand for a failed fetch, as
				// GetChannelThread_Got also treats them, and never pass the filter.
				if(item.Link=="Error")continue;
				// Every keyword must occur in the title, compared case-sensitively by IndexOf;
				// with no keywords every item passes this test.
				bool IsKeyWordsMatch = true;
				foreach(string keyword in keywords)
					if(item.Title.IndexOf(keyword) < 0) IsKeyWordsMatch = false;
				if(!IsKeyWordsMatch)continue;
				if((GroupValue != int.MaxValue) && (item.Group != GroupValue))continue;
				items.Add(item);
			}
			ClearListView();

			// The array is filled from its end, so the rows appear in the reverse of the order the
			// items had in Tag.
			ListViewItem[] lvis = new ListViewItem[items.Count];
			int index=items.Count-1;
			foreach(Item item in items)
			{
				LVIItem li = new LVIItem(item);
				lvis[index]=li;
				index--;
			}
			listView.Items.AddRange(lvis);
			this.Text = "过滤结果（" + items.Count.ToString() + "项） - " + Application.ProductName;
			
			_IsApplySearch = true;
		}

		/// <summary>
		/// Setting _IsClosed before Close lets frmMain_Closing allow the close, so frmMain_Closed
		/// runs and saves everything.
		/// </summary>
		private void muiExit_Activate(object sender, System.EventArgs e)
		{
			_IsClosed = true;
			this.Close();
		}

		/// <summary>
		/// Brings the window back from the tray maximized and hides the tray icon that
		/// frmMain_Closing made visible.
		/// </summary>
		private void nimuiShowWindow_Click(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Maximized;
			this.Show();
			notifyIcon.Visible=false;
		}

		private void nimuiExit_Click(object sender, System.EventArgs e)
		{
			muiExit_Activate(sender, e);
		}

		/// <summary>
		/// Changes only each selected item's IsReaded; nothing here repaints the rows or recounts
		/// feeds.
		/// </summary>
		private void lvmuiMarkReaded_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem lvi in listView.SelectedItems)
			{
				LVIItem li = lvi as LVIItem;
				li.IItem.IsReaded = true;
			}
		}

		private void lvmuiMarkUnread_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem lvi in listView.SelectedItems)
			{
				LVIItem li = lvi as LVIItem;
				li.IItem.IsReaded = false;
			}
		}

		/// <summary>
		/// Calls Remove on each selected row's channel item or favorite item; comment rows have
		/// neither and are left as they are. BeginUpdate and EndUpdate keep the list from
		/// repainting per row.
		/// </summary>
		private void lvmuiDelete_Click(object sender, System.EventArgs e)
		{
			listView.BeginUpdate();
			foreach(ListViewItem lvi in listView.SelectedItems)
			{
				LVIItem li = lvi as LVIItem;
				if(li.Item!=null)
					li.Item.Remove();
				else if(li.FavoriteItem != null)
					li.FavoriteItem.Remove();
					else{}//Comment的时候不作为

			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Works on the first selected row only, and only for a channel item; favorite and comment
		/// rows do nothing.
		/// </summary>
		private void lvmuiPostComment_Click(object sender, System.EventArgs e)
		{
			if(listView.SelectedItems.Count > 0)
			{
				LVIItem li = listView.SelectedItems[0] as LVIItem;
				if(li.Item!=null)
				{
					// A window the user closed is disposed, so a fresh one is built rather than
					// activating a dead form.
					if(_frmPostComment ==null || _frmPostComment.IsDisposed)
					{
						_frmPostComment = new frmPostComment(li.Item);
						_frmPostComment.Show();
					}
					else
					{
						_frmPostComment.Item = li.Item;
						_frmPostComment.Activate();
					}
				}
			}
		}
		
		private void lvmuiCopyLink_Click(object sender, System.EventArgs e)
		{
			if(listView.SelectedItems.Count > 0)
			{
				LVIItem li = listView.SelectedItems[0] as LVIItem;
				Clipboard.SetDataObject(li.IItem.Link);
			}
		}

		/// <summary>
		/// Copies an HTML anchor with the item's link as href and its title as text; the title
		/// attribute is the channel's title, or for a favorite the channel title saved with it.
		/// </summary>
		private void lvmuiCopyTitle_Click(object sender, System.EventArgs e)
		{
			if(listView.SelectedItems.Count > 0)
			{
				LVIItem li = listView.SelectedItems[0] as LVIItem;
				if(li.FavoriteItem==null)Clipboard.SetDataObject("<a href=\"" + li.IItem.Link + "\" title=\"" + li.IItem.Channel.Title + "\">" + li.IItem.Title + "</a>");
				else Clipboard.SetDataObject("<a href=\"" + li.IItem.Link + "\" title=\"" + li.FavoriteItem.ChannelTitle + "\">" + li.IItem.Title + "</a>");
			}
		}

		private void lvmuiCopyDescription_Click(object sender, System.EventArgs e)
		{
			if(listView.SelectedItems.Count > 0)
			{
				LVIItem li = listView.SelectedItems[0] as LVIItem;
				Clipboard.SetDataObject(li.IItem.Description);
			}
		}

		/// <summary>
		/// Opens the first selected item's link on a worker thread; the flag makes RefreshWebBrowse
		/// take its new-window branch, which clears the flag again.
		/// </summary>
		private void lvmuiOpenNewWindow_Click(object sender, System.EventArgs e)
		{
			if(listView.SelectedItems.Count == 0)return;
			LVIItem li = listView.SelectedItems[0] as LVIItem;
			IItem item = li.IItem;
            _IsOpenNewWindow=true;
            // _WebBrowseItem is set before Start, so the new thread reads this item.
            _threadRefreshWebBrowse = new Thread(new ThreadStart(RefreshWebBrowse));
            _WebBrowseItem = item;
            _threadRefreshWebBrowse.Start();
		}

		/// <summary>
		/// Marks every row in the list, selected or not; the tree menu's mark-all entries call this
		/// too, acting on the rows the selected node put there.
		/// </summary>
		private void lvmuiMarkAllReaded_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem lvi in listView.Items)
			{
				LVIItem li = lvi as LVIItem;
				li.IItem.IsReaded=true;
			}
		}

		private void lvmuiMarkAllUnread_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem lvi in listView.Items)
			{
				LVIItem li = lvi as LVIItem;
				li.IItem.IsReaded=false;
			}
		}

		/// <summary>
		/// Without the shortcut above, empties the items of every shown channel, recomputes each
		/// channel's counts and clears the list. The tree menu calls in with its own sender, so it
		/// always takes this path.
		/// </summary>
		private void lvmuiDeleteAll_Click(object sender, System.EventArgs e)
		{
			// Favorites and search or filter results are not the shown channels: from the list
			// menu, the rows on screen are deleted.
			if(sender == lvmuiDeleteAll && (_IsApplySearch || treeView.SelectedNode is FavoriteTreeNode))
			{
				lvmuiSelectAll_Click(sender, e);
				lvmuiDelete_Click(sender, e);
				return;
			}
			foreach(Channel c in _ShowChannels)
			{
				c.Items.Clear();
				c.CalcItemCount();
			}
			ClearListView();
		}

		/// <summary>
		/// Selects every row, so a following lvmuiDelete_Click removes them all.
		/// </summary>
		private void lvmuiSelectAll_Click(object sender, System.EventArgs e)
		{
			foreach(ListViewItem lvi in listView.Items)
				lvi.Selected=true;
		}

		/// <summary>
		/// The item still selected 1500 ms after selection is marked read, so quickly passing over
		/// rows leaves them unread; stopping makes the timer fire once per start.
		/// </summary>
		private void timerListView_Tick(object sender, System.EventArgs e)
		{
			if (listView.SelectedItems.Count > 0)
			{
				LVIItem lvi = listView.SelectedItems[0] as LVIItem;
				if(lvi != null)lvi.IItem.IsReaded=true;
			}
			timerListView.Stop();
		}

		/// <summary>
		/// isNow true queues every shown channel at once, whatever its RefreshRate.
		/// </summary>
		private void tvmuiRefresh_Click(object sender, System.EventArgs e)
		{
			RefreshChannels(_ShowChannels, true);
		}

		/// <summary>
		/// Adds a child folder under the selected feed node or favorite folder, selects it and
		/// opens its label for editing; treeView_AfterLabelEdit then stores the typed name.
		/// </summary>
		private void tvmuiAddCategory_Click(object sender, System.EventArgs e)
		{
			FeedTreeNode feedTreeNode = treeView.SelectedNode as FeedTreeNode;
			if(feedTreeNode != null)
			{
				FeedCategory newFeedCategory = new FeedCategory("新建文件夹", feedTreeNode.FeedCategory);
				FeedTreeNode newFeedTreeNode = new FeedTreeNode(newFeedCategory);
				feedTreeNode.Nodes.Add(newFeedTreeNode);
				treeView.SelectedNode = newFeedTreeNode;
			}
			else
			{
				FavoriteTreeNode favoriteTreeNode = treeView.SelectedNode as FavoriteTreeNode;
				if(favoriteTreeNode!=null)
				{
					FavoriteCategory favoriteCategory = favoriteTreeNode.FavoriteCategory;
					FavoriteCategory newFavoriteCategory = new FavoriteCategory("新建收藏夹", favoriteCategory);
					FavoriteTreeNode newFavoriteTreeNode = new FavoriteTreeNode(newFavoriteCategory);
					favoriteTreeNode.Nodes.Add(newFavoriteTreeNode);
					treeView.SelectedNode = newFavoriteTreeNode;
				}
			}
			// LabelEdit is switched on just for this edit; treeView_AfterLabelEdit switches it off
			// once a non-empty name is entered.
			treeView.LabelEdit = true;
			treeView.SelectedNode.BeginEdit();
		}

		private void tvmuiRename_Click(object sender, System.EventArgs e)
		{
			treeView.LabelEdit = true;
            // Feed nodes show their name with counts, so the text is reset to the bare name and
            // the edit box starts from the name alone.
            FeedTreeNode feedNode = treeView.SelectedNode as FeedTreeNode;
            if(feedNode!=null)
                feedNode.Text = feedNode.IFeed.Name;
			treeView.SelectedNode.BeginEdit();
		}

		/// <summary>
		/// Deletes the selected feed or feed folder after confirmation. Because selecting the node
		/// filled _ShowChannels, the channels dropped from _MainChannels and the workers dropped
		/// from _RefreshChannelThreads are the ones under the deleted node.
		/// </summary>
		private void tvmuiDelete_Click(object sender, System.EventArgs e)
		{
			FeedTreeNode feedNode = treeView.SelectedNode as FeedTreeNode;
			if(feedNode != null)
			{
				if(feedNode.Feed != null)
				{
					if(MessageBox.Show("确定要删除该Blog？", "警告", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						return;
				}
				else
				{
					if(MessageBox.Show("确定要删除该Blog目录（包括下面的Blog和Blog目录）？", "警告", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						return;
				}
				// Delete detaches the feed data, and the parent folder's counts are recomputed
				// after it.
				feedNode.IFeed.Delete();
				feedNode.IFeed.ParentCategory.CalcItemCount();
				//删除时在判断如果显示的Channel正好为被删除的，则把ShowChannels清空（显示为空）
				foreach(Channel channel in _ShowChannels)
				{
					// The worker is removed and the inner loop left at once, so that enumeration
					// does not go on over a changed collection.
					foreach(RefreshChannelThread rct in _RefreshChannelThreads)
						if(rct.Channel == channel)
						{
							_RefreshChannelThreads.Remove(rct);
							break;
						}
					_MainChannels.Remove(channel);
				}
				// Emptied so later list and refresh commands do not reach the deleted channels.
				_ShowChannels.Clear();
                feedNode.Remove();
			}
			else
			{
				FavoriteTreeNode favoriteNode = treeView.SelectedNode as FavoriteTreeNode;
				if(favoriteNode != null)
				{
					if(MessageBox.Show("确定要删除该Blog收藏目录（包括下面的Blog和Blog目录）？", "警告", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
						return;
					// Delete removes the folder's data and Remove takes its node out of the tree.
					favoriteNode.FavoriteCategory.Delete();
					favoriteNode.Remove();
					// 收藏 goes to the root again when the current folder is gone with this one.
					for(FavoriteCategory fc = _currentFavoriteCategory; fc != null; fc = fc.ParentCategory)
						if(fc == favoriteNode.FavoriteCategory)
							_currentFavoriteCategory = _rootFavoriteCategory.FavoriteTreeNode.SetCurrentNode(_currentFavoriteCategory);
				}
			}
		}

		/// <summary>
		/// The cast takes the selected node as a feed node; treeView_MouseDown shows this entry
		/// only on feed nodes, whose Feed is set.
		/// </summary>
		private void tvmuiCopyLink_Click(object sender, System.EventArgs e)
		{
			FeedTreeNode feedNode = (FeedTreeNode)treeView.SelectedNode;
			if(feedNode.Feed != null)
				Clipboard.SetDataObject(feedNode.Feed.Url);
		}

		/// <summary>
		/// Same as the list's mark-all: it acts on the rows now listed, which selecting the node
		/// filled.
		/// </summary>
		private void tvmuiMarkAllReaded_Click(object sender, System.EventArgs e)
		{
			lvmuiMarkAllReaded_Click(sender, e);
		}

		private void tvmuiMarkAllUnread_Click(object sender, System.EventArgs e)
		{
			lvmuiMarkAllUnread_Click(sender, e);
		}

		private void tvmuiDeleteAll_Click(object sender, System.EventArgs e)
		{
			lvmuiDeleteAll_Click(sender, e);
		}

		/// <summary>
		/// Toggles the property grid for the selected node, as the Tools menu entry does.
		/// </summary>
		private void tvmuiProperty_Click(object sender, System.EventArgs e)
		{
			this.muiToolFeedProperty_Activate(sender, e);
		}

		/// <summary>
		/// Sorts the children of the selected feed folder or favorite folder by name and rewrites
		/// the folder's own collections in the same order; for a feed leaf or other node it returns
		/// at once.
		/// </summary>
		private void tvmuiSortByName_Click(object sender, System.EventArgs e)
		{
			TreeNode node = treeView.SelectedNode;
			FeedTreeNode feedNode = node as FeedTreeNode;
			FavoriteTreeNode favoriteNode = node as FavoriteTreeNode;
			if((feedNode == null || feedNode.FeedCategory == null) && favoriteNode == null)
				return;
			// Children are copied out first because Clear below empties the node collection.
			TreeNode[] children = new TreeNode[node.Nodes.Count];
			node.Nodes.CopyTo(children, 0);
			// Feeds first, then sub-folders, as FeedTreeNode builds the tree; each in name order.
			Array.Sort(children, delegate(TreeNode a, TreeNode b)
			{
				if(favoriteNode != null)
					return string.Compare(((FavoriteTreeNode)a).FavoriteCategory.Name, ((FavoriteTreeNode)b).FavoriteCategory.Name);
				FeedTreeNode fa = (FeedTreeNode)a, fb = (FeedTreeNode)b;
				if((fa.Feed == null) != (fb.Feed == null))
					return fa.Feed == null ? 1 : -1;
				return string.Compare(fa.IFeed.Name, fb.IFeed.Name);
			});
			// Clear then AddRange puts the nodes back in sorted order in one step.
			node.Nodes.Clear();
			node.Nodes.AddRange(children);
			// The folder's own collections take the same order, so that it is saved.
			if(favoriteNode != null)
			{
				favoriteNode.FavoriteCategory.Categorys.Clear();
				foreach(FavoriteTreeNode child in children)
					favoriteNode.FavoriteCategory.Categorys.Add(child.FavoriteCategory);
				return;
			}
			feedNode.FeedCategory.Feeds.Clear();
			feedNode.FeedCategory.FeedCategorys.Clear();
			foreach(FeedTreeNode child in children)
				if(child.Feed != null)
					feedNode.FeedCategory.Feeds.Add(child.Feed);
				else
					feedNode.FeedCategory.FeedCategorys.Add(child.FeedCategory);
		}

		/// <summary>
		/// Runs on the UI thread every 1500 ms: first starts one queued refresh worker if fewer
		/// than AppSetting.MaxThread are running, then shows one waiting new-item notice if a popup
		/// slot is free.
		/// </summary>
		private void timerTaskbarNotifier_Tick(object sender, System.EventArgs e)
		{
			lock(_RefreshChannelThreadsQueue)
			{
                if (_CurrentRefreshThreadCount < AppSetting.MaxThread)
                {
                    if (_RefreshChannelThreadsQueue.Count > 0)
                    {
                        // Counted before starting, under the same lock RefreshChannelThread_Ended
                        // takes to lower it, so the count and the queue change together.
                        _CurrentRefreshThreadCount++;
                        statusBarThread.Text = "线程数量：" + _CurrentRefreshThreadCount + "/" + AppSetting.MaxThread;
                        // Calls the head entry's Invoke and drops it, so workers start in the
                        // order RefreshChannels queued them.
                        _RefreshChannelThreadsQueue[0].Invoke();
                        _RefreshChannelThreadsQueue.RemoveAt(0);
                    }
                }
			}

			//如果有新的Item远程或本地更新，则显示TaskBar
			if(_ChannelEventArgses.Count == 0)return;
			// Looks for the first free slot; a notice is shown only when a null slot exists, and
			// otherwise it waits for a later tick.
			int i=0;
			for(;i<_frmTaskbarNotifiers.GetLength(0);i++)
				if(_frmTaskbarNotifiers[i] == null)break;
			if(i < _frmTaskbarNotifiers.GetLength(0) ||
				(i == _frmTaskbarNotifiers.GetLength(0) && _frmTaskbarNotifiers[i-1] == null))
			{
				ShowTaskbarNotifierDelegate stnd = new ShowTaskbarNotifierDelegate(ShowTaskbarNotifier);
				object[] args = new object[2];
				args[0] = _ChannelEventArgses[0].Channel;
				args[1] = _ChannelEventArgses[0].newItemCount;
				// Invoke from the UI thread runs ShowTaskbarNotifier at once; the notice leaves
				// the queue only after being shown.
				this.Invoke(stnd, args);
				_ChannelEventArgses.RemoveAt(0);
			}
		}

		/// <summary>
		/// isNow false, so only channels overdue by their RefreshRate are queued.
		/// </summary>
		private void timerRefreshChannel_Tick(object sender, System.EventArgs e)
		{
			RefreshChannels(_MainChannels, false);
		}

		/// <summary>
		/// Activating a row (double-click or Enter) always navigates to the item's link, while
		/// selection may show the description instead; the read delay restarts for unread items.
		/// </summary>
		private void listView_ItemActivate(object sender, System.EventArgs e)
		{
            timerListView.Stop();
            LVIItem lvi = (LVIItem)listView.SelectedItems[0];
            IItem item =  lvi.IItem;
            if (!item.IsReaded)
                timerListView.Start();
            object o=null;
            axWebBrowser.Navigate(item.Link, ref o, ref o, ref o, ref o);
		}

		/// <summary>
		/// Acts only when exactly one row is selected, so selecting ranges with Shift or Ctrl loads
		/// no page.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(0 >= listView.SelectedItems.Count ||	listView.SelectedItems.Count > 1 )
				return;
            // Stopping first restarts the 1500 ms count for this row, so the previous row is not
            // marked read by a late tick.
            timerListView.Stop();
			LVIItem lvi = (LVIItem)listView.SelectedItems[0];
			IItem item = lvi.IItem;
			if(!item.IsReaded)timerListView.Start();

            // A new thread picks and loads the page for each selection, reading the item from
            // _WebBrowseItem set just before Start.
            _threadRefreshWebBrowse = new Thread(new ThreadStart(RefreshWebBrowse));
            _WebBrowseItem = item;
            _threadRefreshWebBrowse.Start();
		}

		/// <summary>
		/// On a right-click, sets which list menu entries show. Empty space keeps only list-wide
		/// entries; channel items get read or unread by state, post comment, delete, group and
		/// favorite; favorite rows get only copy, open and delete.
		/// </summary>
		private void listView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			LVIItem lvi = listView.GetItemAt(e.X, e.Y) as LVIItem;
			if(e.Button == MouseButtons.Right)
			{
				if (lvi == null || listView.SelectedItems.Count == 0)
				{
					lvmuiPostComment.Visible=false;
					lvmuiCopy.Visible=false;
					lvmuiOpenNewWindow.Visible=false;
					lvmuiDelete.Visible=false;
					lvmuiMarkReaded.Visible=false;
					lvmuiMarkUnread.Visible=false;
					lvmuiPostComment.Visible=false;
					lvmuiGroup.Visible=false;
				}
				else
				{
					lvmuiCopy.Visible=true;
					lvmuiOpenNewWindow.Visible=true;
					if(lvi.FavoriteItem == null)
					{
						lvmuiMarkAllReaded.Visible=true;
						lvmuiMarkAllUnread.Visible=true;
						IItem item = lvi.IItem;
						if(item.IsReaded == true)
						{
							lvmuiMarkReaded.Visible=false;
							lvmuiMarkUnread.Visible=true;
						}
						else
						{
							lvmuiMarkReaded.Visible=true;
							lvmuiMarkUnread.Visible=false;
						}
						// Comment rows have no channel Item, so they cannot be commented on,
						// deleted or grouped.
						lvmuiPostComment.Visible = lvi.Item != null;
						if(lvi.Item == null)
						{
							lvmuiDelete.Visible=false;
							lvmuiGroup.Visible=false;
						}
						else
						{
							lvmuiFavorite.Visible=true;
							lvmuiDelete.Visible=true;
							lvmuiGroup.Visible=true;
						}
					}
					else
					{
						lvmuiPostComment.Visible=false;
						lvmuiMarkAllReaded.Visible=false;
						lvmuiMarkAllUnread.Visible=false;
						lvmuiMarkReaded.Visible=false;
						lvmuiMarkUnread.Visible=false;
						lvmuiGroup.Visible=false;
						lvmuiFavorite.Visible=false;
						lvmuiDelete.Visible=true;
					}
				}
			}
		}

		/// <summary>
		/// Removes comment rows (indent above zero) and resets expanded items from state image 1 to
		/// 0 before sorting, so no comment row is sorted away from its item.
		/// </summary>
		private void listView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			listView.BeginUpdate();
			foreach(ListViewItem lvi in listView.Items)
			{
				LVIItem li = lvi as LVIItem;
				if(li.IndentLevel > 0 )li.Remove();
				if(li.StateImageIndex == 1)li.StateImageIndex=0;
			}
			listView.EndUpdate();
			// Sorts by the clicked column in the current _ListViewSort and hands the list to
			// RefreshSortMarks, then flips the order for the next click.
			ListViewItemComparer comparer =
				new ListViewItemComparer(e.Column, _ListViewSort);
			listView.ListViewItemSorter = comparer;
			comparer.RefreshSortMarks(listView);
			_ListViewSort = (_ListViewSort == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
		}

		/// <summary>
		/// A left click at x from 0 to 15, over the row's state image, expands or collapses that
		/// item's comment rows.
		/// </summary>
		private void listView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			LVIItem li = listView.GetItemAt(e.X, e.Y) as LVIItem;
			// Mono shows the menu before MouseUp and leaves the row under a right-click unselected:
			// the row is selected, as Windows does, and the entries are set here.
			if(e.Button == MouseButtons.Right)
			{
				if(li != null && !li.Selected)
				{
					listView.SelectedItems.Clear();
					li.Selected = true;
				}
				listView_MouseUp(sender, e);
			}
			if(li == null)return;
			if(e.Button == MouseButtons.Left && e.X >= 0 && e.X <= 15)
			{
				// Sorting is turned off so the inserted comment rows stay directly under their
				// item.
				listView.ListViewItemSorter = null;

				Item item = li.Item;
				listView.BeginUpdate();
				// State image 1 marks an expanded item: the rows after it that have no channel
				// Item, its comments, are removed up to the next item or the end.
				if(li.StateImageIndex == 1)
				{
					// The last row may have no comment rows below it.
					LVIItem lvi = li.Index < listView.Items.Count-1 ? listView.Items[li.Index + 1] as LVIItem : li;
					// When li is the last row, lvi is li itself, whose Item is set, so the loop
					// does not run.
					while(lvi.Item == null)
					{
						lvi.Remove();
						if(li.Index == listView.Items.Count-1)
						{
							break;
						}
						lvi = listView.Items[li.Index + 1] as LVIItem;
					}
					li.StateImageIndex = 0;
				}
				else if(li.StateImageIndex == 0)
				{
					// When fewer comments are held than NumComments reports, a placeholder row is
					// shown and InvokeParseComment fetches them; otherwise the held comments are
					// inserted.
					if(item.CommentItems.Count < item.NumComments)
					{
						CommentItem commentItem = new CommentItem(item);
						commentItem.Title = "正在更新评论...";
						commentItem.Description = "正在更新评论...，请稍候。";
						LVIItem lviComment = new LVIItem(commentItem);
						listView.Items.Insert(li.Index+1, lviComment);
						lviComment.IndentLevel=1;
						item.InvokeParseComment();
					}
					else
					{
						// Each comment is inserted at li.Index+1 starting from the last, so they
						// end up in their own order. Example: comments A and B are inserted B then
						// A, giving item, A, B.
						for(int i=item.CommentItems.Count-1;i>=0;i--)
						{
							LVIItem lviComment = new LVIItem(item.CommentItems[i]);
							listView.Items.Insert(li.Index+1, lviComment);
							lviComment.IndentLevel=1;
						}
					}
					li.StateImageIndex = 1;
				}
				listView.EndUpdate();
			}
		}

		/// <summary>
		/// The title column takes what the other four columns and 20 pixels leave. Example: a
		/// 515-pixel panel gives 515 - 100 - 145 - 100 - 15 - 20 = 135.
		/// </summary>
		private void panelListView_SizeChanged(object sender, System.EventArgs e)
		{
			chTitle.Width = panelListView.Width - chAuthor.Width - chDate.Width - chSubject.Width - chGroup.Width - 20;
		}

		/// <summary>
		/// Runs on the fetch thread: shows the fetched channel alone, with the list rebuilt on the
		/// UI thread through Invoke.
		/// </summary>
		private void GetChannelThread_Got(object sender, System.EventArgs e)
		{
			ChannelEventArgs cea = e as ChannelEventArgs;
			_ShowChannels.Clear();
			_ShowChannels.Add(cea.Channel);
			listView.Invoke(new MethodInvoker(RefreshListView));

			//如果访问不成功，不显示订阅按钮。
			if(cea.Channel.Items.Count == 1 && cea.Channel.Items[0].Link.Equals("Error"))
				return;

			toolBarStandard.Invoke(new MethodInvoker(btnSubscribeEnable));
		}

		private void btnSubscribeEnable()
		{
			btnSubscribe.Enabled = true;
		}

		/// <summary>
		/// Input that is not an absolute URI makes the Uri constructor throw, and then nothing
		/// happens. An address already subscribed just selects its node; otherwise the list is
		/// cleared, the channel is fetched in the background and _Url keeps the address for
		/// Subscribe.
		/// </summary>
		private void btnGo_Activate(object sender, System.EventArgs e)
		{
			Uri uri;
			try
			{
				uri = new Uri(cobUrl.ControlText);
			}
			catch
			{
				return;
			}
			Feed feed = _RootFeedCategory.IsExistUrl(uri.ToString());
			if (feed != null)
			{
				treeView.SelectedNode = feed.FeedTreeNode;
			}
			else 
			{
				btnSubscribe.Enabled = false;
				ClearListView();
				_getChannelThread.Invoke(uri.ToString());
				_Url = uri.ToString();
			}
			// Go shows a plain channel, so filtered mode is turned off.
			_IsApplySearch = false;
		}

		/// <summary>
		/// Rebuilds the list from _ShowChannels with each channel's items last-first and channels
		/// in collection order, storing the same order in listView.Tag. Example: channels with
		/// items [a0, a1] and [b0] give rows a1, a0, b0.
		/// </summary>
		private void RefreshListView()
		{
			ClearListView();
			int count=0;
			foreach(Channel channel in _ShowChannels)
				count+=channel.Items.Count;
			// Items are counted first so all rows go in with one AddRange.
			ListViewItem[] lvis = new ListViewItem[count];
			ItemCollection items = new ItemCollection();
			count=0;
			foreach(Channel channel in _ShowChannels)
			{
				for(int i=channel.Items.Count-1;i>=0;i--)
				{
					LVIItem lvi = new LVIItem(channel.Items[i]);
					lvis[channel.Items.Count-1-i+count]=lvi;
					items.Add(channel.Items[i]);
				}
				count+=channel.Items.Count;
			}

			listView.Items.AddRange(lvis);
			listView.Tag = items;
		}

		//清空CurrentView中的项目，并同时清空对Item的引用
        private void ClearListView()
        {
            // Links from items to their rows are cut before Clear, so no item keeps pointing at a
            // row that has left the list.
            foreach (ListViewItem lvi in listView.Items)
            {
                LVIItem li = lvi as LVIItem;
                if (li != null && li.Item != null)
                    li.Item.LVIItem = null;
            }
            listView.Items.Clear();
        }

		/// <summary>
		/// Runs on the worker thread when a refresh ends: stamps LastRefresh, lowers the running
		/// count, updates the status text and sets the feed node red when no new items came, black
		/// otherwise.
		/// </summary>
		private void RefreshChannelThread_Ended(object sender, System.EventArgs e)
		{
			ChannelEventArgs cea = e as ChannelEventArgs;
			cea.Channel.Feed.LastRefresh = System.DateTime.Now;
			// Under the lock the timer takes when it starts a thread.
			lock(_RefreshChannelThreadsQueue)
			{
				_CurrentRefreshThreadCount--;
				// Never lets the count go below zero.
				if(_CurrentRefreshThreadCount < 0)_CurrentRefreshThreadCount=0;
			}
			this.Invoke(new MethodInvoker(RefreshPanelThread));
			if(cea.newItemCount==0)
				cea.Channel.Feed.FeedTreeNode.ForeColor = Color.Red;
			else
				cea.Channel.Feed.FeedTreeNode.ForeColor = Color.Black;

			// Puts the node image back to index 0 on the UI thread; RefreshChannels set it to 3
			// when queuing.
			ChangeNodeImageDelegate cnid = new ChangeNodeImageDelegate(ChangeNodeImage);
			object[] args = new object[2];
			args[0] = cea.Channel.Feed.FeedTreeNode;
			args[1] = 0;
			this.Invoke(cnid, args);
		}

		public delegate void ChangeNodeImageDelegate(FeedTreeNode feedTreeNode, int ImageIndex);
		private void ChangeNodeImage(FeedTreeNode feedTreeNode, int ImageIndex)
		{
			feedTreeNode.ImageIndex = ImageIndex;
			feedTreeNode.SelectedImageIndex = ImageIndex;
		}
		
		private void RefreshPanelThread()
		{
			statusBarThread.Text = "线程数量：" + _CurrentRefreshThreadCount + "/" + AppSetting.MaxThread;
		}

		/// <summary>
		/// Runs on the worker thread after items arrive. With new items, ReshowChannel inserts them
		/// on the UI thread; if the feed's AlertNewItem is on, a popup is shown at once when a slot
		/// is free, or the event waits in _ChannelEventArgses for the tick handler.
		/// </summary>
		private void RefreshChannelThread_Refreshed(object sender, System.EventArgs e)
		{
			ChannelEventArgs cea = e as ChannelEventArgs;
			if(cea.newItemCount > 0)
			{
				ReshowChannelDelegate rcd = new ReshowChannelDelegate(ReshowChannel);
				object[] args = new object[2];
				args[0] = cea.Channel;
				args[1] = cea.newItemCount;
				this.Invoke(rcd,args);
				if(cea.Channel.Feed.AlertNewItem)
				{
					int i=0;
					for(;i<_frmTaskbarNotifiers.GetLength(0);i++)
						if(_frmTaskbarNotifiers[i] == null)break;
					if(i < _frmTaskbarNotifiers.GetLength(0) ||
						(i == _frmTaskbarNotifiers.GetLength(0) && _frmTaskbarNotifiers[i-1] == null))
					{
						ShowTaskbarNotifierDelegate stnd = new ShowTaskbarNotifierDelegate(ShowTaskbarNotifier);
						object[] args2 = new object[2];
						args2[0] = cea.Channel;
						args2[1] = cea.newItemCount;
						this.Invoke(stnd, args2);
					}
					else
					{
						_ChannelEventArgses.Add(cea);
					}
				}
			}
		}
		public delegate void ReshowChannelDelegate(Channel channel, int newItemCount);
		/// <summary>
		/// Inserts a channel's new items only when the selected feed node contains that feed and no
		/// filter or search result is shown.
		/// </summary>
		private void ReshowChannel(Channel channel, int newItemCount)
		{
			FeedTreeNode ftn = treeView.SelectedNode as FeedTreeNode;
            if (ftn == null) return;
            //这个Channel是否是当前频道（包括所在的目录）
            if (ftn.IsExistFeed(channel.Feed) && !_IsApplySearch)
            {
                if (listView.Items.Count > 0 && listView.Items[0].ForeColor == Color.Red)
                    listView.Items[0].Remove();
                // New items are the last newItemCount entries of channel.Items. Each goes in at
                // the row of the newest older item, whose index grows by one per insert. Example:
                // five items, two new, item 2 at row k: item 4 goes in at k, item 3 at k+1, giving
                // 4, 3, 2.
                for (int i = 0; i < newItemCount; i++)
                {
                    if (channel.Items.Count - newItemCount > 0)
                    {
                        LVIItem lvi = new LVIItem(channel.Items[channel.Items.Count - i - 1]);
                        listView.Items.Insert(channel.Items[channel.Items.Count - newItemCount - 1].LVIItem.Index, lvi);
                    }
                    else
                    {
                        // When every item is new, each is inserted at row 0, so the last item ends
                        // on top.
                        LVIItem lvi = new LVIItem(channel.Items[i]);
                        listView.Items.Insert(0, lvi);
                    }
                }
            }
		}
		
		/// <summary>
		/// Runs when a popup closes: frees its slot under a lock on the array so
		/// ShowTaskbarNotifier can use it again.
		/// </summary>
		private void taskbarNotifier_Exit(object sender, System.EventArgs e)
		{
			lock(_frmTaskbarNotifiers)
			{
				frmTaskbarNotifier taskbarNotifier = (frmTaskbarNotifier)sender;
				for(int i=0; i < _frmTaskbarNotifiers.GetLength(0); i++)
					if(_frmTaskbarNotifiers[i] == taskbarNotifier)_frmTaskbarNotifiers[i] = null;
			}
		}

		public delegate void ShowTaskbarNotifierDelegate(Channel channel, int newItemCount);

		/// <summary>
		/// Puts a new popup in the first free slot and passes that index to Show; with every slot
		/// taken, nothing is shown. Focus then returns to this form.
		/// </summary>
		private void ShowTaskbarNotifier(Channel channel, int newItemCount)
		{
			int i=0;
			for(;i<_frmTaskbarNotifiers.GetLength(0);i++)
				if(_frmTaskbarNotifiers[i] == null)break;
			if(i < _frmTaskbarNotifiers.GetLength(0))
			{
				frmTaskbarNotifier taskbarNotifier = new frmTaskbarNotifier(channel, newItemCount);
				_frmTaskbarNotifiers[i] = taskbarNotifier;
				taskbarNotifier.Exit += new System.EventHandler(taskbarNotifier_Exit);
				taskbarNotifier.Show(i);
				this.Focus();
			}
		}

		/// <summary>
		/// Queues a refresh for each channel overdue by its RefreshRate in minutes, or for every
		/// channel when isNow is true. A channel already refreshing is not queued again, but its
		/// node still gets image index 3. Example: RefreshRate 30 and LastRefresh 45 minutes ago
		/// queues it on a timer tick.
		/// </summary>
		private void RefreshChannels(ChannelCollection Channels, bool isNow)
		{
			foreach(Channel channel in Channels)
			{
				TimeSpan ts = DateTime.Now - channel.Feed.LastRefresh;
				if(isNow || ts.TotalMinutes > channel.Feed.RefreshRate)
				{
					if(channel.IsRefreshing==false)
					{
						RefreshChannelThread refreshChannelThread = null;
						foreach(RefreshChannelThread rct in _RefreshChannelThreads)
							if(rct.Channel == channel)
							{
								refreshChannelThread = rct;
								break;
							}
						// IsRefreshing and the queue change under the lock that the tick handler
						// and RefreshChannelThread_Ended also take.
						lock(_RefreshChannelThreadsQueue)
						{
							channel.IsRefreshing = true;
							_RefreshChannelThreadsQueue.Add(refreshChannelThread);
						}
					}
					channel.Feed.FeedTreeNode.ImageIndex=3;
					channel.Feed.FeedTreeNode.SelectedImageIndex=3;
				}
			}
		}

		private void btnRefresh_Activate(object sender, System.EventArgs e)
		{
			RefreshChannels(_MainChannels, true);
		}

		/// <summary>
		/// Stops a Go fetch still running, removes sorting, and lists the node's contents: channels
		/// for a feed node, favorites for a favorite node.
		/// </summary>
		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			//停止获取Channel的线程(目的是在获取频道时点改变选择时停止获取Channel）
			if(_getChannelThread.Thread != null && _getChannelThread.Thread.IsAlive)
				_getChannelThread.Thread.Abort();
			btnSubscribe.Enabled = false;
			// This comparer with column -1 and no order is used only for RefreshSortMarks; the
			// list itself is left with no sorter.
			ListViewItemComparer comparer =
				new ListViewItemComparer(-1, SortOrder.None);
			listView.ListViewItemSorter = null;
			comparer.RefreshSortMarks(listView);
			FeedTreeNode feedTreeNode = e.Node as FeedTreeNode;
			if(feedTreeNode != null)
			{
				ShowChannels(feedTreeNode);
				this.Text = feedTreeNode.IFeed.Name + " - " + Application.ProductName;
				//是否显示PropertyGrid， Visible为是否完全显示
				if(propertyGrid.Visible==true)
					if(feedTreeNode.Feed != null)
						propertyGrid.SelectedObject = feedTreeNode.Feed;
					else if(feedTreeNode.FeedCategory != null)
						propertyGrid.SelectedObject = feedTreeNode.FeedCategory;
			}
			else
			{
				
				FavoriteTreeNode favoriteNode = e.Node as FavoriteTreeNode;
				// The value SetCurrentNode returns becomes the folder the Favorite command adds
				// to.
				_currentFavoriteCategory = favoriteNode.SetCurrentNode(_currentFavoriteCategory);
				if(favoriteNode!=null)
					ShowFavorites(favoriteNode);
			}
			// Any new selection ends filtered or search mode.
			_IsApplySearch = false;
		}

		/// <summary>
		/// Lists every favorite in the folder and all its subfolders. Tag is set to null, so
		/// btnFilter_Click does nothing on this view.
		/// </summary>
		private void ShowFavorites(FavoriteTreeNode favoriteNode)
		{
			foreach(ListViewItem lvi in listView.Items)
			{
				LVIItem li = lvi as LVIItem;
				if(li!=null && li.Item != null)
					li.Item.LVIItem=null;
			}
			FavoriteCategory fc = favoriteNode.FavoriteCategory;
			this.Text = fc.Name + " - BlogReader";
			ClearListView();
			listView.BeginUpdate();
			FillLVByFavorite(fc);
			listView.EndUpdate();
			listView.Tag=null;
		}

		/// <summary>
		/// The folder's own items go first, then each subfolder's, depth first.
		/// </summary>
		private void FillLVByFavorite(FavoriteCategory favoriteCategory)
		{
			foreach(FavoriteItem item in favoriteCategory.Items)
			{
				LVIItem li = new LVIItem(item);
				listView.Items.Add(li);
			}
			foreach(FavoriteCategory fc in favoriteCategory.Categorys)
				FillLVByFavorite(fc);
		}

		/// <summary>
		/// For a feed, shows its channel from _MainChannels and puts its URL in the address box;
		/// for a folder, shows every channel under it and empties the box.
		/// </summary>
		private void ShowChannels(FeedTreeNode node)
		{
			_ShowChannels.Clear();
			if (node.Feed != null) // This is a Feed
			{
				Channel channel = node.Feed.FindInChannels(_MainChannels);
				if(channel != null)
				{
					_ShowChannels.Add(channel);
					cobUrl.ControlText = node.Feed.Url;
				}
			}
			else if (node.FeedCategory != null)// This is a Category
			{
				// Replaces the _ShowChannels instance with the folder's result; later code reads
				// the field, not an older reference.
				_ShowChannels = node.FeedCategory.FindInChannels(_MainChannels);
				cobUrl.ControlText = "";
			}
			RefreshListView();


		}

		/// <summary>
		/// Order matters here: saved sizes are restored, the Got handler is wired before any fetch,
		/// both trees are loaded and added as root nodes, every channel gets a worker, and the
		/// popup array is sized before the refresh timer starts.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			leftSandDock.Width = AppSetting.leftSandDockWidth;
			panelListView.Height = AppSetting.panelListViewHeight;
			propertyGrid.Height = AppSetting.propertyGridHeight;

			_getChannelThread.Got += new System.EventHandler(GetChannelThread_Got);
			_RootFeedCategory = AppSetting.LoadSubscriptions();
			// Replaces the default root built by the field initializer.
			_rootFavoriteCategory = AppSetting.LoadFavorite();

			FeedTreeNode rootFeedTreeNode = new FeedTreeNode(_RootFeedCategory);
			treeView.Nodes.Add(rootFeedTreeNode);

			FavoriteTreeNode rootFavoriteTreeNode = new FavoriteTreeNode(_rootFavoriteCategory);
			treeView.Nodes.Add(rootFavoriteTreeNode);
			_currentFavoriteCategory = rootFavoriteTreeNode.SetCurrentNode(_currentFavoriteCategory);

			//将通知图标的上下文菜单设为显示右键菜单
			notifyIcon.ContextMenu = niContextMenu;
			//将listView的右键菜单设为显示右键菜单
			listView.ContextMenu = lvContextMenu;
			//将treeView的右键菜单设为显示右键菜单
			treeView.ContextMenu = tvContextMenu;


			// LoadChannel on the root node gives every channel under it, and each gets its worker
			// right after.
			_MainChannels = rootFeedTreeNode.LoadChannel();

            foreach(Channel channel in _MainChannels)AddRefreshChannelThread(channel);

			// Filter defaults: no age limit (index 0) and all groups (index 10).
			cobAge.SelectedIndex = 0;
			cobGroup.SelectedIndex = 10;
			statusBarThread.Text = "线程数量：" + _CurrentRefreshThreadCount + "/" + AppSetting.MaxThread;
			
			rootFeedTreeNode.Expand();
			rootFavoriteTreeNode.Expand();
			// Selecting the root's first child fires treeView_AfterSelect, so it is listed at
			// start.
			treeView.SelectedNode = rootFeedTreeNode.FirstNode;
			_frmTaskbarNotifiers = new frmTaskbarNotifier[AppSetting.MaxNotifier];

			timerRefreshChannel.Start();
		}

        /// <summary>
        /// Creates a channel's single worker, wires its Refreshed and Ended events and registers it
        /// for RefreshChannels to find. Every channel added to _MainChannels goes through here.
        /// </summary>
        private void AddRefreshChannelThread(Channel channel)
        {
            RefreshChannelThread refreshChannelThread = new RefreshChannelThread(channel);
            refreshChannelThread.Refreshed += new System.EventHandler(RefreshChannelThread_Refreshed);
            refreshChannelThread.Ended += new System.EventHandler(RefreshChannelThread_Ended);
            _RefreshChannelThreads.Add(refreshChannelThread);
        }

		/// <summary>
		/// Final shutdown once Closing allowed it: stops the fetch thread and refresh threads that
		/// are not background threads, since those would keep the process alive, removes the tray
		/// icon, then saves channels, subscriptions, favorites and window sizes.
		/// </summary>
		private void frmMain_Closed(object sender, System.EventArgs e)
		{

			//关闭窗口退出程序时，终止所有还在工作的线程
			if (_getChannelThread.Thread != null && _getChannelThread.Thread.IsAlive) _getChannelThread.Thread.Abort();
			foreach (RefreshChannelThread rct in _RefreshChannelThreads)
				if (rct.Thread != null && rct.Thread.IsAlive && !rct.Thread.IsBackground) rct.Thread.Abort();
			notifyIcon.Visible=false;
			notifyIcon.Dispose();
			SaveChannels(_MainChannels);

			AppSetting.SaveSubscriptions(_RootFeedCategory);
			//保存收藏文件
			AppSetting.SaveFavorite(_rootFavoriteCategory);

			//保存设置
			AppSetting.leftSandDockWidth = leftSandDock.Width;
			AppSetting.panelListViewHeight = panelListView.Height;
			AppSetting.propertyGridHeight = propertyGrid.Height;
			AppSetting.SaveSetting();
		}

		/// <summary>
		/// Unless an exit command set _IsClosed, closing cancels itself and hides the window to the
		/// tray; the tray menu or a double-click on the icon brings it back.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!this._IsClosed)
			{
				this.notifyIcon.Visible = true;
				e.Cancel = true;
				this.WindowState = FormWindowState.Minimized;
				this.Hide();
			}
		}

		/// <summary>
		/// Saves only channels that have a Feed and IsChanged set, holding a lock on the channel
		/// while saving and clearing the flag.
		/// </summary>
		private void SaveChannels(ChannelCollection Channels)
		{
			//保存通道
			foreach(Channel channel in Channels)
			{
				if(channel.Feed != null && channel.IsChanged)
				{
					lock(channel)
					{
						channel.Save();
						channel.IsChanged = false;
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to the channel fetched by Go or network search. The new feed goes into the
		/// selected folder, into the selected feed's folder, or under treeView.TopNode when no feed
		/// node is selected, with _Url as its address.
		/// </summary>
		private void btnSubscribe_Activate(object sender, System.EventArgs e)
		{
			btnSubscribe.Enabled = false;

			//创建Feed
			Channel channel = _ShowChannels[0];
			FeedTreeNode ftn = treeView.SelectedNode as FeedTreeNode;
			if (ftn != null)
			{
				if (ftn.Feed != null)
					ftn = ftn.Parent as FeedTreeNode;
			}
			else
				ftn = treeView.TopNode as FeedTreeNode;
			FeedCategory fc = ftn.FeedCategory;
			Feed feed = new Feed(fc, channel, _Url);
			FeedTreeNode newFtn = new FeedTreeNode(feed);

			// Saved at once, then added to _MainChannels with its own worker so the timers refresh
			// and save it from now on.
			channel.IsChanged = true;
			channel.Save();
			_MainChannels.Add(channel);

            AddRefreshChannelThread(channel);
            //显示Feed
			ftn.Nodes.Add(newFtn);
			treeView.SelectedNode = newFtn;
			// A new feed counts every item as unread, and the parent folder's counts are
			// recomputed.
			feed.ItemCount=channel.Items.Count;
			feed.UnreadCount=channel.Items.Count;
			feed.ParentCategory.CalcItemCount();
		}

		/// <summary>
		/// A null label means the edit was cancelled or left unchanged; like an empty name, it is
		/// rejected and LabelEdit stays on.
		/// </summary>
		private void treeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if(e.Label == null || e.Label.Length == 0)
				e.CancelEdit = true;
			else
			{
				// For feed nodes the name goes to the Feed or FeedCategory, and RefreshText
				// rebuilds the node text from it.
				FeedTreeNode ftn = e.Node as FeedTreeNode;
				if(ftn!=null)
				{
					if(ftn.Feed!=null)
						ftn.Feed.Name = e.Label;
					else 
						ftn.FeedCategory.Name=e.Label;
					ftn.RefreshText();
					e.CancelEdit = true; // keeps the name(unread/total) text over the bare label
				}
				else
				{
					FavoriteTreeNode favoriteNode = e.Node as FavoriteTreeNode;
					if(favoriteNode!=null)
						favoriteNode.FavoriteCategory.Name = e.Label;
				}
				treeView.LabelEdit = false;
				treeView.Refresh();
			}
		}

		/// <summary>
		/// A right-click selects the node, firing AfterSelect, and shows only the entries that
		/// apply: the folder at treeView.TopNode and the root favorite folder cannot be deleted,
		/// the root favorite folder cannot be renamed, and only feeds can copy a link.
		/// </summary>
		private void treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeNode tn = treeView.GetNodeAt(new Point(e.X, e.Y));
			if (tn == null) return;
			if (e.Button == MouseButtons.Right)
			{
				treeView.SelectedNode = tn;
				FeedTreeNode ftn = tn as FeedTreeNode;//判断是不是FeedTreeNode，不是就是FavorityTreeNode
				if (ftn != null)
				{
					tvmuiDeleteAll.Visible = true;
					tvmuiMarkAllReaded.Visible = true;
					tvmuiMarkAllUnread.Visible = true;
					tvmuiProperty.Visible = true;
					tvmuiRefresh.Visible = true;
					tvmuiRename.Visible = true;
					if(ftn.FeedCategory!=null)
					{
						tvmuiAddCategory.Visible=true;
						tvmuiCopyLink.Visible=false;
						if(ftn == treeView.TopNode)
						{
							tvmuiDelete.Visible=false;
						}else
						{
							tvmuiDelete.Visible=true;
						}

					}
					else
					{
						tvmuiAddCategory.Visible=false;
						tvmuiDelete.Visible=true;
						tvmuiCopyLink.Visible=true;
					}
				}
				else
				{
					FavoriteTreeNode fvtn = tn as FavoriteTreeNode;
					if (fvtn != null)
					{
						FavoriteCategory fvc = fvtn.FavoriteCategory;
						if(fvc.ParentCategory==null)
						{
							tvmuiDelete.Visible=false;
							tvmuiRename.Visible=false;
						}
						else
						{
							tvmuiDelete.Visible=true;
							tvmuiRename.Visible=true;
						}
						tvmuiAddCategory.Visible=true;
						tvmuiCopyLink.Visible=false;
						tvmuiDeleteAll.Visible=false;
						tvmuiMarkAllReaded.Visible=false;
						tvmuiMarkAllUnread.Visible=false;
						tvmuiProperty.Visible=false;
						tvmuiRefresh.Visible=false;
					}
				}
			}
		}

		/// <summary>
		/// Root nodes of both trees cannot be dragged; other nodes start a move with the left
		/// button.
		/// </summary>
		private void treeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			FeedTreeNode ftn = e.Item as FeedTreeNode;
			if((ftn!=null) && (ftn.IFeed.ParentCategory==null))return;
			FavoriteTreeNode ftvn = e.Item as FavoriteTreeNode;
			if((ftvn!=null) && (ftvn.FavoriteCategory.ParentCategory==null))return;
			if (e.Button == MouseButtons.Left)
				DoDragDrop(e.Item, DragDropEffects.Move);
		}

		/// <summary>
		/// Allows a move onto a feed folder for a feed node that is not the target, not above it
		/// and not already its parent; favorite folders take the same test, and list rows may go
		/// into any favorite folder except the one already holding the dragged row.
		/// </summary>
		private void treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Point p = treeView.PointToClient(new Point(e.X, e.Y));
			TreeNode tn = treeView.GetNodeAt(p);
			FeedTreeNode ftn = tn as FeedTreeNode;
			FavoriteTreeNode ftvn = tn as FavoriteTreeNode;
			if (ftn != null)
			{
				FeedTreeNode dropFtn = (e.Data.GetData(typeof(FeedTreeNode)) as FeedTreeNode);
				if (dropFtn != null
					&& (ftn != dropFtn)
					&& ftn.Feed == null //判断不是Feed，即是Category
					&& !ContainsNode(dropFtn, ftn)
					&& dropFtn.Parent != ftn
					)
				{
					e.Effect = DragDropEffects.Move;
					return;
				}
			}
			else if (ftvn != null)
			{
				FavoriteTreeNode dropFtvn = (e.Data.GetData(typeof(FavoriteTreeNode)) as FavoriteTreeNode);
				LVIItem LvItem = (e.Data.GetData(typeof(LVIItem)) as LVIItem);
				if (dropFtvn != null)
				{
					if (
						(ftvn != dropFtvn)
						&& !ContainsNode(dropFtvn, ftvn)
						&& dropFtvn.Parent != ftvn
						)
					{
						e.Effect = DragDropEffects.Move;
						return;
					}
				}
				else if(LvItem!=null)
				{
					e.Effect=DragDropEffects.Move;
					//判断是否拖动的是属于该文件夹的项目，如果属于则不做移动操作
					if(LvItem.FavoriteItem!=null && LvItem.FavoriteItem.FavoriteCategory==ftvn.FavoriteCategory)e.Effect=DragDropEffects.None;
					return;
				}
			}
			e.Effect = DragDropEffects.None;
		}

		private void treeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only a drop that treeView_DragOver marked as a move is carried out.
			if (e.Effect != DragDropEffects.Move)return;
			Point p = treeView.PointToClient(new Point(e.X, e.Y));
			TreeNode tn = treeView.GetNodeAt(p);
			FeedTreeNode ftn = tn as FeedTreeNode;
			FavoriteTreeNode ftvn = tn as FavoriteTreeNode;
			if (ftn != null)
			{
				FeedTreeNode draggedNode = e.Data.GetData(typeof(FeedTreeNode)) as FeedTreeNode;
				draggedNode.Remove();
				// Move the node to be a child of the target node
				//移动时先删除所有该Feed在FeedCategory中的位置
				draggedNode.IFeed.MoveOut();
				// The old folder's counts are recomputed before ParentCategory changes, while it
				// still points there.
				draggedNode.IFeed.ParentCategory.CalcItemCount();
				draggedNode.IFeed.ParentCategory = ftn.FeedCategory;
				// The dragged folder goes into the target's sub-folders, a dragged feed into its
				// feeds, matching how the node is added below.
				if(draggedNode.FeedCategory!=null)ftn.FeedCategory.FeedCategorys.Add(draggedNode.FeedCategory);
				else ftn.FeedCategory.Feeds.Add(draggedNode.Feed);
				ftn.Nodes.Add(draggedNode);
				ftn.FeedCategory.CalcItemCount();
				ftn.Expand();
			}
			else if (ftvn != null)
			{
				FavoriteTreeNode draggedNode = e.Data.GetData(typeof(FavoriteTreeNode)) as FavoriteTreeNode;
				LVIItem LVItem = e.Data.GetData(typeof(LVIItem)) as LVIItem;
				if(draggedNode != null)
				{
					draggedNode.Remove();
					draggedNode.FavoriteCategory.MoveOut();
					draggedNode.FavoriteCategory.ParentCategory=ftvn.FavoriteCategory;
					ftvn.FavoriteCategory.Categorys.Add(draggedNode.FavoriteCategory);
					//从树中新增结点，注意插入位置
					ftvn.Nodes.Add(draggedNode);
					ftvn.Expand();
				}
				else if(LVItem!=null)
				{
					// Dropping channel rows copies every selected channel item into the folder as
					// new favorites, skipping links it already holds; the dragged row only decides
					// which branch runs.
					if(LVItem.Item != null)
					{
						foreach(ListViewItem lvitem in listView.SelectedItems)
						{
							LVIItem li = lvitem as LVIItem;
							if(li != null && li.Item!=null && ftvn.FavoriteCategory.IsExistItem(li.Item.Link)==false)
							{
								FavoriteItem fi = new FavoriteItem(li.Item, ftvn.FavoriteCategory);
								ftvn.FavoriteCategory.Items.Add(fi);
							}
						}
					}
					else if(LVItem.FavoriteItem!=null)
					{
						// Dropping favorite rows moves each selected favorite out of its folder;
						// one whose link the target already holds is removed and not added.
						foreach(ListViewItem lvitem in listView.SelectedItems)
						{
							LVIItem li = lvitem as LVIItem;
							if(li != null && li.FavoriteItem!=null)
							{
								li.FavoriteItem.Remove();
								if(ftvn.FavoriteCategory.IsExistItem(li.FavoriteItem.Link)==false)
								{
									li.FavoriteItem.FavoriteCategory=ftvn.FavoriteCategory;
									ftvn.FavoriteCategory.Items.Add(li.FavoriteItem);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up targetNode's parents and returns true when sourceNode is one of them, so a node
		/// is never dropped into its own subtree. A node is not its own ancestor here; DragOver
		/// tests equality apart.
		/// </summary>
		private bool ContainsNode(TreeNode sourceNode, TreeNode targetNode)
		{
			if(targetNode.Parent==null)return false;
			else if(targetNode.Parent.Equals(sourceNode))return true;
			else return ContainsNode(sourceNode, targetNode.Parent);
		}

		private void muiFileImportOpml_Activate(object sender, System.EventArgs e)
		{
			OpenFileDialog of = new OpenFileDialog();
			of.Filter = "Opml Xml文件(*.xml)|*.xml|全部文件(*.*)|*.*";
			of.FilterIndex = 1 ;
			of.RestoreDirectory = true ;
			if(of.ShowDialog() == DialogResult.OK)ImportFeed(of.FileName, "Opml");
		}

		/// <summary>
		/// Imports into the selected feed folder, or into the selected feed's folder; with a
		/// favorite node selected nothing happens. Channels the dialog returns are added to
		/// _MainChannels with workers.
		/// </summary>
		private void ImportFeed(string fileName, string type)
		{
			FeedTreeNode ftn = treeView.SelectedNode as FeedTreeNode;
			if(ftn!=null)
			{
				if(ftn.Feed!=null)ftn = ftn.Parent as FeedTreeNode;
				frmImport frm = new frmImport(fileName, _RootFeedCategory, ftn, type);
				if(frm.ShowDialog()==DialogResult.OK)
				{
					foreach(Channel Channel in frm.Channels)
					{
						AddRefreshChannelThread(Channel);
						_MainChannels.Add(Channel);
					}
				}
				ftn.Expand();
			}
		}

		/// <summary>
		/// Writes the selected folder, or the selected feed's folder, as OPML; with a favorite node
		/// selected it returns before the dialog opens.
		/// </summary>
		private void muiFileExportOpml_Activate(object sender, System.EventArgs e)
		{
			SaveFileDialog sf = new SaveFileDialog();
			sf.Filter = "Opml Xml文件(*.xml)|*.xml";
			sf.FilterIndex = 1 ;
			sf.RestoreDirectory = true ;
			FeedTreeNode ftn = treeView.SelectedNode as FeedTreeNode;
			if(ftn == null)
				return;
			if(ftn.Feed != null)
				ftn=(FeedTreeNode)ftn.Parent;
			if(sf.ShowDialog() == DialogResult.OK)
				Opml.Save(sf.FileName, ftn.FeedCategory);
		}

		/// <summary>
		/// The last thread started to update the browser; each selection starts a new one.
		/// </summary>
		private Thread _threadRefreshWebBrowse = null;
		/// <summary>
		/// One-shot flag read and cleared by RefreshWebBrowse.
		/// </summary>
		private bool _IsOpenNewWindow = false;
        /// <summary>
        /// The item RefreshWebBrowse shows, set on the UI thread before the thread starts.
        /// </summary>
        private IItem _WebBrowseItem = null;
        /// <summary>
        /// True while the list shows a filter or search result; Go and tree selection clear it,
        /// while the filter, search and network search commands set it.
        /// </summary>
        private bool _IsApplySearch = false;
		/// <summary>
		/// Picks what the browser shows. A new-window request opens the link. Items with no channel
		/// or feed show their Html, or the link when the description is empty. A feed set to always
		/// open links goes to the link; one not set to never goes to the link only when the
		/// description is empty; the rest show the Html.
		/// </summary>
		private void RefreshWebBrowse()
		{
            IItem currentItem = _WebBrowseItem;
			if(_IsOpenNewWindow)
			{
				_IsOpenNewWindow=false;
				object o=1;
                object o2=null;
				axWebBrowser.Navigate(currentItem.Link, ref o, ref o2, ref o2, ref o2);
			}
			else
			{
			if(currentItem.Channel == null || currentItem.Channel.Feed == null)
			{
                if (currentItem.Description.Length == 0)
                    BrowseLink(currentItem.Link);
                else BrowseItem(currentItem);
			}
			else if(currentItem.Channel.Feed.AutoOpenLink == AutoOpenLinkEnum.Alawys)
				BrowseLink(currentItem.Link);
			else if(currentItem.Channel.Feed.AutoOpenLink != AutoOpenLinkEnum.Never &&
					currentItem.Description.Length == 0)
				BrowseLink(currentItem.Link);
			else 
				BrowseItem(currentItem);
			}

		}

		/// <summary>
		/// Writes the item's Html to BlogReader.htm in the Temp folder and navigates to it; a write
		/// failure is ignored and whatever file is there is shown.
		/// </summary>
		private void BrowseItem(IItem currentItem)
		{
			string strFileName=System.Environment.GetEnvironmentVariable("Temp")+"\\BlogReader.htm";
            string strContext = currentItem.Html;

            // In filtered or search mode the search keywords are highlighted in the page.
            if (_IsApplySearch)
                strContext = KeyWordSearch.HighLightHtml(strContext, KeyWordSearch.KeyWords);
			try
			{
				using(StreamWriter sw=new StreamWriter(strFileName))
				{
					// The mark-of-the-web comment makes the browser treat the local file as
					// internet content.
					sw.WriteLine("<!-- saved from url=(0014)about:internet -->");
					sw.Write(strContext);
				}
			}
			catch
			{
			}
			object o=null;
			axWebBrowser.Navigate(strFileName, ref o, ref o, ref o, ref o);

		}
		private void BrowseLink(string Link)
		{
			object o=null;
			axWebBrowser.Navigate(Link, ref o, ref o, ref o, ref o);
		}

		/// <summary>
		/// Node images follow the expand state: index 2 after expanding and 1 after collapsing.
		/// </summary>
		private void treeView_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			e.Node.ImageIndex=2;
			e.Node.SelectedImageIndex=2;
		}

		private void treeView_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			e.Node.ImageIndex=1;
			e.Node.SelectedImageIndex=1;
		}

		/// <summary>
		/// Toggles the property grid. Showing it selects the Feed or FeedCategory of the selected
		/// node and hiding it clears SelectedObject; the menu and tree entries are checked together
		/// and the splitter shows or hides the grid. With no feed node selected nothing changes.
		/// </summary>
		private void muiToolFeedProperty_Activate(object sender, System.EventArgs e)
		{
			if(muiToolFeedProperty.Checked==false)
			{
				FeedTreeNode feedTreeNode = treeView.SelectedNode as FeedTreeNode;
				if(feedTreeNode == null)
					return;
				if(feedTreeNode.Feed != null)
					propertyGrid.SelectedObject = feedTreeNode.Feed;
				else
					propertyGrid.SelectedObject = feedTreeNode.FeedCategory;
				muiToolFeedProperty.Checked=true;
				tvmuiProperty.Checked=true;
			}
			else
			{
				propertyGrid.SelectedObject=null;
				muiToolFeedProperty.Checked=false;
				tvmuiProperty.Checked=false;
			}
			this.splitterPropertyGrid.ToggleState();
		}

		private void muiToolFilter_Activate(object sender, System.EventArgs e)
		{
			// The menu check and the splitter toggle together, so the filter box shows exactly
			// when the entry is checked.
			muiToolFilter.Checked = !muiToolFilter.Checked;
			this.splitterFilter.ToggleState();
		}

		private void notifyIcon_DoubleClick(object sender, System.EventArgs e)
		{
			nimuiShowWindow_Click(sender, e);
		}

		private void muiHelpAbout_Activate(object sender, System.EventArgs e)
		{
			frmAbout frm = new frmAbout();
			frm.ShowDialog();
		}

        private void axWebBrowser_ProgressChange(object sender, AxSHDocVw.DWebBrowserEvents2_ProgressChangeEvent e)
        {
            this.progressBrowser.Minimum = 0;
            this.progressBrowser.Maximum = e.progressMax;
            // -1 (page complete) or a value past the maximum is kept inside the bar's range.
            this.progressBrowser.Value = Math.Max(0, Math.Min(e.progress, e.progressMax));
        }

        /// <summary>
        /// Keeps the progress bar over the status bar's middle panel: its x is the bar width minus
        /// the thread panel, the progress bar and 16 pixels. Example: width 769, thread panel 100
        /// and bar 118 give x = 769 - 234 = 535.
        /// </summary>
        private void statusBar_LocationChanged(object sender, EventArgs e)
        {

            this.progressBrowser.SetBounds(this.statusBar.Width - (this.statusBarThread.Width + this.progressBrowser.Width + 16), this.statusBar.Location.Y + 3, 0, 0, BoundsSpecified.X | BoundsSpecified.Y);
        }

        private void axWebBrowser_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e)
        {
            if (e.text.IndexOf("file://") < 0) this.statusBarBrowser.Text = e.text;
        }

        private void splitterPropertyGrid_Click(object sender, EventArgs e)
        {
            muiToolFeedProperty_Activate(sender, e);
        }

        private void splitterFilter_Click(object sender, EventArgs e)
        {
            muiToolFilter_Activate(sender, e);
        }

        /// <summary>
        /// After OK, the popup array is replaced by AppSetting.MaxNotifier empty slots, so popups
        /// already open no longer occupy a slot in it.
        /// </summary>
        private void muiToolOption_Activate(object sender, EventArgs e)
        {
            frmOption frm = new frmOption();
            if (frm.ShowDialog() == DialogResult.OK)
                lock (_frmTaskbarNotifiers)
                    this._frmTaskbarNotifiers = new frmTaskbarNotifier[AppSetting.MaxNotifier];
                
        }

        /// <summary>
        /// Saves changed channels and the subscription tree on each tick.
        /// </summary>
        private void timerSaveChannel_Tick(object sender, EventArgs e)
        {
            SaveChannels(_MainChannels);
            AppSetting.SaveSubscriptions(_RootFeedCategory);
        }

        /// <summary>
        /// Imports the subscriptions file from the fixed folder under ApplicationData only when it
        /// exists; otherwise the command does nothing.
        /// </summary>
        private void muiFileImportSharpReader_Activate(object sender, EventArgs e)
        {
            string subscriptionsFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\SharpReader\\subscriptions.xml";
            if (File.Exists(subscriptionsFilePath)) ImportFeed(subscriptionsFilePath, "SharpReader");
        }

        private void lvmuiGroup0_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(0);
        }

        /// <summary>
        /// Sets Group on each selected channel item, skipping favorite and comment rows.
        /// int.MaxValue is the value the group filter treats as no group.
        /// </summary>
        private void ChangeLVIItemGroup(int group)
        {
            if (this.listView.SelectedItems.Count < 0) return;

            foreach (ListViewItem lvitem in listView.SelectedItems)
            {
                LVIItem li = lvitem as LVIItem;
                if (li.Item != null)
                    li.Item.Group=group;
            }
        }

        private void lvmuiGroup1_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(1);
        }

        private void lvmuiGroup2_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(2);
        }

        private void lvmuiGroup3_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(3);
        }

        private void lvmuiGroup4_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(4);
        }

        private void lvmuiGroup5_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(5);
        }

        private void lvmuiGroup6_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(6);
        }

        private void lvmuiGroup7_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(7);
        }

        private void lvmuiGroup8_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(8);
        }

        private void lvmuiGroup9_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(9);
        }

        private void lvmuiGroupCancel_Click(object sender, EventArgs e)
        {
            ChangeLVIItemGroup(int.MaxValue);
        }

        /// <summary>
        /// Adds each selected channel item to the current favorite folder, skipping links it
        /// already holds and rows without a channel Item.
        /// </summary>
        private void lvmuiFavorite_Click(object sender, EventArgs e)
        {
            foreach(ListViewItem lvitem in listView.SelectedItems)
            {
                LVIItem li = lvitem as LVIItem;
                if (li != null && li.Item!=null && _currentFavoriteCategory.IsExistItem(li.Item.Link) == false)
                {
                    FavoriteItem fi = new FavoriteItem(li.Item, _currentFavoriteCategory);
                    _currentFavoriteCategory.Items.Add(fi);
                }
                
            }
        }

		/// <summary>
		/// Comment rows cannot be dragged; channel and favorite rows start a move, which
		/// treeView_DragOver accepts only over favorite folders.
		/// </summary>
		private void listView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			LVIItem LVItem = e.Item as LVIItem;
			if(LVItem==null || LVItem.CommentItem!=null)return;

			if (e.Button == MouseButtons.Left)
				DoDragDrop(e.Item, DragDropEffects.Move);
		}

        /// <summary>
        /// Shows the dialog's items in the dialog's order, stores them in Tag so the filter can
        /// narrow them further, and turns on search mode.
        /// </summary>
        private void btnSearch_Activate(object sender, EventArgs e)
        {
            frmSearch frm = new frmSearch(_RootFeedCategory, _MainChannels);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                ClearListView();

                ListViewItem[] lvis = new ListViewItem[frm.Items.Count];
                int index = 0;
                foreach (Item item in frm.Items)
                {
                    LVIItem li = new LVIItem(item);
                    lvis[index] = li;
                    index++;
                }
                listView.Items.AddRange(lvis);
                this.listView.Tag = frm.Items;
                this.Text = "搜索结果（" + frm.Items.Count.ToString() + "项） - " + Application.ProductName;
                _IsApplySearch = true;
            }
        }

		/// <summary>
		/// Builds a search-feed address from the keywords for the service chosen in
		/// AppSetting.NetSearch and fetches it as Go does, but leaves search mode on so pages show
		/// the keywords highlighted.
		/// </summary>
		private void btnNetSearch_Activate(object sender, System.EventArgs e)
		{
			if(cobKeyWord.ControlText.Length > 0)
			{
				// Called for its effect on KeyWordSearch, whose keyWordPlus is read right after.
				KeyWordSearch.GenerateKeyWords(cobKeyWord.ControlText);
				string keyWords = KeyWordSearch.keyWordPlus;
				string url = "";
				if(AppSetting.NetSearch == NetSearch.DayPop)
					url = "http://www.daypop.com/search?q=" + keyWords + "&o=rss&sum=desc";
				else if(AppSetting.NetSearch == NetSearch.FeedSter)
					url = "http://www.feedster.com/rss.php?q=" + keyWords + "&sort=date";
				else if(AppSetting.NetSearch == NetSearch.BlogDigger)
					url = "http://www.blogdigger.com/rss.jsp?queryString=" + keyWords + "&sortby=date&days=30";
				
						 
                // When no service matches, url stays empty, the Uri constructor throws, and the
                // command ends without fetching.
                Uri uri;
				try
				{
					uri = new Uri(url);
				}
				catch
				{
					return;
				}
				Feed feed = _RootFeedCategory.IsExistUrl(uri.ToString());
				if (feed != null)
				{
					treeView.SelectedNode = feed.FeedTreeNode;
				}
				else 
				{
					btnSubscribe.Enabled = false;
					ClearListView();
					_getChannelThread.Invoke(uri.ToString());
					_Url = uri.ToString();
				}
				//搜索
				_IsApplySearch = true;
			}
		}
    }
}
