/*
 * Checks the program's classes directly, without frmMain: Channel parsing of RSS 2.0, RSS 1.0 and
 * Atom, the item cache written by Save and read back by new Channel(feed), Clean, refresh merging
 * through RefreshChannelThread, setting labels, OPML and SharpReader import, AppSetting files,
 * keyword search, LVIItem rows and ListViewItemComparer. Feeds are built from strings by Rss and
 * It, with dates relative to now. Tests that touch counts or rows first build a shown form with
 * Shown and hang the feed in its tree with FeedIn, because item changes update tree text and list
 * rows. Refresh and fetch tests serve files from Harness.FeedsDir and pump messages until the
 * thread's events arrive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BlogReader.Tests
{
	/// <summary>
	/// The rules the jobs rest on: feed parsing, the item store, cleaning, refresh merging, settings,
	/// import and export, search, list rows and sorting, through the program's own classes.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Declares the dc, slash and wfw prefixes on the rss element, so items built by It can
		/// carry creator, comment count and comment feed elements.
		/// </summary>
		const string Ns = " xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:slash=\"http://purl.org/rss/1.0/modules/slash/\" xmlns:wfw=\"http://wellformedweb.org/CommentAPI/\"";

		static string Rss(params string[] items)
		{
			// Every channel is titled T, which later tests expect in the tree text and in a
			// favorite's channel title.
			return "<rss" + Ns + "><channel><title>T</title><link>http://h/</link>" + string.Concat(items) + "</channel></rss>";
		}

		/// <summary>An RSS 2.0 item dated daysOld days ago.</summary>
		static string It(string link, int daysOld, string title, string more = "")
		{
			// The date is UtcNow minus daysOld in RFC 1123 form, so daysOld sets both the item's
			// age for Clean and its place in the stored order.
			return "<item><title>" + title + "</title><link>" + link + "</link><pubDate>"
				+ DateTime.UtcNow.AddDays(-daysOld).ToString("r") + "</pubDate>" + more + "</item>";
		}

		static Channel Parse(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var channel = new Channel();
			string error = "";
			// A failed parse fails the test with the error text that Parse filled in.
			Assert.True(channel.Parse(doc, ref error), error);
			return channel;
		}

		static string[] Titles(Channel channel)
		{
			return channel.Items.Cast<Item>().Select(i => i.Title).ToArray();
		}

		/// <summary>A shown form with a tree and a list, as the counts and rows need them.</summary>
		static Form Shown()
		{
			// The tree is Controls[0] and the list Controls[1]; FeedIn and List find them by these
			// positions.
			var form = new Form();
			form.Controls.Add(new TreeView { Dock = DockStyle.Left });
			form.Controls.Add(new ListView { Dock = DockStyle.Fill, View = View.Details });
			form.Show();
			return form;
		}

		/// <summary>Subscribes the channel as the program does: a feed in a folder whose node is in the tree.</summary>
		static Feed FeedIn(Form form, Channel channel, string url = "http://host/x.xml")
		{
			var root = new FeedCategory("root");
			// Adding the folder's node to the tree gives the feed a tree node whose text the
			// counts update.
			var feed = new Feed(root, channel, url);
			((TreeView)form.Controls[0]).Nodes.Add(new FeedTreeNode(root));
			// CalcItemCount sets the feed's item and unread counts from the parsed items before
			// any test reads them.
			channel.CalcItemCount();
			return feed;
		}

		static ListView List(Form form)
		{
			return (ListView)form.Controls[1];
		}

		static string Served(string xml)
		{
			string name = "rules-" + Guid.NewGuid().ToString("N") + ".xml";
			string url = Harness.Url(name);
			Serve(url, xml);
			return url;
		}

		/// <summary>Writes the feed at the served address, newer than any If-Modified-Since sent.</summary>
		static void Serve(string url, string xml)
		{
			// The file name is the last segment of the address, matching what Served wrote.
			string path = Path.Combine(Harness.FeedsDir, url.Substring(url.LastIndexOf('/') + 1));
			File.WriteAllText(path, xml);
			// Dating the file five minutes ahead makes it newer than any earlier fetch, so every
			// refresh gets the new content.
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(5));
		}

		/// <summary>Runs a refresh of the channel and waits for its end; returns Refreshed's new item count.</summary>
		static int Refresh(Channel channel)
		{
			var thread = new RefreshChannelThread(channel);
			int newItems = 0;
			bool ended = false;
			// When the fetch fails, Refreshed may not fire and newItems stays 0, so only Ended is
			// waited for.
			thread.Refreshed += (s, e) => newItems = ((ChannelEventArgs)e).newItemCount;
			thread.Ended += (s, e) => ended = true;
			channel.IsRefreshing = true;
			thread.Invoke();
			Assert.True(Harness.Pump(() => ended), "refresh did not end");
			return newItems;
		}

		#region feed formats

		/// <summary>
		/// Each case lacks either the channel title or the channel link, in RSS 2.0, RSS 1.0 and
		/// Atom form, and every one must fail.
		/// </summary>
		[Theory]
		[InlineData("<rss><channel><link>l</link></channel></rss>")]
		[InlineData("<rss><channel><title>t</title></channel></rss>")]
		[InlineData("<r:RDF xmlns:r='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://purl.org/rss/1.0/'><channel><link>l</link><description/></channel></r:RDF>")]
		[InlineData("<r:RDF xmlns:r='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://purl.org/rss/1.0/'><channel><title>t</title><description/></channel></r:RDF>")]
		[InlineData("<feed xmlns='http://purl.org/atom/ns#'><link href='l'/></feed>")]
		[InlineData("<feed xmlns='http://purl.org/atom/ns#'><title>t</title></feed>")]
		public void ChannelWithoutTitleOrLinkFails(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			string error = "";
			Assert.False(new Channel().Parse(doc, ref error));
		}

		[Fact]
		public void Rss20ItemsOldestFirstWithCommentFieldsOnlyBesideCreator()
		{
			// Items are listed newest first, with one that lacks a link and one that lacks a title
			// between them.
			Channel channel = Parse(Rss(
				It("http://h/2", 1, "by author", "<author>Bob</author><slash:comments>7</slash:comments><wfw:commentRss>http://h/c2</wfw:commentRss><subject>s</subject>"),
				"<item><title>no link</title></item>",
				"<item><link>http://h/no-title</link></item>",
				It("http://h/1", 2, "by creator", "<dc:creator>Ann</dc:creator><slash:comments>5</slash:comments><wfw:commentRss>http://h/c1</wfw:commentRss><category>a</category><category>b</category>")));

			// Both incomplete items are skipped, and the rest are stored oldest first.
			Assert.Equal(new[] { "by creator", "by author" }, Titles(channel));
			Item creator = channel.Items[0], author = channel.Items[1];
			Assert.Equal("Ann", creator.Author);
			// The comment count and comment feed are read for the item with dc:creator, while the
			// item with author gets 0 and an empty string.
			Assert.Equal(5, creator.NumComments);
			Assert.Equal("http://h/c1", creator.CommentRss);
			// Several category elements are joined with a comma into Subject, and a subject
			// element is taken as it is.
			Assert.Equal("a,b", creator.Subject);
			Assert.Equal("Bob", author.Author);
			Assert.Equal(0, author.NumComments);
			Assert.Equal("", author.CommentRss);
			Assert.Equal("s", author.Subject);
			Assert.True(creator.PubDate < author.PubDate);
		}

		[Fact]
		public void Rss10AndAtomItemsOldestFirstSkippingItemsWithoutLink()
		{
			Channel rdf = Parse("<r:RDF xmlns:r='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://purl.org/rss/1.0/' xmlns:dc='http://purl.org/dc/elements/1.1/'>"
				+ "<channel><title>R</title><link>http://r/</link><description>d</description></channel>"
				+ "<item><title>new</title><link>http://r/2</link><dc:creator>Cy</dc:creator><dc:date>2026-12-02T09:00:00Z</dc:date></item>"
				+ "<item><title>no link</title></item>"
				+ "<item><title>old</title><link>http://r/1</link></item></r:RDF>");
			// The item without a link is dropped and the order is reversed from the document's.
			Assert.Equal(new[] { "old", "new" }, Titles(rdf));
			Assert.Equal("Cy", rdf.Items[1].Author);
			// dc:date is read as a UTC time, so PubDate is compared after conversion to UTC.
			Assert.Equal(new DateTime(2026, 12, 2, 9, 0, 0, DateTimeKind.Utc), rdf.Items[1].PubDate.ToUniversalTime());

			Channel atom = Parse("<feed xmlns='http://purl.org/atom/ns#'><title>A</title><link rel='alternate' href='http://a/'/>"
				+ "<item><title>new</title><link href='http://a/2'/><author>Gus</author></item>"
				+ "<item><title>no link</title></item>"
				+ "<item><link href='http://a/1'/></item></feed>");
			// The alternate link element gives the channel's Link.
			Assert.Equal("http://a/", atom.Link);
			Assert.Equal(new[] { "http://a/1", "http://a/2" }, atom.Items.Cast<Item>().Select(i => i.Link).ToArray());
			// An Atom entry without a title is kept with an empty Title, while the entry without a
			// link is dropped.
			Assert.Equal("", atom.Items[0].Title);
			Assert.Equal("Gus", atom.Items[1].Author);
		}

		[Fact]
		public void OtherDocumentOrFailedFetchGivesOneErrorRow()
		{
			Harness.Ui(() =>
			{
				var thread = new GetChannelThread();
				Channel got = null;
				thread.Got += (s, e) => got = ((ChannelEventArgs)e).Channel;
				// feeds.opml is an XML file that is not a feed and missing.xml does not exist;
				// both give a channel with one row whose link is Error.
				foreach (string path in new[] { "feeds.opml", "missing.xml" })
				{
					got = null;
					thread.Invoke(Harness.Url(path));
					Assert.True(Harness.Pump(() => got != null), "no Got for " + path);
					Assert.Single(got.Items);
					Assert.Equal("Error", got.Items[0].Link);
					Assert.StartsWith("读Url错误", got.Items[0].Title);
				}
				// The server's own reason is shown, and a connection reset in the body ends the fetch
				// at once, not at the thread's timeout.
				Assert.Contains("404", got.Items[0].Title);
				// Port 0 lets the system choose a free loopback port.
				var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				listener.Start();
				new Thread(() =>
				{
					var socket = listener.AcceptSocket();
					socket.Receive(new byte[4096]);
					// The raw reply promises a 100000-byte body but sends one start tag. After 300
					// ms it closes with linger zero, which resets the connection instead of ending
					// it normally.
					socket.Send(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n<rss version=\"2.0\">"));
					Thread.Sleep(300);
					socket.LingerState = new System.Net.Sockets.LingerOption(true, 0);
					socket.Close();
				}) { IsBackground = true }.Start();
				got = null;
				// The listener's port is stored in AppSetting.Proxy.Port and used in the request
				// address.
				AppSetting.Proxy.Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
				thread.Invoke("http://127.0.0.1:" + AppSetting.Proxy.Port + "/reset.xml");
				// Up to ten seconds are allowed, and the title must not carry the timeout text, so
				// the reset is what ended the fetch.
				bool ended = Harness.Pump(() => got != null, 10000);
				listener.Stop();
				Harness.Url("");
				Assert.True(ended, "a reset connection hangs the fetch");
				Assert.Equal("Error", got.Items[0].Link);
				Assert.DoesNotContain("超时", got.Items[0].Title);
				var doc = new XmlDocument();
				doc.Load(Path.Combine(Harness.FeedsDir, "feeds.opml"));
				string error = "";
				// Parsing the OPML document directly returns false with exactly this error text.
				Assert.False(new Channel().Parse(doc, ref error));
				Assert.Equal("不符合Rss规范！", error);
			});
		}

		#endregion

		#region item store, cleaning and refresh

		[Fact]
		public void DescriptionsSharingTheDesFileSurviveSavesAndLoads()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				// 120 GUIDs make a description of 4320 characters, long enough to be deflated. The
				// other two descriptions stay short, one of them non-ASCII.
				string big = string.Concat(Enumerable.Range(0, 120).Select(i => Guid.NewGuid().ToString()));
				Channel channel = Parse(Rss(
					It("http://h/3", 1, "three", "<description>短的描述</description>"),
					It("http://h/2", 2, "two", "<description>" + big + "</description>"),
					It("http://h/1", 3, "one", "<description>short one</description>")));
				using (Form form = Shown())
				{
					Feed feed = FeedIn(form, channel);
					channel.Save();
					// A channel fresh from parsing is unchanged, so Save writes no cache file.
					Assert.False(File.Exists(feed.FileName), "Save wrote an unchanged channel");
					channel.Items[1].IsReaded = true;
					// Three rounds of change, save and reload through new Channel(feed) check that
					// the shared description file survives repeated rewrites; the last group
					// written is 6.
					for (int group = 4; group < 7; group++)
					{
						channel.Items[1].Group = group;
						channel.Save();
						channel = new Channel(feed);
					}
					Assert.Equal(new[] { "one", "two", "three" }, Titles(channel));
					Assert.Equal(new[] { "short one", big, "短的描述" }, channel.Items.Cast<Item>().Select(i => i.Description).ToArray());
					// _DesZipedLength is read by name through Harness, and for the long
					// description it must be below DesLength.
					Assert.True(Harness.Get<int>(channel.Items[1], "_DesZipedLength") < channel.Items[1].DesLength, "the long description is not deflated");
					Assert.Equal(new[] { false, true, false }, channel.Items.Cast<Item>().Select(i => i.IsReaded).ToArray());
					Assert.Equal(6, channel.Items[1].Group);
					// An item never given a group loads back with int.MaxValue.
					Assert.Equal(int.MaxValue, channel.Items[0].Group);
					// Only the middle item was marked read, which leaves 2 of 3 unread.
					Assert.Equal(2, feed.UnreadCount);
				}
			});
		}

		[Fact]
		public void EachFeedOfAHostHasItsOwnCacheAndAFailedSaveIsWrittenLater()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				Channel channel = Parse(Rss(It("http://h/1", 1, "one")));
				using (Form form = Shown())
				{
					Feed feed = FeedIn(form, channel, "http://blog.h.net/feeds/a");
					// Two feeds on the same host with different paths get different cache files.
					Assert.NotEqual(feed.FileName, new Feed(new FeedCategory("x"), new Channel(), "http://blog.h.net/feeds/b").FileName);
					Directory.CreateDirectory(feed.FileName); // the cache file can't be written
					channel.IsChanged = true;
					// IsChanged is set so that Save tries to write, and the directory sitting at
					// the file's path makes the write fail.
					channel.Save();
					Directory.Delete(feed.FileName);
					// IsChanged is not set again before this Save, yet the cache is written,
					// because the failed save left the channel marked as changed.
					channel.Save();
					Assert.Equal(new[] { "one" }, Titles(new Channel(feed)));
				}
			});
		}

		[Fact]
		public void CleanPurgesOldItemsThenOldestBeyondCountKeepingUnreadWhenAsked()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				using (Form form = Shown())
				{
					// clean parses five items aged 1, 3, 5, 7 and 9 days and mirrors them into the
					// list. It applies setUp, runs Clean, then checks that ItemCount and the list
					// rows both follow what Clean removed.
					Func<Action<Feed, Channel>, Channel> clean = setUp =>
					{
						Channel channel = Parse(Rss(It("1", 1, "1"), It("3", 3, "3"), It("5", 5, "5"), It("7", 7, "7"), It("9", 9, "9")));
						Feed feed = FeedIn(form, channel);
						List(form).Items.Clear();
						foreach (Item item in channel.Items)
							List(form).Items.Add(new LVIItem(item));
						setUp(feed, channel);
						channel.Clean();
						Assert.Equal(channel.Items.Count, feed.ItemCount);
						Assert.Equal(channel.Items.Count, List(form).Items.Count);
						return channel;
					};

					Channel aged = clean((f, c) => f.MaxAge = 4);
					// MaxAge 4 drops the items 5, 7 and 9 days old. The two left are listed oldest
					// first and are both unread.
					Assert.Equal(new[] { "3", "1" }, Titles(aged));
					Assert.Equal(2, aged.Feed.UnreadCount);

					// MaxItemCount 3 keeps the newest three items.
					Assert.Equal(new[] { "5", "3", "1" }, Titles(clean((f, c) => f.MaxItemCount = 3)));

					// With PurgeUnreadItem false, the age limit removes the read items 9 and 5 but
					// keeps the unread 7. The count limit of 1 then removes the read 1 and still
					// keeps the unread 7 and 3, so unread items are kept even past the count.
					Channel keep = clean((f, c) =>
					{
						f.PurgeUnreadItem = false;
						f.MaxAge = 4;
						f.MaxItemCount = 1;
						foreach (string read in new[] { "9", "5", "1" })
							c.Items.Cast<Item>().First(i => i.Title == read).IsReaded = true;
					});
					Assert.Equal(new[] { "7", "3" }, Titles(keep));
					Assert.Equal(2, keep.Feed.UnreadCount);
				}
			});
		}

		[Fact]
		public void RefreshAppendsNewItemsUpdatesByLinkAndSkipsTooOldOnes()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				using (Form form = Shown())
				{
					// The stored channel has B and A. The served one adds C, changes B's title and
					// description under the same link, keeps A, and adds an item 30 days old.
					Channel channel = Parse(Rss(It("http://h/b", 2, "B", "<description>old</description>"), It("http://h/a", 3, "A")));
					string url = Served(Rss(
						It("http://h/c", 1, "C"),
						It("http://h/b", 2, "B2", "<description>new</description>"),
						It("http://h/a", 3, "A"),
						It("http://h/old", 30, "Old")));
					Feed feed = FeedIn(form, channel, url);

					// Only C counts as new: B2 updates B in place by its link, and the 30-day-old
					// item is skipped as too old.
					Assert.Equal(1, Refresh(channel));
					Assert.Equal(new[] { "A", "B2", "C" }, Titles(channel));
					Assert.Equal("new", channel.Items[1].Description);
					Assert.Equal(3, feed.ItemCount);
					Assert.Equal(3, feed.UnreadCount);
				}
			});
		}

		[Fact]
		public void FailingRefreshKeepsOneErrorRowUntilAGoodRefreshReplacesIt()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				using (Form form = Shown())
				{
					Channel channel = Parse(Rss(It("http://h/a", 2, "A")));
					// An HTML document is not a feed, so every refresh of this address fails.
					string url = Served("<html/>");
					Feed feed = FeedIn(form, channel, url);

					Refresh(channel);
					Refresh(channel);
					// Two failed refreshes leave a single error row after the real item, not one
					// per failure, and ItemCount counts only the real item.
					Assert.Equal(2, channel.Items.Count);
					Assert.Equal("Error", channel.Items[1].Link);
					Assert.Contains("不符合Rss规范！", channel.Items[1].Title);
					Assert.Equal(1, feed.ItemCount);

					// Once the address serves a feed again, the next refresh removes the error row
					// and adds B as the one new item.
					Serve(url, Rss(It("http://h/b", 1, "B"), It("http://h/a", 2, "A")));
					Assert.Equal(1, Refresh(channel));
					Assert.Equal(new[] { "A", "B" }, Titles(channel));
					Assert.Equal(2, feed.ItemCount);
				}
			});
		}

		#endregion

		#region feed and folder settings

		[Fact]
		public void EveryOfferedLabelSetsItsValueAndUnknownLabelsFallBack()
		{
			Harness.NewWorkDir();
			var feed = new Feed(new FeedCategory("root"), new Channel(), "http://host/x.xml");
			// For a feed and for a folder, every property whose name starts with str must give
			// back each label its converter offers, unchanged.
			foreach (object o in new object[] { feed, new FeedCategory("f") })
				foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(o))
					if (p.Name.StartsWith("str"))
						foreach (string label in p.Converter.GetStandardValues())
						{
							p.SetValue(o, label);
							Assert.Equal(label, p.GetValue(o));
						}

			// Each string lists label and value pairs for one str property and its numeric
			// property. The last pair is the unknown label ? and the value it falls back to; for
			// example, ? sets MaxAge to 14.
			var values = new[] {
				Tuple.Create("strMaxAge", "1天 1 2天 2 4天 4 1周 7 2周(默认) 14 4周 28 8周 56 26周 182 1年 365 不限 2147483647 ? 14", "MaxAge"),
				Tuple.Create("strRefreshRate", "每10分钟 10 每30分钟 30 每小时(默认) 60 每2小时 120 每4小时 240 每8小时 480 每天 1440 手动 2147483647 ? 60", "RefreshRate"),
				Tuple.Create("strMaxItemCount", "50项 50 100项 100 200项 200 400项 400 800项 800 不限(默认) 2147483647 ? 2147483647", "MaxItemCount") };
			foreach (var v in values)
			{
				string[] pairs = v.Item2.Split(' ');
				for (int i = 0; i < pairs.Length; i += 2)
				{
					typeof(Feed).GetProperty(v.Item1).SetValue(feed, pairs[i], null);
					Assert.Equal(int.Parse(pairs[i + 1]), typeof(Feed).GetProperty(v.Item3).GetValue(feed, null));
				}
			}
			// The 否 label clears both flags and 是(默认) sets AlertNewItem again. An unknown
			// open-link label falls back to NoDescription.
			feed.strAlertNewItem = "否";
			feed.strPurgeUnreadItem = "否";
			Assert.False(feed.AlertNewItem || feed.PurgeUnreadItem);
			feed.strAlertNewItem = "是(默认)";
			Assert.True(feed.AlertNewItem);
			feed.strAutoOpenLink = "总是";
			Assert.Equal(AutoOpenLinkEnum.Alawys, feed.AutoOpenLink);
			feed.strAutoOpenLink = "?";
			Assert.Equal(AutoOpenLinkEnum.NoDescription, feed.AutoOpenLink);

			// Setting RefreshRate raises the value to the smallest allowed step not below it,
			// bounded by 10 and 1440. For example, 45 becomes 60, 11 becomes 30, -5 becomes 10 and
			// 100000 becomes 1440.
			int[] asked = { -5, 10, 11, 30, 45, 61, 121, 241, 481, 100000 };
			int[] steps = { 10, 10, 30, 30, 60, 120, 240, 480, 1440, 1440 };
			for (int i = 0; i < asked.Length; i++)
			{
				feed.RefreshRate = asked[i];
				Assert.Equal(steps[i], feed.RefreshRate);
			}
		}

		[Fact]
		public void FolderPassesItsSettingsToAllItsFeedsAndSubfolders()
		{
			Harness.NewWorkDir();
			var root = new FeedCategory("root");
			var sub = new FeedCategory("sub", root);
			var deep = new FeedCategory("deep", sub);
			var feeds = new[] { new Feed(root, new Channel(), "http://h/1"), new Feed(sub, new Channel(), "http://h/2"), new Feed(deep, new Channel(), "http://h/3") };
			// Labels set on root pass down through sub to deep, reaching the feed in each folder
			// and each subfolder's own labels.
			root.strMaxAge = "1周";
			root.strRefreshRate = "每4小时";
			root.strMaxItemCount = "50项";
			root.strAlertNewItem = "否";
			root.strPurgeUnreadItem = "否";
			root.strAutoOpenLink = "从不";
			foreach (Feed f in feeds)
				Assert.Equal("1周 每4小时 50项 否 否 从不", string.Join(" ", f.strMaxAge, f.strRefreshRate, f.strMaxItemCount, f.strAlertNewItem, f.strPurgeUnreadItem, f.strAutoOpenLink));
			foreach (FeedCategory c in new[] { sub, deep })
				Assert.Equal("1周 每4小时 50项 否 否 从不", string.Join(" ", c.strMaxAge, c.strRefreshRate, c.strMaxItemCount, c.strAlertNewItem, c.strPurgeUnreadItem, c.strAutoOpenLink));
		}

		#endregion

		#region import, export and stores

		static Channel Named(string title, string link, string description = "")
		{
			// Only the title, link and description are filled in, the fields the store and export
			// tests read back.
			return new Channel { Title = title, Link = link, Description = description };
		}

		[Fact]
		public void OpmlExportLoadsBackAsTheSameFoldersAndFeeds()
		{
			Harness.NewWorkDir();
			// A name and a URL holding &, < and a query string check that export escapes them and
			// load restores them.
			var root = new FeedCategory("Tom & Jerry");
			new Feed(root, Named("Blog A", "http://a/", "about a"), "http://a/rss.xml");
			var tech = new FeedCategory("Tech", root);
			new Feed(tech, Named("Blog <B>", "http://b/"), "http://b/rss?x=1&y=2");
			new Feed(new FeedCategory("Deep", tech), Named("Blog C", "http://c/"), "http://c/atom.xml");
			new FeedCategory("Empty", root);

			// Save writes to the working folder, and LoadOpml rebuilds the tree from that file.
			Opml.Save("out.opml", root);
			FeedCategory back = Opml.LoadOpml("out.opml");

			Assert.Equal("Tom & Jerry", back.Name);
			Feed a = back.Feeds[0];
			Assert.Equal("Blog A|http://a/rss.xml|http://a/|about a", string.Join("|", a.Name, a.Url, a.Link, a.Description));
			// Subfolders keep the order they were created in, and the empty folder survives the
			// round trip.
			Assert.Equal(new[] { "Tech", "Empty" }, back.FeedCategorys.Cast<FeedCategory>().Select(c => c.Name).ToArray());
			FeedCategory backTech = back.FeedCategorys[0];
			Assert.Equal("Blog <B>|http://b/rss?x=1&y=2|http://b/", string.Join("|", backTech.Feeds[0].Name, backTech.Feeds[0].Url, backTech.Feeds[0].Link));
			Assert.Equal("Deep", backTech.FeedCategorys[0].Name);
			Assert.Equal("http://c/atom.xml", backTech.FeedCategorys[0].Feeds[0].Url);
			Assert.Empty(back.FeedCategorys[1].Feeds);
		}

		[Fact]
		public void SharpReaderImportTakesTheFeedsThatHaveACacheFile()
		{
			// The list's name must hold a backslash; Mono's XmlDocument.Load reads a backslash as a folder separator.
			string dir = Harness.NewWorkDir();
			Directory.CreateDirectory("sr/cache");
			File.WriteAllText("sr/subscriptions.xml", "<feeds><RssFeed name='A' url='http://a.com/rss.xml'/><RssFeed name='Gone' url='http://gone.com/rss'/>"
				+ "<RssFeedsCategory name='Tech'><RssFeed name='B' url='http://b.com/feed?id=2'/></RssFeedsCategory></feeds>");
			// A cache file is named from the feed address without its scheme, with / and ? turned
			// into -; for example, a.com/rss.xml becomes a.com-rss.xml. Gone has no cache file, so
			// it is left out.
			File.WriteAllText("sr/cache/a.com-rss.xml", "<rss><Description>about a</Description><WebPageUrl>http://a.com/</WebPageUrl></rss>");
			File.WriteAllText("sr/cache/b.com-feed-id=2.xml", "<rss/>");

			FeedCategory imported = Opml.LoadSharpReader(dir + "/sr\\subscriptions.xml");

			Assert.Equal("SharpReader导入的Blog目录", imported.Name);
			Feed a = Assert.Single(imported.Feeds.Cast<Feed>());
			// Description and Link come from the cache file's Description and WebPageUrl elements.
			Assert.Equal("A|http://a.com/rss.xml|http://a.com/|about a", string.Join("|", a.Name, a.Url, a.Link, a.Description));
			FeedCategory tech = Assert.Single(imported.FeedCategorys.Cast<FeedCategory>());
			Assert.Equal("Tech", tech.Name);
			Assert.Equal("http://b.com/feed?id=2", Assert.Single(tech.Feeds.Cast<Feed>()).Url);
		}

		[Fact]
		public void SettingsWrittenBySaveSettingAreReadBack()
		{
			Harness.NewWorkDir();
			// AppSetting is static and shared by all tests, so the current values are kept here
			// and restored in finally.
			var before = new object[] { AppSetting.MaxThread, AppSetting.ThreadTimeOut, AppSetting.MaxNotifier, AppSetting.NetSearch,
				AppSetting.Proxy.Address, AppSetting.Proxy.Port, AppSetting.leftSandDockWidth, AppSetting.panelListViewHeight, AppSetting.propertyGridHeight };
			// now joins the nine fields into one string, which is compared before and after
			// reading back.
			Func<string> now = () => string.Join(" ", AppSetting.MaxThread, AppSetting.ThreadTimeOut, AppSetting.MaxNotifier, AppSetting.NetSearch,
				AppSetting.Proxy.Address, AppSetting.Proxy.Port, AppSetting.leftSandDockWidth, AppSetting.panelListViewHeight, AppSetting.propertyGridHeight);
			Action<object[]> set = v =>
			{
				AppSetting.MaxThread = (int)v[0]; AppSetting.ThreadTimeOut = (int)v[1]; AppSetting.MaxNotifier = (int)v[2];
				AppSetting.NetSearch = (NetSearch)v[3]; AppSetting.Proxy.Address = (string)v[4]; AppSetting.Proxy.Port = (int)v[5];
				AppSetting.leftSandDockWidth = (int)v[6]; AppSetting.panelListViewHeight = (int)v[7]; AppSetting.propertyGridHeight = (int)v[8];
			};
			try
			{
				set(new object[] { 3, 45000, 2, NetSearch.BlogDigger, "10.0.0.9", 3128, 321, 123, 99 });
				AppSetting.SaveSetting();
				string saved = now();
				set(new object[] { 8, 120000, 5, NetSearch.FeedSter, "x", 1, 250, 200, 250 });
				var doc = new XmlDocument();
				doc.Load("setting.xml");
				// ParseSetting is private and static, so it is called through reflection with the
				// loaded document.
				MethodInfo parse = typeof(AppSetting).GetMethod("ParseSetting", BindingFlags.NonPublic | BindingFlags.Static);
				parse.Invoke(null, new object[] { doc });
				Assert.Equal(saved, now());
				// An unknown search site or a port that is no number is skipped, and the rest is read.
				doc.LoadXml("<blogReader><NetSearch>Gone</NetSearch><Proxy><Address>p</Address><Port>x</Port></Proxy><propertyGridHeight>77</propertyGridHeight></blogReader>");
				parse.Invoke(null, new object[] { doc });
				// The unreadable NetSearch and port leave the saved BlogDigger and 3128 in place,
				// while propertyGridHeight takes 77.
				Assert.Equal((NetSearch.BlogDigger, 3128, 77), (AppSetting.NetSearch, AppSetting.Proxy.Port, AppSetting.propertyGridHeight));
			}
			finally
			{
				set(before);
			}
		}

		[Fact]
		public void SubscriptionsComeBackFromTheBackupAndABrokenFileGivesANewRoot()
		{
			Harness.NewWorkDir();
			var root = new FeedCategory("订阅的全部Blogs");
			var tech = new FeedCategory("Tech", root);
			new Feed(tech, Named("Blog A", "http://a/"), "http://a/rss.xml").MaxAge = 7;
			AppSetting.SaveSubscriptions(root);

			// With subscriptions.dat deleted, LoadSubscriptions still returns the saved tree and
			// writes subscriptions.dat again.
			File.Delete("subscriptions.dat");
			FeedCategory back = AppSetting.LoadSubscriptions();
			Assert.True(File.Exists("subscriptions.dat"));
			Feed feed = back.FeedCategorys[0].Feeds[0];
			Assert.Equal("Tech Blog A http://a/rss.xml 7", string.Join(" ", back.FeedCategorys[0].Name, feed.Name, feed.Url, feed.MaxAge));
			// Loading sets the parent links, so the feed's and the folder's ParentCategory point
			// at the loaded objects.
			Assert.Same(back.FeedCategorys[0], feed.ParentCategory);
			Assert.Same(back, back.FeedCategorys[0].ParentCategory);

			// A file that holds no valid data gives a new empty root with the standard name.
			File.WriteAllText("subscriptions.dat", "broken");
			FeedCategory fresh = AppSetting.LoadSubscriptions();
			Assert.Equal("订阅的全部Blogs", fresh.Name);
			Assert.Empty(fresh.FeedCategorys);
		}

		[Fact]
		public void FavoritesComeBackWithTheirFoldersAndItems()
		{
			Harness.NewWorkDir();
			// With no favorites saved, LoadFavorite gives an empty root with the standard name.
			Assert.Equal("收藏的全部Blogs", AppSetting.LoadFavorite().Name);
			var root = new FavoriteCategory("收藏的全部Blogs");
			var keep = new FavoriteCategory("Keep", root);
			Channel channel = Parse(Rss(It("http://h/1", 1, "One", "<description>d1</description>")));
			// The FavoriteItem is made from a parsed Item and carries its title, link, description
			// and the channel title T.
			keep.Items.Add(new FavoriteItem(channel.Items[0], keep));
			AppSetting.SaveFavorite(root);

			FavoriteCategory back = AppSetting.LoadFavorite();
			FavoriteItem item = back.Categorys[0].Items[0];
			Assert.Equal("Keep One http://h/1 d1 T", string.Join(" ", back.Categorys[0].Name, item.Title, item.Link, item.Description, item.ChannelTitle));
			Assert.Same(back.Categorys[0], item.FavoriteCategory);
			// IsExistItem finds the item by its link from the root, through the subfolder.
			Assert.True(back.IsExistItem("http://h/1"));
		}

		#endregion

		#region search

		[Fact]
		public void KeywordsSplitJoinAndHighlightOnlyTextMatchingLiterally()
		{
			// Runs of spaces and the spaces at both ends are dropped. keyWordPlus, static state
			// left by the last call, joins the words with +.
			Assert.Equal(new[] { "red", "fox" }, KeyWordSearch.GenerateKeyWords("  red   fox "));
			Assert.Equal("red+fox", KeyWordSearch.keyWordPlus);
			// Only text outside tags is highlighted, so red in the class attribute stays as it is.
			Assert.Equal("<p class=red><font color=#e10900>red</font> fox</p>",
				KeyWordSearch.HighLightHtml("<p class=red>red fox</p>", new[] { "red" }));
			// Keywords holding regex characters match literally, so a.b does not match axb. Plain
			// c and a are not keywords and stay unmarked.
			Assert.Equal("<b><font color=#e10900>c++</font> <font color=#e10900>(a)</font> <font color=#e10900>a.b</font> c a axb</b>",
				KeyWordSearch.HighLightHtml("<b>c++ (a) a.b c a axb</b>", new[] { "c++", "(a)", "a.b" }));
			// The letters a inside the title attribute are left alone, while both in the text are
			// wrapped.
			Assert.Equal("<i title=\"a a\"><font color=#e10900>a</font> b <font color=#e10900>a</font></i>",
				KeyWordSearch.HighLightHtml("<i title=\"a a\">a b a</i>", new[] { "a" }));
		}

		[Fact]
		public void SearchItemsLooksOnlyInTheChosenFieldsForEveryKeyword()
		{
			// Each item holds fox in one place only: the title, the author, description text, a
			// tag attribute inside the description, or a description without markup.
			Channel channel = Parse(Rss(
				It("http://h/t", 1, "fox tale", "<author>Ann</author><description>&lt;p&gt;none&lt;/p&gt;</description>"),
				It("http://h/a", 1, "x", "<author>fox</author><description>&lt;p&gt;none&lt;/p&gt;</description>"),
				It("http://h/d", 1, "y", "<author>Bob</author><description>&lt;p&gt;a fox in c++&lt;/p&gt;</description>"),
				It("http://h/tag", 1, "z", "<author>Bob</author><description>&lt;a href='fox'&gt;link&lt;/a&gt;</description>"),
				It("http://h/plain", 1, "w", "<author>Bob</author><description>plain fox</description>")));
			// find runs SearchItems with the keys split on spaces and returns the matching titles
			// sorted and joined.
			Func<string, bool, bool, bool, string> find = (keys, title, author, description) =>
				string.Join(" ", channel.SearchItems(keys.Split(' '), title, author, description).Cast<Item>().Select(i => i.Title).OrderBy(t => t));

			Assert.Equal("fox tale", find("fox", true, false, false));
			Assert.Equal("x", find("fox", false, true, false));
			// Description search sees only text, so the fox inside the href attribute is not
			// found.
			Assert.Equal("w y", find("fox", false, false, true));
			Assert.Equal("fox tale w x y", find("fox", true, true, true));
			// Every keyword must match, and only one item holds both fox and tale.
			Assert.Equal("fox tale", find("fox tale", true, true, true));
			// c++ matches literally, and y is the only item holding both words.
			Assert.Equal("y", find("c++ fox", false, false, true));
		}

		#endregion

		#region list rows

		[Fact]
		public void RowsShowReadStateAndGroupAndReadingCountsOnce()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				using (Form form = Shown())
				{
					Channel channel = Parse(Rss(It("http://h/2", 1, "plain"), It("http://h/1", 2, "commented", "<dc:creator>A</dc:creator><slash:comments>2</slash:comments>")));
					Feed feed = FeedIn(form, channel);
					// Items are stored oldest first, so the two-day-old commented item is
					// Items[0].
					Item commented = channel.Items[0], plain = channel.Items[1];
					var rows = new[] { new LVIItem(commented), new LVIItem(plain) };
					List(form).Items.AddRange(rows);
					// A new unread row is bold and shows image 2.
					Assert.True(rows[1].Font.Bold);
					Assert.Equal(2, rows[1].ImageIndex);

					plain.IsReaded = true;
					// Setting IsReaded twice lowers UnreadCount only once.
					plain.IsReaded = true;
					Assert.Equal(1, feed.UnreadCount);
					// A read row takes image 3 and a plain font.
					Assert.Equal(3, rows[1].ImageIndex);
					Assert.False(rows[1].Font.Bold || rows[1].Font.Italic);
					commented.IsReaded = true;
					Assert.True(rows[0].Font.Italic, "a read post with comments not loaded is not italic");
					// With both items read, the feed's tree node shows T(0/2).
					Assert.Equal("T(0/2)", feed.FeedTreeNode.Text);
					// Marking the item unread again raises the count and restores bold.
					plain.IsReaded = false;
					Assert.Equal(1, feed.UnreadCount);
					Assert.True(rows[1].Font.Bold);

					// Group 0 shows on red, group 7 on black, and int.MaxValue empties the column.
					plain.Group = 0;
					Assert.Equal("0", rows[1].SubItems[4].Text);
					Assert.Equal(Color.Red, rows[1].SubItems[4].BackColor);
					plain.Group = 7;
					Assert.Equal("7", rows[1].SubItems[4].Text);
					Assert.Equal(Color.Black, rows[1].SubItems[4].BackColor);
					plain.Group = int.MaxValue;
					Assert.Equal("", rows[1].SubItems[4].Text);
				}
			});
		}

		[Fact]
		public void ComparerSortsTheDateColumnByRealDateAndReversesWhenDescending()
		{
			Harness.Ui(() =>
			{
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				// In en-US the October date's text sorts before September's, as the first assert
				// confirms, so a comparison by real date gives the opposite answer.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				try
				{
					var channel = new Channel();
					var october = new LVIItem(new Item(channel) { Title = "b", PubDate = new DateTime(2026, 10, 1) });
					var september = new LVIItem(new Item(channel) { Title = "a", PubDate = new DateTime(2026, 9, 1) });
					Assert.True(string.Compare(october.SubItems[1].Text, september.SubItems[1].Text) < 0);

					// Column 1 compares the items' dates, so October is greater when ascending and
					// descending flips the sign; column 0 does the same for the titles b and a.
					Assert.True(new ListViewItemComparer(1, SortOrder.Ascending).Compare(october, september) > 0);
					Assert.True(new ListViewItemComparer(1, SortOrder.Descending).Compare(october, september) < 0);
					Assert.True(new ListViewItemComparer(0, SortOrder.Ascending).Compare(october, september) > 0);
					Assert.True(new ListViewItemComparer(0, SortOrder.Descending).Compare(october, september) < 0);
				}
				finally
				{
					// The culture belongs to the thread and is restored even when an assert fails.
					Thread.CurrentThread.CurrentCulture = culture;
				}
			});
		}

		#endregion
	}
}
