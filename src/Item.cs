/*
 * Holds one feed entry and keeps it in step with its channel, the feed's counts and its list row.
 * One of the three Parse methods fills the fields from an RSS 1.0, Atom 0.3 or RSS 2.0 node, and
 * Html renders the entry for display. SaveDes moves the body into the feed's block file, chained
 * through the channel's StoreTable, and leaves only a placeholder, so Description reads it back
 * through LoadDes; serialization calls SaveDes first. Comment feeds are fetched on a background
 * thread watched by a timeout. KeyWordSearch splits search text into keywords and highlights them
 * in item HTML.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
namespace BlogReader
{
	/// <summary>
	/// Item 的摘要说明。
	/// </summary>
	/// 
	[Serializable]
	public class Item : IItem,ISerializable
	{
		private string _Title="";
		private DateTime _PubDate=DateTime.Now;
		private string _Author="";
		private string _Link="";
		private int _NumComments=0;
		private string _Subject="";
		/// <summary>
		/// Starts at int.MaxValue until a group is assigned. The Group setter reacts only to a
		/// changed value, so the first real assignment always marks the channel changed.
		/// </summary>
		private int _Group=int.MaxValue;
		private bool _IsReaded=false;
		/// <summary>
		/// Byte length of the body in the default code page before compression. Both SaveDes and
		/// LoadDes compare it with 1024 to decide whether the stored bytes are deflated.
		/// </summary>
		private int _DesLength=0;
		/// <summary>
		/// Byte count actually written to the block file. It equals _DesLength when the body is
		/// 1024 bytes or less, and is the deflated size otherwise.
		/// </summary>
		private int _DesZipedLength=0;
		/// <summary>
		/// Hash of the full body text. It is kept even after SaveDes swaps _Description for a
		/// placeholder, so the item can still be identified by its body.
		/// </summary>
		private int _DesHashCode=0;
		/// <summary>
		/// Index of the first 1024-byte block of the stored body in the feed's block file. Later
		/// blocks are found by following the channel's StoreTable from here.
		/// </summary>
		private int _StartPos=0;
		/// <summary>
		/// When true, _Description holds only a placeholder and the real body lives in the block
		/// file.
		/// </summary>
		private bool _IsSaved=false;

		private string _Description="";
		private string _SourceUrl="";
		private string _SourceTitle="";
		private string _CommentsUrl="";
		private string _CommentRss="";
		private CommentItemCollection _CommentItems=new CommentItemCollection();

		/// <summary>
		/// The fields marked NonSerialized are not restored by the deserializing constructor, so a
		/// loaded item has no channel until the Channel property is set. Calling Title, IsReaded,
		/// Description or Html before that fails on the null channel.
		/// </summary>
		[NonSerialized]
		private LVIItem _LVIItem=null;
		[NonSerialized]
		private Channel _Channel=null;
		[NonSerialized]
		private System.Threading.Thread _threadComment=null;
		[NonSerialized]
		System.Threading.AutoResetEvent _autoResetEvent=null;
		[NonSerialized]
		private bool _IsParsingComment=false;

		#region Constructor and Methods

		/// <summary>
		/// Initialiing Constructor
		/// </summary>
		/// <param name="channel"></param>
		public Item(Channel channel)
		{
			// Every setter that marks the channel changed, and every storage call, depends on this
			// channel.
			this._Channel=channel;
		}

		/// <summary>
		/// Takes the item out of its channel and the feed's counts (the error row is not counted),
		/// and its row out of the list, on the list's own thread.
		/// </summary>
		public void Remove()
		{
			// The channel is marked changed so that the shortened item list is written again.
			_Channel.Items.Remove(this);
			_Channel.IsChanged=true;
			if (_Channel.Feed!=null && _Link!="Error")
				_Channel.Feed.UpdateCount(1,_IsReaded?0:1);
			// The row is read once into a local, so the null checks and the Invoke all use the
			// same row.
			LVIItem lviItem=_LVIItem;
			if (lviItem!=null && lviItem.ListView!=null)
				lviItem.ListView.Invoke(new System.Windows.Forms.MethodInvoker(lviItem.Remove));
			_LVIItem=null;
		}

		// 序列化

		/// <summary>
		/// Serialization: Encode data
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		virtual public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			// SaveDes runs first, so that a body not yet stored goes to the block file and only
			// the placeholder is written under "D". The storage fields written below then describe
			// where that body is.
			SaveDes();

			// Version 3 uses the short keys below. The deserializing constructor also reads
			// version 1 (full names) and version 2 (short keys without the storage fields).
			info.AddValue("Version",3);
			info.AddValue("T",_Title);
			info.AddValue("P",_PubDate);
			info.AddValue("D",_Description);
			info.AddValue("A",_Author);
			info.AddValue("L",_Link);
			info.AddValue("SU",_SourceUrl);
			info.AddValue("ST",_SourceTitle);
			info.AddValue("CU",_CommentsUrl);
			info.AddValue("N",_NumComments);
			info.AddValue("CR",_CommentRss);
			info.AddValue("R",_IsReaded);
			info.AddValue("CI",_CommentItems,_CommentItems.GetType());
			info.AddValue("S",_Subject);
			info.AddValue("G",_Group);

			info.AddValue("DL",_DesLength);
			info.AddValue("DZL",_DesZipedLength);
			info.AddValue("DC",_DesHashCode);
			info.AddValue("SP",_StartPos);
			info.AddValue("IS",_IsSaved);
		}


		/// <summary>
		/// Deserialization: Decode data
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected Item(SerializationInfo info, StreamingContext context)
		{
			// A version other than 1, 2 or 3 matches no branch, and every field keeps its
			// initializer default.
			int version=info.GetInt32("Version");
			if(version == 1)
			{
				_Title = info.GetString("Title");
				_PubDate = info.GetDateTime("PubDate");
				_Description = info.GetString("Description");
				_Author = info.GetString("Author");
				_Link = info.GetString("Link");
				_SourceUrl = info.GetString("SourceUrl");
				_SourceTitle = info.GetString("SourceTitle");
				_CommentsUrl = info.GetString("CommentsUrl");
				_NumComments = info.GetInt32("NumComments");
				_CommentRss = info.GetString("CommentRss");
				_IsReaded = info.GetBoolean("IsReaded");
				_CommentItems = (CommentItemCollection)info.GetValue("CommentItems",_CommentItems.GetType());
				_Subject = info.GetString("Subject");
				_Group = info.GetInt32("Group");
			}
			else if(version == 2)
			{
				_Title = info.GetString("T");
				_PubDate = info.GetDateTime("P");
				_Description = info.GetString("D");
				_Author = info.GetString("A");
				_Link = info.GetString("L");
				_SourceUrl = info.GetString("SU");
				_SourceTitle = info.GetString("ST");
				_CommentsUrl = info.GetString("CU");
				_NumComments = info.GetInt32("N");
				_CommentRss = info.GetString("CR");
				_IsReaded = info.GetBoolean("R");
				_CommentItems = (CommentItemCollection)info.GetValue("CI",_CommentItems.GetType());
				_Subject = info.GetString("S");
				_Group = info.GetInt32("G");
			}
			else if(version == 3)
			{
				_Title = info.GetString("T");
				_PubDate = info.GetDateTime("P");
				_Description = info.GetString("D");
				_Author = info.GetString("A");
				_Link = info.GetString("L");
				_SourceUrl = info.GetString("SU");
				_SourceTitle = info.GetString("ST");
				_CommentsUrl = info.GetString("CU");
				_NumComments = info.GetInt32("N");
				_CommentRss = info.GetString("CR");
				_IsReaded = info.GetBoolean("R");
				_CommentItems = (CommentItemCollection)info.GetValue("CI",_CommentItems.GetType());
				_Subject = info.GetString("S");
				_Group = info.GetInt32("G");

				_DesLength = info.GetInt32("DL");
				_DesZipedLength = info.GetInt32("DZL");
				_DesHashCode = info.GetInt32("DC");
				_StartPos = info.GetInt32("SP");
				_IsSaved = info.GetBoolean("IS");
				// A version 3 record with text and no stored hash gets its hash from the stored
				// text, which for a saved item is the placeholder.
				if ((this._Description.Length>0)&&(_DesHashCode == 0))
					_DesHashCode = _Description.GetHashCode();
			}

		}


		#endregion 
		/// <summary>
		/// 
		/// </summary>
		public LVIItem LVIItem
		{
			get
			{
				return _LVIItem;
			}
			set
			{
				_LVIItem = value;
			}
		}

		#region Parse XML Node

		/// <summary>
		/// Parse Rss1.0 node
		/// </summary>
		/// <param name="xPathNavigator"></param>
		/// <returns></returns>
		public bool ParseRss10(XPathNavigator xPathNavigator)
		{
			// Title and link are required in RSS 1.0. Without either, the method returns false
			// with some fields already set.
			XPathNodeIterator it=xPathNavigator.SelectChildren("title",@"http://purl.org/rss/1.0/");
			if(it.MoveNext())
				_Title=it.Current.Value.Trim();
			else
				return false;

			it=xPathNavigator.SelectChildren("link",@"http://purl.org/rss/1.0/");
			if(it.MoveNext())
				_Link=it.Current.Value.Trim();
			else
				return false;

			it=xPathNavigator.SelectChildren("description",@"http://purl.org/rss/1.0/");
			if(it.MoveNext())
				_Description=it.Current.Value.Trim();

			// The hash is taken even when no description element exists, and then hashes the
			// current value, by default the empty initial string.
			_DesHashCode=_Description.GetHashCode();

			it=xPathNavigator.SelectChildren("creator",@"http://purl.org/dc/elements/1.1/");
			if(it.MoveNext())
				_Author=it.Current.Value.Trim();

			it=xPathNavigator.SelectChildren("date",@"http://purl.org/dc/elements/1.1/");
			if(it.MoveNext())
			{
				try
				{
					// A date that fails to parse is ignored, so _PubDate keeps its earlier value,
					// which by default is the construction time.
					_PubDate = DateTime.Parse(it.Current.Value);
				}
				catch (FormatException) {}
			}

			return true;
		}

		/// <summary>
		/// Parse Atom0.3
		/// </summary>
		/// <param name="xPathNavigator"></param>
		/// <returns></returns>
		public bool ParseAtom03(XPathNavigator xPathNavigator)
		{
			// In Atom 0.3 only the link is required. A missing title leaves _Title unchanged.
			XPathNodeIterator it=xPathNavigator.SelectChildren("title",@"http://purl.org/atom/ns#");
			if(it.MoveNext())
				_Title=it.Current.Value.Trim();

			it=xPathNavigator.SelectChildren("link",@"http://purl.org/atom/ns#");
			if(it.MoveNext())
				_Link=it.Current.GetAttribute("href","").Trim();
			else
				return false;

			it=xPathNavigator.SelectChildren("description",@"http://purl.org/atom/ns#");
			if(it.MoveNext())
				_Description=it.Current.Value.Trim();

			_DesHashCode=_Description.GetHashCode();

			it=xPathNavigator.SelectChildren("author",@"http://purl.org/atom/ns#");
			if(it.MoveNext())
				_Author=it.Current.Value.Trim();

			it=xPathNavigator.SelectChildren("pubDate",@"http://purl.org/atom/ns#");
			if(it.MoveNext())
			{
				try
				{
					_PubDate = DateTime.Parse(it.Current.Value);
				}
				catch (FormatException) {}
			}

			return true;
		}
		/// <summary>
		/// Parse Rss2.0 node
		/// </summary>
		/// <param name="xPathNavigator"></param>
		/// <returns></returns>
		public bool ParseRss20(XPathNavigator xPathNavigator)
		{
			// These are unqualified element names, so they match only children that have no
			// namespace, as in plain RSS 2.0.
			XPathNodeIterator it=xPathNavigator.Select("title");
			if (it.MoveNext())
				_Title = it.Current.Value.Trim();
			else
				return false;

			it=xPathNavigator.Select("link");
			if (it.MoveNext())
				_Link = it.Current.Value.Trim();
			else
				return false;

			// The comments URL is read only when an author is found, either as author or as Dublin
			// Core creator. Items with neither keep an empty _CommentsUrl.
			it=xPathNavigator.Select("author");
			if (it.MoveNext())
			{
				_Author = it.Current.Value.Trim();

				XPathNodeIterator it2=xPathNavigator.Select("comments");
				if (it2.MoveNext())
					_CommentsUrl=it2.Current.Value.Trim();
			}
			else
			{ 
				// Only in this Dublin Core creator branch are the slash comment count and the
				// CommentAPI commentRss link read.
				it = xPathNavigator.SelectChildren("creator",@"http://purl.org/dc/elements/1.1/");
				if (it.MoveNext())
				{
					_Author = it.Current.Value.Trim();

					XPathNodeIterator it2=xPathNavigator.Select("comments");
					if (it2.MoveNext())
					{
						_CommentsUrl=it2.Current.Value.Trim();			
					}

					it2=xPathNavigator.SelectChildren("comments","http://purl.org/rss/1.0/modules/slash/");
					if (it2.MoveNext())
						int.TryParse(it2.Current.Value,out _NumComments);
					it2=xPathNavigator.SelectChildren("commentRss","http://wellformedweb.org/CommentAPI/");
					if (it2.MoveNext())
						_CommentRss=it2.Current.Value.Trim();
				}
			}
			it=xPathNavigator.Select("pubDate");
			if (it.MoveNext())
				try
				{
					_PubDate = DateTime.Parse(it.Current.Value);
				}
				catch (FormatException) {}

			it=xPathNavigator.Select("description");
			if (it.MoveNext())
				_Description = it.Current.Value.Trim();

			_DesHashCode=_Description.GetHashCode();

			it=xPathNavigator.Select("source");
			if(it.MoveNext())
			{
				_SourceUrl=it.Current.GetAttribute("url","").Trim();
				_SourceTitle=it.Current.Value.Trim();
			}

			// Categories and then subjects are appended, comma-separated, to whatever _Subject
			// already holds. For example, categories "a" and "b" with subject "c" give "a,b,c" on
			// an empty _Subject.
			it=xPathNavigator.Select("category");
			while(it.MoveNext())
			{
				if (_Subject.Length > 0)
					_Subject += ",";  
				_Subject += it.Current.Value.Trim();       
			}
			it=xPathNavigator.Select("subject");              
			while(it.MoveNext())
			{
				if (_Subject.Length > 0) 
					_Subject += ",";	  
				_Subject += it.Current.Value.Trim();  
			}			
			return true;
		}

		#endregion
		#region Property


		/// <summary>
		/// The Length of Description
		/// </summary>
		public int DesLength
		{
			get
			{
				return _DesLength;
			}
		}

		/// <summary>
		/// The keys that identify the feeds and item. It is used to archive the searching result.
		/// </summary>
		public int DesHashCode
		{
			get
			{
				return _DesHashCode;
			}
		}

		/// <summary>
		/// HTML form of the item. It is used to browser the item.
		/// </summary>
		public string Html
		{
			get
			{
				// Channel values and item fields are HTML-encoded before insertion. The
				// description is inserted as raw HTML, and the base element makes relative links
				// in it resolve against the channel link.
				StringBuilder sb=new StringBuilder();

				sb.Append(
					"<html>\r\n"+
					"<head>\r\n"+
					"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">"+
					"	<style type=\"text/css\">\r\n"+
					"		body {font-family:Verdana,Sans-serif; font-size:10pt; margin:0; padding:0; background:#fff; color:#000}\r\n"+
					"		td,form {font-family:Verdana,Sans-serif; font-size:10pt;}\r\n"+
					"		A {color:#66c; text-decoration: none;}\r\n"+
					"		A.black {color:#000; text-decoration: none;}\r\n"+
					"		A:hover, A:active {text-decoration: underline;}\r\n"+
					"		.rssButton {border:1px solid;border-color:#ffc8a4 #7d3302 #3f1a01 #ff9a57;padding:0px 3px 0px 3px;font:bold 10px verdana,sans-serif; color:#FFFFFF; background-color:#ff6600;text-decoration:none;margin:1px;}\r\n"+
					"	</style>\r\n"+
					"	<base href=\"" + WebUtility.HtmlEncode(_Channel.Link) + "\">\r\n" +
					"</head>\r\n"+
					"<body>\r\n"+
					"	<table width=100% bgcolor=#cccccc cellpadding=0 cellspacing=0 border=0>\r\n"+
					"		<tr><td>\r\n"
					);

				// The channel image block is emitted only when the channel has an image link.
				if (_Channel.ImageLink.Length > 0)
				{
					sb.Append(
						"			<a href=\""+WebUtility.HtmlEncode(_Channel.ImageLink)+
						"\">"+
						"			<img align=\"left\" border=\"0\" src=\""+WebUtility.HtmlEncode(_Channel.ImageUrl)+
						"\" alt=\""+WebUtility.HtmlEncode(_Channel.ImageTitle)+
						"\"></a>");
				}

				sb.Append(
					"			&nbsp;<b>Feed: </b>\r\n"+
					"			<a href=\""+WebUtility.HtmlEncode(_Channel.Link)+
					"\" class=\"black\">"+WebUtility.HtmlEncode(_Channel.Title)+
					"</a>\r\n"+
					"			<br/>\r\n			&nbsp;<b>标题: </b>\r\n"+
					"			<a href=\""+WebUtility.HtmlEncode(_Link)+
					"\" class=\"black\">"+WebUtility.HtmlEncode(_Title)+
					"</a>\r\n"+
					"			<br/>\r\n"
					);

				if(_SourceTitle.Length>0)
				{
					sb.Append(
						"			&nbsp;<b>源站点: </b>\r\n			<a href=\""+
						WebUtility.HtmlEncode(_SourceUrl)+
						"\" class=\"rssButton\" title=\"Drag this link.\">XML"+
						"</a>\r\n			 "+
						WebUtility.HtmlEncode(_SourceTitle)+
						"\r\n"
						);
				}

				sb.Append(
					"		</td>\r\n"
					);


				// Comments not yet loaded count as unread.
				int unreadComments=_NumComments;
				// Example: NumComments 10 with 4 loaded comments of which 3 are read gives 7.
				foreach(CommentItem commentItem in _CommentItems)
					if(commentItem.IsReaded) unreadComments--;
				// The author cell, with the comment link and counts, appears only when the item
				// has an author.
				if(_Author .Length>0)
				{

					sb.Append(
						"		<td align=\"right\">\r\n			"+
						"<b>作者: </b>"+
						WebUtility.HtmlEncode(_Author)+
						"&nbsp;<br/>\r\n"+
						"			<a href=\""+
						WebUtility.HtmlEncode(_CommentsUrl)+
						"\" class=\"black\">回应 "+
						_NumComments+
						"</a>, 未读 "+
						unreadComments+
						"&nbsp;\r\n"+
						"		</td>"
						);
				}

				// Description goes through the property, so a saved body is read back from the
				// block file every time Html is built.
				sb.Append(
					"</tr>\r\n		<tr bgcolor=#666666 height=1>\r\n"
					+"		<td colspan=2></td></tr>\r\n	</table>\r\n"
					+"	<table width=100% cellpadding=2 cellspacing=2 border=0>\r\n"
					+"		<tr><td>\r\n"+Description+
					"\r\n		</td></tr>\r\n</table>\r\n"+
					"</body>\r\n</html>"
					);
				return sb.ToString();
			}
		}

		/// <summary>
		/// Get or set that weather the item is saved in file.
		/// </summary>
		public bool IsSaved
		{
			get
			{
				return _IsSaved;
			}
			set
			{
				_IsSaved = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Channel Channel
		{
			get
			{
				return _Channel;
			}
			set
			{
				_Channel = value;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public CommentItemCollection CommentItems
		{
			get
			{
				return _CommentItems;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title=value;
				// Each of these setters marks the channel changed, so the channel must not be null
				// when they run.
				_Channel.IsChanged=true;
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public string CommentRss
		{
			set
			{
				_CommentRss = value;
			}
			get
			{
				return _CommentRss;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string Subject
		{
			get
			{
				return _Subject;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Group
		{
			get
			{
				return _Group;
			}
			set
			{
				if (value!=_Group)
				{
					_Channel.IsChanged=true;
					_Group=value;
					if (_LVIItem!=null)
						this._LVIItem.UpdateGroupState(this);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsReaded
		{
			get
			{
				return _IsReaded;
			}
			set
			{
				// Only a real change is counted, so setting the same value twice never moves the
				// feed's unread count twice.
				if (value != _IsReaded)
				{
					_Channel.IsChanged=true;
					_IsReaded = value;
					// Items whose link is "Error" never change the feed's unread count; Remove
					// leaves them out the same way.
					if (_Channel.Feed!=null && Link != "Error")
						if (_IsReaded)
							_Channel.Feed.UnreadCount--;
						else
							_Channel.Feed.UnreadCount++;
					if (_LVIItem!=null)
						this._LVIItem.UpdateReadState(this);
				}
			}
		}

		/// <summary>
		/// Get or set the local URI of item
		/// </summary>
		public string Link
		{
			get
			{
				return _Link;
			}
			set
			{
				_Link=value;
			}
		}

		/// <summary>
		/// Get the author name of the item
		/// </summary>
		public string Author
		{
			get
			{
				return _Author;
			}
		}

		/// <summary>
		/// Date Time that item is posted
		/// </summary>
		public DateTime PubDate
		{
			get
			{
				return _PubDate;
			}
			set
			{
				_PubDate = value;
			}
		}

		/// <summary>
		/// Get or Set the description (body text, or entry content of the item)
		/// </summary>
		public string Description
		{
			get
			{
				// For a saved item the stored field is only a placeholder, so the getter reads and
				// decodes the blocks from the file on every call.
				if (!_IsSaved)
					return _Description;
				else
					return LoadDes();
			}
			set
			{
				// A new body is kept in memory and marked not saved. The next SaveDes writes it to
				// fresh blocks, starting from the channel's FirstEmptyPos.
				_Description = value;
				_DesHashCode = _Description.GetHashCode();
				_IsSaved = false;
				_Channel.IsChanged = true;
			}
		}

		/// <summary>
		/// URI of source file or site, where the item is first posted.
		/// </summary>
		public string SourceUrl
		{
			get
			{
				return _SourceUrl; 
			}
		}

		/// <summary>
		/// Replease word of source file or site, where the item is first posted.
		/// </summary>
		public string SourceTitle
		{
			get
			{
				return _SourceTitle;
			}
		}

		/// <summary>
		/// Number of comments of the item.
		/// </summary>
		public int NumComments
		{
			get
			{
				return _NumComments;
			}
			set
			{
				_NumComments = value;
				_Channel.IsChanged=true;
			}
		}
		#endregion

		#region Save and Load


		/// <summary>
		/// 
		/// </summary>
		public void SaveDes()
		{
			// An item whose link is "Error" is never written to the block file.
			if(this._Link.Equals("Error"))
				return ; 

			// Does nothing when the body is already saved or empty, so repeated calls, such as one
			// on each serialization, write each body only once.
			if (!_IsSaved && _Description.Length > 0)
			{
				// Code Description using the default code page.
				Encoding enc=Encoding.Default;
				// LoadDes decodes with the same default code page, so the two stay in step only on
				// the same system code page.
				byte[] srcDes=enc.GetBytes(_Description);
				_DesLength=srcDes.Length;
				_DesZipedLength = _DesLength;
				byte[] des=null;
			
				// Compress the description if the lenght greater than 1024
				if(_DesLength>1024)
				{
					// Passing true makes the Deflater write raw deflate data with no header.
					// LoadDes reads it back with an Inflater created the same way.
					Deflater dfl=new Deflater(Deflater.DEFAULT_COMPRESSION,true);
					dfl.SetInput(srcDes);
					dfl.Flush();
					des=new byte[srcDes.Length];
					dfl.Deflate(des);
					_DesZipedLength=(int)dfl.TotalOut;
				}
				else
					des=srcDes;
			
				//Save the Description blocks in the Store file.
			
				_StartPos=_Channel.FirstEmptyPos;
			
				int emptyPos=_StartPos;

				try
				{

					Stream desStream=_Channel.desStream;
					if(desStream==null)
						desStream=File.Open(_Channel.Feed.desFileName,FileMode.Open);

					// locate the position to save
					desStream.Position=emptyPos*1024;


					//Write the Blocks repeately .

					int blockCount=_DesZipedLength/1024;
				
					int i;
					// Example: 2500 stored bytes give two full blocks here and a last write of 452
					// bytes. When the length is an exact multiple of 1024, the last write is zero
					// bytes, but that block is still taken from the chain.
					for(i=0;i<blockCount;i++)
					{
						desStream.Write(des,i*1024,1024);
					
						// Find the next block 
						emptyPos=_Channel.StoreTable[emptyPos];
					
						// expand the storing table if not enough
						if(_Channel.StoreTable.Count==emptyPos)
							_Channel.StoreTable.Add(_Channel.StoreTable.Count+1);
						desStream.Position=emptyPos*1024;
					}
					desStream.Write(des,i*1024,_DesZipedLength-i*1024);
					desStream.Flush();
					// A stream opened here is closed here; the channel's own stays open.
					if(desStream!=_Channel.desStream)
						desStream.Close();

					// Modify the links
					int temPos=emptyPos;
					emptyPos=_Channel.StoreTable[emptyPos];
					_Channel.StoreTable[temPos]=-1;
					_Channel.FirstEmptyPos=emptyPos; 
				
					// expand the storing table if not enough
					if(_Channel.StoreTable.Count==emptyPos)
						_Channel.StoreTable.Add(_Channel.StoreTable.Count+1);

					// only keep the hascode to indentify the field
					_Description="H";
					_IsSaved=true;
				}
				catch(Exception e)
				{}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string LoadDes()
		{
			// The local is always null at this point, so every call opens the feed's block file
			// itself, and the finally block closes it.
			Stream desStream=null;
			byte[] des=new byte[_DesZipedLength];
			try
			{
				//read the description blocks from the files 
				if((desStream==null)||(!desStream.CanRead))
					desStream=File.Open(_Channel.Feed.desFileName,FileMode.Open);
			
				int blockCount=_DesZipedLength/1024;
				int emptyPos=_StartPos;
				desStream.Position=emptyPos*1024;
				int i;
				// Reads the blocks in the same order SaveDes wrote them, seeking to each block in
				// turn and following StoreTable, then reads the short tail from the last block.
				for(i=0;i<blockCount;i++)
				{
					desStream.Position=emptyPos*1024;
					desStream.Read(des,i*1024,1024);
					emptyPos=_Channel.StoreTable[emptyPos];
				}
				desStream.Position=emptyPos*1024;
				desStream.Read(des,i*1024,_DesZipedLength-i*1024);
			
				// decompress the description
				byte[] srcDes;
				// Uses the same 1024-byte threshold as SaveDes. _DesLength gives the exact size of
				// the inflated buffer.
				if(_DesLength>1024)
				{
					Inflater dfl=new Inflater(true);
					dfl.SetInput(des);
					srcDes=new byte[_DesLength];
					dfl.Inflate(srcDes);
				}
				else
					srcDes=des;
			
				// Form now ,we can get the description using the default code page
				Encoding enc=Encoding.Default;
				return enc.GetString(srcDes);
			}
			catch
			{}
			finally
			{
				if(desStream!=null)
					desStream.Close();
			}
			// Any failure while reading or inflating ends here, so callers get an empty string
			// instead of an exception.
			return "";
		}

		#endregion

		#region Comments

		/// <summary>
		/// 
		/// </summary>
		public void InvokeParseComment()
		{
			// The flag stops a second fetch from starting while one is still running for this
			// item.
			if (!_IsParsingComment)
			{
				_threadComment=new System.Threading.Thread(new System.Threading.ThreadStart(ParseCommnet));
				_threadComment.IsBackground=true;
				_threadComment.Priority=System.Threading.ThreadPriority.BelowNormal;
				_threadComment.Name=Title; 
				_IsParsingComment=true;
				_autoResetEvent= new System.Threading.AutoResetEvent(false);
				// The wait runs once (executeOnlyOnce is true). If nothing sets the event within
				// AppSetting.ThreadTimeOut, TimeoutCallback runs with timedOut set.
				System.Threading.ThreadPool.RegisterWaitForSingleObject(_autoResetEvent,new System.Threading.WaitOrTimerCallback(TimeoutCallback),_threadComment,AppSetting.ThreadTimeOut,true);
				// Started last, so that a fetch that fails at once finds the flag and the event set.
				_threadComment.Start();
			}
		}

		//Registered by the RegisterWaitForSingleObject.
		private void TimeoutCallback(object state, bool timedOut)
		{
			// When the event was set in time, this callback does nothing. On a timeout it aborts
			// the fetch thread and clears the flag, so a later call can start a new fetch.
			if (timedOut)
			{
				_threadComment.Abort();
				_IsParsingComment=false;
				_autoResetEvent.Set();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void ParseCommnet()
		{
			// On a load failure the event is set and the flag cleared right away. On success,
			// ParseCommnet(doc) sets the event and the flag is cleared here afterward.
			XmlDocument doc=new XmlDocument();
			
			try
			{
				AsyncRequestWeb request=new AsyncRequestWeb(_CommentRss,DateTime.MinValue);
				doc.Load(request.WebStream);
			}
			catch {
				_IsParsingComment=false;
				_autoResetEvent.Set(); 
				return;
			}			
			if (ParseCommnet(doc))
			{
				// After a successful parse, the comment count shown becomes the number of comments
				// held, not the count the feed announced.
				_NumComments = _CommentItems.Count;
				if (_LVIItem!=null)
					_LVIItem.RefreshLviItem();
			}
			_IsParsingComment=false;
		}
		private bool ParseCommnet(XmlDocument doc)
		{
			XPathNavigator xpNav=doc.CreateNavigator();
	
			XmlNodeList nl=doc.SelectNodes("/rss/channel/item");
			int count=_CommentItems.Count;
			// Only items at positions at or after the number already held are treated as new. They
			// are added from the last one backward; for example, 5 items with 2 held adds
			// positions 4, 3 and 2. An item whose Parse fails is not added, so the next run starts
			// from a lower count.
			for(int i=nl.Count-1;i>=count;i--)
			{
				CommentItem comItem=new CommentItem(this);
				if(comItem.Parse(nl[i].CreateNavigator()))
					_CommentItems.Add(comItem);
			}
			if(!this._Channel.IsChanged)
				_Channel.IsChanged=true;
     
			// Setting the event tells the timeout wait that the fetch finished in time. This
			// method always returns true.
			_autoResetEvent.Set();
			return true;
		}
		#endregion

		#region Post Comments

		/// <summary>
		/// Post Comment using commentAPI protocol
		/// </summary>
		/// <param name="url">The URI address of the comment API service.</param>
		/// <param name="link">The link of the commented item.</param>
		/// <param name="author">The name of the commentator.</param>
		/// <param name="title">The tilte of the comment if any.</param>
		/// <param name="desciption">The body text of the comment</param>
		/// <returns></returns>
		public System.Net.HttpStatusCode PostCommentViaCommentAPI(string url,string link,string author,string title,string desciption) 
		{ 
			// SecurityElement.Escape turns the XML special characters in each value into entities.
			// The date uses the invariant "r" pattern, the RFC 1123 format RSS uses.
			string msg="<item><dc:creator>"+System.Security.SecurityElement.Escape(author)
				+"</dc:creator><title>"+System.Security.SecurityElement.Escape(title)
				+"</title><link>"+System.Security.SecurityElement.Escape(link)+"</link><pubDate>"
				+DateTime.Now.ToString("r",System.Globalization.DateTimeFormatInfo.InvariantInfo)+"</pubDate><guid>"+System.Security.SecurityElement.Escape(link)
				+"</guid><description>"+System.Security.SecurityElement.Escape(desciption)+"</description></item>";
			Encoding ed=Encoding.UTF8;
			Encoding es=Encoding.Unicode;
			// Converts the UTF-16 bytes of the message to UTF-8, matching the charset header.
			// ContentLength must be the length of these converted bytes.
			byte[] msgbyt=Encoding.Convert(es,ed,es.GetBytes(msg));

			System.Net.HttpWebRequest httpWebRequest1 =(System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
			httpWebRequest1.Timeout=60000;
			httpWebRequest1.Method="POST";
			httpWebRequest1.Headers.Add("charset","UTF-8");
			httpWebRequest1.ContentType="text/xml";
			httpWebRequest1.ContentLength=msgbyt.Length;
			System.IO.Stream writeStream=null;
			try
			{
				writeStream=httpWebRequest1.GetRequestStream();
				writeStream.Write(msgbyt,0,msgbyt.Length);
			}
			catch(Exception e)
			{
				// Any failure while opening or writing the request stream reaches the caller as a
				// WebException that wraps the original error.
				throw(new System.Net.WebException(e.Message,e));
			}
			finally
			{
				if(writeStream!=null)
					writeStream.Close();
			}
			// GetResponse throws a WebException for error status codes, so a status returned here
			// came from a response that did not fail.
			using(System.Net.HttpWebResponse httpWebResponse1 =(System.Net.HttpWebResponse)httpWebRequest1.GetResponse())
				return httpWebResponse1.StatusCode;
		}

		#endregion
	}

	/// <summary>
	/// Keyword splitting and highlighting for searches.
	/// </summary>
	public class KeyWordSearch
	{
		/// <summary>
		/// 
		/// </summary>
		static public string[] KeyWords;

		private KeyWordSearch()
		{
			
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		static public string[] GenerateKeyWords(string str)
		{
			str=str.Trim();

			// Runs of spaces separate words. Only the space character counts, not tabs. Trimming
			// first keeps the ends from producing empty keywords, but an empty input still gives a
			// one-element array holding an empty string.
			System.Text.RegularExpressions.Regex r=new System.Text.RegularExpressions.Regex("[ ]+");
			// The result is also stored in the shared static field that keyWordPlus and
			// keyWordSpace read. Each call replaces the keywords of the previous one.
			KeyWords = r.Split(str);
			return KeyWords;
		}

		/// <summary>
		/// 
		/// </summary>
		static public string keyWordPlus
		{
			get
			{
				// Example: keywords "rss" and "feed" give "rss+feed".
				return ConcatKeyWords('+');	
			}			
		}		

		/// <summary>
		/// 
		/// </summary>
		static public string keyWordSpace
		{
			get
			{
				return ConcatKeyWords(' ');
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		static private string ConcatKeyWords(char c)
		{
			// Joins the keywords with the separator and puts none after the last one. With no
			// keywords generated yet, it returns an empty string.
			string keys= string.Empty;
			if (KeyWords != null)
			{
				for(int i=0;i<KeyWords.GetLength(0)-1;i++)				
					keys+=KeyWords[i]+c;
				keys +=KeyWords[KeyWords.GetLength(0)-1];
			}
			return keys;
		}

		/// <summary>
		/// 
		/// </summary>
		static public Char [] EscapedChars =new char[]{'\\', '$', '^', '{', '[', '(', '|', ')', '*', '+', '?', '.'};


		/// <summary>
		/// 
		/// </summary>
		/// <param name="Html"></param>
		/// <param name="keyWords"></param>
		/// <returns></returns>
		static public string HighLightHtml(string Html,string[] keyWords)
		{   
			// Each keyword is applied in turn to the output of the previous one, so later keywords
			// also search the font tags added for earlier ones.
			string re=Html; 
	
			foreach(string key in keyWords)
			{
				string s1 = key;          
				// Each regex metacharacter in the list is given a leading backslash, so the
				// keyword is matched as literal text.
				foreach (char c in EscapedChars)             
					s1 = s1.Replace(c.ToString(),"\\" + c);          

				StringBuilder sb=new StringBuilder();
				// Splitting removes every match. The loop then puts the keyword back, as typed,
				// between consecutive pieces.
				string[] ss=System.Text.RegularExpressions.Regex.Split(re,s1); 
				for(int i=0;i<ss.GetLength(0)-1;i++)
					if(System.Text.RegularExpressions.Regex.IsMatch(sb.ToString()+ss[i]+key,">[^<{]*"+s1+"$"))			   	
						sb.Append(ss[i]+"<font color=#e10900>"+key+"</font>");
					else
						sb.Append(ss[i]+key);
				// The last piece has no match after it and is appended unchanged.
				sb.Append(ss[ss.GetLength(0)-1]);
				re=sb.ToString();
			}
			return re;
		}
	}

}
