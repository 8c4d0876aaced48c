/*
 * UI tests for reading feeds in frmMain: previewing URLs, subscribing, reading items, refreshing,
 * comment threads and posting comments. Small helpers reach the form's private list, tree, browser
 * and shown channels through Harness. Builders write RSS 2.0 and Atom 0.3 documents whose item
 * dates are set relative to now, so the age rules behave the same on any day. Tests that need a
 * feed of their own write it into the served folder under a unique name. They later rewrite it
 * with a newer write time so that a conditional fetch sees the change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace BlogReader.Tests
{
	/// <summary>Jobs 2, 3, 4, 5, 13 and 14: preview, subscribe, read, refresh, comments, post a comment.</summary>
	public class FeedJobTests
	{
		static ListView List(frmMain form) { return Harness.Get<ListView>(form, "listView"); }
		static TreeView Tree(frmMain form) { return Harness.Get<TreeView>(form, "treeView"); }
		static LVIItem Row(frmMain form, int i) { return (LVIItem)List(form).Items[i]; }
		/// <summary>
		/// The page text is read from the browser control's first child control.
		/// </summary>
		static string Page(frmMain form) { return Harness.Get<AxSHDocVw.AxWebBrowser>(form, "axWebBrowser").Controls[0].Text; }
		/// <summary>
		/// The first shown channel is the one the list displays after a subscribe or a Go.
		/// </summary>
		static Channel Shown(frmMain form) { return Harness.Get<ChannelCollection>(form, "_ShowChannels")[0]; }

		static void Select(frmMain form, int row)
		{
			List(form).SelectedItems.Clear();
			List(form).Items[row].Selected = true;
		}

		/// <summary>
		/// Returns null when no open form matches, which the Pump conditions below test for.
		/// </summary>
		static Form OpenForm(Func<Form, bool> match)
		{
			return Application.OpenForms.Cast<Form>().FirstOrDefault(match);
		}

		// A feed file of our own in the served folder, with posts dated relative to now.
		static string Serve(string name, string xml)
		{
			Harness.Url("");
			string path = Path.Combine(Harness.FeedsDir, name);
			File.WriteAllText(path, xml);
			return path;
		}

		// Changes a served file so that the next If-Modified-Since sees it as newer.
		static void Change(string path, string xml)
		{
			File.WriteAllText(path, xml);
			// Five minutes ahead keeps the file newer than any time the client recorded earlier in
			// the test.
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(5));
		}

		static string Rss(string title, params string[] items)
		{
			// The dc, slash and wfw namespaces are declared so that items can carry a creator, a
			// comment count and a comment feed.
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\""
				+ " xmlns:slash=\"http://purl.org/rss/1.0/modules/slash/\" xmlns:wfw=\"http://wellformedweb.org/CommentAPI/\"><channel><title>"
				+ title + "</title><link>http://127.0.0.1:8765/posts/</link><description>d</description>" + string.Concat(items) + "</channel></rss>";
		}

		static string RssItem(string title, double hoursAgo, string extra = "")
		{
			// The link is built from the title, so an item titled r3 links to posts/r3.html.
			// pubDate uses the RFC 1123 "r" format.
			return "<item><title>" + title + "</title><link>http://127.0.0.1:8765/posts/" + title + ".html</link><description>" + title
				+ " text</description><pubDate>" + DateTime.UtcNow.AddHours(-hoursAgo).ToString("r") + "</pubDate><dc:creator>Ann</dc:creator>" + extra + "</item>";
		}

		static string Atom(string title, params string[] items)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><feed version=\"0.3\" xmlns=\"http://purl.org/atom/ns#\"><title>" + title
				+ "</title><link rel=\"alternate\" type=\"text/html\" href=\"http://127.0.0.1:8765/posts/\"/>" + string.Concat(items) + "</feed>";
		}

		static string AtomItem(string title, double hoursAgo)
		{
			// Atom items carry an ISO 8601 UTC stamp instead of the RSS date format.
			return "<item><title>" + title + "</title><link rel=\"alternate\" type=\"text/html\" href=\"http://127.0.0.1:8765/posts/" + title
				+ ".html\"/><description>" + title + " text</description><author>Bea</author><pubDate>"
				+ DateTime.UtcNow.AddHours(-hoursAgo).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</pubDate></item>";
		}

		[Fact]
		public void GoPreviewsEachFormatAndAFailedReadShowsOneRedErrorRow()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				var subscribe = Harness.Get<TD.SandBar.ButtonItem>(form, "btnSubscribe");
				// Expected first row for each sample: title, date, author and subject. Only the
				// RSS 2.0 sample has a subject.
				var cases = new[]
				{
					new { Path = "rss20.xml", Count = 3, Title = "A unicorn in the garden", Date = "Sun, 13 Dec 2026 09:00:00 GMT", Author = "Alice", Subject = "animals" },
					new { Path = "rss10.rdf", Count = 2, Title = "Walking on a glacier", Date = "2026-12-07T09:00:00Z", Author = "Erin", Subject = "" },
					new { Path = "atom03.xml", Count = 2, Title = "Zeppelin over the garden", Date = "2026-12-03T09:00:00Z", Author = "Grace", Subject = "" },
				};
				foreach (var c in cases)
				{
					Harness.Go(form, Harness.Url(c.Path));
					Assert.Equal(c.Count, List(form).Items.Count);
					var cells = Row(form, 0).SubItems;
					// The expected date is parsed and printed in the current culture, the same way
					// the cell shows it, so the test passes in any time zone or locale.
					Assert.Equal(new[] { c.Title, DateTime.Parse(c.Date).ToString(), c.Author, c.Subject },
						new[] { cells[0].Text, cells[1].Text, cells[2].Text, cells[3].Text });
					Assert.True(Harness.Pump(() => subscribe.Enabled, 3000), "订阅 stays disabled after " + c.Path);
				}
				// A missing file and an HTML page both fail to read as a feed.
				foreach (string bad in new[] { "no-such-feed.xml", "posts/1.html" })
				{
					Harness.Go(form, Harness.Url(bad));
					// A failed read shows exactly one row, in red, starting with 读Url错误, and 订阅
					// stays off.
					Assert.Single(List(form).Items);
					Assert.StartsWith("读Url错误", Row(form, 0).Text);
					Assert.Equal(Color.Red, Row(form, 0).ForeColor);
					Assert.False(subscribe.Enabled, "订阅 enabled after " + bad);
				}
				Harness.Exit(form);
			});
		}

		[Fact]
		public void SubscribePutsTheFeedIntoTheSelectedFolderOrTheFolderOfTheSelectedFeed()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				TreeView tree = Tree(form);
				tree.SelectedNode = tree.Nodes[0];
				Harness.Call(form, "tvmuiAddCategory_Click", null, EventArgs.Empty);
				TreeNode folder = tree.SelectedNode;
				// Ending the edit without cancelling keeps the default name 新建文件夹.
				folder.EndEdit(false);

				Harness.Subscribe(form, Harness.Url("rss20.xml"));
				Harness.Subscribe(form, Harness.Url("rss10.rdf"));

				// The first feed goes into the selected folder. The second is subscribed while the
				// first feed is selected, so it joins that feed's folder.
				Assert.Equal(new[] { "Sample Weblog(3/3)", "Sample RDF Journal(2/2)" }, folder.Nodes.Cast<TreeNode>().Select(n => n.Text));
				// 5/5 is the weblog's 3 items plus the RDF feed's 2.
				Assert.Equal("新建文件夹(5/5)", folder.Text);
				Assert.Single(tree.Nodes[0].Nodes);

				// A click in the tree after a preview turns 订阅 off: the list no longer shows the preview.
				var subscribe = Harness.Get<TD.SandBar.ButtonItem>(form, "btnSubscribe");
				Harness.Go(form, Harness.Url("atom03.xml"));
				Assert.True(Harness.Pump(() => subscribe.Enabled, 3000));
				tree.SelectedNode = folder.Nodes[0];
				Assert.False(subscribe.Enabled);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void SelectingARowShowsTheItemOrItsLinkAndMarksItReadAfterADelay()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				Harness.Subscribe(form, Harness.Url("rss20.xml"));
				TreeNode node = Tree(form).SelectedNode;

				// Row 1 is the second item, and its description must appear in the page.
				Select(form, 1);
				Assert.True(Harness.Pump(() => Page(form).Contains("We climbed the lighthouse stairs at dusk.")), "page: " + Page(form));
				Assert.Contains("The old lighthouse", Page(form));
				Assert.False(Row(form, 1).IItem.IsReaded);
				// The item is marked read only after a delay, so it is unread first and read
				// within 3 seconds. The node then shows 2/3.
				Assert.True(Harness.Pump(() => Row(form, 1).IItem.IsReaded, 3000), "row not read");
				Assert.False(Row(form, 1).SubItems[2].Font.Bold, "author cell still bold");
				Assert.Equal("Sample Weblog(2/3)", node.Text);

				// With auto-open set to 总是, selecting an item navigates to its link instead of
				// showing its text.
				Shown(form).Feed.strAutoOpenLink = "总是";
				Select(form, 2);
				string link = Harness.Url("posts/3.html");
				var browser = Harness.Get<AxSHDocVw.AxWebBrowser>(form, "axWebBrowser");
				Assert.True(Harness.Pump(() => browser.LocationURL == link), "shown: " + browser.LocationURL);
				// A browser reports -1 when the page is complete: the progress bar stays in its range.
				Harness.Call(form, "axWebBrowser_ProgressChange", browser, new AxSHDocVw.DWebBrowserEvents2_ProgressChangeEvent(-1, 100));

				// Opens the selected item's link in a separate window, which is found by a title
				// equal to the link.
				Harness.Call(form, "lvmuiOpenNewWindow_Click", null, EventArgs.Empty);
				Form window = null;
				Assert.True(Harness.Pump(() => (window = OpenForm(f => f.Text == link)) != null), "no window of its own");
				window.Close();

				Harness.Go(form, Harness.Url("atom03.xml"));
				Select(form, 0);
				Harness.Call(form, "lvmuiOpenNewWindow_Click", null, EventArgs.Empty);
				link = Harness.Url("posts/6.html");
				Assert.True(Harness.Pump(() => (window = OpenForm(f => f.Text == link)) != null), "no window for the Atom item's link");
				window.Close();
				Harness.Exit(form);
			});
		}

		[Fact]
		public void RefreshMergesNewItemsNotifiesAndShowsAnErrorRowOnFailure()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				// A unique id keeps the served file names apart from those of other runs.
				string id = Guid.NewGuid().ToString("N");
				string rss = Serve("fj-r-" + id + ".xml", Rss("Refresh R", RssItem("r2", 2), RssItem("r1", 3)));
				string atom = Serve("fj-a-" + id + ".xml", Atom("Refresh A", AtomItem("a2", 2), AtomItem("a1", 3)));
				Harness.Subscribe(form, Harness.Url(Path.GetFileName(rss)));
				Channel r = Shown(form);
				Harness.Subscribe(form, Harness.Url(Path.GetFileName(atom)));
				Channel a = Shown(form);
				// New-item alerts are turned off for the Atom feed; the later check that no notice
				// names it relies on this.
				a.Feed.strAlertNewItem = "否";
				Func<bool> idle = () => !r.IsRefreshing && !a.IsRefreshing;

				// 更新 on the tool bar: the changed feed merges its new post and notifies; the unchanged one answers 304.
				Change(rss, Rss("Refresh R", RssItem("r3", 1), RssItem("r2", 2), RssItem("r1", 3)));
				Tree(form).SelectedNode = r.Feed.FeedTreeNode;
				Harness.Get<TD.SandBar.ButtonItem>(form, "btnRefresh").PerformClick();
				frmTaskbarNotifier notice = null;
				// The first notifier slot must fill with a notice for channel r.
				Assert.True(Harness.Pump(() => (notice = Harness.Get<frmTaskbarNotifier[]>(form, "_frmTaskbarNotifiers")[0]) != null), "no notice");
				Assert.Same(r, Harness.Get<Channel>(notice, "_Channel"));
				Assert.True(Harness.Pump(() => notice.Visible), "the notice doesn't show");
				Assert.True(Harness.Pump(() => idle() && List(form).Items.Count == 3), "list: " + List(form).Items.Count);
				Assert.Equal("r3", Row(form, 0).Text);
				Assert.Equal("Refresh R(3/3)", r.Feed.FeedTreeNode.Text);
				// The Atom channel still has its two items, stored a1 then a2.
				Assert.Equal(new[] { "a1", "a2" }, a.Items.Cast<Item>().Select(i => i.Title));

				// 更新 in the tree menu: an Atom post added to the served feed is new.
				Change(atom, Atom("Refresh A", AtomItem("a3", 1), AtomItem("a2", 2), AtomItem("a1", 3)));
				Tree(form).SelectedNode = a.Feed.FeedTreeNode;
				Harness.Call(form, "tvmuiRefresh_Click", null, EventArgs.Empty);
				Assert.True(Harness.Pump(() => idle() && List(form).Items.Count == 3), "atom list: " + List(form).Items.Count);
				Assert.Equal("Refresh A(3/3)", a.Feed.FeedTreeNode.Text);
				// No notice names a, because its alert setting is 否.
				Assert.DoesNotContain(Harness.Get<frmTaskbarNotifier[]>(form, "_frmTaskbarNotifiers"), n => n != null && Harness.Get<Channel>(n, "_Channel") == a);

				// The timer refreshes only the feeds that are due; a feed that can't be read gets an error row.
				File.Delete(rss);
				// Moving LastRefresh two hours back makes r due, while a, refreshed a moment ago,
				// is not.
				r.Feed.LastRefresh = DateTime.Now.AddHours(-2);
				Harness.Call(form, "timerRefreshChannel_Tick", null, EventArgs.Empty);
				Assert.True(r.IsRefreshing && !a.IsRefreshing, "only the due feed is queued");
				Assert.True(Harness.Pump(idle), "refresh hangs");
				// The failed read appends an item whose Link is Error, and the unread count stays
				// 3/3.
				Assert.Equal("Error", r.Items[r.Items.Count - 1].Link);
				Assert.Equal("Refresh R(3/3)", r.Feed.FeedTreeNode.Text);
				Tree(form).SelectedNode = r.Feed.FeedTreeNode;
				// The list shows the 3 items plus the error row, which comes first and in red.
				Assert.Equal(4, List(form).Items.Count);
				Assert.Equal(Color.Red, Row(form, 0).ForeColor);
				if (!notice.IsDisposed) notice.Close();
				Harness.Exit(form);
			});
		}

		[Fact]
		public void RefreshPurgesItemsBeyondTheCountAndOlderThanTheMaxAge()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				// Twenty days old, this item is beyond the maximum age.
				string old = RssItem("old", 24 * 20);
				// 61 items: the old one plus p1 to p60, aged 1 to 60 hours.
				string[] items = new[] { old }.Concat(Enumerable.Range(1, 60).Select(i => RssItem("p" + i, i))).ToArray();
				string path = Serve("fj-p-" + Guid.NewGuid().ToString("N") + ".xml", Rss("Purge", items));
				Harness.Subscribe(form, Harness.Url(Path.GetFileName(path)));
				Channel c = Shown(form);
				Assert.Equal(61, c.Items.Count);

				// With a limit of 50, p1 to p50 stay; p51 to p60 go by count and the old item goes
				// by age.
				c.Feed.strMaxItemCount = "50项";
				Harness.Call(form, "tvmuiRefresh_Click", null, EventArgs.Empty);
				Assert.True(Harness.Pump(() => !c.IsRefreshing && c.Items.Count == 50), "items: " + c.Items.Count);
				// Items are stored oldest first, so the reversed list runs from p1, the newest, to
				// p50.
				Assert.Equal(Enumerable.Range(1, 50).Select(i => "p" + i), c.Items.Cast<Item>().Reverse().Select(i => i.Title));
				Harness.Exit(form);
			});
		}

		[Fact]
		public void ClickOnTheStateIconUnfoldsAndFoldsTheComments()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				Harness.Go(form, Harness.Url("rss20.xml"));
				ListView list = List(form);
				// A click at x 5, two pixels below the top of row 0, lands on the state icon.
				var click = new MouseEventArgs(MouseButtons.Left, 1, 5, Row(form, 0).Bounds.Y + 2, 0);

				Harness.Call(form, "listView_MouseDown", list, click);
				// A placeholder row appears below the item at once while its comments load.
				Assert.Equal("正在更新评论...", Row(form, 1).Text);
				// The sample item has two comments: 3 rows plus 2 gives 5, both indented one
				// level.
				Assert.True(Harness.Pump(() => list.Items.Count == 5 && Row(form, 1).CommentItem != null), "rows: " + list.Items.Count);
				Assert.Equal(new[] { "Carol", "Dave" }, new[] { Row(form, 1).SubItems[2].Text, Row(form, 2).SubItems[2].Text }.OrderBy(t => t));
				Assert.True(Row(form, 1).IndentLevel == 1 && Row(form, 2).IndentLevel == 1 && Row(form, 2).CommentItem != null);
				Assert.True(Row(form, 1).IndentCount == 1 && Row(form, 2).IndentCount == 1, "comment rows not indented");
				Assert.Equal("The old lighthouse", Row(form, 3).Text);

				// A second click folds the comments away, back to 3 rows.
				Harness.Call(form, "listView_MouseDown", list, click);
				Assert.Equal(3, list.Items.Count);
				Assert.Equal("The old lighthouse", Row(form, 1).Text);

				// The last row, whose comment feed turns out empty, folds again with no rows below it.
				Serve("quiet-comments.xml", Rss("Quiet comments"));
				// The quiet item claims 1 comment, but its comment feed has none.
				Serve("quiet.xml", Rss("Quiet", RssItem("quiet", 1, "<slash:comments>1</slash:comments><wfw:commentRss>"
					+ Harness.Url("quiet-comments.xml") + "</wfw:commentRss>")));
				Harness.Go(form, Harness.Url("quiet.xml"));
				click = new MouseEventArgs(MouseButtons.Left, 1, 5, Row(form, 0).Bounds.Y + 2, 0);
				Harness.Call(form, "listView_MouseDown", list, click);
				// After loading, NumComments drops to 0 and no rows are added.
				Assert.True(Harness.Pump(() => list.Items.Count == 1 && Row(form, 0).Item.NumComments == 0), "rows: " + list.Items.Count);
				Harness.Call(form, "listView_MouseDown", list, click);
				// Folding again leaves the single row, with state image 0.
				Assert.Equal((1, 0), (list.Items.Count, Row(form, 0).StateImageIndex));
				Harness.Exit(form);
			});
		}

		[Fact]
		public void PostCommentSendsToTheCommentApiAndSaysHowItWent()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				string id = Guid.NewGuid().ToString("N");
				// The item's commentRss points under comments/. The post form's URL box must be
				// filled from it.
				string extra = "<wfw:commentRss>http://127.0.0.1:8765/comments/fj-" + id + ".xml</wfw:commentRss>";
				string path = Serve("fj-c-" + id + ".xml", Rss("Post", RssItem("talk", 1, extra)));
				Harness.Go(form, Harness.Url(Path.GetFileName(path)));
				Select(form, 0);
				Harness.Call(form, "lvmuiPostComment_Click", null, EventArgs.Empty);
				var post = Harness.Get<frmPostComment>(form, "_frmPostComment");
				Assert.True(post.Visible);
				Assert.Equal(Harness.Url("comments/fj-" + id + ".xml"), Harness.Get<TextBox>(post, "txtUrl").Text);

				Harness.Get<TextBox>(post, "txtAuthor").Text = "Zoe";
				Harness.Get<TextBox>(post, "txtTitle").Text = "Re: talk";
				Harness.Get<TextBox>(post, "txtComment").Text = "Nice talk & <b>fish</b>.";
				// The third post to one blog too: each answer gives its connection back.
				for (int i = 0; i < 3; i++)
				{
					Harness.Get<Button>(post, "btnSend").PerformClick();
					Assert.StartsWith("发送成功", Harness.Get<Label>(post, "lblStatus").Text);
				}
				// The posted description must come back from the comments file exactly as typed,
				// ampersand and tags included.
				string comments = File.ReadAllText(Path.Combine(Harness.FeedsDir, "comments", "fj-" + id + ".xml"));
				XElement item = XElement.Parse(comments).Descendants("item").First();
				Assert.Equal("Nice talk & <b>fish</b>.", (string)item.Element("description"));
				Assert.Contains("Zoe", comments);

				// Pointing the URL at an HTML page makes the send fail, and the status must say
				// so.
				Harness.Get<TextBox>(post, "txtUrl").Text = Harness.Url("posts/1.html");
				Harness.Get<Button>(post, "btnSend").PerformClick();
				Assert.StartsWith("发送失败", Harness.Get<Label>(post, "lblStatus").Text);
				post.Close();
				Harness.Exit(form);
			});
		}
	}
}
