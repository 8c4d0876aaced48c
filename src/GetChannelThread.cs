/*
 * Fetches one channel on a background thread and reports through Got, with either the parsed items
 * or an error item. Each Invoke aborts a running fetch and starts a new thread with a fresh
 * Channel. It then registers a one-shot thread-pool wait: Parse signals the event when done, and
 * if AppSetting.ThreadTimeOut passes first, the callback aborts the thread and raises Got itself.
 */
using System;
using System.Threading;

namespace BlogReader
{
	/// <summary>
	/// 在后台线程中读取频道，并带超时处理。
	/// </summary>
	public class GetChannelThread
	{
		private Channel _Channel=null;
		private string _Url="";

		public event EventHandler Got;

		private Thread _thread=null;
		/// <summary>
		/// Set when a thread starts and cleared by Parse or by the timeout; it decides whether
		/// Invoke aborts and whether the timeout reports.
		/// </summary>
		private bool _IsRunning=false;
		private AutoResetEvent autoResetEvent = null;
		private RegisteredWaitHandle registeredWaitHandle = null;
		public GetChannelThread()
		{
		}
		public Thread Thread
		{
			get{return _thread;}
		}

		public void Invoke(string Url)
		{
			this._Url=Url;
			if(_IsRunning)
			{
				try
				{
					_thread.Abort();
				}
				catch
				{
				}
				finally
				{
					StartThread();
				}
			}
			else
				StartThread();
		}

		private void StartThread()
		{
			this._Channel=new Channel();
			this._thread=new Thread(new ThreadStart(this.Parse));
			this._thread.IsBackground=true;
			this._thread.Priority=ThreadPriority.BelowNormal;
			this._thread.Name=this._Channel.Title;
			this._thread.Start();
			this._IsRunning=true;
			//注册超时处理
			if (registeredWaitHandle != null)
				registeredWaitHandle.Unregister(autoResetEvent);
			autoResetEvent = new AutoResetEvent(false);
			registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(autoResetEvent, new WaitOrTimerCallback(TimeoutCallback), this._thread, AppSetting.ThreadTimeOut, true);
		}
	
		private void TimeoutCallback(object state, bool timedOut)
		{
			if (timedOut)
			{
				this._thread.Abort();
				// Parse clears _IsRunning before Got, so only a fetch still running gets the timeout item.
				if(_IsRunning)
				{
					lock(this._Channel)
					{
						AddItemForGetChannel("操作已超时。");
						_IsRunning=false;
					}
					Got(this, new ChannelEventArgs(this._Channel, this._Channel.Items.Count));
				}
				autoResetEvent.Set();
			}
		}

		private void Parse()
		{
			string ErrorMessage="";
			//解析ChannelUrl,获取Channel,不成功返回False
			if(!this._Channel.InvokeParse(this._Url,ref ErrorMessage))
			{
				AddItemForGetChannel(ErrorMessage);
			}
			_IsRunning=false;
			//无论成功与否，总是调用事件
			Got(this,new ChannelEventArgs(this._Channel,this._Channel.Items.Count));
			autoResetEvent.Set();
		}

		private void AddItemForGetChannel(string ErrorMessage)
		{
			// Error items carry the message in title and description, with Link set to Error.
			Item c=new Item(this._Channel);
			c.Title="读Url错误： "+ErrorMessage;
			c.Link="Error";
			c.Description="读Url错误:  "+ErrorMessage+" <br>请验证该Feed。";
			this._Channel.Items.Add(c);
		}
	}
}
