/*
 * A feed entry that fills itself from an RSS item node, saves and restores itself through custom
 * serialization, tracks whether it has been read, and renders itself as an HTML page. Parse reads
 * the required title and link and the optional creator, pubDate and description. Setting IsReaded
 * marks the owning Item's Channel as changed and refreshes the attached list row. Html pulls its
 * header fields from that same Channel. The Item and LVIItem links are not serialized, so after
 * deserialization they are null until Item is assigned again, and Channel, an IsReaded change and
 * Html all need it.
 */
using System;
using System.Net;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.Text;

namespace BlogReader
{
	[Serializable]
	public class CommentItem : IItem, ISerializable
	{
		#region 成员变量的定义
		private string _Title = "";
		private string _Description = "";
		private DateTime _PubDate = DateTime.Now;
		private string _Author = "";
		private string _Link = "";
		private bool _IsReaded = false;

		/// <summary>
		/// Not written by GetObjectData, so a deserialized instance needs the Item setter called
		/// before Channel, IsReaded or Html are used.
		/// </summary>
		[NonSerialized]
		private Item _Item = null;

		[NonSerialized]
		private LVIItem _LVIItem = null;
		#endregion
		#region 序列化方法
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,SerializationFormatter=true)]
		public virtual void GetObjectData( SerializationInfo info, StreamingContext context ) 
		{
			// Version 2 writes the short keys T, P, D, A, L and R; the deserialization constructor
			// still reads the long version 1 names.
			info.AddValue( "Version", 2);
			info.AddValue( "T", this._Title );
			info.AddValue( "P", this._PubDate );
			info.AddValue( "D", this._Description );
			info.AddValue( "A", this._Author );
			info.AddValue( "L", this._Link );
			info.AddValue( "R", this._IsReaded );
		}

		// The special deserialization constructor. This is required 
		// because the ISerializable interface is implemented. 
		protected CommentItem( SerializationInfo info, StreamingContext context ) 
		{
			// These defaults remain in place when the stored Version is neither 1 nor 2.
			this._Title = "";
			this._Description = "";
			this._PubDate = DateTime.Now;
			this._Author = "";
			this._Link = "";
			this._IsReaded = false;

			this._Item = null;
			this._LVIItem = null;

			int version = info.GetInt32("Version");

			if (version == 1) 
			{
				// Set the values of our member variables. 
				this._Title = info.GetString( "Title" );
				this._PubDate = info.GetDateTime( "PubDate" );
				this._Description = info.GetString( "Description" );
				this._Author = info.GetString( "Author" );
				this._Link = info.GetString( "Link" );
				this._IsReaded = info.GetBoolean( "IsReaded" );
			}
			else if (version == 2)
			{
				this._Title = info.GetString("T");
				this._PubDate = info.GetDateTime("P");
				this._Description = info.GetString("D");
				this._Author = info.GetString("A");
				this._Link = info.GetString("L");
				this._IsReaded = info.GetBoolean("R");
			}
		}
		#endregion
		public CommentItem( Item item )
		{
			this._Item = item;
		}
		public LVIItem LVIItem
		{
			set{this._LVIItem = value;}
			get{return this._LVIItem;}
		}
		public Item Item
		{
			set{this._Item = value;}
		}
		public Channel Channel
		{
			get{return this._Item.Channel;}
		}
		public string Title
		{
			set{this._Title = value;}
			get{return this._Title;}
		}
		public bool IsReaded
		{
			set
			{
				// Only a real change touches the channel and the row, so setting the same value
				// again does nothing; a change needs _Item to be set, since its Channel is
				// dereferenced.
				if(value!=this._IsReaded)
				{
					this._IsReaded = value;
					this._Item.Channel.IsChanged = true;

					if(this._LVIItem!=null)
						this._LVIItem.UpdateReadState(this);
				}
			}
			get{return this._IsReaded;}
		}
		public string Link
		{
			set{this._Link = value;}
			get{return this._Link;}
		}
		public string Author
		{
			get{return this._Author;}
		}
		public DateTime PubDate
		{
			set{this._PubDate = value;}
			get{return this._PubDate;}
		}
		public string Description
		{
			set{this._Description = value;}
			get{return this._Description;}
		}
		/// <summary>
		/// Returns false when there is no title child or no link child, and skips the other fields;
		/// fields already read stay set, so a node with a title but no link keeps the new _Title
		/// and returns false.
		/// </summary>
		public bool Parse( XPathNavigator xPathNavigator )
		{
			XPathNodeIterator xPathNodeIterator = xPathNavigator.Select("title");
			if(xPathNodeIterator.MoveNext())
				this._Title = xPathNodeIterator.Current.Value.Trim();
			else
				return false;

			//link
			xPathNodeIterator = xPathNavigator.Select("link");
			if(xPathNodeIterator.MoveNext())
				this._Link = xPathNodeIterator.Current.Value.Trim();
			else
				return false;

			//author
			xPathNodeIterator = xPathNavigator.SelectChildren("creator","http://purl.org/dc/elements/1.1/");
			if(xPathNodeIterator.MoveNext())
				this._Author = xPathNodeIterator.Current.Value.Trim();

			//pubDate
			xPathNodeIterator = xPathNavigator.Select("pubDate");
			if(xPathNodeIterator.MoveNext())
			{
				// If pubDate does not parse, _PubDate keeps its earlier value, which is the
				// construction time unless it was set before.
				try
				{
					this._PubDate = DateTime.Parse(xPathNodeIterator.Current.Value);
				}
				catch(FormatException)
				{
				}
			}

			//description
			xPathNodeIterator = xPathNavigator.Select("description");
			// The description is kept untrimmed because Html inserts it unencoded as markup.
			if(xPathNodeIterator.MoveNext())
				this._Description = xPathNodeIterator.Current.Value;

			return true;
		}
		public string Html
		{
			// Channel and item text is HTML-encoded before it is inserted, but Description goes
			// into the body table as raw markup.
			get 
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(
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
					"	<base href=\"" + WebUtility.HtmlEncode(this.Channel.Link) + "\">\r\n"+
					"</head>\r\n"+
					"<body>\r\n"+
					"	<table width=100% bgcolor=#cccccc cellpadding=0 cellspacing=0 border=0>\r\n"+
					"		<tr><td>\r\n");

				// The channel image link is emitted only when ImageLink is non-empty; ImageUrl and
				// ImageTitle are not checked.
				if(this.Channel.ImageLink.Length>0)
					stringBuilder.Append(
						"			<a href=\""+
						WebUtility.HtmlEncode(this.Channel.ImageLink)+
						"\">"+
						"			<img align=\"left\" border=\"0\" src=\""+
						WebUtility.HtmlEncode(this.Channel.ImageUrl)+
						"\" alt=\""+
						WebUtility.HtmlEncode(this.Channel.ImageTitle)+
						"\"></a>");

				stringBuilder.Append(
					"			&nbsp;<b>Feed: </b>\r\n"+
					"			<a href=\""+
					WebUtility.HtmlEncode(this.Channel.Link)+
					"\" class=\"black\">"+
					WebUtility.HtmlEncode(this.Channel.Title)+
					"</a>\r\n"+
					"			<br/>\r\n"+
					"			&nbsp;<b>标题: </b>\r\n"+
					"			<a href=\""+
					WebUtility.HtmlEncode(this.Link)+
					"\" class=\"black\">"+
					WebUtility.HtmlEncode(this.Title)+
					"</a>\r\n"+
					"			<br/>\r\n");
				stringBuilder.Append(
					"		</td>\r\n");
				// The right-hand author cell appears only when Author is non-empty; otherwise the
				// header row has a single cell.
				if(this.Author.Length>0)
					stringBuilder.Append(
						"		<td align=\"right\">\r\n"+
						"			<b>作者: </b>"+
						WebUtility.HtmlEncode(this.Author)+
						"&nbsp;<br/>\r\n		</td>");
				stringBuilder.Append(
					"</tr>\r\n"+
					"		<tr bgcolor=#666666 height=1>\r\n"+
					"		<td colspan=2></td></tr>\r\n"+
					"	</table>\r\n"+
					"	<table width=100% cellpadding=2 cellspacing=2 border=0>\r\n"+
					"		<tr><td>\r\n"+
					this.Description+
					"\r\n		</td></tr>\r\n"+
					"</table>\r\n"+
					"</body>\r\n"+
					"</html>");
				return stringBuilder.ToString();
			}
		}
	}
}
