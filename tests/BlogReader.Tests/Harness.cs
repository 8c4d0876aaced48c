using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BlogReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlogReader.Tests
{
	/// <summary>
	/// Runs the program as it runs for a user: frmMain in a fresh working folder, on one UI thread,
	/// its handlers reached by name, fetching from stubs/blogserver.py on a free port.
	/// </summary>
	static class Harness
	{
		public static readonly string Root = FindRoot();
		static Thread _uiThread;
		static readonly System.Collections.Concurrent.BlockingCollection<Action> _queue =
			new System.Collections.Concurrent.BlockingCollection<Action>();
		static Process _server;
		static int _port;

		static string FindRoot()
		{
			foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory })
				for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
					if (File.Exists(Path.Combine(dir, "stubs", "blogserver.py")))
						return dir;
			throw new DirectoryNotFoundException("stubs/blogserver.py");
		}

		/// <summary>A new empty working folder, made current.</summary>
		public static string NewWorkDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "brtest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Starts the stand-in blog server once, on a copy of stubs/feeds, and points the reader's
		/// proxy setting at it. Returns the address of a served path.
		/// </summary>
		public static string Url(string path)
		{
			lock (_queue)
			{
				if (_server == null)
				{
					string feeds = Path.Combine(Path.GetTempPath(), "brfeeds-" + Guid.NewGuid().ToString("N"));
					CopyDir(Path.Combine(Root, "stubs", "feeds"), feeds);
					// The server stops when this process ends and closes its standard input.
					string command = "python3 -u '" + Path.Combine(Root, "stubs", "blogserver.py") + "' --port 0 --root '" + feeds + "' 2>/dev/null & read line; kill $!";
					var psi = new ProcessStartInfo("sh", "-c \"" + command + "\"");
					psi.UseShellExecute = false;
					psi.RedirectStandardInput = true;
					psi.RedirectStandardOutput = true;
					_server = Process.Start(psi);
					string line = _server.StandardOutput.ReadLine();
					_port = int.Parse(line.Substring(line.LastIndexOf(':') + 1).Trim());
					FeedsDir = feeds;
				}
			}
			AppSetting.Proxy.Address = "127.0.0.1";
			AppSetting.Proxy.Port = _port;
			return "http://127.0.0.1:" + _port + "/" + path.TrimStart('/');
		}

		/// <summary>The folder the server serves (a copy of stubs/feeds).</summary>
		public static string FeedsDir;

		static void CopyDir(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
				CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
		}

		/// <summary>Runs the action on the one UI thread and waits; its exception is rethrown.</summary>
		public static void Ui(Action action)
		{
			lock (_queue)
			{
				if (_uiThread == null)
				{
					_uiThread = new Thread(() => { foreach (Action a in _queue.GetConsumingEnumerable()) a(); });
					_uiThread.SetApartmentState(ApartmentState.STA);
					_uiThread.IsBackground = true;
					_uiThread.Start();
				}
			}
			Exception error = null;
			var done = new ManualResetEvent(false);
			_queue.Add(() =>
			{
				try { action(); }
				catch (Exception e) { error = e; }
				finally { done.Set(); }
			});
			done.WaitOne();
			if (error != null)
				throw new Exception("on the UI thread: " + error.Message, error);
		}

		/// <summary>Pumps messages until the condition holds or the time is up.</summary>
		public static bool Pump(Func<bool> until, int milliseconds = 15000)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				if (until()) return true;
				Thread.Sleep(10);
			}
			return until();
		}

		/// <summary>Pumps messages for a while.</summary>
		public static void Wait(int milliseconds)
		{
			Pump(() => false, milliseconds);
		}

		/// <summary>frmMain as Main starts it, shown and loaded, in the current working folder.</summary>
		public static frmMain StartMain()
		{
			var form = new frmMain();
			form.Show();
			Pump(() => form.Created && Get<TreeView>(form, "treeView").Nodes.Count == 2);
			return form;
		}

		/// <summary>
		/// Types the address in 地址 and presses Go; waits until the list shows the fetched channel.
		/// </summary>
		public static void Go(frmMain form, string url)
		{
			var listView = Get<ListView>(form, "listView");
			Get<TD.SandBar.ComboBoxItem>(form, "cobUrl").ControlText = url;
			Get<GetChannelThread>(form, "_getChannelThread").Got += (s, e) => { };
			Get<TD.SandBar.ButtonItem>(form, "btnGo").PerformClick();
			Assert.True(Pump(() => listView.Items.Count > 0), "Go listed nothing for " + url);
			Wait(300);
		}

		/// <summary>Go on the address, then 订阅: the feed joins the selected folder.</summary>
		public static void Subscribe(frmMain form, string url)
		{
			Go(form, url);
			var btnSubscribe = Get<TD.SandBar.ButtonItem>(form, "btnSubscribe");
			Assert.True(Pump(() => btnSubscribe.Enabled), "订阅 stays disabled for " + url);
			btnSubscribe.PerformClick();
			Wait(200);
		}

		/// <summary>
		/// Drags data over the centre of the target node of frmMain's tree and drops it there, as the
		/// tree's drag events do; returns the effect DragOver chose.
		/// </summary>
		public static DragDropEffects Drop(frmMain form, object data, TreeNode target)
		{
			TreeView tree = Get<TreeView>(form, "treeView");
			System.Drawing.Rectangle r = target.Bounds;
			System.Drawing.Point p = tree.PointToScreen(new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2));
			var e = new DragEventArgs(new DataObject(data), 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.None);
			Call(form, "treeView_DragOver", tree, e);
			Call(form, "treeView_DragDrop", tree, e);
			return e.Effect;
		}

		/// <summary>Types a label in the edit box the tree opened and ends the edit, as Enter does.</summary>
		public static void TypeLabel(TreeView tree, TreeNode node, string label)
		{
			tree.Controls.OfType<TextBox>().Single(b => b.Visible).Text = label;
			node.EndEdit(false);
		}

		/// <summary>文件 › 退出: closes the program, which saves everything.</summary>
		public static void Exit(frmMain form)
		{
			Call(form, "muiExit_Activate", null, EventArgs.Empty);
			Pump(() => form.IsDisposed, 5000);
		}

		public static T Get<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return (T)f.GetValue(o);
				PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (p != null) return (T)p.GetValue(o, null);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		public static object Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
					if (m.Name == method && m.GetParameters().Length == args.Length)
					{
						try { return m.Invoke(m.IsStatic ? null : o, args); }
						catch (TargetInvocationException e) { throw e.InnerException; }
					}
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		/// <summary>
		/// Runs act on the first open form of the given type name once it shows (a modal dialog or a
		/// message box), from a timer that the modal loop keeps running.
		/// </summary>
		public static void WhenShown(string typeName, Action<Form> act)
		{
			var timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == typeName && f.Visible)
					{
						timer.Stop();
						timer.Dispose();
						act(f);
						return;
					}
			};
			timer.Start();
		}
	}
}
