/*
 * Shows a modal dialog that takes a keyword, which of title, author and description to match, and
 * a scope picked in a feed tree, then gathers the matching items from the channels in that scope
 * into Items. The constructor fills the tree from a root category and keeps the channel
 * collection. btnSearch_Click checks the input and splits the text into keywords with
 * KeyWordSearch.GenerateKeyWords. It then maps the chosen node to channels and asks each channel
 * for its matches. Callers should read Items only after DialogResult is OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BlogReader
{
	/// <summary>
	/// 本地搜索：在选定的Blog或目录中按关键词搜索项目
	/// </summary>
	public class frmSearch : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblKeyWord;
		private System.Windows.Forms.TextBox txtKeyWord;
		private System.Windows.Forms.CheckBox ckbTitle;
		private System.Windows.Forms.CheckBox ckbAuthor;
		private System.Windows.Forms.CheckBox ckbDescription;
		private System.Windows.Forms.Label lblFeeds;
		private System.Windows.Forms.TreeView tvFeeds;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		private ChannelCollection _Channels;
		/// <summary>
		/// Filled only by btnSearch_Click, which clears it first, so a cancelled dialog leaves it
		/// empty or holding the last search.
		/// </summary>
		private ItemCollection _Items = new ItemCollection();

		public frmSearch(FeedCategory rootFeedCategory, ChannelCollection channels)
		{
			InitializeComponent();
			_Channels = channels;
			// With no root category the tree stays empty, and a search then finds no channels and
			// closes with OK and an empty Items.
			if (rootFeedCategory != null)
			{
				FeedTreeNode root = new FeedTreeNode(rootFeedCategory, true);
				tvFeeds.Nodes.Add(root);
				root.Expand();
				tvFeeds.SelectedNode = root;
			}
		}

		/// <summary>
		/// 搜索结果
		/// </summary>
		public ItemCollection Items
		{
			get { return _Items; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblKeyWord = new System.Windows.Forms.Label();
			this.txtKeyWord = new System.Windows.Forms.TextBox();
			this.ckbTitle = new System.Windows.Forms.CheckBox();
			this.ckbAuthor = new System.Windows.Forms.CheckBox();
			this.ckbDescription = new System.Windows.Forms.CheckBox();
			this.lblFeeds = new System.Windows.Forms.Label();
			this.tvFeeds = new System.Windows.Forms.TreeView();
			this.btnSearch = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblKeyWord
			// 
			this.lblKeyWord.Location = new System.Drawing.Point(8, 12);
			this.lblKeyWord.Name = "lblKeyWord";
			this.lblKeyWord.Size = new System.Drawing.Size(56, 18);
			this.lblKeyWord.TabIndex = 0;
			this.lblKeyWord.Text = "关键词：";
			// 
			// txtKeyWord
			// 
			this.txtKeyWord.Location = new System.Drawing.Point(64, 9);
			this.txtKeyWord.Name = "txtKeyWord";
			this.txtKeyWord.Size = new System.Drawing.Size(240, 21);
			this.txtKeyWord.TabIndex = 1;
			this.txtKeyWord.Text = "";
			// 
			// ckbTitle
			// 
			this.ckbTitle.Checked = true;
			this.ckbTitle.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbTitle.Location = new System.Drawing.Point(64, 36);
			this.ckbTitle.Name = "ckbTitle";
			this.ckbTitle.Size = new System.Drawing.Size(60, 20);
			this.ckbTitle.TabIndex = 2;
			this.ckbTitle.Text = "标题";
			// 
			// ckbAuthor
			// 
			this.ckbAuthor.Checked = true;
			this.ckbAuthor.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbAuthor.Location = new System.Drawing.Point(130, 36);
			this.ckbAuthor.Name = "ckbAuthor";
			this.ckbAuthor.Size = new System.Drawing.Size(60, 20);
			this.ckbAuthor.TabIndex = 3;
			this.ckbAuthor.Text = "作者";
			// 
			// ckbDescription
			// 
			this.ckbDescription.Checked = true;
			this.ckbDescription.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbDescription.Location = new System.Drawing.Point(196, 36);
			this.ckbDescription.Name = "ckbDescription";
			this.ckbDescription.Size = new System.Drawing.Size(60, 20);
			this.ckbDescription.TabIndex = 4;
			this.ckbDescription.Text = "描述";
			// 
			// lblFeeds
			// 
			this.lblFeeds.Location = new System.Drawing.Point(8, 64);
			this.lblFeeds.Name = "lblFeeds";
			this.lblFeeds.Size = new System.Drawing.Size(120, 18);
			this.lblFeeds.TabIndex = 5;
			this.lblFeeds.Text = "搜索范围：";
			// 
			// tvFeeds
			// 
			this.tvFeeds.HideSelection = false;
			this.tvFeeds.Location = new System.Drawing.Point(8, 84);
			this.tvFeeds.Name = "tvFeeds";
			this.tvFeeds.Size = new System.Drawing.Size(296, 220);
			this.tvFeeds.TabIndex = 6;
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(148, 312);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(75, 23);
			this.btnSearch.TabIndex = 7;
			this.btnSearch.Text = "搜索";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(229, 312);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "取消";
			// 
			// frmSearch
			// 
			this.AcceptButton = this.btnSearch;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 343);
			this.Controls.Add(this.lblKeyWord);
			this.Controls.Add(this.txtKeyWord);
			this.Controls.Add(this.ckbTitle);
			this.Controls.Add(this.ckbAuthor);
			this.Controls.Add(this.ckbDescription);
			this.Controls.Add(this.lblFeeds);
			this.Controls.Add(this.tvFeeds);
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSearch";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "搜索";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			// Whitespace-only input is rejected here and the dialog stays open, so
			// GenerateKeyWords is never given blank text.
			if (txtKeyWord.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "请输入关键词。", "搜索", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (!ckbTitle.Checked && !ckbAuthor.Checked && !ckbDescription.Checked)
			{
				MessageBox.Show(this, "请至少选择标题、作者、描述中的一项。", "搜索", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			string[] keyWords = KeyWordSearch.GenerateKeyWords(txtKeyWord.Text);

			FeedTreeNode node = tvFeeds.SelectedNode as FeedTreeNode;
			// With no selection, the search falls back to the first root node, which the
			// constructor also selects.
			if (node == null && tvFeeds.Nodes.Count > 0) node = tvFeeds.Nodes[0] as FeedTreeNode;

			ChannelCollection selectedChannels = new ChannelCollection();
			if (node != null && _Channels != null)
			{
				// A feed node gives at most one channel, and a category node gives whatever its
				// FindInChannels returns for the category. A node with neither leaves the set
				// empty.
				if (node.Feed != null)
				{
					Channel c = node.Feed.FindInChannels(_Channels);
					if (c != null) selectedChannels.Add(c);
				}
				else if (node.FeedCategory != null)
					selectedChannels = node.FeedCategory.FindInChannels(_Channels);
			}

			_Items.Clear();
			foreach (Channel channel in selectedChannels)
				foreach (Item item in channel.SearchItems(keyWords, ckbTitle.Checked, ckbAuthor.Checked, ckbDescription.Checked))
					_Items.Add(item);

			// Setting DialogResult closes the modal dialog, even when nothing matched.
			this.DialogResult = DialogResult.OK;
		}
	}
}
