/*
 * Starts the main form three times in one fresh working directory, checking that each exit writes
 * the data files and each start rebuilds the tree and its counts from them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BlogReader.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartRestoresSubscriptionsFavoritesAndCachedItems()
		{
			Harness.Ui(() =>
			{
				Harness.NewWorkDir();
				frmMain form = Harness.StartMain();
				var tree = Harness.Get<TreeView>(form, "treeView");
				Assert.Equal("订阅的全部Blogs", tree.Nodes[0].Text);
				Assert.Equal("收藏的全部Blogs", tree.Nodes[1].Text);
				// The feed subscribed next is later read back as the first child of this selected
				// root.
				tree.SelectedNode = tree.Nodes[0];
				Harness.Subscribe(form, Harness.Url("rss20.xml"));
				Harness.Exit(form);
				// All three files must exist after the first exit, before any restart reads them.
				Assert.True(File.Exists("subscriptions.dat") && File.Exists("Favorite.dat") && File.Exists("setting.xml"));

				form = Harness.StartMain();
				tree = Harness.Get<TreeView>(form, "treeView");
				// After the restart, the feed node shows its title with 3/3, and the list shows
				// its three cached items.
				Assert.Equal("Sample Weblog(3/3)", tree.Nodes[0].Nodes[0].Text);
				Assert.Equal(3, Harness.Get<ListView>(form, "listView").Items.Count);
				// Counts are not stored: a feed with every item read shows (0/3) after a start, and
				// its folders count it.
				tree.SelectedNode = tree.Nodes[0].Nodes[0];
				// The menu handler is invoked by name with a null sender, so the test never opens
				// the context menu.
				Harness.Call(form, "tvmuiMarkAllReaded_Click", null, EventArgs.Empty);
				Harness.Exit(form);

				form = Harness.StartMain();
				tree = Harness.Get<TreeView>(form, "treeView");
				Assert.Equal(new[] { "订阅的全部Blogs(0/3)", "Sample Weblog(0/3)" }, new[] { tree.Nodes[0].Text, tree.Nodes[0].Nodes[0].Text });
				Harness.Exit(form);
			});
		}
	}
}
