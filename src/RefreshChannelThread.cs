/*
 * Refreshes one channel on a background thread and enforces a time limit on it. Invoke starts the
 * worker and registers a one-shot thread-pool wait; the worker sets the wait's event when done,
 * and if the limit passes first, TimeoutCallback aborts the worker and writes an error row. The
 * worker parses the feed into a fresh Channel, merges it into the kept one by link, saves, and
 * raises Refreshed only when new items arrived, then Ended. The channel's IsRefreshing flag
 * decides which side reports the end.
 */
using System;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace BlogReader
{
    public class RefreshChannelThread
    {
        #region event and delegate

        public event EventHandler Refreshed;
        public event EventHandler Ended;
        #endregion


        private Channel _Channel = null;
        private Thread _thread = null;
        AutoResetEvent autoResetEvent = null;
        RegisteredWaitHandle registeredWaitHandle = null;


        public RefreshChannelThread(Channel channel)
        {
            _Channel = channel;
        }

        public Channel Channel
        {
            get { return _Channel; }
        }

        public Thread Thread
        {
            get { return _thread; }
        }

        /// <summary>
        /// Each call starts a new worker and replaces any earlier timeout wait of this object.
        /// </summary>
        public void Invoke()
        {
            _thread = new Thread(new ThreadStart(Refresh));
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.BelowNormal;
            _thread.Name = _Channel.Title;
            _thread.Start();

            if (registeredWaitHandle != null)
                registeredWaitHandle.Unregister(autoResetEvent);

            // 如果线程JOIN的时间超过了TIMEOUT时间, 则调用TimeoutCallback回调方法.
            autoResetEvent = new AutoResetEvent(false);
            // Fires once, after AppSetting.ThreadTimeOut or when the worker sets the event,
            // whichever comes first; the worker thread is passed as state.
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(autoResetEvent,
                                 new WaitOrTimerCallback(TimeoutCallback),
                                 _thread,
                                 AppSetting.ThreadTimeOut,
                                 true);
        }


        /// <summary>
        /// 处理超时的回调方法
        /// </summary>
        /// <param name="state"></param>
        /// <param name="timedOut"></param>
        private void TimeoutCallback(Object state, bool timedOut)
        {
            // Nothing happens when the worker signalled in time.
            if (timedOut)
            {
                try
                {
                    // Abort ends the worker by raising ThreadAbortException in it; any exception
                    // from the call itself is ignored.
                    _thread.Abort();//强制终止线程
                }
                catch
                {
                }
                finally
                {
                    // IsRefreshing still true means the worker did not reach its end, so the error
                    // row and Ended come from here instead.
                    lock (_Channel)
                    {
                        if (_Channel.IsRefreshing)
                        {
                            AddItemForRefreshError("操作已超时。");
                            Ended(this, new ChannelEventArgs(_Channel, 0));

                            _Channel.IsRefreshing = false;
                        }
                    }
                    autoResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// 获取远程信息
        /// </summary>
        private void Refresh()
        {
            // Parsing goes into a separate Channel, so the kept channel is only changed by the
            // merge below.
            Channel channel = new Channel();
            channel.Feed = _Channel.Feed;
            string errorMessage = "";
            channel.InvokeParse(_Channel.Feed.Url, ref errorMessage);
            // No items while IsModified is set counts as a failure: the kept channel gets an error
            // row and keeps its items. Without IsModified, an empty result falls through to a
            // merge that adds nothing.
            if (channel.Items.Count <= 0 && channel.IsModified)
            {
                AddItemForRefreshError(errorMessage);
                _Channel.Clean();
            }
            else
            {
                // Drops a trailing error row from an earlier failed refresh before merging.
                if (_Channel.Items.Count > 0 && _Channel.Items[_Channel.Items.Count - 1].Link.Equals("Error"))
                    _Channel.Items.RemoveAt(_Channel.Items.Count - 1);

                int newItemsCount = UpdateChannel(_Channel, channel);
                _Channel.Clean();

                if (newItemsCount > 0)
                {
                    // Last-modified time, the change flag and the item count are updated only when
                    // new items arrived.
                    _Channel.Feed.LastModified = DateTime.Now;
                    Refreshed(this, new ChannelEventArgs(_Channel, newItemsCount));
					
					_Channel.IsChanged = true;
                    _Channel.CalcItemCount();
                }
            }
            _Channel.Save();
            // Cleared before Ended, so that a timeout during Ended neither adds an error row nor
            // raises Ended again.
            _Channel.IsRefreshing = false;
            // Ended carries the number of parsed items, not new ones: 20 parsed with 3 new gives
            // Refreshed 3 and Ended 20.
            Ended(this, new ChannelEventArgs(_Channel, channel.Items.Count));

            channel = null;
            autoResetEvent.Set();
            return;
        } 


        /// <summary>
        /// Reuses the trailing error row if there is one, so repeated failures leave a single error
        /// row holding the latest message and time.
        /// </summary>
        private void AddItemForRefreshError(string ErrorMessage)
        {
            if (_Channel.Items.Count == 0 || 
                (_Channel.Items.Count > 0 && _Channel.Items[_Channel.Items.Count - 1].Link != "Error"))
                _Channel.Items.Add(new Item(_Channel));

            Item item = _Channel.Items[_Channel.Items.Count - 1];
            item.Title = "读Url错误： " + ErrorMessage;
            item.Link = "Error";
            item.Description = "读Url错误:  " + ErrorMessage + " <br>请稍后再试。";
            item.PubDate = DateTime.Now;
        }


        /// <summary>
        /// Matches items by link. Parsed items more than MaxAge whole days old are skipped: with
        /// MaxAge 30, a 31-day-old item is dropped. A match takes the new title and, if the
        /// description hash differs, the new description; its comment count only ever grows.
        /// Unmatched items are appended and moved to the kept channel; the return value counts
        /// them.
        /// </summary>
        private int UpdateChannel(Channel sourceChannel, Channel parseChannel)
        {
            int newItemsCount = 0;
            bool isExists = false;
            for (int i = 0; i < parseChannel.Items.Count; i++)
            {
                isExists = false;
                if ((DateTime.Now - parseChannel.Items[i].PubDate).Days > sourceChannel.Feed.MaxAge)
                {
                    continue;
                }
                foreach (Item item in sourceChannel.Items)
                {
                    if (parseChannel.Items[i].Link == item.Link)
                    {
                        if (parseChannel.Items[i].Title != item.Title)
                            item.Title = parseChannel.Items[i].Title;
                        if (parseChannel.Items[i].DesHashCode != item.DesHashCode)
                            item.Description = parseChannel.Items[i].Description;
                        if (parseChannel.Items[i].NumComments > item.NumComments)
                            item.NumComments = parseChannel.Items[i].NumComments;
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    sourceChannel.Items.Add(parseChannel.Items[i]);
                    sourceChannel.Items[sourceChannel.Items.Count - 1].Channel = sourceChannel;
                    newItemsCount++;
                }
            }
            return newItemsCount;
        }
    }
}
