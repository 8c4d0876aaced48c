/*
 * A saved copy of a feed item filed under a favourite category. The constructor copies the channel
 * and item fields, so the favourite no longer depends on the live Item. Its IItem setters ignore
 * their input, IsReaded is always true and Channel is always null. Html renders from the copied
 * fields and adds a source-site line. Serialization writes the copied fields and the owning
 * category under version 2 short keys, and still reads version 1 long names.
 */
using System;
using System.Net;
using System.Text;

namespace BlogReader
{
	[Serializable]
	public class FavoriteItem : System.Runtime.Serialization.ISerializable,IItem
	{
		#region 成员变量定义
		private string _ChannelTitle = "";
		private string _ChannelLink = "";
		private string _Title = "";
		private string _Description = "";
		private DateTime _PubDate = DateTime.Now;
		private string _Author = "";
		private string _Link = "";
		private string _SourceUrl = "";
		private string _SourceTitle = "";
		private string _Subject = "";

		/// <summary>
		/// Serialized with the item, and the category serializes its own items, so the whole
		/// category tree travels with each favourite.
		/// </summary>
		private FavoriteCategory _FavoriteCategory = null;

		[NonSerialized]
		private LVIItem _LVIItem = null;

		#endregion
		#region 属性
		public LVIItem LVIItem
		{
			set{this._LVIItem = value;}
			get{return this._LVIItem;}
		}

		public FavoriteCategory FavoriteCategory
		{
			set{this._FavoriteCategory = value;}
			get{return this._FavoriteCategory;}
		}
		#endregion
		/// <summary>
		/// The fields are copied once at construction, so later changes to item are not seen. The
		/// constructor records favoriteCategory but does not add itself to favoriteCategory.Items.
		/// </summary>
		public FavoriteItem(Item item, FavoriteCategory favoriteCategory)
		{
			this._FavoriteCategory = favoriteCategory;
			this._ChannelLink = item.Channel.Link;
			this._ChannelTitle = item.Channel.Title;
			this._Title = item.Title;
			this._Description = item.Description;
			this._PubDate = item.PubDate;
			this._Author = item.Author;
			this._Link = item.Link;
			this._Subject = item.Subject;
			this._SourceTitle = item.SourceTitle;
			this._SourceUrl = item.SourceUrl;
		}
		/// <summary>
		/// Always removes the item from its category, but removes the list row only when a row is
		/// attached and still belongs to a ListView.
		/// </summary>
		public void Remove()
		{
			this._FavoriteCategory.Items.Remove(this);
			if(this._LVIItem != null && this._LVIItem.ListView != null)
				this._LVIItem.Remove();
		}
		#region IItem成员,属性均只读
		public string Title
		{
			// The empty setters keep the IItem contract while leaving the copy fixed after
			// construction.
			set
			{
			}
			get{return this._Title;}
		}
		public string ChannelTitle
		{
			get{return this._ChannelTitle;}
		}
		public string Subject
		{
			get{return this._Subject;}
		}
		public string Author
		{
			get{return this._Author;}
		}
		public DateTime PubDate
		{
			set
			{
			}
			get{return this._PubDate;}
		}
		public string Description
		{
			set
			{
			}
			get{return this._Description;}
		}
		public string Link
		{
			set
			{
			}
			get{return this._Link;}
		}
		public bool IsReaded
		{
			set
			{
			}
			// A favourite always counts as read.
			get{return true;}
		}
		public Channel Channel
		{
			set
			{
			}
			// Always null, so code that handles an IItem must not dereference Channel for a
			// favourite.
			get{return null;}
		}
		public string Html
		{
			// Unlike CommentItem, the header uses the stored channel link and title and shows no
			// channel image; Description is inserted unencoded.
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
					"	<base href=\"" + WebUtility.HtmlEncode(this._ChannelLink) + "\">\r\n"+
					"</head>\r\n"+
					"<body>\r\n"+
					"	<table width=100% bgcolor=#cccccc cellpadding=0 cellspacing=0 border=0>\r\n"+
					"		<tr><td>\r\n");

				stringBuilder.Append(
					"			&nbsp;<b>Feed: </b>\r\n"+
					"			<a href=\""+
					WebUtility.HtmlEncode(this._ChannelLink)+
					"\" class=\"black\">"+
					WebUtility.HtmlEncode(this._ChannelTitle)+
					"</a>\r\n"+
					"			<br/>\r\n"+
					"			&nbsp;<b>标题: </b>\r\n"+
					"			<a href=\""+
					WebUtility.HtmlEncode(this._Link)+
					"\" class=\"black\">"+
					WebUtility.HtmlEncode(this._Title)+
					"</a>\r\n"+
					"			<br/>\r\n");

				// The source line is added only when _SourceTitle is non-empty, with _SourceUrl
				// shown as an XML button link.
				if(this._SourceTitle.Length>0)
					stringBuilder.Append(
						"			&nbsp;<b>源站点: </b>\r\n"+
						"			<a href=\""+
						WebUtility.HtmlEncode(this._SourceUrl)+
						"\" class=\"rssButton\" title=\"Drag this link.\">XML</a>\r\n"+
						"			 "+
						WebUtility.HtmlEncode(this._SourceTitle)+
						"\r\n");

				stringBuilder.Append(
					"		</td>\r\n");
				if(this._Author.Length>0)
					stringBuilder.Append(
						"		<td align=\"right\">\r\n"+
						"			<b>作者: </b>"+
						WebUtility.HtmlEncode(this._Author)+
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

		#endregion
		#region 序列化方法
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,SerializationFormatter=true)]
		public virtual void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) 
		{
			// Writes version 2 so that the deserialization constructor reads the short keys below.
			info.AddValue("Version", 2);
			info.AddValue("CT", this._ChannelTitle);
			info.AddValue("CL", this._ChannelLink);
			info.AddValue("T",  this._Title);
			info.AddValue("P", this._PubDate);
			info.AddValue("D", this._Description);
			info.AddValue("A", this._Author);
			info.AddValue("L", this._Link);
			info.AddValue("SU", this._SourceUrl);
			info.AddValue("ST", this._SourceTitle);
			info.AddValue("S", this._Subject);
			// _FavoriteCategory must be non-null here, because GetType is called on it.
			info.AddValue("FC", this._FavoriteCategory,this._FavoriteCategory.GetType());
		}
		
		// The special deserialization constructor. This is required 
		// because the ISerializable interface is implemented. 
		protected FavoriteItem( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) 
		{
			this._ChannelTitle = "";
			this._ChannelLink = "";
			this._Title = "";
			this._Description = "";
			this._PubDate = DateTime.Now;
			this._Author = "";
			this._Link = "";
			this._SourceUrl = "";
			this._SourceTitle = "";
			this._Subject = "";
			this._FavoriteCategory = null;
			this._LVIItem = null;

			// The two ifs are independent; a version other than 1 or 2 leaves every field at the
			// defaults above.
			int version = info.GetInt32("Version");

			if (version == 1) 
			{
				// Set the values of our member variables. 
				this._Title = info.GetString( "Title" );
				this._ChannelTitle = info.GetString( "ChannelTitle" );
				this._ChannelLink = info.GetString( "ChannelLink" );
				this._PubDate = info.GetDateTime( "PubDate" );
				this._Description = info.GetString( "Description" );
				this._Author = info.GetString( "Author" );
				this._Link = info.GetString( "Link" );
				this._SourceUrl = info.GetString( "SourceUrl" );
				this._SourceTitle = info.GetString( "SourceTitle" );
				this._Subject = info.GetString( "Subject" );
				this._FavoriteCategory = (FavoriteCategory)info.GetValue( "FavoriteCategory", System.Type.GetType("BlogReader.FavoriteCategory") );
			}

			if (version == 2) 
			{
				// Set the values of our member variables. 
				this._Title = info.GetString( "T" );
				this._ChannelTitle = info.GetString( "CT" );
				this._ChannelLink = info.GetString( "CL" );
				this._PubDate = info.GetDateTime( "P" );
				this._Description = info.GetString( "D" );
				this._Author = info.GetString( "A" );
				this._Link = info.GetString( "L" );
				this._SourceUrl = info.GetString( "SU" );
				this._SourceTitle = info.GetString( "ST" );
				this._Subject = info.GetString( "S" );
				this._FavoriteCategory = (FavoriteCategory)info.GetValue( "FC", System.Type.GetType("BlogReader.FavoriteCategory") );
			}
		}
		#endregion
	}
}
