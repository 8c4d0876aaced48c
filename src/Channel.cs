/*
 * Represents one subscribed feed: its header fields, its list of items and a storage table, kept
 * per feed in a binary cache file. Building a Channel from a Feed loads that cache, or falls back
 * to the Feed's own fields. It then relinks items and comments to their owners and pushes the item
 * and unread counts to the Feed. InvokeParse downloads the feed through AsyncRequestWeb, detects
 * RSS 2.0, RSS 1.0 (RDF) or Atom 0.3, and appends the parsed items. Save writes the cache again
 * only when IsChanged is set, and Clean prunes items using the Feed's age and count limits.
 */
namespace BlogReader
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Text.RegularExpressions;
	using System.Runtime.Serialization.Formatters.Binary;
	/// <summary>
	/// Channel封装了Feed信息（标题，链接，描述等），RDF数据解析器和Item(单个Feed item数据)。
	/// </summary>
	[Serializable()]
	public class Channel
	{

		#region 成员
		
		private string _Title = "";
		private string _Description = "";
		private string _Link = "";
		private string _ImageTitle = "";
		private string _ImageUrl= "";
		private string _ImageLink = "";
		/// <summary>
		/// After Load this table always holds at least one entry, because Load sets entry 0 to 1
		/// when the table is empty.
		/// </summary>
		private IntCollection _StoreTable = new IntCollection();
		private int _FirstEmptyPos = 0;
		private ItemCollection _Items = new ItemCollection();
		/// <summary>
		/// If BinaryFormatter restores an instance, NonSerialized fields take default values (0,
		/// null, false), since field initializers do not run.
		/// </summary>
		[NonSerialized]
		private int _RefreshRate = 60;
		[NonSerialized]
		private Feed _Feed = null;
		[ NonSerialized] 
		public bool IsRefreshing = false;
		[ NonSerialized ]         
		public bool IsChanged = false;
		/// <summary>
		/// Guards Save against re-entry while a write is in progress.
		/// </summary>
		private bool _IsOperating = false;
        
		/// <summary>
		/// Opened and closed inside SaveAs.
		/// </summary>
		public Stream desStream = null;
		/// <summary>
		/// Set to false by InvokeParse when the server reports no change.
		/// </summary>
		public bool IsModified = true;
		#endregion

		#region 属性

		public IntCollection StoreTable
		{
			get
			{
				return _StoreTable; 
			}
		}

		public int FirstEmptyPos
		{
			get
			{
				return _FirstEmptyPos;
			}
			set
			{
				_FirstEmptyPos = value;
			}
		}

		public Feed Feed
		{
			get
			{
				return _Feed;
			}
			set
			{
				_Feed = value;
			}
		}

		#endregion

		public Channel(){ }
       
		/// <summary>
		/// Load runs before CalcItemCount, which writes into the Feed, so the feed must not be
		/// null.
		/// </summary>
		public Channel(Feed feed)
		{
			_Feed = feed;
			this.Load(feed);
			CalcItemCount();
		}

		/// <summary>
		/// 计算当前Channel总的Items条数和Unread条数
		/// </summary>
		public void CalcItemCount()
		{
			// An empty list sets both counts on the Feed to zero.
			if (Items.Count==0)
			{
				_Feed.ItemCount=0;
				_Feed.UnreadCount=0;
			}
			else
			{
				// A final item whose Link is "Error" is left out of both counts. ItemCount drops
				// by one, and if that item is unread the decrement here cancels the increment it
				// gets in the loop. Example: five items, the last an unread Error item and two
				// others unread, gives ItemCount 4 and UnreadCount -1+3 = 2.
				int UnreadCount=0;
				if (Items[Items.Count-1].Link.Equals("Error"))
				{
					_Feed.ItemCount=Items.Count-1;
					if(!Items[Items.Count-1].IsReaded) UnreadCount--;
				}
				else
				_Feed.ItemCount=Items.Count;
				foreach (Item item in Items)
				{
					if (!item.IsReaded) UnreadCount++;
				}
				_Feed.UnreadCount=UnreadCount;
			}
		}

		/// <summary>
		/// Channel数据保存为文件
		/// </summary>
		public void Save()
		{
			// Does nothing without a feed or while a save is already running.
			if (_Feed==null||_IsOperating)return;
			if (IsChanged)
			{
				_IsOperating = true;
				// Cleared before writing; SaveAs sets it again if the write fails.
				IsChanged = false;
				SaveAs(_Feed);
				_IsOperating = false;
			}

		}

		/// <summary>
		/// Feed数据保存到指定路径的文件
		/// </summary>
		/// <param name="feed">指定的Feed</param>
		private void SaveAs(Feed feed)
		{
			Stream stream = null;
			BinaryFormatter binFormat = new BinaryFormatter();
			try
			{
				// The cache file is deleted and then created fresh. The des file is only opened or
				// created and then closed here.
				File.Delete(feed.FileName);
				stream = File.Open(feed.FileName, FileMode.Create);
				desStream = File.Open(feed.desFileName,FileMode.OpenOrCreate);
				// The leading number 2 tells Load to expect FirstEmptyPos and StoreTable after the
				// items. The write order must match the read order in Load.
				binFormat.Serialize(stream, 2);
				binFormat.Serialize(stream, _Title);
				binFormat.Serialize(stream, _Description);
				binFormat.Serialize(stream, _Link);
				binFormat.Serialize(stream, _ImageTitle);
				binFormat.Serialize(stream, _ImageUrl);
				binFormat.Serialize(stream, _ImageLink);
				binFormat.Serialize(stream, _Items);
				binFormat.Serialize(stream, _FirstEmptyPos);
				binFormat.Serialize(stream, _StoreTable);
	
			}
			// A failed save leaves the channel changed, so that the next save writes it again.
			catch(Exception){ IsChanged = true; }
			finally
			{
				if(stream != null)
					stream.Close();
				if (desStream!=null)
					desStream.Close();
				
			}
		}

		/// <summary>
		/// 从文件加载Feed数据
		/// </summary>
		/// <param name="feed">指定的Feed</param>
		private void Load(Feed feed)
		{
			BinaryFormatter binFormat = new BinaryFormatter();
			///文件
			Stream stream = null;
			int n;
			try
			{
				// Version 1 files end after the items, and version 2 adds the two storage fields.
				// Any other number leaves every field at its default without an error.
				stream = File.Open(feed.FileName, FileMode.Open);
				n = (int)binFormat.Deserialize(stream);
				if (n == 1)
				{
					this._Title = (string)binFormat.Deserialize(stream);
					this._Description = (string)binFormat.Deserialize(stream);
					this._Link = (string)binFormat.Deserialize(stream);
					this._ImageTitle = (string)binFormat.Deserialize(stream);
					this._ImageUrl = (string)binFormat.Deserialize(stream);
					this._ImageLink = (string)binFormat.Deserialize(stream);
					this._Items = (ItemCollection)binFormat.Deserialize(stream);
                    
				}
				else if (n == 2)
				{
					//文件类型进行判断							
					this._Title = (string)binFormat.Deserialize(stream);
					this._Description = (string)binFormat.Deserialize(stream);
					this._Link = (string)binFormat.Deserialize(stream);
					this._ImageTitle = (string)binFormat.Deserialize(stream);
					this._ImageUrl = (string)binFormat.Deserialize(stream);
					this._ImageLink = (string)binFormat.Deserialize(stream);
					this._Items = (ItemCollection)binFormat.Deserialize(stream);
					this._FirstEmptyPos = (int)binFormat.Deserialize(stream);
					this._StoreTable = (IntCollection)binFormat.Deserialize(stream);
				}
			}
			catch
			{
				// On any failure, the title, description and link come from the Feed. If the cache
				// file does not exist, the cache directory and empty cache and des files are
				// created. The next load then fails to deserialize the empty file and lands here
				// again, until a save writes real data.
				this._Title = feed.Name;
				this._Description = feed.Description;
				this._Link = feed.Link;
				if (!File.Exists(feed.FileName))
				{
					if (!Directory.Exists("cache"))
						Directory.CreateDirectory("cache");
					File.Create(feed.FileName).Close();
					if (File.Exists(feed.desFileName))File.Delete(feed.desFileName);
					File.Create(feed.desFileName).Close();
				}
			}
			finally
			{

				if(stream != null)
					stream.Close();
				// Runs on every path, including after a failed load, so StoreTable is never empty
				// afterwards.
				if (_StoreTable.Count == 0)
				{   
					_StoreTable.Add(0);
					_StoreTable[0] = 1;
				}
				
			}
			// Sets the back-references from each item to this channel and from each comment to its
			// item.
			foreach(Item item in Items)
			{
				item.Channel = this;
				foreach(CommentItem commentItem in item.CommentItems)
					commentItem.Item = item;
			}
		}

		/// <summary>
		/// 搜索Items
		/// </summary>
		/// <param name="keyWords">关键词</param>
		/// <param name="isTitle">是否搜索标题</param>
		/// <param name="isAuthor">是否搜索作者</param>
		/// <param name="isDescription">是否搜索描述</param>
		public ItemCollection SearchItems(string[] keyWords,bool isTitle,bool isAuthor,bool isDescription)
		{
			// Uses else-if, so an item is added at most once even when several fields match.
			ItemCollection itemCollection=new ItemCollection();
			foreach(Item item in _Items)
			{
				//从标题中搜索
				if (isTitle && this.KeyWordText(item.Title,keyWords))
					itemCollection.Add(item);
				//从作者中搜索
				else if (isAuthor && this.KeyWordText(item.Author,keyWords))
					itemCollection.Add(item);
				//从描述中搜索
				else if (isDescription && this.KeyWordHtml(item.Description,keyWords))
					itemCollection.Add(item);
			}
			return itemCollection;
		}
		
		/// <summary>
		/// KeyWordText通过判断文本中是否存在关键词，返回布尔值
		/// </summary>
		/// <param name="Text">原始文本</param>
		/// <param name="keyWords">关键词</param>
		/// <returns>布尔值</returns>
		public bool KeyWordText(string Text,string[] keyWords)
		{			
			// Every keyword must occur, and the match is case-sensitive. An empty keyword array
			// returns true, so every item matches.
			bool bFound=true;
			//遍历关键词，如果每一个关键词都在文本中，则为true
			foreach(string keyWord in keyWords)
			{
				if(Text.IndexOf(keyWord)<0)
				{
					bFound=false;
					break;
				}
			}
			return bFound;
		}
		
		/// <summary>
		/// KeyWordHtml通过判断Html中是否存在关键词，返回布尔值
		/// </summary>
		/// <param name="Html">Html字符串</param>
		/// <param name="keyWords">关键词</param>
		/// <returns>布尔值</returns>
		private bool KeyWordHtml(string Html,string[] keyWords)
		{			
			// Text containing "</" is treated as HTML. There each escaped keyword must follow a
			// '>' with no '<' or '{' between them, so words inside tags are not matched. Example:
			// "<p>hello world</p>" matches "world" through ">hello world". Text without "</" is
			// matched as plain text.
			bool bFound=true;
			string tmp;
			//遍历关键词，如果每一个关键词都在Html中，则为true
			foreach(string keyWord in keyWords)
			{
				// Escapes every character in KeyWordSearch.EscapedChars, so the keyword is matched
				// literally inside the regex patterns.
				tmp = keyWord;
				//需要使用反斜线转换的字符有： * . ? + $ ^ [ ] ( ) { } | / \
				foreach(char c in KeyWordSearch.EscapedChars)
					tmp = tmp.Replace(c.ToString(), "\\"+c);
				//只在HTML文档中搜索
				if (Regex.IsMatch(Html, @"</"))
				{
					//段落样式在 >字符 和 {或< 之间
					if (!Regex.IsMatch(Html, @">[^<{]*" + tmp))
					{
						bFound = false;
						break;
					}
				} 
				else if (!Regex.IsMatch(Html, tmp))
				{
					bFound = false;
					break;
				}
			}
			return bFound;
		}
	

		#region XML解析部分


		/// <summary>
		/// Xml解析
		/// </summary>
		public bool Parse(XmlDocument doc, ref string ErrorMessage)
		{
			// The parser is chosen by the name and namespace of the root element. Any other
			// document sets the error text and returns false.
			XPathNavigator xPathNavigator = doc.CreateNavigator();
			if (xPathNavigator.SelectChildren("rss", "").Count > 0)
			{
				return ParseRss20(doc, xPathNavigator, ref ErrorMessage);
			}
			else if (xPathNavigator.SelectChildren("RDF", "http://www.w3.org/1999/02/22-rdf-syntax-ns#").Count > 0)
			{
				return ParseRss10(xPathNavigator, ref ErrorMessage);
			}
			else if (xPathNavigator.SelectChildren("feed", "http://purl.org/atom/ns#").Count > 0)
			{
				return ParseAtom03(xPathNavigator, ref ErrorMessage);
			}
			else
			{
				ErrorMessage = "不符合Rss规范！";
				return false;
			}
		}


		/// <summary>
		/// Rss2.0的解析方法
		/// </summary>
		/// <param name="doc">XmlDocument</param>
		/// <param name="xPathNavigator">将用于XPath查询的XPathNavigator</param>
		/// <param name="ErrorMessage">返回错误信息</param>
		/// <returns>解析是否成功</returns>
		private bool ParseRss20(XmlDocument doc, XPathNavigator xPathNavigator, ref string ErrorMessage)
		{
			XPathNodeIterator Iterator;

			// Title and link are required, and a missing one returns false without setting
			// ErrorMessage. Description, image and ttl are optional.
			Iterator = xPathNavigator.Select("/rss/channel/title");
			if (Iterator.MoveNext())
				_Title = Iterator.Current.Value.Trim();
			else
				return false;

			Iterator = xPathNavigator.Select("/rss/channel/link");
			if (Iterator.MoveNext())
				_Link = Iterator.Current.Value.Trim();
			else
				return false;

			Iterator = xPathNavigator.Select("/rss/channel/description");
			if (Iterator.MoveNext())
				_Description = Iterator.Current.Value.Trim();

			Iterator = xPathNavigator.Select("/rss/channel/image");
			if (Iterator.MoveNext())
			{
				XPathNodeIterator imageIterator;
				imageIterator = xPathNavigator.Select("/rss/channel/image/title");
				if (imageIterator.MoveNext())
					_ImageTitle = imageIterator.Current.Value.Trim();
				imageIterator = xPathNavigator.Select("/rss/channel/image/url");
				if (imageIterator.MoveNext())
					_ImageUrl = imageIterator.Current.Value.Trim();
				imageIterator = xPathNavigator.Select("/rss/channel/image/link");
				if (imageIterator.MoveNext())
					_ImageLink = imageIterator.Current.Value.Trim();
			}

			Iterator = xPathNavigator.Select("/rss/channel/ttl");
			int ttl;
			// ttl replaces the refresh rate only when it parses as an integer; <ttl>30</ttl> gives
			// 30.
			if (Iterator.MoveNext() && Int32.TryParse(Iterator.Current.Value, out ttl))
				_RefreshRate = ttl;


			XmlNodeList items = doc.SelectNodes("/rss/channel/item");
			// Items are read from last to first, so the last item in the document is appended
			// first. Items that fail to parse are skipped, and parsed items are added to the
			// existing list instead of replacing it.
			for (int i=items.Count-1; i>=0; i--)
			{
				Item item = new Item(this);
				if (item.ParseRss20(items[i].CreateNavigator()))
					Items.Add(item);
			}
			return true;
		}

		/// <summary>
		/// Rss1.0的解析方法
		/// </summary>
		/// <param name="xPathNavigator">将用于XPath查询的XPathNavigator</param>
		/// <param name="ErrorMessage">返回错误信息</param>
		/// <returns>解析是否成功</returns>
		private bool ParseRss10(XPathNavigator xPathNavigator, ref string ErrorMessage)
		{
			XPathNodeIterator iterator, RDFIterator, channelIterator;

			RDFIterator = xPathNavigator.SelectChildren("RDF", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
			//MoveNext()相当于SelectSingleNode
			RDFIterator.MoveNext();

			//处理Chanel
			channelIterator = RDFIterator.Current.SelectChildren("channel", "http://purl.org/rss/1.0/");
			if (channelIterator.MoveNext())
			{
				iterator = channelIterator.Current.SelectChildren("title", "http://purl.org/rss/1.0/");
				if (iterator.MoveNext())
					_Title = iterator.Current.Value.Trim();				
				else
					return false;

				iterator = channelIterator.Current.SelectChildren("link", "http://purl.org/rss/1.0/");
				if (iterator.MoveNext())
					_Link = iterator.Current.Value.Trim();
				else
					return false;

				iterator = channelIterator.Current.SelectChildren("description", "http://purl.org/rss/1.0/");
				iterator.MoveNext();
				_Description = iterator.Current.Value.Trim();

			}
			else
				return false;
			//处理每一个形成ItemCollection
			XPathNodeIterator items = RDFIterator.Current.SelectChildren("item", "http://purl.org/rss/1.0/");
			if (items.Count > 0)
			{
				// Items are collected in document order, then appended in reverse. i counts only
				// successful parses, so skipped items leave trailing nulls that the loop never
				// reaches. Example: three items with the middle one failing gives [a, c, null]; i
				// becomes 1 after the decrement, so c is added and then a.
				Item[] arrItems = new Item[items.Count];
				int i = 0;
				while (items.MoveNext())
				{
					Item item = new Item(this);
					if (item.ParseRss10(items.Current))
						arrItems[i++] = item;
				}
				i--;
				for ( ; i>=0; i--)
					Items.Add(arrItems[i]);
			}
			return true;
		}

		
		private bool ParseAtom03(XPathNavigator xPathNavigator, ref string ErrorMessage)
		{
			XPathNodeIterator feedIterator, iterator;

			feedIterator = xPathNavigator.SelectChildren("feed", "http://purl.org/atom/ns#");

			feedIterator.MoveNext();
			iterator = feedIterator.Current.SelectChildren("title", "http://purl.org/atom/ns#");
			if (iterator.MoveNext())
				_Title = iterator.Current.Value.Trim();
			else
				return false;

			iterator = feedIterator.Current.SelectChildren("link", "http://purl.org/atom/ns#");
			// The Atom link is taken from the href attribute of the first link element, not from
			// its text.
			if (iterator.MoveNext())
				_Link = iterator.Current.GetAttribute("href", "").Trim();
			else
				return false;

			iterator = feedIterator.Current.SelectChildren("tagline", "http://purl.org/atom/ns#");
			if (iterator.MoveNext())
				_Description = iterator.Current.Value.Trim();

			XPathNodeIterator items = feedIterator.Current.SelectChildren("item", "http://purl.org/atom/ns#");
			if (items.Count > 0)
			{
				Item[] arrItems = new Item[items.Count];
				int i = 0;
				while (items.MoveNext())
				{
					Item item = new Item(this);
					if (item.ParseAtom03(items.Current))
						arrItems[i++] = item;
				}
				i--;
				for ( ; i>=0; i--)
					Items.Add(arrItems[i]);
			}
			return true;
		}

		#endregion

		#region  属性
		/// <summary>RefreshRate
		/// Channel的Time To Live刷新时间，单位为分钟
		/// </summary>
		public int RefreshRate
		{
			get { return _RefreshRate;}
		}

		/// <summary>
		/// 指定url刷新Channel并重新解析，如果出错则返回false,并向外传递ErrorMessage
		/// </summary>
		/// <param name="url">Url需要刷新的地址</param>
		/// <param name="ErrorMessage">传递错误信息</param>
		/// <returns>是否可以刷新</returns>
		public bool InvokeParse(string url, ref string ErrorMessage)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the document
			// loads.
			doc.XmlResolver = null;

			AsyncRequestWeb request = null;
			bool isParsed = false;
			try
			{
				// The Feed's LastModified is sent so the server can answer Not Modified; without a
				// Feed, MinValue is sent.
				request = new AsyncRequestWeb(url,this._Feed==null?DateTime.MinValue:this._Feed.LastModified);
				//如果数据没有更新，直接返回true
				if ( !request.IsModified)
				{
					// Nothing is parsed in this case, and the method still reports success.
					this.IsModified = false;
					return true;
				}
				doc.Load(request.WebStream);
				isParsed = this.Parse(doc, ref ErrorMessage);
			}
			catch(Exception ex)
			{
				// Network, timeout and XML exceptions become ErrorMessage, and the method returns
				// false.
				ErrorMessage = ex.Message;
			}
			finally
			{
				// request stays null when the AsyncRequestWeb constructor threw, so this step is
				// then skipped.
				if (request != null && request.WebStream != null)
					request.WebStream.Close();
			}
			return isParsed;
		}

		/// <summary>
		/// Items
		/// </summary>
		public ItemCollection Items
		{
			get { return _Items;}
		}

		/// <summary>
		/// Title
		/// </summary>
		public string Title
		{
			get { return _Title;}
			set { _Title = value;}
		}

		/// <summary>
		/// Description
		/// </summary>
		public string Description
		{
			get { return _Description;}
			set { _Description = value;}
		}

		/// <summary>
		/// Link
		/// </summary>
		public string Link
		{
			get { return _Link;}
			set { _Link = value;}
		}
		
		/// <summary>
		/// ImageTitle
		/// </summary>
		public string ImageTitle
		{
			get { return _ImageTitle;}
		}

		/// <summary>
		/// ImageUrl
		/// </summary>
		public string ImageUrl
		{
			get { return _ImageUrl;}
		}

		/// <summary>
		/// ImageLink
		/// </summary>
		public string ImageLink
		{
			get { return _ImageLink;}
		}

        /// <summary>
        /// 清理方法，如果超过MaxItemCount,依次去掉超出MaxItemCount的直到此Item未超时;或者未读的被阅读
        /// </summary>
        public void Clean()
        {
            int iIndex;
            //先去掉含有超时的
            if (Items.Count>0)
            {
                // First pass: removes items older than Feed.MaxAge days, and keeps unread ones
                // unless PurgeUnreadItem is set. The index advances only when an item stays, so
                // after a removal the same position is checked again.
                iIndex = 0;
                while (iIndex < Items.Count)
                {
                    if (!this.Feed.PurgeUnreadItem && !Items[iIndex].IsReaded)
                        iIndex++;
                    else if ((DateTime.Now - Items[iIndex].PubDate).TotalDays > this.Feed.MaxAge)
                        Items[iIndex].Remove();
                    else
                        iIndex++;
                }
            }
            iIndex = 0;
            // Second pass: while there are more than MaxItemCount items, removes from the front,
            // again skipping kept unread items. Example: limit 2 with [read, unread, read, read]
            // removes the first, skips the unread one, removes the next and leaves [unread, read].
            while (Items.Count > this.Feed.MaxItemCount && iIndex < Items.Count)
            {
                if (!this.Feed.PurgeUnreadItem&&!Items[iIndex].IsReaded)
                {
                    iIndex++;
                }
                else
                {
                    Items[iIndex].Remove();
                }
            }	
        }
		#endregion
	}

	/// <summary>
	/// ChannelEventArgs返回Channel被触发事件时的数据比如有几条新出来的Item
	/// </summary>
	public class ChannelEventArgs : EventArgs
	{		
		private Channel _Channel;
		/// <summary>
		/// The number of new items reported with the event.
		/// </summary>
		public int newItemCount=0;
		//构造函数
		public ChannelEventArgs(Channel channel, int newItemCount) : base()
		{
			_Channel = channel;
			this.newItemCount=newItemCount;
		}

		public Channel Channel
		{
			get
			{
				return this._Channel;
			}
		}
	}
}
