/*
 * Posts a reply for an Item through Item.PostCommentViaCommentAPI. The comment address is
 * prefilled from CommentRss, and the title from "Re: " plus the item title. The call runs on the
 * UI thread, so the button is disabled and a wait cursor shown until it returns. The result or the
 * exception message goes to the status label, and the form stays open.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BlogReader
{
	/// <summary>
	/// 通过CommentAPI回复评论
	/// </summary>
	public class frmPostComment : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblUrl;
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Label lblAuthor;
		private System.Windows.Forms.TextBox txtAuthor;
		private System.Windows.Forms.Label lblCommentTitle;
		private System.Windows.Forms.TextBox txtTitle;
		private System.Windows.Forms.Label lblComment;
		private System.Windows.Forms.TextBox txtComment;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.Container components = null;

		private Item _Item = null;

		public frmPostComment(Item item)
		{
			InitializeComponent();
			this.Item = item;
		}

		/// <summary>
		/// 要回复的项目；更换项目时刷新显示的标题和地址
		/// </summary>
		public Item Item
		{
			get { return _Item; }
			set
			{
				_Item = value;
				// A null item gives an empty title and address.
				string title = value == null ? "" : value.Title;
				this.lblTitle.Text = title;
				this.Text = "回复评论 - " + title;
				this.txtTitle.Text = "Re: " + title;
				this.txtUrl.Text = value == null || value.CommentRss == null ? "" : value.CommentRss;
				// Clears the last send result when the item changes.
				this.lblStatus.Text = "";
			}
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
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblUrl = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.lblAuthor = new System.Windows.Forms.Label();
			this.txtAuthor = new System.Windows.Forms.TextBox();
			this.lblCommentTitle = new System.Windows.Forms.Label();
			this.txtTitle = new System.Windows.Forms.TextBox();
			this.lblComment = new System.Windows.Forms.Label();
			this.txtComment = new System.Windows.Forms.TextBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnSend = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(8, 8);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(376, 18);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "";
			// 
			// lblUrl
			// 
			this.lblUrl.Location = new System.Drawing.Point(8, 36);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(64, 18);
			this.lblUrl.TabIndex = 1;
			this.lblUrl.Text = "评论地址：";
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(76, 33);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(308, 21);
			this.txtUrl.TabIndex = 2;
			this.txtUrl.Text = "";
			// 
			// lblAuthor
			// 
			this.lblAuthor.Location = new System.Drawing.Point(8, 63);
			this.lblAuthor.Name = "lblAuthor";
			this.lblAuthor.Size = new System.Drawing.Size(64, 18);
			this.lblAuthor.TabIndex = 3;
			this.lblAuthor.Text = "作者：";
			// 
			// txtAuthor
			// 
			this.txtAuthor.Location = new System.Drawing.Point(76, 60);
			this.txtAuthor.Name = "txtAuthor";
			this.txtAuthor.Size = new System.Drawing.Size(308, 21);
			this.txtAuthor.TabIndex = 4;
			this.txtAuthor.Text = "";
			// 
			// lblCommentTitle
			// 
			this.lblCommentTitle.Location = new System.Drawing.Point(8, 90);
			this.lblCommentTitle.Name = "lblCommentTitle";
			this.lblCommentTitle.Size = new System.Drawing.Size(64, 18);
			this.lblCommentTitle.TabIndex = 5;
			this.lblCommentTitle.Text = "标题：";
			// 
			// txtTitle
			// 
			this.txtTitle.Location = new System.Drawing.Point(76, 87);
			this.txtTitle.Name = "txtTitle";
			this.txtTitle.Size = new System.Drawing.Size(308, 21);
			this.txtTitle.TabIndex = 6;
			this.txtTitle.Text = "";
			// 
			// lblComment
			// 
			this.lblComment.Location = new System.Drawing.Point(8, 117);
			this.lblComment.Name = "lblComment";
			this.lblComment.Size = new System.Drawing.Size(64, 18);
			this.lblComment.TabIndex = 7;
			this.lblComment.Text = "评论：";
			// 
			// txtComment
			// 
			this.txtComment.AcceptsReturn = true;
			this.txtComment.Location = new System.Drawing.Point(76, 114);
			this.txtComment.Multiline = true;
			this.txtComment.Name = "txtComment";
			this.txtComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtComment.Size = new System.Drawing.Size(308, 150);
			this.txtComment.TabIndex = 8;
			this.txtComment.Text = "";
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(8, 276);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(214, 36);
			this.lblStatus.TabIndex = 9;
			this.lblStatus.Text = "";
			// 
			// btnSend
			// 
			this.btnSend.Location = new System.Drawing.Point(228, 272);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(75, 23);
			this.btnSend.TabIndex = 10;
			this.btnSend.Text = "发送";
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(309, 272);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 11;
			this.btnClose.Text = "关闭";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// frmPostComment
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(392, 317);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblUrl);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.lblAuthor);
			this.Controls.Add(this.txtAuthor);
			this.Controls.Add(this.lblCommentTitle);
			this.Controls.Add(this.txtTitle);
			this.Controls.Add(this.lblComment);
			this.Controls.Add(this.txtComment);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmPostComment";
			this.Text = "回复评论";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnSend_Click(object sender, System.EventArgs e)
		{
			if (_Item == null) return;
			string url = txtUrl.Text.Trim();
			if (url.Length == 0 || txtComment.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "请填写评论地址和评论内容。", "回复评论", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			lblStatus.Text = "正在发送……";
			// Paints the status at once, since the call below blocks the UI thread.
			lblStatus.Refresh();
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			btnSend.Enabled = false;
			try
			{
				// Sends the item's Link with the untrimmed author, title and comment text.
				System.Net.HttpStatusCode status = _Item.PostCommentViaCommentAPI(url, _Item.Link, txtAuthor.Text, txtTitle.Text, txtComment.Text);
				lblStatus.Text = "发送成功：" + status.ToString();
			}
			catch (Exception ex)
			{
				lblStatus.Text = "发送失败：" + ex.Message;
			}
			finally
			{
				// Runs on success or failure, so the form is always usable again.
				btnSend.Enabled = true;
				this.Cursor = oldCursor;
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
