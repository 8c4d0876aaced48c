/*
 * Loads a subscription file into a FeedCategory and shows it as a tree of checkboxes, all checked.
 * On import it drops unchecked, already subscribed and duplicate feeds, then attaches the category
 * under the target node. Any load failure leaves _ImportCategory null; this disables the tree and
 * shows one warning. After DialogResult.OK, the caller reads the new channels from Channels.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BlogReader
{
	/// <summary>
	/// 导入订阅列表（Opml或SharpReader），选择要导入的Blog
	/// </summary>
	public class frmImport : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFileName;
		private System.Windows.Forms.TreeView tvFeeds;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		private FeedCategory _RootFeedCategory;
		private FeedTreeNode _TargetNode;
		private FeedCategory _ImportCategory = null;
		private ChannelCollection _Channels = new ChannelCollection();
		/// <summary>
		/// Makes sure the load warning appears only once, even if both Load and OK would show it.
		/// </summary>
		private bool _IsWarned = false;

		public frmImport(string fileName, FeedCategory rootFeedCategory, FeedTreeNode targetNode, string type)
		{
			InitializeComponent();
			_RootFeedCategory = rootFeedCategory;
			_TargetNode = targetNode;
			this.lblFileName.Text = "文件：" + fileName;

			try
			{
				// Any type other than "SharpReader" is read as OPML.
				if (type == "SharpReader")
					_ImportCategory = Opml.LoadSharpReader(fileName);
				else
					_ImportCategory = Opml.LoadOpml(fileName);
			}
			catch (Exception)
			{
				// Any exception counts as a failed load.
				_ImportCategory = null;
			}

			if (_ImportCategory != null)
			{
				FeedTreeNode root = new FeedTreeNode(_ImportCategory, true);
				// Everything starts checked, so importing at once takes the whole file.
				SetChecked(root, true);
				tvFeeds.Nodes.Add(root);
				root.ExpandAll();
			}
			else
				this.tvFeeds.Enabled = false;
		}

		/// <summary>
		/// 导入后的Channel，由主窗口加入刷新线程
		/// </summary>
		public ChannelCollection Channels
		{
			get { return _Channels; }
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
			this.lblFileName = new System.Windows.Forms.Label();
			this.tvFeeds = new System.Windows.Forms.TreeView();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFileName
			// 
			this.lblFileName.Location = new System.Drawing.Point(8, 8);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(336, 18);
			this.lblFileName.TabIndex = 0;
			this.lblFileName.Text = "文件：";
			// 
			// tvFeeds
			// 
			this.tvFeeds.CheckBoxes = true;
			this.tvFeeds.Location = new System.Drawing.Point(8, 30);
			this.tvFeeds.Name = "tvFeeds";
			this.tvFeeds.Size = new System.Drawing.Size(336, 280);
			this.tvFeeds.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(188, 318);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "导入";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(269, 318);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "取消";
			// 
			// frmImport
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 349);
			this.Controls.Add(this.lblFileName);
			this.Controls.Add(this.tvFeeds);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmImport";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "导入Blog";
			this.Load += new System.EventHandler(this.frmImport_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void frmImport_Load(object sender, System.EventArgs e)
		{
			if (_ImportCategory == null) WarnLoadFailed();
		}

		private void WarnLoadFailed()
		{
			if (_IsWarned) return;
			_IsWarned = true;
			MessageBox.Show(this, "无法读取该文件，没有可导入的Blog。", "导入", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private static void SetChecked(TreeNode node, bool isChecked)
		{
			node.Checked = isChecked;
			foreach (TreeNode child in node.Nodes)
				SetChecked(child, isChecked);
		}

		/// <summary>
		/// 去掉未勾选的目录和Blog，以及已经订阅的Blog（只移出，不删除缓存文件）
		/// </summary>
		private void RemoveUnselected(FeedTreeNode node)
		{
			foreach (TreeNode child in node.Nodes)
			{
				FeedTreeNode ftn = child as FeedTreeNode;
				if (ftn == null) continue;
				// A feed is moved out if it is unchecked, if its URL is already subscribed under
				// _RootFeedCategory, or if it repeats a URL that appears earlier in the file.
				if (ftn.Feed != null)
				{
					Feed feed = ftn.Feed;
					// 同一文件中重复的地址只保留第一个
					if (!ftn.Checked || _RootFeedCategory.IsExistUrl(feed.Url) != null
						|| _ImportCategory.IsExistUrl(feed.Url) != feed)
						feed.MoveOut();
				}
				else if (ftn.FeedCategory != null)
				{
					// An unchecked category is dropped whole, even if some of its children are
					// checked; a checked category is pruned recursively.
					if (!ftn.Checked)
						ftn.FeedCategory.MoveOut();
					else
						RemoveUnselected(ftn);
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			FeedTreeNode root = tvFeeds.Nodes.Count > 0 ? tvFeeds.Nodes[0] as FeedTreeNode : null;
			// A load failure, an empty tree, or a target without a category all cancel the import.
			if (_ImportCategory == null || root == null || _TargetNode == null || _TargetNode.FeedCategory == null)
			{
				if (_ImportCategory == null) WarnLoadFailed();
				this.DialogResult = DialogResult.Cancel;
				return;
			}
			if (!root.Checked)
			{
				// 根目录未勾选：什么也不导入
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			// Pruning happens before attaching, so only the remaining feeds join the subscription
			// tree.
			RemoveUnselected(root);

			FeedCategory parent = _TargetNode.FeedCategory;
			// Both the parent link and the parent's child list are set, so the category is
			// reachable from either side.
			_ImportCategory.ParentCategory = parent;
			parent.FeedCategorys.Add(_ImportCategory);

			// 先加入树，再加载Channel：数量变化会刷新节点文字，需要节点已在TreeView中
			FeedTreeNode node = new FeedTreeNode(_ImportCategory);
			_TargetNode.Nodes.Add(node);
			// If the dialog is cancelled, Channels stays the empty collection created with the
			// field.
			_Channels = node.LoadChannel();

			this.DialogResult = DialogResult.OK;
		}
	}
}
