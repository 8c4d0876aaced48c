/*
 * Copies the AppSetting values into text boxes and a search combo when the dialog is constructed.
 * On OK, each number is validated with ParseNumber before any setting is written back. So a failed
 * check changes nothing and leaves the dialog open with the bad field selected. The proxy address
 * and port are optional together, and leaving both blank clears the proxy.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BlogReader
{
	/// <summary>
	/// 选项设置：线程、通知框、网络搜索和代理服务器
	/// </summary>
	public class frmOption : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMaxThread;
		private System.Windows.Forms.TextBox txtMaxThread;
		private System.Windows.Forms.Label lblThreadTimeOut;
		private System.Windows.Forms.TextBox txtThreadTimeOut;
		private System.Windows.Forms.Label lblMaxNotifier;
		private System.Windows.Forms.TextBox txtMaxNotifier;
		private System.Windows.Forms.Label lblNetSearch;
		private System.Windows.Forms.ComboBox cobNetSearch;
		private System.Windows.Forms.GroupBox grpProxy;
		private System.Windows.Forms.Label lblProxyAddress;
		private System.Windows.Forms.TextBox txtProxyAddress;
		private System.Windows.Forms.Label lblProxyPort;
		private System.Windows.Forms.TextBox txtProxyPort;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmOption()
		{
			InitializeComponent();

			this.cobNetSearch.Items.Add(NetSearch.FeedSter);
			this.cobNetSearch.Items.Add(NetSearch.DayPop);
			this.cobNetSearch.Items.Add(NetSearch.BlogDigger);
			this.cobNetSearch.SelectedItem = AppSetting.NetSearch;
			// If the saved search engine is not one of the three items, the index stays -1 and the
			// first item is used instead.
			if (this.cobNetSearch.SelectedIndex < 0) this.cobNetSearch.SelectedIndex = 0;

			this.txtMaxThread.Text = AppSetting.MaxThread.ToString();
			this.txtThreadTimeOut.Text = AppSetting.ThreadTimeOut.ToString();
			this.txtMaxNotifier.Text = AppSetting.MaxNotifier.ToString();
			this.txtProxyAddress.Text = AppSetting.Proxy.Address == null ? "" : AppSetting.Proxy.Address;
			// The port is shown blank only when no proxy is configured at all.
			this.txtProxyPort.Text = AppSetting.Proxy.Port == 0 && AppSetting.Proxy.Address == null ? "" : AppSetting.Proxy.Port.ToString();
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
			this.lblMaxThread = new System.Windows.Forms.Label();
			this.txtMaxThread = new System.Windows.Forms.TextBox();
			this.lblThreadTimeOut = new System.Windows.Forms.Label();
			this.txtThreadTimeOut = new System.Windows.Forms.TextBox();
			this.lblMaxNotifier = new System.Windows.Forms.Label();
			this.txtMaxNotifier = new System.Windows.Forms.TextBox();
			this.lblNetSearch = new System.Windows.Forms.Label();
			this.cobNetSearch = new System.Windows.Forms.ComboBox();
			this.grpProxy = new System.Windows.Forms.GroupBox();
			this.lblProxyAddress = new System.Windows.Forms.Label();
			this.txtProxyAddress = new System.Windows.Forms.TextBox();
			this.lblProxyPort = new System.Windows.Forms.Label();
			this.txtProxyPort = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpProxy.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblMaxThread
			// 
			this.lblMaxThread.Location = new System.Drawing.Point(8, 12);
			this.lblMaxThread.Name = "lblMaxThread";
			this.lblMaxThread.Size = new System.Drawing.Size(120, 18);
			this.lblMaxThread.TabIndex = 0;
			this.lblMaxThread.Text = "最大线程数：";
			// 
			// txtMaxThread
			// 
			this.txtMaxThread.Location = new System.Drawing.Point(132, 9);
			this.txtMaxThread.Name = "txtMaxThread";
			this.txtMaxThread.Size = new System.Drawing.Size(120, 21);
			this.txtMaxThread.TabIndex = 1;
			this.txtMaxThread.Text = "";
			// 
			// lblThreadTimeOut
			// 
			this.lblThreadTimeOut.Location = new System.Drawing.Point(8, 40);
			this.lblThreadTimeOut.Name = "lblThreadTimeOut";
			this.lblThreadTimeOut.Size = new System.Drawing.Size(120, 18);
			this.lblThreadTimeOut.TabIndex = 2;
			this.lblThreadTimeOut.Text = "线程超时(毫秒)：";
			// 
			// txtThreadTimeOut
			// 
			this.txtThreadTimeOut.Location = new System.Drawing.Point(132, 37);
			this.txtThreadTimeOut.Name = "txtThreadTimeOut";
			this.txtThreadTimeOut.Size = new System.Drawing.Size(120, 21);
			this.txtThreadTimeOut.TabIndex = 3;
			this.txtThreadTimeOut.Text = "";
			// 
			// lblMaxNotifier
			// 
			this.lblMaxNotifier.Location = new System.Drawing.Point(8, 68);
			this.lblMaxNotifier.Name = "lblMaxNotifier";
			this.lblMaxNotifier.Size = new System.Drawing.Size(120, 18);
			this.lblMaxNotifier.TabIndex = 4;
			this.lblMaxNotifier.Text = "消息框数：";
			// 
			// txtMaxNotifier
			// 
			this.txtMaxNotifier.Location = new System.Drawing.Point(132, 65);
			this.txtMaxNotifier.Name = "txtMaxNotifier";
			this.txtMaxNotifier.Size = new System.Drawing.Size(120, 21);
			this.txtMaxNotifier.TabIndex = 5;
			this.txtMaxNotifier.Text = "";
			// 
			// lblNetSearch
			// 
			this.lblNetSearch.Location = new System.Drawing.Point(8, 96);
			this.lblNetSearch.Name = "lblNetSearch";
			this.lblNetSearch.Size = new System.Drawing.Size(120, 18);
			this.lblNetSearch.TabIndex = 6;
			this.lblNetSearch.Text = "网络搜索：";
			// 
			// cobNetSearch
			// 
			this.cobNetSearch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cobNetSearch.Location = new System.Drawing.Point(132, 93);
			this.cobNetSearch.Name = "cobNetSearch";
			this.cobNetSearch.Size = new System.Drawing.Size(120, 20);
			this.cobNetSearch.TabIndex = 7;
			// 
			// grpProxy
			// 
			this.grpProxy.Controls.Add(this.lblProxyAddress);
			this.grpProxy.Controls.Add(this.txtProxyAddress);
			this.grpProxy.Controls.Add(this.lblProxyPort);
			this.grpProxy.Controls.Add(this.txtProxyPort);
			this.grpProxy.Location = new System.Drawing.Point(8, 124);
			this.grpProxy.Name = "grpProxy";
			this.grpProxy.Size = new System.Drawing.Size(260, 76);
			this.grpProxy.TabIndex = 8;
			this.grpProxy.TabStop = false;
			this.grpProxy.Text = "代理服务器";
			// 
			// lblProxyAddress
			// 
			this.lblProxyAddress.Location = new System.Drawing.Point(8, 21);
			this.lblProxyAddress.Name = "lblProxyAddress";
			this.lblProxyAddress.Size = new System.Drawing.Size(60, 18);
			this.lblProxyAddress.TabIndex = 0;
			this.lblProxyAddress.Text = "地址：";
			// 
			// txtProxyAddress
			// 
			this.txtProxyAddress.Location = new System.Drawing.Point(72, 18);
			this.txtProxyAddress.Name = "txtProxyAddress";
			this.txtProxyAddress.Size = new System.Drawing.Size(172, 21);
			this.txtProxyAddress.TabIndex = 1;
			this.txtProxyAddress.Text = "";
			// 
			// lblProxyPort
			// 
			this.lblProxyPort.Location = new System.Drawing.Point(8, 49);
			this.lblProxyPort.Name = "lblProxyPort";
			this.lblProxyPort.Size = new System.Drawing.Size(60, 18);
			this.lblProxyPort.TabIndex = 2;
			this.lblProxyPort.Text = "端口：";
			// 
			// txtProxyPort
			// 
			this.txtProxyPort.Location = new System.Drawing.Point(72, 46);
			this.txtProxyPort.Name = "txtProxyPort";
			this.txtProxyPort.Size = new System.Drawing.Size(60, 21);
			this.txtProxyPort.TabIndex = 3;
			this.txtProxyPort.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(112, 210);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "确定";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(193, 210);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "取消";
			// 
			// frmOption
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(276, 241);
			this.Controls.Add(this.lblMaxThread);
			this.Controls.Add(this.txtMaxThread);
			this.Controls.Add(this.lblThreadTimeOut);
			this.Controls.Add(this.txtThreadTimeOut);
			this.Controls.Add(this.lblMaxNotifier);
			this.Controls.Add(this.txtMaxNotifier);
			this.Controls.Add(this.lblNetSearch);
			this.Controls.Add(this.cobNetSearch);
			this.Controls.Add(this.grpProxy);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmOption";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "选项";
			this.grpProxy.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 读取整数，不合法时提示并选中该输入框
		/// </summary>
		private bool ParseNumber(TextBox textBox, string name, int min, int max, out int value)
		{
			// The text is trimmed before parsing, and both bounds are inclusive; the message gives
			// only a lower bound when max is int.MaxValue.
			if (int.TryParse(textBox.Text.Trim(), out value) && value >= min && value <= max)
				return true;
			MessageBox.Show(this, name + (max == int.MaxValue ? "必须是不小于" + min + "的整数。" : "必须是" + min + "到" + max + "之间的整数。"), "选项", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			textBox.Focus();
			textBox.SelectAll();
			return false;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// port starts at 0 so that blank proxy fields save port 0.
			int maxThread, threadTimeOut, maxNotifier, port = 0;
			if (!ParseNumber(txtMaxThread, "最大线程数", 1, int.MaxValue, out maxThread)) return;
			if (!ParseNumber(txtThreadTimeOut, "线程超时", 1, int.MaxValue, out threadTimeOut)) return;
			if (!ParseNumber(txtMaxNotifier, "消息框数", 1, 100, out maxNotifier)) return;
			string address = txtProxyAddress.Text.Trim();
			// The port is checked only if either proxy field has text. It must be 1 to 65535 when
			// an address is given, and may be 0 without one. For example, a blank address with
			// port 8080 saves Address null and Port 8080.
			if (address.Length > 0 || txtProxyPort.Text.Trim().Length > 0)
				if (!ParseNumber(txtProxyPort, "代理服务器端口", address.Length > 0 ? 1 : 0, 65535, out port)) return;

			AppSetting.MaxThread = maxThread;
			AppSetting.ThreadTimeOut = threadTimeOut;
			AppSetting.MaxNotifier = maxNotifier;
			// With a DropDownList combo, SelectedItem is null only if nothing is selected; the
			// saved search engine is then kept.
			if (cobNetSearch.SelectedItem != null)
				AppSetting.NetSearch = (NetSearch)cobNetSearch.SelectedItem;
			AppSetting.Proxy.Address = address.Length > 0 ? address : null;
			AppSetting.Proxy.Port = port;

			this.DialogResult = DialogResult.OK;
		}
	}
}
