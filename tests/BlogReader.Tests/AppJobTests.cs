/*
 * These xUnit tests drive BlogReader's main window through Harness. Each test starts in a new work
 * directory and starts frmMain. It then acts through toolbar items, private handlers called by
 * name, or dialogs answered by callbacks. Many tests then exit and start again to show that the
 * state was saved. Tests that change static AppSetting values save them first and restore them in
 * finally, because those values outlive one form. Harness.WhenShown is always registered before
 * the action that opens the dialog it answers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using TD.SandBar;
using Xunit;

namespace BlogReader.Tests
{
	/// <summary>
	/// Jobs 8, 12, 15, 16, 17, 18 and 20: managing subscriptions, net search, import and export,
	/// options, about box, tray and exit, sorting a folder by name.
	/// </summary>
	public class AppJobTests
	{
		/// <summary>
		/// Calls a private event handler by name with a null sender and empty arguments, in place
		/// of the control that would raise it.
		/// </summary>
		static void Click(frmMain form, string handler)
		{
			Harness.Call(form, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Clicks a SandBar toolbar or menu item found by its field name, so its Click handlers run
		/// as they would for a user.
		/// </summary>
		static void Menu(frmMain form, string item)
		{
			Harness.Get<ToolbarItemBase>(form, item).PerformClick();
		}

		/// <summary>Answers the next message box (a confirmation) with result.</summary>
		static void Answer(DialogResult result)
		{
			// The callback sets DialogResult on the form known as MessageBoxForm. Register it
			// before the action that shows the box.
			Harness.WhenShown("MessageBoxForm", f => f.DialogResult = result);
		}

		/// <summary>Selects parent, 添加目录, then names the new folder.</summary>
		static FeedTreeNode AddFolder(frmMain form, TreeView tree, TreeNode parent, string name)
		{
			tree.SelectedNode = parent;
			Click(form, "tvmuiAddCategory_Click");
			// Adding a category selects the new node, so the selection is read back as the new
			// folder before its label is typed.
			var node = (FeedTreeNode)tree.SelectedNode;
			Harness.TypeLabel(tree, node, name);
			return node;
		}

		static string[] Texts(TreeNode node)
		{
			// Lists only the direct children, in tree order.
			return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		[Fact]
		public void ManageSubscriptionsAddRenameCopyDragAndDelete()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				var tree = Harness.Get<TreeView>(form, "treeView");
				// Node 0 is the subscriptions root; node 1 holds the favorites.
				TreeNode root = tree.Nodes[0];
				string url = Harness.Url("rss20.xml");
				tree.SelectedNode = root;
				Harness.Subscribe(form, url);
				// Subscribing selects the new feed node, so the node is captured before the next
				// subscription moves the selection.
				var weblog = (FeedTreeNode)tree.SelectedNode;
				Harness.Subscribe(form, Harness.Url("rss10.rdf"));
				var rdf = (FeedTreeNode)tree.SelectedNode;

				FeedTreeNode a = AddFolder(form, tree, root, "A"), b = AddFolder(form, tree, root, "B");
				Assert.Equal(new[] { "A", "B" }, new[] { a.IFeed.Name, b.IFeed.Name });
				// The weblog moves into A, then A moves into B, which gives root › B › A › weblog.
				Assert.Equal(DragDropEffects.Move, Harness.Drop(form, weblog, a));
				Assert.Equal(DragDropEffects.Move, Harness.Drop(form, a, b));
				Assert.Equal(DragDropEffects.None, Harness.Drop(form, b, a)); // not into its own subfolder
				Assert.Same(b, weblog.Parent.Parent);
				// Counts read (unread/total). The RSS 2.0 sample has 3 items and the RDF sample 2,
				// so root shows 5/5, while B and A, which hold only the weblog, show 3/3.
				Assert.Equal(new[] { "B(3/3)", "A(3/3)", "订阅的全部Blogs(5/5)" }, new[] { b.Text, a.Text, root.Text });

				tree.SelectedNode = weblog;
				Click(form, "tvmuiRename_Click");
				Harness.TypeLabel(tree, weblog, "Renamed");
				Assert.Equal("Renamed", weblog.Feed.Name);
				Assert.Equal("Renamed(3/3)", weblog.Text);
				Click(form, "tvmuiCopyLink_Click");
				// Copy link puts the feed's source URL on the clipboard, not its new display name.
				Assert.Equal(url, Clipboard.GetText());

				tree.SelectedNode = rdf;
				// Both the channel file and the description file are checked, so delete must
				// remove every file the feed owns.
				string[] rdfFiles = { rdf.Feed.FileName, rdf.Feed.desFileName };
				Assert.True(rdfFiles.All(File.Exists));
				// The confirmation is answered OK before the click that shows it.
				Answer(DialogResult.OK);
				Click(form, "tvmuiDelete_Click");
				Assert.Equal(new[] { "B(3/3)" }, Texts(root));
				Assert.Equal("订阅的全部Blogs(3/3)", root.Text);
				Harness.Exit(form);
				// The files are checked after exit, so the test passes whether they go at once or
				// when the program closes.
				Assert.DoesNotContain(rdfFiles, File.Exists);

				// After a restart, the rename, the deletion and the nesting B › A › Renamed must
				// all have been saved.
				form = Harness.StartMain();
				tree = Harness.Get<TreeView>(form, "treeView");
				root = tree.Nodes[0];
				Assert.Equal(new[] { "B(3/3)" }, Texts(root));
				// root.Nodes[0] is B, its first child is A, and A's only child is the renamed
				// feed.
				Assert.Equal(new[] { "Renamed(3/3)" }, Texts(root.Nodes[0].Nodes[0]));
				Feed feed = ((FeedTreeNode)root.Nodes[0].Nodes[0].Nodes[0]).Feed;
				string[] files = { feed.FileName, feed.desFileName };
				// Deleting B removes the folder and everything beneath it, including the nested
				// feed's files.
				tree.SelectedNode = root.Nodes[0];
				Answer(DialogResult.OK);
				Click(form, "tvmuiDelete_Click");
				Assert.Empty(root.Nodes);
				Assert.Equal("订阅的全部Blogs(0/0)", root.Text);
				Assert.DoesNotContain(files, File.Exists);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void SortByNamePutsFeedsThenFoldersAndFavoriteFoldersInNameOrderAndKeepsIt()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				var tree = Harness.Get<TreeView>(form, "treeView");
				TreeNode root = tree.Nodes[0], favorites = tree.Nodes[1];
				// Zeta is added before the feeds and Alpha after them, so creation order differs
				// from name order and the sort has work to do.
				AddFolder(form, tree, root, "Zeta");
				tree.SelectedNode = root;
				foreach (string feed in new[] { "rss20.xml", "atom03.xml", "rss10.rdf" })
					Harness.Subscribe(form, Harness.Url(feed));
				AddFolder(form, tree, root, "Alpha");
				// Favorite folders are added as Y then X, again against name order.
				foreach (string name in new[] { "Y", "X" })
				{
					tree.SelectedNode = favorites;
					Click(form, "tvmuiAddCategory_Click");
					Harness.TypeLabel(tree, tree.SelectedNode, name);
				}
				// Expected order: feeds by name first, then folders by name.
				string[] feeds = { "Sample Atom Notes", "Sample RDF Journal", "Sample Weblog" };
				string[] folders = { "Alpha", "Zeta" };

				foreach (TreeNode folder in new[] { root, favorites })
				{
					tree.SelectedNode = folder;
					// Sort by name acts only on the selected folder, so each root is selected in
					// turn.
					Harness.Get<MenuItem>(form, "tvmuiSortByName").PerformClick();
				}
				// Checks the tree nodes and also the FeedCategory and FavoriteCategory lists
				// behind them. A sort that reorders only the display fails.
				void InNameOrder()
				{
					var category = ((FeedTreeNode)tree.Nodes[0]).FeedCategory;
					Assert.Equal(feeds.Concat(folders), tree.Nodes[0].Nodes.Cast<FeedTreeNode>().Select(n => n.IFeed.Name));
					Assert.Equal(feeds, category.Feeds.Cast<Feed>().Select(f => f.Name));
					Assert.Equal(folders, category.FeedCategorys.Cast<FeedCategory>().Select(c => c.Name));
					Assert.Equal(new[] { "X", "Y" }, Texts(tree.Nodes[1]));
					Assert.Equal(new[] { "X", "Y" }, ((FavoriteTreeNode)tree.Nodes[1]).FavoriteCategory.Categorys.Cast<FavoriteCategory>().Select(c => c.Name));
				}
				InNameOrder();
				Harness.Exit(form);

				// Run again after a restart to show that the order was saved, not only drawn.
				form = Harness.StartMain();
				tree = Harness.Get<TreeView>(form, "treeView");
				InNameOrder();
				Harness.Exit(form);
			});
		}

		[Fact]
		public void NetSearchAsksTheChosenSiteThroughTheProxyAndIsSubscribable()
		{
			// AppSetting is static and shared between tests, so the chosen search site is put back
			// in finally.
			NetSearch saved = AppSetting.NetSearch;
			try
			{
				Harness.Ui(() =>
				{
					Harness.NewWorkDir();
					frmMain form = Harness.StartMain();
					Harness.Url("");
					var tree = Harness.Get<TreeView>(form, "treeView");
					var listView = Harness.Get<ListView>(form, "listView");
					var btnSubscribe = Harness.Get<ButtonItem>(form, "btnSubscribe");
					tree.SelectedNode = tree.Nodes[0];
					// The keyword is typed into the toolbar combo box, and each site is then asked
					// for the same word.
					Harness.Get<ComboBoxItem>(form, "cobKeyWord").ControlText = "lighthouse";
					foreach (NetSearch site in new[] { NetSearch.FeedSter, NetSearch.DayPop, NetSearch.BlogDigger })
					{
						AppSetting.NetSearch = site;
						Menu(form, "btnNetSearch");
						// Each site must return hits and enable 订阅 before the next site is tried;
						// the message names the site that failed.
						Assert.True(Harness.Pump(() => listView.Items.Count > 0 && btnSubscribe.Enabled), site + " gave no hits");
						Assert.Contains("The old lighthouse", listView.Items.Cast<ListViewItem>().Select(i => i.Text));
					}
					// Subscribing after the loop takes the last search, made with BlogDigger, so
					// the new feed's URL contains blogdigger.
					btnSubscribe.PerformClick();
					var node = (FeedTreeNode)tree.Nodes[0].Nodes[0];
					Assert.StartsWith("Search: lighthouse(", node.Text);
					Assert.Contains("blogdigger", node.Feed.Url);
					Harness.Exit(form);
				});
			}
			finally
			{
				AppSetting.NetSearch = saved;
			}
		}

		[Fact]
		public void ImportOpmlIntoTheSelectedFolderRefreshesItAndExportsTheFolder()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				string home = Harness.Url("");
				string opml = Path.GetFullPath("import.opml"), export = Path.GetFullPath("export.opml");
				// The stored OPML points at a fixed host. That prefix is replaced with the served
				// home URL so the imported feeds resolve to the test server.
				File.WriteAllText(opml, File.ReadAllText(Path.Combine(Harness.FeedsDir, "feeds.opml")).Replace("http://127.0.0.1:8765/", home));
				frmMain form = Harness.StartMain();
				var tree = Harness.Get<TreeView>(form, "treeView");
				TreeNode root = tree.Nodes[0];
				tree.SelectedNode = root;
				// Answers the import dialog before ImportFeed opens it: the tree's first node is
				// taken and OK is pressed after one child is unticked.
				Harness.WhenShown("frmImport", f =>
				{
					TreeNode imported = Harness.Get<TreeView>(f, "tvFeeds").Nodes[0];
					imported.Nodes[1].Checked = false; // Sample RDF Journal left out
					Harness.Get<Button>(f, "btnOK").PerformClick();
				});
				// 文件 › 导入 › Opml文件 asks for the file, then calls this
				Harness.Call(form, "ImportFeed", opml, "Opml");
				var folder = (FeedTreeNode)root.Nodes[0];
				Assert.Equal("Sample feeds", folder.IFeed.Name);
				// Imported feeds show 0/0 until they are refreshed.
				Assert.Equal(new[] { "Sample Weblog(0/0)", "Folder(0/0)" }, Texts(folder));
				Menu(form, "btnRefresh");
				// After refresh the folder shows 5/5: the weblog's 3 items plus 2 from the Atom
				// feed in Folder. The test allows up to 20 seconds.
				Assert.True(Harness.Pump(() => folder.Text == "Sample feeds(5/5)", 20000), folder.Text);

				tree.SelectedNode = tree.Nodes[1]; // favorites: nothing to export, no dialog
				Menu(form, "muiFileExportOpml");
				tree.SelectedNode = folder.Nodes[0]; // a feed: its folder is exported
				Harness.WhenShown("DialogForm", f =>
				{
					// The save dialog's controls are found by kind and caption rather than by
					// name.
					f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = export; // file name
					f.Controls.OfType<Button>().First(x => x.Text == "Save").PerformClick();
					if (f.DialogResult != DialogResult.OK) f.DialogResult = DialogResult.Cancel; // not left open if Save refused
				});
				Menu(form, "muiFileExportOpml");
				XElement doc = XElement.Load(export);
				Assert.Equal("Sample feeds", (string)doc.Element("head").Element("title"));
				// Only outlines with an xmlUrl are feeds, so folder outlines are filtered out. The
				// feeds must come in tree order, weblog then Atom.
				Assert.Equal(new[] { home + "rss20.xml", home + "atom03.xml" },
					doc.Descendants("outline").Select(o => (string)o.Attribute("xmlUrl")).Where(u => u != null));
				Harness.Exit(form);
			});
		}

		[Fact]
		public void ImportSharpReaderStoreFromTheApplicationDataFolder()
		{
			// The test redirects the application data folder through this variable, so the old
			// value is kept for finally.
			string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			try
			{
				Harness.Ui(() =>
				{
					string dir = Harness.NewWorkDir();
					string home = Harness.Url("");
					// Mono's ApplicationData is $XDG_CONFIG_HOME. The program appends Windows separators:
					// File.Exists takes "cfg\SharpReader\subscriptions.xml" as one file name in dir,
					// XmlDocument.Load takes the backslashes as separators.
					Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
					Directory.CreateDirectory("cfg/SharpReader/cache");
					string list = "<feeds><RssFeed name='Weblog' url='" + home + "rss20.xml'/>"
						+ "<RssFeed name='Uncached' url='" + home + "rss10.rdf'/>"
						+ "<RssFeedsCategory name='Notes'><RssFeed name='Atom' url='" + home + "atom03.xml'/></RssFeedsCategory></feeds>";
					File.WriteAllText("cfg\\SharpReader\\subscriptions.xml", list);
					File.WriteAllText("cfg/SharpReader/subscriptions.xml", list);
					// Each cache file is named by the URI authority, a dash and the feed file
					// name. Only the weblog and the Atom feed get one; the RDF feed gets none.
					foreach (string name in new[] { "rss20.xml", "atom03.xml" })
						File.WriteAllText("cfg/SharpReader/cache/" + new Uri(home).Authority + "-" + name,
							"<rss><Description>cached</Description><WebPageUrl>" + home + "posts/</WebPageUrl></rss>");
					frmMain form = Harness.StartMain();
					var tree = Harness.Get<TreeView>(form, "treeView");
					tree.SelectedNode = tree.Nodes[0];
					Harness.WhenShown("frmImport", f => Harness.Get<Button>(f, "btnOK").PerformClick());
					Menu(form, "muiFileImportSharpReader");
					var folder = (FeedTreeNode)tree.Nodes[0].Nodes[0];
					Assert.Equal("SharpReader导入的Blog目录", folder.IFeed.Name);
					Assert.Equal(new[] { "Weblog(0/0)", "Notes(0/0)" }, Texts(folder)); // no cache file: skipped
					Assert.Equal(new[] { "Atom(0/0)" }, Texts(folder.Nodes[1]));
					Menu(form, "btnRefresh");
					// After refresh the import folder counts the weblog's 3 plus the Atom feed's
					// 2, giving 5/5.
					Assert.True(Harness.Pump(() => folder.Text == "SharpReader导入的Blog目录(5/5)", 20000), folder.Text);
					Harness.Exit(form);
				});
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
			}
		}

		[Fact]
		public void OptionsAreUsedAtOnceAndSavedOnExit()
		{
			// Every setting the options dialog can change is saved here and restored in finally,
			// so the test's values don't leak into later tests.
			int maxThread = AppSetting.MaxThread, timeOut = AppSetting.ThreadTimeOut, notices = AppSetting.MaxNotifier;
			NetSearch site = AppSetting.NetSearch;
			string proxy = AppSetting.Proxy.Address;
			int proxyPort = AppSetting.Proxy.Port;
			try
			{
				Harness.Ui(() =>
				{
					Harness.NewWorkDir();
					frmMain form = Harness.StartMain();
					string port = new Uri(Harness.Url("")).Port.ToString();
					// With the proxy cleared, the later refresh of the invalid host works only if
					// the options dialog set the proxy.
					AppSetting.Proxy.Address = null; // no proxy until the options set one
					AppSetting.Proxy.Port = 0;
					Harness.WhenShown("frmOption", f =>
					{
						Harness.Get<TextBox>(f, "txtMaxThread").Text = "3";
						Harness.Get<TextBox>(f, "txtThreadTimeOut").Text = "60000";
						Harness.Get<TextBox>(f, "txtMaxNotifier").Text = "2";
						Harness.Get<ComboBox>(f, "cobNetSearch").SelectedItem = NetSearch.BlogDigger;
						Harness.Get<TextBox>(f, "txtProxyAddress").Text = "127.0.0.1";
						Harness.Get<TextBox>(f, "txtProxyPort").Text = port;
						Harness.Get<Button>(f, "btnOK").PerformClick();
					});
					Menu(form, "muiToolOption");
					// Setting 2 notices resizes the notifier array at once, without a restart.
					Assert.Equal(2, Harness.Get<frmTaskbarNotifier[]>(form, "_frmTaskbarNotifiers").Length);
					Assert.Equal(60000, AppSetting.ThreadTimeOut);
					Assert.Equal(NetSearch.BlogDigger, AppSetting.NetSearch);
					Harness.Subscribe(form, "http://blog.invalid/rss20.xml"); // only the proxy answers it
					Menu(form, "btnRefresh");
					var status = Harness.Get<StatusBarPanel>(form, "statusBarThread");
					// The status bar shows running/maximum threads. 0/3 means the refresh has
					// ended and the new maximum of 3 is in force.
					Assert.True(Harness.Pump(() => status.Text == "线程数量：0/3"), status.Text);
					Harness.Exit(form);

					// setting.xml is read after exit. Each expected value is found by a slash
					// path; for example, Proxy/Port steps into Proxy and then into Port.
					XElement s = XElement.Load("setting.xml");
					Assert.Equal(new[] { "3", "60000", "2", "BlogDigger", "127.0.0.1", port },
						new[] { "MaxThread", "ThreadTimeOut", "MaxNotifier", "NetSearch", "Proxy/Address", "Proxy/Port" }
							.Select(p => p.Split('/').Aggregate(s, (e, n) => e.Element(n)).Value));
				});
			}
			finally
			{
				AppSetting.MaxThread = maxThread;
				AppSetting.ThreadTimeOut = timeOut;
				AppSetting.MaxNotifier = notices;
				AppSetting.NetSearch = site;
				AppSetting.Proxy.Address = proxy;
				AppSetting.Proxy.Port = proxyPort;
			}
		}

		[Fact]
		public void AboutBoxShowsProductAndVersionAndOkClosesIt()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				string product = null, version = null;
				Form about = null;
				Harness.WhenShown("frmAbout", f =>
				{
					about = f;
					product = Harness.Get<Label>(f, "lblProductName").Text;
					version = Harness.Get<Label>(f, "lblVersion").Text;
					Harness.Get<Button>(f, "btnOK").PerformClick();
				});
				Menu(form, "muiHelpAbout");
				Assert.Equal("BlogReader", product);
				// The version label must be 版本： followed by at least two dot-separated numbers.
				Assert.Matches(@"^版本：\d+(\.\d+)+$", version);
				// OK must hide the about box; the test checks Visible, not disposal.
				Assert.False(about.Visible);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void SaveTimerTrayAndExitSaveEverything()
		{
			// The dock width is a static setting changed below, so it is restored afterwards.
			int width = AppSetting.leftSandDockWidth;
			try
			{
				Harness.Ui(() =>
				{
					Harness.NewWorkDir();
					frmMain form = Harness.StartMain();
					var tree = Harness.Get<TreeView>(form, "treeView");
					tree.SelectedNode = tree.Nodes[0];
					Harness.Subscribe(form, Harness.Url("rss20.xml"));
					Feed feed = ((FeedTreeNode)tree.SelectedNode).Feed;

					// while running, the save timer writes changed channels and the subscriptions
					var timer = Harness.Get<Timer>(form, "timerSaveChannel");
					Assert.True(timer.Enabled);
					// The channel file is deleted first, so its return shows that the timer tick
					// wrote it.
					File.Delete(feed.FileName);
					Click(form, "tvmuiMarkAllReaded_Click");
					Harness.Call(timer, "OnTick", EventArgs.Empty); // raises its Tick
					Assert.True(File.Exists(feed.FileName) && File.Exists("subscriptions.dat"));

					form.Close(); // hides to the tray
					var icon = Harness.Get<NotifyIcon>(form, "notifyIcon");
					Assert.True(!form.IsDisposed && !form.Visible && icon.Visible);
					Harness.Get<MenuItem>(form, "nimuiShowWindow").PerformClick();
					Assert.True(form.Visible && !icon.Visible);

					Click(form, "tvmuiMarkAllUnread_Click");
					Harness.Get<Control>(form, "leftSandDock").Width = 300;
					// subscriptions.dat is deleted so that finding it after exit shows the exit
					// path saved it.
					File.Delete("subscriptions.dat");
					Harness.Get<MenuItem>(form, "nimuiExit").PerformClick();
					Assert.True(Harness.Pump(() => form.IsDisposed, 5000));
					Assert.True(File.Exists("subscriptions.dat") && File.Exists("Favorite.dat"));
					// The width of 300 set above must be written to setting.xml when the program
					// exits.
					Assert.Equal("300", XElement.Load("setting.xml").Element("leftSandDockWidth").Value);

					form = Harness.StartMain();
					// After the restart the feed shows 3/3 because mark all unread was the last
					// change saved.
					Assert.Equal("Sample Weblog(3/3)", Harness.Get<TreeView>(form, "treeView").Nodes[0].Nodes[0].Text);
					Harness.Exit(form);
				});
			}
			finally
			{
				AppSetting.leftSandDockWidth = width;
			}
		}
	}
}
