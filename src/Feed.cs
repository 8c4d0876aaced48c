/*
 * Holds the settings and runtime state of one subscribed feed (name, url, cache file, parent
 * category, refresh and purge rules) and the dropdown converters that edit them in a property
 * grid. A new feed is built from a parsed Channel: it adds itself to its category and links the
 * channel back to itself. Saved feeds are restored through ISerializable with a version key; the
 * tree node and the two counts are not saved and must be set again after loading. Each numeric or
 * enum setting has a hidden typed property and a visible string property that maps the converter's
 * labels to the stored value.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Windows;
using ICSharpCode.SharpZipLib.GZip;

namespace BlogReader
{
	[Serializable()]
	public class Feed : IFeed, ISerializable
	{
		#region 序列化
		/// <summary>
		/// Writes Version 1 followed by every persisted field under a fixed key. The deserializing
		/// constructor reads these keys only when Version is 1, so a renamed key or changed type
		/// here needs the same change there. ParentCategory is written as an object reference, so
		/// the category is saved in the same object graph.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", 1);
			info.AddValue("Name", this._Name);
			info.AddValue("Description", this._Description);
			info.AddValue("Url", this._Url);
			info.AddValue("FileName", this._FileName);
			info.AddValue("Link", this._Link);
			info.AddValue("ParentCategory", this._ParentCategory, Type.GetType("BlogReader.FeedCategory"));
			info.AddValue("LastRefresh", this._LastRefresh);
			info.AddValue("LastModified", this._LastModified);
			info.AddValue("MaxAge", this._MaxAge);
			info.AddValue("RefreshRate", this._RefreshRate);
			info.AddValue("MaxItemCount", this._MaxItemCount);
			info.AddValue("AlertNewItem", this._AlertNewItem);
			info.AddValue("PurgeUnreadItem", this._PurgeUnreadItem);
			// The runtime enum type is passed so the constructor can read the value back with the
			// same type.
			info.AddValue("AutoOpenLink", this._AutoOpenLink, this._AutoOpenLink.GetType());
		}

		/// <summary>
		/// Every field is first reset to the same defaults as the field initializers. If Version is
		/// not 1, the feed keeps those defaults instead of failing. The tree node and counts stay
		/// null and zero, so callers must assign FeedTreeNode before anything sets UnreadCount or
		/// calls UpdateCount.
		/// </summary>
		protected Feed(SerializationInfo info, StreamingContext context)
		{
			_Name = "";
			_Description = "";
			_Url = "";
			_FileName = "";
			_Link = "";
			_ParentCategory = null;			
			_LastRefresh = new DateTime();
			_LastModified = new DateTime();
			_MaxAge = 14;
			_RefreshRate = 60;
			_MaxItemCount = int.MaxValue;
			_AlertNewItem = true;
			_PurgeUnreadItem = true;
			_AutoOpenLink = AutoOpenLinkEnum.NoDescription;
			_FeedTreeNode = null;
			_ItemCount = 0;
			_UnreadCount = 0;
			// GetInt32 throws a SerializationException when the "Version" key is absent, so data
			// without it cannot be loaded.
			Int32 Version = info.GetInt32("Version");
			if (Version == 1)
			{
				_Name = info.GetString("Name");
				_Description = info.GetString("Description");
				_Url = info.GetString("Url");
				_FileName = info.GetString("FileName");
				_Link = info.GetString("Link");
				_ParentCategory = (FeedCategory)info.GetValue("ParentCategory", Type.GetType("BlogReader.FeedCategory"));
				_LastRefresh = info.GetDateTime("LastRefresh");
				_LastModified = info.GetDateTime("LastModified");
				_MaxAge = info.GetInt32("MaxAge");
				_RefreshRate = info.GetInt32("RefreshRate");
				_MaxItemCount = info.GetInt32("MaxItemCount");
				_AlertNewItem = info.GetBoolean("AlertNewItem");
				_PurgeUnreadItem = info.GetBoolean("PurgeUnreadItem");
				_AutoOpenLink = (AutoOpenLinkEnum)info.GetValue("AutoOpenLink", _AutoOpenLink.GetType());
			}

		}
		#endregion
		#region 显示属性

		/// <summary>
		/// Browsable(false) keeps this property out of the property grid. Only the str* properties
		/// and Url are shown there.
		/// </summary>
		[Browsable(false)]
		public FeedTreeNode FeedTreeNode
		{
			get { return this._FeedTreeNode; }
			set { _FeedTreeNode = value; }
		}

		[Browsable(false)]
		public string Link
		{
			get { return this._Link; }
			set { _Link = value; }
		}

		[Browsable(false)]
		public int ItemCount
		{
			get { return this._ItemCount; }
			set { _ItemCount = value; }
		}

		[Browsable(false)]
		public int UnreadCount
		{
			get { return this._UnreadCount; }
			set
			{
				_UnreadCount = value;
				// ParentCategory and _FeedTreeNode must both be non-null before a count is set.
				// An unchanged value refreshes too: on load 0 is the value a feed already has.
				this.ParentCategory.CalcItemCount(); 
				_FeedTreeNode.RefreshCount();
			}
		}

		/// <summary>
		/// Both differences are subtracted, so positive arguments mean items were removed. This
		/// refreshes the category and tree node even when both differences are zero.
		/// </summary>
		public void UpdateCount(int ItemCountDiff, int UnreadCountDiff)
		{
			_UnreadCount -= UnreadCountDiff;
			_ItemCount -= ItemCountDiff;
			this.ParentCategory.CalcItemCount();
			_FeedTreeNode.RefreshCount();
		}

		#endregion

		/// <summary>
		/// Compares by reference, which matches the link the constructor sets with channel.Feed =
		/// this. Returns the first match, or null for an empty collection or when no channel points
		/// here.
		/// </summary>
		public Channel FindInChannels(ChannelCollection Channels)
		{
			foreach (Channel channel in Channels)
			{
				if (channel.Feed == this)
					return channel;
			}
			return null;
		}

		private string _Name = "";
		private string _Description = "";
		private string _Url = "";
		private string _FileName = "";
		private string _Link = "";
		/// <summary>
		/// These initial values must stay in step with the defaults set at the top of the
		/// deserializing constructor. A new Feed and a loaded Feed without a Version 1 should look
		/// alike.
		/// </summary>
		private FeedCategory _ParentCategory = null;
		private DateTime _LastRefresh = new DateTime();
		private DateTime _LastModified = new DateTime();
		private int _MaxAge = 14;
		private int _RefreshRate = 60;
		private int _MaxItemCount = int.MaxValue;
		private bool _AlertNewItem = true;
		private bool _PurgeUnreadItem = true;
		private AutoOpenLinkEnum _AutoOpenLink = AutoOpenLinkEnum.NoDescription;

		/// <summary>
		/// These runtime-only values are not written by GetObjectData. After loading they are null
		/// and zero until the caller fills them in.
		/// </summary>
		[NonSerialized()]
		private FeedTreeNode _FeedTreeNode = null;
		[NonSerialized()]
		private int _ItemCount = 0;
		[NonSerialized()]
		private int _UnreadCount = 0;

		/// <summary>
		/// parentCategory must be non-null because the feed adds itself to its Feeds list right
		/// away. LastModified is set to now only when the channel already has items, otherwise to
		/// DateTime.MinValue. RefreshRate goes through the snapping setter, so a channel rate of 45
		/// is stored as 60.
		/// </summary>
		public Feed(FeedCategory parentCategory, Channel channel, string Url)
		{
			_Name = channel.Title;
			_Description = channel.Description;
			_Url = Url;
			_FileName = MakeFileNameFromUrl(Url);
			_LastModified = channel.Items.Count > 0 ? System.DateTime.Now : DateTime.MinValue;
			_LastRefresh = System.DateTime.Now;
			_ParentCategory = parentCategory;		
			parentCategory.Feeds.Add(this);
			this.RefreshRate = channel.RefreshRate;
			this.Link = channel.Link;
			channel.Feed = this;
		}

		/// <summary>
		/// Builds a cache path from the url. Worked example for a url ending in
		/// "//host/a/rss.xml?id=3": the part after "//" is "host/a/rss.xml?id=3", which becomes
		/// "host-a-rss.xml?id=3". The dot sits after the last '-' before '?', so ".xml" is removed,
		/// giving "host-a-rss?id=3". That becomes "host-a-rss-id=3.dat" under "cache\". If the url
		/// has no "//", LastIndexOf returns -1, so the substring starts at index 1 and the first
		/// character is dropped.
		/// </summary>
		private string MakeFileNameFromUrl(string Url)
		{
			string ret = Url.Substring(Url.LastIndexOf("//") + 2);
			
			ret = ret.Replace('/', '-');

			int pos_q = ret.LastIndexOf("?");
			int pos_d = ret.LastIndexOf(".");
			// Only a dot in the last path segment starts an extension; a dot of the host or of a
			// folder stays, so that feeds of one host get their own names.
			if (pos_d > 0 && pos_d > ret.LastIndexOf('-', pos_q > 0 ? pos_q : ret.Length - 1))
				if (pos_q > 0 && pos_d < pos_q)
					ret = ret.Remove(pos_d, pos_q - pos_d);
				else
					ret = ret.Remove(pos_d, ret.Length - pos_d);

			ret = ret.Replace('?', '-');
			ret += ".dat";

			// "cache" is relative to the current working directory. The returned path is relative
			// as well, so file access depends on that directory not changing.
			if (!Directory.Exists("cache"))
				Directory.CreateDirectory("cache");
			return "cache\\" + ret;
		}

		#region 属性

		[Category("Feed设置"), Description("返回Feed Url。")]
		public string Url
		{
			get { return this._Url; }
		}

		[Browsable(false)]
		public FeedCategory ParentCategory
		{
			get { return this._ParentCategory; }
			set { this._ParentCategory = value; }
		}

		/// <summary>
		/// Only removes the feed from its category's list. _ParentCategory still names the old
		/// category until ParentCategory is assigned.
		/// </summary>
		public void MoveOut()
		{
			_ParentCategory.Feeds.Remove(this);			
		}

		/// <summary>
		/// Deletes the cache file and its ".des" companion, skipping any that do not exist, then
		/// unlinks the feed from its category. A File.Delete failure throws before the unlink, so
		/// the feed stays listed.
		/// </summary>
		public void Delete()
		{
			if (File.Exists(_FileName))
				File.Delete(_FileName);
			if (File.Exists(this.desFileName))
				File.Delete(this.desFileName);

			_ParentCategory.Feeds.Remove(this);
		}

		[Category("Feed设置"), Description("返回或设置Feed名称。")]
		public string Name
		{
			get { return this._Name; }
			set { _Name = value; }
		}

		[Browsable(false)]
		public string FileName
		{
			get { return this._FileName; }
		}

		[Browsable(false)]
		public string desFileName
		{
			get { return this._FileName + ".des"; }
		}		

		[Browsable(false)]
		public string Description
		{
			get { return this._Description; }
		}

		[Browsable(false)]
		public DateTime LastRefresh
		{
			get { return this._LastRefresh; }
			set { _LastRefresh = value; }
		}

		[Browsable(false)]
		public DateTime LastModified
		{
			get { return this._LastModified; }
			set { _LastModified = value; }
		}

		[Browsable(false)]
		public int MaxAge
		{
			get { return this._MaxAge; }
			set { _MaxAge = value; }
		}


		/// <summary>
		/// The getter maps a day count to a label. Any unlisted count, for example 10, reads as the
		/// 14-day default, and saving the grid then stores 14. The setter maps any label it does
		/// not know to 14. int.MaxValue means no age limit.
		/// </summary>
		[DefaultValue("2周(默认)")]
		[TypeConverter(typeof(MaxAgeConverter)), Description("最大保存时间"), Category("清除设置")]
		public string strMaxAge
		{
			get 
			{
				switch (_MaxAge)
				{
					case 1: return "1天"; 
					case 2: return "2天"; 
					case 4: return "4天"; 
					case 14: return "2周(默认)"; 
					case 7: return "1周"; 
					case 28: return "4周"; 
					case 56: return "8周"; 
					case 182: return "26周"; 
					case 365: return "1年"; 
					case int.MaxValue: return "不限"; 
					default: return "2周(默认)"; 
				}
			}
			set 
			{
                switch (value)
				{
					case "1天": _MaxAge = 1; break;
                    case "2天": _MaxAge = 2; break;
                    case "4天": _MaxAge = 4; break;
                    case "1周": _MaxAge = 7; break;
                    case "2周(默认)": _MaxAge = 14; break;
                    case "4周": _MaxAge = 28; break;
                    case "8周": _MaxAge = 56; break;
                    case "26周": _MaxAge = 182; break;
                    case "1年": _MaxAge = 365; break;
                    case "不限": _MaxAge = int.MaxValue; break;
                    default: _MaxAge = 14; break; 
				}
			}
		}


		[Browsable(false)]
		public int RefreshRate
		{
			get
			{
				return this._RefreshRate;
			}
			set
			{
				// Values are snapped up to the nearest step: 0 or negative becomes 10, 45 becomes
				// 60, 500 becomes 1440. The manual value int.MaxValue also becomes 1440 here, so it
				// can be kept only through strRefreshRate.
				if (value <= 10)
					_RefreshRate = 10;
				else if (value <= 30)
					_RefreshRate = 30;
				else if (value <= 60)
					_RefreshRate = 60;
				else if (value <= 120)
					_RefreshRate = 120;
				else if (value <= 240)
					_RefreshRate = 240;
				else if (value <= 480)
					_RefreshRate = 480;
				else
					_RefreshRate = 1440;

			}
		}

		/// <summary>
		/// Unlike RefreshRate, this setter stores the minutes directly without snapping. An unknown
		/// label stores 60, and an unlisted stored value reads as the hourly label.
		/// </summary>
		[DefaultValue("每小时(默认)")]
		[Category("Feed设置"),
		Description("更新时间间隔"),
		TypeConverter(typeof(RefreshRateConverter))]
		public string strRefreshRate
		{
			get 
			{
				switch (_RefreshRate)
				{
					case 10: return "每10分钟";
					case 30: return "每30分钟";
					case 60: return "每小时(默认)";
					case 120: return "每2小时";
					case 240: return "每4小时";
					case 480: return "每8小时";
					case 1440: return "每天";
					case int.MaxValue: return "手动";
					default: return "每小时(默认)"; 
				}
			}
			set 
			{
				switch (value)
				{
					case "每10分钟" : _RefreshRate = 10; break;
					case "每30分钟" : _RefreshRate = 30; break;
					case "每小时(默认)" : _RefreshRate = 60; break;
					case "每2小时" : _RefreshRate = 120; break;
					case "每4小时": _RefreshRate = 240; break;
					case "每8小时": _RefreshRate = 480; break;
					case "每天": _RefreshRate = 1440; break;
					case "手动": _RefreshRate = int.MaxValue; break;
					default : _RefreshRate = 60; break;
				}
			}
		}


		[Browsable(false)]
		public int MaxItemCount
		{
			get { return this._MaxItemCount; }
			set { _MaxItemCount = value; }
		}

		/// <summary>
		/// int.MaxValue stands for no item limit. Any other count outside 50, 100, 200, 400 and 800
		/// reads as that unlimited label, and saving through the grid then turns it into
		/// int.MaxValue.
		/// </summary>
		[DefaultValue("不限(默认)")]
		[TypeConverter(typeof(MaxItemCountConverter))]
		[Category("清除设置"), Description("保存项目数量")]
		public string strMaxItemCount
		{
			get
			{
				switch (_MaxItemCount)
				{
					case int.MaxValue: return "不限(默认)";
					case 50: return "50项";
					case 100: return "100项";
					case 200: return "200项";
					case 400: return "400项";
					case 800: return "800项";
					default : return "不限(默认)";
				}
			}
			set 
			{
				switch (value)
				{
					case "不限(默认)" : _MaxItemCount = int.MaxValue; break;
					case "50项" : _MaxItemCount = 50; break;
					case "100项" : _MaxItemCount = 100; break;
					case "200项" : _MaxItemCount = 200; break;
					case "400项": _MaxItemCount = 400; break;
					case "800项": _MaxItemCount = 800; break;
					default : _MaxItemCount = int.MaxValue; break;
				}
			}
		}
		
		[Browsable(false)]
		public bool AlertNewItem
		{
			get { return this._AlertNewItem; }
			set { _AlertNewItem = value; }
		}

		[DefaultValue("是(默认)")]
		[Category("Feed设置"),  
		Description("有新项时是否通知"), 
		TypeConverterAttribute(typeof(YesOrNoConverter))]
		public string strAlertNewItem
		{
			get
			{
				if (_AlertNewItem)
					return "是(默认)";
				else
					return "否";
			}
			// Only an exact match of the default-yes label sets true. Any other text, including
			// the "no" label, sets false. A null value throws because Equals is called on it.
			set
			{
                if (value.Equals("是(默认)"))
					_AlertNewItem = true;
				else
					_AlertNewItem = false;
			}
		}

		[Browsable(false)]
		public bool PurgeUnreadItem
		{
			get { return this._PurgeUnreadItem; }
			set { _PurgeUnreadItem = value; }
		}

		[DefaultValue("是(默认)")]
		[Category("清除设置"), 
		Description("是否清除未读项"), 
		TypeConverterAttribute(typeof(YesOrNoConverter))]
		public string strPurgeUnreadItem
		{
			get
			{
				if (_PurgeUnreadItem)
					return "是(默认)";
				else
					return "否";
			}
			// Same rule as strAlertNewItem: exact match of the yes label means true, anything else
			// means false, and null throws.
			set
			{
                if (value.Equals("是(默认)"))
					_PurgeUnreadItem = true;
				else
					_PurgeUnreadItem = false;
			}
		}

		[Browsable(false)]
		public AutoOpenLinkEnum AutoOpenLink
		{
			get { return this._AutoOpenLink; }
			set { _AutoOpenLink = value; }
		}

		[DefaultValue("不存在描述时(默认)")]
		[Category("Feed设置"), 
		Description("自动打开链接"), 
		TypeConverterAttribute(typeof(AutoOpenLinkConverter))]
		public string strAutoOpenLink
		{
			get 
			{
				switch (_AutoOpenLink)
				{
					case AutoOpenLinkEnum.NoDescription: return "不存在描述时(默认)";
					case AutoOpenLinkEnum.Alawys: return "总是";
					case AutoOpenLinkEnum.Never: return "从不";
					default : return "不存在描述时(默认)";
				}
			}
			// The case labels must match AutoOpenLinkConverter's strings exactly. An unmatched
			// string silently becomes NoDescription.
			set 
			{
				switch (value)
				{
                    case "不存在描述时(默认)": _AutoOpenLink = AutoOpenLinkEnum.NoDescription; break;
                    case "总是": _AutoOpenLink = AutoOpenLinkEnum.Alawys; break;
                    case "从不": _AutoOpenLink = AutoOpenLinkEnum.Never; break;
					default : _AutoOpenLink = AutoOpenLinkEnum.NoDescription; break;
				}
			}
		}


		#endregion
	}

	/// <summary>
	/// Supplies the fixed dropdown labels for strAutoOpenLink. Because the values are exclusive,
	/// the grid offers only these strings, so the property setter normally receives one of its case
	/// labels.
	/// </summary>
	public class AutoOpenLinkConverter : TypeConverter
	{
		private ArrayList values;
		public AutoOpenLinkConverter()
		{
            this.values = new ArrayList(new string[] { "不存在描述时(默认)", "总是", "从不" }); 
		}

		/// <summary>
		/// Returning true makes the grid ask GetStandardValues for a list instead of showing a free
		/// text box.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		/// <summary>
		/// Exclusive means typed text outside the list is not offered as a valid choice, which
		/// keeps the string setters away from their default branches.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection svc =new StandardValuesCollection(values);		
			return svc;
		}
	}

	/// <summary>
	/// The list order is the dropdown order, with manual first. "手动" is the only label that stores
	/// int.MaxValue, since the numeric RefreshRate setter snaps that value to 1440.
	/// </summary>
	public class RefreshRateConverter : TypeConverter
	{
		private ArrayList values;
		public RefreshRateConverter()
		{
			this.values = new ArrayList(new string[] {"手动", "每10分钟", "每30分钟", "每小时(默认)", "每2小时", "每4小时", "每8小时", "每天"});
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection svc =new StandardValuesCollection(values);		
			return svc;
		}
	}

	/// <summary>
	/// Labels must match the strMaxAge switch exactly. The "不限" entry maps to int.MaxValue days.
	/// </summary>
	public class MaxAgeConverter : TypeConverter
	{
		private ArrayList values;
		public MaxAgeConverter()
		{
			this.values = new ArrayList(new string[] { "不限", "1天", "2天", "4天", "1周", "2周(默认)" , "4周", "8周", "26周", "1年"});
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection svc =new StandardValuesCollection(values);		
			return svc;
		}
	}

	/// <summary>
	/// Labels must match the strMaxItemCount switch. A label added here without a matching case
	/// would be saved as the unlimited value.
	/// </summary>
	public class MaxItemCountConverter : TypeConverter
	{
		private ArrayList values;
		public MaxItemCountConverter()
		{
			this.values = new ArrayList(new string[] { "不限(默认)", "50项", "100项", "200项", "400项", "800项"});
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection svc =new StandardValuesCollection(values);		
			return svc;
		}
	}

	/// <summary>
	/// Shared by both boolean properties, whose setters test only for the first label, so the
	/// second entry always means false.
	/// </summary>
	public class YesOrNoConverter : TypeConverter
	{
		private ArrayList values;
		public YesOrNoConverter()
		{
			this.values = new ArrayList(new string[] {"是(默认)", "否"});
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StandardValuesCollection svc =new StandardValuesCollection(values);		
			return svc;
		}
	}
}
