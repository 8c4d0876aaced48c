/*
 * Drives frmMain's list pane end to end on the UI thread through Harness.Ui, covering item menus,
 * favorites, the property grid, the filter, search and column sorting. Most tests begin with
 * StartWith, which opens a fresh working folder and subscribes sample feeds under the root folder.
 * They then act only through named menu items, tree selection and private handlers reached via
 * Harness, and read results back from tree text, list rows, the clipboard or the favorite
 * categories. Tests that exit frmMain and call Harness.StartMain again check that a change was
 * written and is loaded back from the same folder. Select and RightClick stop timerListView after
 * every selection, so the read timer it starts does not run between steps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BlogReader.Tests
{
	/// <summary>Jobs on the list and its panes: item actions, favorites, properties, filter, search, sort.</summary>
	public class ListJobTests
	{
		// ---- job 6: item actions --------------------------------------------------------------

		[Fact]
		public void ItemMenuMarksReadSetsGroupsAndCopies()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml");
				ListView list = List(form);
				TreeNode feed = Tree(form).Nodes[0].Nodes[0];

				Click(form, "lvmuiSelectAll");
				// lvmuiSelectAll changes the selection without going through Select, so the read
				// timer is stopped by hand here as well.
				StopReadTimer(form);
				Assert.Equal(3, list.SelectedItems.Count);
				Click(form, "lvmuiMarkReaded");
				// A feed node shows its name followed by the unread and total counts in brackets,
				// so three read rows give 0/3.
				Assert.Equal("Sample Weblog(0/3)", feed.Text);
				Select(form, 1);
				Click(form, "lvmuiMarkUnread");
				Assert.Equal("Sample Weblog(1/3)", feed.Text);
				// Image index 2 is the icon a new unread row gets, as
				// RowsShowReadStateAndGroupAndReadingCountsOnce in RuleTests also expects.
				Assert.Equal(2, list.Items[1].ImageIndex);
				// Only row 1 is selected here, yet the counts reach 0/3 and then 3/3, so the
				// mark-all entries act on every item of the feed and not on the selection.
				Click(form, "lvmuiMarkAllReaded");
				Assert.Equal("Sample Weblog(0/3)", feed.Text);
				Click(form, "lvmuiMarkAllUnread");
				Assert.Equal("Sample Weblog(3/3)", feed.Text);

				// Sub-item 4 is the group column. The same sub-item object is read after each
				// click, so the group entries update it in place.
				ListViewItem.ListViewSubItem group = list.Items[1].SubItems[4];
				Click(form, "lvmuiGroup0");
				// Group 0 is drawn on red and group 9 on black.
				Assert.Equal(("0", Color.Red), (group.Text, group.BackColor));
				Click(form, "lvmuiGroup9");
				Assert.Equal(("9", Color.Black), (group.Text, group.BackColor));
				Click(form, "lvmuiGroupCancel");
				Assert.Equal("", group.Text);
				// Cancelling clears the column and stores int.MaxValue in the item's Group, the
				// value meaning no group.
				Assert.Equal(int.MaxValue, ((LVIItem)list.Items[1]).Item.Group);

				IItem item = ((LVIItem)list.Items[1]).IItem;
				Click(form, "lvmuiCopyLink");
				Assert.Equal(item.Link, ClipboardText());
				Click(form, "lvmuiCopyTitle");
				// Copying the title puts an HTML anchor on the clipboard: the item's link as href,
				// the feed's title as the title attribute and the item's title as text.
				Assert.Equal("<a href=\"" + item.Link + "\" title=\"Sample Weblog\">" + item.Title + "</a>", ClipboardText());
				Click(form, "lvmuiCopyDescription");
				Assert.Equal(item.Description, ClipboardText());
				Harness.Exit(form);
			});
		}

		[Fact]
		public void ItemMenuDeletesSelectedRowsAndAllForGood()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml");
				// Row 1 is kept while rows 0 and 2 are deleted. The counter falls from 3/3 to 1/1,
				// so both the total and the unread count follow a deletion.
				string kept = List(form).Items[1].Text;
				Select(form, 0, 2);
				Click(form, "lvmuiDelete");
				Assert.Equal(new[] { kept }, Titles(form));
				Assert.Equal("Sample Weblog(1/1)", Tree(form).Nodes[0].Nodes[0].Text);
				Harness.Exit(form);

				// A new frmMain over the same working folder shows that the deleted rows are gone
				// for good, not merely hidden.
				form = Harness.StartMain();
				Assert.Equal(new[] { kept }, Titles(form));
				Assert.Equal("Sample Weblog(1/1)", Tree(form).Nodes[0].Nodes[0].Text);
				Select(form, 0);
				Click(form, "lvmuiFavorite");
				Tree(form).SelectedNode = Tree(form).Nodes[1]; // favorites: their rows go, the feed's item stays
				Click(form, "lvmuiDeleteAll");
				Assert.Empty(Titles(form));
				Assert.Equal("Sample Weblog(1/1)", Tree(form).Nodes[0].Nodes[0].Text);
				Tree(form).SelectedNode = Tree(form).Nodes[0].Nodes[0];
				// On the feed node, lvmuiDeleteAll removes every item of the feed, down to 0/0.
				Click(form, "lvmuiDeleteAll");
				Assert.Empty(Titles(form));
				Assert.Equal("Sample Weblog(0/0)", Tree(form).Nodes[0].Nodes[0].Text);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void RightClickSelectsTheRowAndOffersTheEntriesThatFitIt()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml");
				ListView list = List(form);
				TreeView tree = Tree(form);
				// Row 0 is made read and a favorite first, so rows 0 and 1 differ when they are
				// right-clicked.
				Select(form, 0);
				Click(form, "lvmuiMarkReaded");
				Click(form, "lvmuiFavorite");

				// Two pixels below the top of row 1 hits that row. The mouse-down handler makes it
				// the only selection and offers the entries that suit an unread item: mark read
				// and post comment, but not mark unread.
				RightClick(form, list.Items[1].Bounds.Y + 2);
				Assert.Equal(new[] { 1 }, list.SelectedIndices.Cast<int>());
				Assert.Equal((true, false, true), (Shown(form, "lvmuiMarkReaded"), Shown(form, "lvmuiMarkUnread"), Shown(form, "lvmuiPostComment")));
				Click(form, "lvmuiMarkReaded");
				// Marking row 1 read lowers the unread count from 2 to 1.
				Assert.Equal("Sample Weblog(1/3)", tree.Nodes[0].Nodes[0].Text);

				// Three pixels above the bottom of the client area lies below the three rows, so
				// no row is hit and every entry that needs one is hidden.
				RightClick(form, list.ClientSize.Height - 3);
				Assert.DoesNotContain(new[] { "lvmuiPostComment", "lvmuiCopy", "lvmuiDelete", "lvmuiMarkReaded", "lvmuiMarkUnread", "lvmuiGroup" }, n => Shown(form, n));

				tree.SelectedNode = tree.Nodes[1];
				RightClick(form, list.Items[0].Bounds.Y + 2);
				// Over a favorite's row, the post and mark-all entries are hidden while delete
				// stays.
				Assert.Equal((false, false, true), (Shown(form, "lvmuiPostComment"), Shown(form, "lvmuiMarkAllReaded"), Shown(form, "lvmuiDelete")));

				tree.SelectedNode = tree.Nodes[0].Nodes[0];
				RightClick(form, list.Items[0].Bounds.Y + 2);
				// Back on the feed node, row 0 was read earlier, so mark unread is offered
				// together with post and mark-all.
				Assert.Equal((true, true, true), (Shown(form, "lvmuiMarkUnread"), Shown(form, "lvmuiPostComment"), Shown(form, "lvmuiMarkAllReaded")));
				Harness.Exit(form);
			});
		}

		// ---- job 7: favorites -----------------------------------------------------------------

		[Fact]
		public void FavoritesCollectDragRowsAndFoldersAndAreSaved()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml");
				TreeView tree = Tree(form);
				// Nodes[1] of the tree is the favorites root and Nodes[0] the subscriptions root.
				var favorites = (FavoriteTreeNode)tree.Nodes[1];
				FavoriteTreeNode reading = AddFolder(form, favorites, "Reading");
				FavoriteTreeNode old = AddFolder(form, favorites, "Old");   // now the current folder

				tree.SelectedNode = tree.Nodes[0].Nodes[0];
				string[] rows = Rows(form);
				Select(form, 0);
				// lvmuiFavorite files the selected row into the folder added last, not into one
				// selected in the tree.
				Click(form, "lvmuiFavorite");
				Assert.Equal(new[] { rows[0] }, old.FavoriteCategory.Items.Cast<FavoriteItem>().Select(i => i.Title));
				Select(form, 1, 2);
				// Dragging one of the two selected rows onto a folder files both rows there, and
				// the drop reports Move.
				Assert.Equal(DragDropEffects.Move, Harness.Drop(form, List(form).Items[1], reading));
				Assert.Equal(2, reading.FavoriteCategory.Items.Count);

				// Dropping a folder on another moves the node and its category together, so the
				// tree and the stored folders stay in step.
				Assert.Equal(DragDropEffects.Move, Harness.Drop(form, reading, old));
				Assert.Same(old, reading.Parent);
				Assert.Same(old.FavoriteCategory, reading.FavoriteCategory.ParentCategory);
				Assert.Equal(DragDropEffects.None, Harness.Drop(form, old, reading));   // not into its own child

				tree.SelectedNode = reading;
				Assert.Equal(Sorted(rows[1], rows[2]), Titles(form));
				SelectTitle(form, rows[1]);
				Click(form, "lvmuiDelete");
				// Deleting a row inside a favorite folder removes only that favorite from the
				// folder.
				Assert.Equal(new[] { rows[2] }, Titles(form));
				tree.SelectedNode = old;
				// Old's list holds its own favorite plus the one left in Reading, so a folder
				// lists the items of its subfolders as well.
				Assert.Equal(Sorted(rows[0], rows[2]), Titles(form));
				Harness.Exit(form);

				// After a restart, the nested folder and its one remaining favorite are loaded
				// back.
				form = Harness.StartMain();
				tree = Tree(form);
				old = (FavoriteTreeNode)tree.Nodes[1].Nodes[0];
				Assert.Equal("Reading", old.Nodes[0].Text);
				tree.SelectedNode = old.Nodes[0];
				Assert.Equal(new[] { rows[2] }, Titles(form));

				tree.SelectedNode = old;
				// WhenShown is registered before the click because the confirmation box opens
				// inside it; Ok then confirms the box.
				Harness.WhenShown("MessageBoxForm", Ok);
				Click(form, "tvmuiDelete");
				// Deleting Old also removes Reading inside it, from both the tree and the root's
				// category list.
				Assert.Empty(tree.Nodes[1].Nodes);
				Assert.Empty(((FavoriteTreeNode)tree.Nodes[1]).FavoriteCategory.Categorys);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void DeletingTheFolderThatHoldsTheCurrentOneSendsFavoritesToTheRoot()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml");
				TreeView tree = Tree(form);
				var favorites = (FavoriteTreeNode)tree.Nodes[1];
				FavoriteTreeNode outer = AddFolder(form, favorites, "Outer");
				// Deleting Outer below also removes Inner, the folder that was receiving new
				// favorites.
				AddFolder(form, outer, "Inner");   // now the current folder

				tree.SelectedNode = outer;
				Harness.WhenShown("MessageBoxForm", Ok);
				Click(form, "tvmuiDelete");
				Assert.Empty(favorites.Nodes);
				tree.SelectedNode = tree.Nodes[0].Nodes[0];
				Select(form, 0);
				Click(form, "lvmuiFavorite");
				// The next favorite then lands in the favorites root's own items, and the root is
				// drawn in red.
				Assert.Equal(new[] { Rows(form)[0] }, favorites.FavoriteCategory.Items.Cast<FavoriteItem>().Select(i => i.Title));
				Assert.Equal(Color.Red, favorites.ForeColor);
				Harness.Exit(form);
			});
		}

		// ---- job 9: feed and folder properties ------------------------------------------------

		[Fact]
		public void FeedPropertyDoesNothingWithAFavoriteFolderOrNothingSelected()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith();
				TreeView tree = Tree(form);
				var grid = Harness.Get<PropertyGrid>(form, "propertyGrid");
				// The loop tries the favorites root and then no selection at all; neither is a
				// feed or a feed folder.
				foreach (TreeNode node in new[] { tree.Nodes[1], null })
				{
					tree.SelectedNode = node;
					Click(form, "muiToolFeedProperty");
					// The wait gives a delayed show time to happen before the grid and the
					// button's checked state are read.
					Harness.Wait(300);
					Assert.False(grid.Visible || Harness.Get<TD.SandBar.MenuButtonItem>(form, "muiToolFeedProperty").Checked);
				}
				// The form stays open after both clicks.
				Assert.True(form.Visible);
				Harness.Exit(form);
			});
		}

		[Fact]
		public void PropertyGridShowsSettingsPassesFolderValuesAndCollapses()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml", "atom03.xml");
				TreeView tree = Tree(form);
				var grid = Harness.Get<PropertyGrid>(form, "propertyGrid");
				var root = (FeedTreeNode)tree.Nodes[0];

				tree.SelectedNode = root.Nodes[0];
				Click(form, "tvmuiProperty");
				// tvmuiProperty on a feed shows the grid with that feed's Feed object, and the age
				// setting shows its default label.
				Assert.True(Harness.Pump(() => grid.Visible, 5000), "属性 shows no grid");
				Assert.Same(((FeedTreeNode)root.Nodes[0]).Feed, grid.SelectedObject);
				Assert.Equal("2周(默认)", GridItemOf(grid, "strMaxAge").Value);

				// Changing the tree selection while the grid is open switches the grid to the
				// selected folder's FeedCategory.
				tree.SelectedNode = root;
				Assert.Same(root.FeedCategory, grid.SelectedObject);
				GridItem count = GridItemOf(grid, "strMaxItemCount");
				Assert.Contains("50项", count.PropertyDescriptor.Converter.GetStandardValues().Cast<string>());
				// Setting the folder's item count through the grid's descriptor, as an edit in the
				// grid would, sets MaxItemCount to 50 on every feed of the folder.
				count.PropertyDescriptor.SetValue(grid.SelectedObject, "50项");
				Assert.All(root.FeedCategory.Feeds.Cast<Feed>(), f => Assert.Equal(50, f.MaxItemCount));

				// OnClick is protected, so it is reached through Harness.Call. Collapsing the grid
				// also clears its SelectedObject.
				Harness.Call(Harness.Get<CollapsibleSplitter>(form, "splitterPropertyGrid"), "OnClick", EventArgs.Empty);
				Assert.True(Harness.Pump(() => !grid.Visible, 5000), "a click on the splitter leaves the grid open");
				Assert.Null(grid.SelectedObject);

				// The tool button reopens the grid on the folder that is still selected, which
				// keeps the value set above; a second click closes the grid.
				Click(form, "muiToolFeedProperty");
				Assert.True(Harness.Pump(() => grid.Visible, 5000), "Feed属性 shows no grid");
				Assert.Equal("50项", GridItemOf(grid, "strMaxItemCount").Value);
				Click(form, "muiToolFeedProperty");
				Assert.True(Harness.Pump(() => !grid.Visible, 5000), "Feed属性 leaves the grid open");
				Harness.Exit(form);
			});
		}

		[Fact]
		public void CollapsibleSplitterTogglesWithAndWithoutAnimation()
		{
			Harness.Ui(() =>
			{
				var form = new Form { ClientSize = new Size(300, 300) };
				var panel = new Panel { Dock = DockStyle.Top, Height = 100 };
				// The splitter is added before the panel, so the panel docks first at the top and
				// the splitter lies below it.
				var splitter = new CollapsibleSplitter { Dock = DockStyle.Top, ControlToHide = panel };
				form.Controls.Add(splitter);
				form.Controls.Add(panel);
				form.Show();
				try
				{
					// Without animation a toggle takes effect at once, and expanding restores the
					// panel's full height of 100.
					splitter.ToggleState();
					Assert.True(splitter.IsCollapsed && !panel.Visible);
					splitter.ToggleState();
					Assert.True(!splitter.IsCollapsed && panel.Visible && panel.Height == 100);

					// With animation, IsCollapsed flips at once while the panel shrinks over time
					// and only hides at the end.
					splitter.UseAnimations = true;
					splitter.AnimationStep = 10;
					splitter.AnimationDelay = 40;
					splitter.ToggleState();
					Assert.True(splitter.IsCollapsed && panel.Visible);   // still folding
					Assert.True(Harness.Pump(() => !panel.Visible, 3000), "animated collapse never ends");
					Harness.Wait(100);   // Mono lays the hidden panel out once more
					splitter.ToggleState();
					// An animated expand starts from a small height and grows.
					Assert.True(!splitter.IsCollapsed && panel.Visible && panel.Height < 100);
					// Once the panel has grown to at least 40 but is still under 100, the next
					// toggle turns the expand around. IsCollapsed flips at once and the panel
					// folds away again.
					Assert.True(Harness.Pump(() => panel.Height >= 40, 3000));
					Assert.True(panel.Height < 100);
					splitter.ToggleState();   // expanding turned around
					Assert.True(splitter.IsCollapsed);
					Assert.True(Harness.Pump(() => !panel.Visible, 3000), "turned-around expand never collapses");
					Harness.Wait(100);
					splitter.ToggleState();
					// A full animated expand ends at exactly the original height.
					Assert.True(Harness.Pump(() => panel.Height == 100, 3000), "animated expand stops short");

					splitter.ToggleState();
					// A collapse is caught the same way, at 60 or less, and turned around so the
					// panel grows back to 100.
					Assert.True(Harness.Pump(() => panel.Height <= 60, 3000));
					splitter.ToggleState();   // collapsing turned around
					Assert.False(splitter.IsCollapsed);
					Assert.True(Harness.Pump(() => panel.Height == 100, 3000), "turned-around collapse never expands");
					Harness.Wait(200);
					// The extra wait checks that the turned-around expand stays finished, visible
					// and at full height.
					Assert.True(panel.Visible && panel.Height == 100 && !splitter.IsCollapsed);
				}
				finally
				{
					// This form is not frmMain, so it is closed and disposed here rather than
					// through Harness.Exit.
					form.Close();
					form.Dispose();
				}
			});
		}

		// ---- job 10: filter -------------------------------------------------------------------

		[Fact]
		public void FilterListsOnlyMatchingItems()
		{
			Harness.Ui(() =>
			{
				DateTime now = DateTime.Now;
				// Posts half an hour, three hours and two days old give the age choices something
				// to separate.
				string url = WriteFeed(("apple pie", now.AddMinutes(-30)), ("apple tart", now.AddHours(-3)), ("banana bread", now.AddDays(-2)));
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				Tree(form).SelectedNode = Tree(form).Nodes[0];
				Harness.Subscribe(form, url);
				SelectTitle(form, "apple tart");
				// One apple post is read and the banana post gets group 2, so the read, unread and
				// group fields each have something to exclude.
				Click(form, "lvmuiMarkReaded");
				SelectTitle(form, "banana bread");
				Click(form, "lvmuiGroup2");

				Click(form, "muiToolFilter");
				Assert.True(Harness.Pump(() => Harness.Get<GroupBox>(form, "groupBox").Visible, 5000), "过滤设置 shows no filter");
				// The arguments are keyword, age index, group index, read and unread. Age 0 and
				// group 10 let every item through, so only the keyword filters here.
				Assert.Equal(new[] { "apple pie", "apple tart" }, Filter(form, "apple", 0, 10, true, true));
				Assert.StartsWith("过滤结果（2项）", form.Text);
				// Age index 1 keeps only the half-hour-old post, while index 0 kept all three.
				Assert.Equal(new[] { "apple pie" }, Filter(form, "", 1, 10, true, true));
				// Group index 2 keeps only the post in group 2.
				Assert.Equal(new[] { "banana bread" }, Filter(form, "", 0, 2, true, true));
				// Unticking read items drops the read apple tart. Unticking unread leaves only
				// that post, and the window title shows the new count.
				Assert.Equal(new[] { "apple pie", "banana bread" }, Filter(form, "", 0, 10, false, true));
				Assert.Equal(new[] { "apple tart" }, Filter(form, "", 0, 10, true, false));
				Assert.StartsWith("过滤结果（1项）", form.Text);
				Harness.Exit(form);
			});
		}

		// ---- job 11: search -------------------------------------------------------------------

		[Fact]
		public void SearchListsHitsAndHighlightsKeywords()
		{
			Harness.Ui(() =>
			{
				frmMain form = StartWith("rss20.xml", "atom03.xml");
				// The search arguments are the keywords, then the title, author and description
				// boxes, then a feed name as scope or null for all feeds.
				Assert.Equal(new[] { "A unicorn in the garden", "Zeppelin over the garden" }, Search(form, "garden", true, true, true, null));
				Assert.StartsWith("搜索结果（2项）", form.Text);
				// Limiting the scope to the Atom sample drops the RSS hit.
				Assert.Equal(new[] { "Zeppelin over the garden" }, Search(form, "garden", true, true, true, "Sample Atom Notes"));
				Assert.Equal(new[] { "A unicorn in the garden", "Marmalade recipe" }, Search(form, "Alice", false, true, false, null));
				// Both words must match. Neither is in a title or an author, and among
				// descriptions only one post holds both.
				Assert.Empty(Search(form, "lighthouse stairs", true, true, false, null));
				Assert.Equal(new[] { "The old lighthouse" }, Search(form, "lighthouse stairs", false, false, true, null));

				Select(form, 0);
				// The browser's text box named page holds the HTML shown for the selected row,
				// with both keywords of the last search wrapped in font tags.
				TextBox page = Harness.Get<TextBox>(Harness.Get<AxSHDocVw.AxWebBrowser>(form, "axWebBrowser"), "page");
				Assert.True(Harness.Pump(() => page.Text.Contains("<font color=#e10900>stairs</font>"), 5000), page.Text);
				Assert.Contains("<font color=#e10900>lighthouse</font>", page.Text);
				Harness.Exit(form);
			});
		}

		// ---- job 19: sort the list ------------------------------------------------------------

		[Fact]
		public void ColumnClickSortsByColumnAndFlips()
		{
			Harness.Ui(() =>
			{
				// Dates whose text order differs from their real order.
				string url = WriteFeed(("Beta", new DateTime(2025, 1, 5, 10, 0, 0)), ("Alpha", new DateTime(2026, 12, 9, 10, 0, 0)), ("Gamma", new DateTime(2025, 12, 10, 10, 0, 0)));
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				Harness.Go(form, url);
				ListView list = List(form);
				// OnColumnClick is protected, so column clicks are raised through Harness.Call.
				Action<int> header = column => Harness.Call(list, "OnColumnClick", new ColumnClickEventArgs(column));

				// Column 0 sorts by title, and a second click on the same column reverses the
				// order.
				header(0);
				Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Rows(form));
				header(0);
				Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Rows(form));
				// Column 1 sorts by real date, oldest first, giving Beta, Gamma, Alpha; a second
				// click flips it.
				header(1);
				Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, Rows(form));
				header(1);
				Assert.Equal(new[] { "Alpha", "Gamma", "Beta" }, Rows(form));
				Harness.Exit(form);
			});
		}

		// ---- helpers --------------------------------------------------------------------------

		/// <summary>A fresh working folder and frmMain with the sample feeds subscribed under the root.</summary>
		static frmMain StartWith(params string[] feeds)
		{
			Harness.NewWorkDir();
			frmMain form = Harness.StartMain();
			// The root folder is selected so that each subscription lands under it.
			Tree(form).SelectedNode = Tree(form).Nodes[0];
			foreach (string feed in feeds)
				Harness.Subscribe(form, Harness.Url(feed));
			return form;
		}

		static TreeView Tree(frmMain form) { return Harness.Get<TreeView>(form, "treeView"); }

		static ListView List(frmMain form) { return Harness.Get<ListView>(form, "listView"); }

		/// <summary>Row titles in list order.</summary>
		static string[] Rows(frmMain form) { return List(form).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }

		/// <summary>Row titles, sorted.</summary>
		static string[] Titles(frmMain form) { return Sorted(Rows(form)); }

		static string[] Sorted(params string[] titles) { return titles.OrderBy(t => t, StringComparer.Ordinal).ToArray(); }

		/// <summary>A click on a menu or bar item of frmMain.</summary>
		static void Click(frmMain form, string name)
		{
			object item = Harness.Get<object>(form, name);
			// A name may refer either to a classic MenuItem or to a tool bar item; anything else
			// fails the cast.
			if (item is MenuItem menuItem) menuItem.PerformClick();
			else ((TD.SandBar.ToolbarItemBase)item).PerformClick();
			// The short wait lets work posted by the click run before the caller checks.
			Harness.Wait(50);
		}

		/// <summary>Selects exactly these rows (the read timer a single selection starts is stopped).</summary>
		static void Select(frmMain form, params int[] rows)
		{
			ListView list = List(form);
			// Clearing first makes the selection exact, dropping whatever an earlier step
			// selected.
			list.SelectedItems.Clear();
			foreach (int row in rows) list.Items[row].Selected = true;
			StopReadTimer(form);
		}

		static void SelectTitle(frmMain form, string title)
		{
			// The first row with exactly this title is selected; if no row has it, First throws.
			Select(form, List(form).Items.Cast<ListViewItem>().First(i => i.Text == title).Index);
		}

		/// <summary>A right-click at the height y of the list, as frmMain's mouse handlers get it.</summary>
		static void RightClick(frmMain form, int y)
		{
			// The event has x fixed at 40 and goes straight to frmMain's private
			// listView_MouseDown, which picks the row under y and sets the menu entries.
			var e = new MouseEventArgs(MouseButtons.Right, 1, 40, y, 0);
			Harness.Call(form, "listView_MouseDown", List(form), e);
			StopReadTimer(form);
		}

		/// <summary>
		/// Reads the Visible state that the mouse-down handler leaves on the entry.
		/// </summary>
		static bool Shown(frmMain form, string entry) { return Harness.Get<MenuItem>(form, entry).Visible; }

		static void StopReadTimer(frmMain form) { Harness.Get<Timer>(form, "timerListView").Stop(); }

		static string ClipboardText()
		{
			IDataObject data = Clipboard.GetDataObject();
			// Returns null when the clipboard holds no data or no text.
			return data == null ? null : data.GetData(DataFormats.Text) as string;
		}

		static void Ok(Form box)
		{
			foreach (Control c in box.Controls)
				if (c is Button b && b.DialogResult == DialogResult.OK) { b.PerformClick(); return; }
			box.DialogResult = DialogResult.OK;
		}

		/// <summary>添加目录 under a favorite folder, the new name typed in.</summary>
		static FavoriteTreeNode AddFolder(frmMain form, FavoriteTreeNode parent, string name)
		{
			TreeView tree = Tree(form);
			tree.SelectedNode = parent;
			// tvmuiAddCategory adds a child under the selected folder, selects it and opens a
			// label edit, which the pump below waits for.
			Click(form, "tvmuiAddCategory");
			var node = (FavoriteTreeNode)tree.SelectedNode;
			Assert.Same(parent, node.Parent);
			Assert.True(Harness.Pump(() => node.IsEditing, 2000), "no label edit");
			Harness.TypeLabel(tree, node, name);
			// The typed name must reach both the node text and its FavoriteCategory.
			Assert.Equal(name, node.Text);
			Assert.Equal(name, node.FavoriteCategory.Name);
			return node;
		}

		static GridItem GridItemOf(PropertyGrid grid, string label)
		{
			GridItem root = grid.SelectedGridItem;
			Assert.NotNull(root);
			while (root.Parent != null) root = root.Parent;
			GridItem found = Find(root, label);
			Assert.True(found != null, "no " + label + " in the property grid");
			return found;
		}

		static GridItem Find(GridItem item, string label)
		{
			// The search is depth-first and returns the first item whose label matches, or null
			// when none does.
			if (item.Label == label) return item;
			foreach (GridItem child in item.GridItems)
			{
				GridItem found = Find(child, label);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>Sets the filter fields, presses 应用设置 and returns the listed titles.</summary>
		static string[] Filter(frmMain form, string keyword, int age, int group, bool read, bool unread)
		{
			Harness.Get<TextBox>(form, "txtFilter").Text = keyword;
			Harness.Get<ComboBox>(form, "cobAge").SelectedIndex = age;
			Harness.Get<ComboBox>(form, "cobGroup").SelectedIndex = group;
			Harness.Get<CheckBox>(form, "ckbReadedItem").Checked = read;
			Harness.Get<CheckBox>(form, "ckbUnreadItem").Checked = unread;
			// The button applies the fields, and Titles returns the resulting rows sorted.
			Harness.Get<Button>(form, "btnFilter").PerformClick();
			return Titles(form);
		}

		/// <summary>搜索 on the tool bar, the dialog filled in (scope: a feed's name, or null for all).</summary>
		static string[] Search(frmMain form, string keywords, bool title, bool author, bool description, string scope)
		{
			// The handler is registered before the tool bar click that opens frmSearch. It fills
			// the fields, picks the scope among the children of the dialog's first tree node and
			// presses the dialog's search button.
			Harness.WhenShown("frmSearch", f =>
			{
				Harness.Get<TextBox>(f, "txtKeyWord").Text = keywords;
				Harness.Get<CheckBox>(f, "ckbTitle").Checked = title;
				Harness.Get<CheckBox>(f, "ckbAuthor").Checked = author;
				Harness.Get<CheckBox>(f, "ckbDescription").Checked = description;
				TreeView tv = Harness.Get<TreeView>(f, "tvFeeds");
				if (scope != null)
					tv.SelectedNode = tv.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == scope);
				Harness.Get<Button>(f, "btnSearch").PerformClick();
			});
			Click(form, "btnSearch");
			return Titles(form);
		}

		/// <summary>An RSS 2.0 feed of the given posts, served under a new name; returns its address.</summary>
		static string WriteFeed(params (string title, DateTime date)[] posts)
		{
			// A GUID in the file name keeps each written feed apart from the others in the same
			// folder.
			string name = "list-" + Guid.NewGuid().ToString("N") + ".xml";
			string url = Harness.Url(name);
			var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel>"
				+ "<title>List Test</title><link>http://127.0.0.1:8765/posts/</link><description>d</description>");
			foreach (var post in posts)
				xml.Append("<item><title>" + post.title + "</title><link>http://127.0.0.1:8765/posts/" + Uri.EscapeDataString(post.title)
					+ ".html</link><description>" + post.title + ".</description><author>Ann</author><pubDate>"
					+ post.date.ToUniversalTime().ToString("r") + "</pubDate></item>");
			// The file goes into Harness.FeedsDir, and the address from Harness.Url points at it.
			File.WriteAllText(Path.Combine(Harness.FeedsDir, name), xml.Append("</channel></rss>").ToString());
			return url;
		}
	}
}
