/*
 * Models one node of a category tree. A category owns a list of feeds and a list of child
 * categories, and keeps a link to its parent. Each setting property pushes a new value down to
 * every feed and subcategory beneath it. A string twin of each setting translates between the
 * stored number or enum and a fixed label for a property grid. CalcItemCount sums child counts and
 * then climbs to the root, refreshing each attached tree node. Custom serialization writes the
 * settings, children and parent but not the cached counts or tree node, so those must be rebuilt
 * after loading.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BlogReader
{
	/// <summary>
	/// An object that represents a feed category.
	/// </summary>
	[System.Serializable]
	public class FeedCategory :IFeed,ISerializable
	{
		private string _Name="";
		private FeedCategory _ParentCategory=null ;


		//类别的属性
		private int _MaxAge=14;
		/// <summary>
		/// The strRefreshRate labels pair 60 with hourly and 1440 with daily, so the unit is
		/// minutes; int.MaxValue is paired with the manual label.
		/// </summary>
		private int _RefreshRate=60;
		/// <summary>
		/// int.MaxValue is the no-limit choice and the default.
		/// </summary>
		private int _MaxItemCount=int.MaxValue;
		private bool _AlertNewItem=true;
		private bool _PurgeUnreadItem=true;
		private AutoOpenLinkEnum _AutoOpenLink=AutoOpenLinkEnum.NoDescription;

		/// <summary>
		/// Owned children; every inherited setting cascades through both lists.
		/// </summary>
		private FeedCollection _Feeds=new FeedCollection();
		private FeedCategoryCollection _FeedCategorys=new FeedCategoryCollection();

		/// <summary>
		/// The tree node and the two counts are view state. GetObjectData does not write them, so
		/// after loading they are null and zero until rebuilt.
		/// </summary>
		[NonSerialized]
		private FeedTreeNode _FeedTreeNode=null;
		[NonSerialized]
		private int _ItemCount=0;
		[NonSerialized]
		private int _UnreadCount=0;

		public FeedCategory(string Name)
		{
			_Name=Name;
		}

		/// <summary>
		/// Also appends the new category to the parent's child list, so the caller must not add it
		/// again; the ParentCategory setter only stores the link.
		/// </summary>
		public FeedCategory(string Name,FeedCategory ParentCategory):this(Name)
		{
			_ParentCategory=ParentCategory;
			_ParentCategory.FeedCategorys.Add(this);
		}

		[Browsable(false)]
		public FeedCategory ParentCategory
		{
			get{return _ParentCategory;}
			set
			{
				_ParentCategory=value;
			}
		}

		[Browsable(false)]
		public FeedTreeNode FeedTreeNode
		{
			get{return _FeedTreeNode;}
			set{_FeedTreeNode=value;}
		}

		[Browsable(false)]
		public int ItemCount
		{
			get{return _ItemCount;}
			set{_ItemCount=value;}
		}

		[Browsable(false)]
		public int UnreadCount
		{
			get{return _UnreadCount;}
			set{_UnreadCount=value;}
		}

		[Browsable(false)]
		public string Description
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Reads the cached counts of direct children rather than recalculating them, so each
		/// feed's own counts must be current first. Example: feeds at 3/10 and 2/5 unread/items
		/// plus a subcategory at 1/4 give 6 unread of 19. The parent is recalculated only after
		/// this category's totals are stored, because it reads them. Each level then refreshes its
		/// tree node, which must already be set.
		/// </summary>
		public void CalcItemCount()
		{
			this._ItemCount=0;
			this._UnreadCount=0;
			foreach(Feed f in this.Feeds)
			{
				this._ItemCount+=f.ItemCount;
				this._UnreadCount+=f.UnreadCount;
			}
			foreach(FeedCategory fc in this.FeedCategorys)
			{
				this._ItemCount+=fc.ItemCount;
				this._UnreadCount+=fc.UnreadCount;
			}
			if(this.ParentCategory!=null)
				this.ParentCategory.CalcItemCount();
			this._FeedTreeNode.RefreshCount();
		}

		/// <summary>
		/// Children are deleted from the last index down, because a child category's Delete removes
		/// it from this list and counting upward would skip entries. Needs a parent, since the
		/// category finally unlinks itself from the parent's list.
		/// </summary>
		public void Delete()
		{			
			for(int i=Feeds.Count-1;i>=0;i--)
				this.Feeds[i].Delete();
			for(int j=FeedCategorys.Count-1;j>=0;j--)
				this.FeedCategorys[j].Delete();
			this._ParentCategory.FeedCategorys.Remove(this);
		}

		/// <summary>
		/// Only removes this category from the parent's list; _ParentCategory still points at the
		/// old parent until ParentCategory is reassigned.
		/// </summary>
		public void MoveOut()
		{
			this._ParentCategory.FeedCategorys.Remove(this);
		}

		/// <summary>
		/// Collects the channel found for each direct feed, skipping feeds with no match. It then
		/// appends each subcategory's results in order, so the list follows a depth-first walk.
		/// </summary>
		public ChannelCollection FindInChannels(ChannelCollection Channels)
		{
			ChannelCollection SelectedChannels=new ChannelCollection();
			foreach(Feed aFeed in this.Feeds)
			{
				Channel c=aFeed.FindInChannels(Channels);
				if(c!=null)
					SelectedChannels.Add(c);
			}
			foreach(FeedCategory newFeedCategory in this.FeedCategorys)
			{
				foreach(Channel c in newFeedCategory.FindInChannels(Channels))
					SelectedChannels.Add(c);
			}
			return SelectedChannels;
		}


		#region	纯类别属性
		[DescriptionAttribute("目录名称"),CategoryAttribute("目录设置")]
		public string Name
		{
			get{return _Name;}
			set
			{
				_Name=value;
			}
		}


		[Browsable(false)]
		public FeedCategoryCollection FeedCategorys
		{
			get{return _FeedCategorys;}
		}

		[Browsable(false)]
		public FeedCollection Feeds
		{
			get{return _Feeds;}
		}


		//类别继承的属性
		[Browsable(false)]
		public int MaxAge
		{
			get{return _MaxAge;}
			// Like every inherited setting, this overwrites the value on each feed and,
			// recursively, each subcategory, so a child's own choice is replaced when an ancestor
			// changes.
			set
			{
				foreach(Feed f in this.Feeds)
					f.MaxAge=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.MaxAge=value;
				_MaxAge=value;
			}
		}
		/// <summary>
		/// Property-grid face of MaxAge. The getter shows the default label for any day count
		/// outside the list, such as 30, without changing the stored value. The setter maps an
		/// unknown label to 14 and cascades it through MaxAge.
		/// </summary>
		[DescriptionAttribute("最大保存时间"),DefaultValue("2周(默认)"),CategoryAttribute("清除设置"),TypeConverter(typeof(MaxAgeConverter))]
		public string strMaxAge
		{
			get
			{
				switch(_MaxAge)
				{
					case 1:
						return "1天";
					case 2:
						return "2天";
					case 4:
						return "4天";
					case 7:
						return "1周";
					case 14:
						return "2周(默认)";
					case 28:
						return "4周";
					case 56:
						return "8周";
					case 182:
						return "26周";
					case 365:
						return "1年";
					case int.MaxValue:
						return "不限";
					default:
						return "2周(默认)";
				}
			}
			set
			{
				switch(value)
				{
					case "1天":
						this.MaxAge=1;
						break;
					case "2天":
						this.MaxAge=2;
						break;
					case "4天":
						this.MaxAge=4;
						break;
					case "1周":
						this.MaxAge=7;
						break;
					case "2周(默认)":
						this.MaxAge=14;
						break;
					case "4周":
						this.MaxAge=28;
						break;
					case "8周":
						this.MaxAge=56;
						break;
					case "26周":
						this.MaxAge=182;
						break;
					case "1年":
						this.MaxAge=365;
						break;
					case "不限":
						this.MaxAge=int.MaxValue;
						break;
					default:
						this.MaxAge=14;
						break;
				}
			}
		}

		[Browsable(false)]
		public int RefreshRate
		{
			get{return _RefreshRate;}
			set
			{
				foreach(Feed f in this.Feeds)
					f.RefreshRate=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.RefreshRate=value;
				_RefreshRate=value;
			}
		}
		/// <summary>
		/// Same scheme for RefreshRate: int.MaxValue is stored for the manual label, and unknown
		/// numbers or labels fall back to 60.
		/// </summary>
		[DescriptionAttribute("更新时间间隔"),DefaultValue("每小时(默认)"),CategoryAttribute("目录设置"),TypeConverter(typeof(RefreshRateConverter))]
		public string strRefreshRate
		{
			get
			{
				switch(_RefreshRate)
				{
					case 10:
						return "每10分钟";
					case 30:
						return "每30分钟";
					case 60:
						return "每小时(默认)";
					case 120:
						return "每2小时";
					case 240:
						return "每4小时";
					case 480:
						return "每8小时";
					case 1440:
						return "每天";
					case int.MaxValue:
						return "手动";
					default:
						return "每小时(默认)";
				}
			}
			set
			{
				switch(value)
				{
					case "每10分钟":
						this.RefreshRate=10;
						break;
					case "每30分钟":
						this.RefreshRate=30;
						break;
					case "每小时(默认)":
						this.RefreshRate=60;
						break;
					case "每2小时":
						this.RefreshRate=120;
						break;
					case "每4小时":
						this.RefreshRate=240;
						break;
					case "每8小时":
						this.RefreshRate=480;
						break;
					case "每天":
						this.RefreshRate=1440;
						break;
					case "手动":
						this.RefreshRate=int.MaxValue;
						break;
					default:
						this.RefreshRate=60;
						break;
				}
			}
		}

		[Browsable(false)]
		public int MaxItemCount
		{
			get{return _MaxItemCount;}
			set
			{
				foreach(Feed f in this.Feeds)
					f.MaxItemCount=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.MaxItemCount=value;
				_MaxItemCount=value;
			}
		}
		/// <summary>
		/// int.MaxValue is both the unlimited choice and the fallback for an unknown count or
		/// label.
		/// </summary>
		[DescriptionAttribute("保存项目数量"),DefaultValue("不限(默认)"),CategoryAttribute("清除设置"),TypeConverter(typeof(MaxItemCountConverter))]
		public string strMaxItemCount
		{
			get
			{
				switch(_MaxItemCount)
				{
					case int.MaxValue:
						return "不限(默认)";
					case 50:
						return "50项";
					case 100:
						return "100项";
					case 200:
						return "200项";
					case 400:
						return "400项";
					case 800:
						return "800项";
					default:
						return "不限(默认)";
				}
			}
			set
			{
				switch(value)
				{
					case "不限(默认)":
						this.MaxItemCount=int.MaxValue;
						break;
					case "50项":
						this.MaxItemCount=50;
						break;
					case "100项":
						this.MaxItemCount=100;
						break;
					case "200项":
						this.MaxItemCount=200;
						break;
					case "400项":
						this.MaxItemCount=400;
						break;
					case "800项":
						this.MaxItemCount=800;
						break;
					default:
						this.MaxItemCount=int.MaxValue;
						break;
				}
			}
		}

		[Browsable(false)]
		public bool AlertNewItem
		{
			get{return _AlertNewItem;}
			set
			{
				foreach(Feed f in this.Feeds)
					f.AlertNewItem=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.AlertNewItem=value;
				_AlertNewItem=value;
			}
		}
		[DescriptionAttribute("有新项时是否通知"),DefaultValue("是(默认)"),CategoryAttribute("目录设置"),TypeConverter(typeof(YesOrNoConverter))]
		public string strAlertNewItem
		{
			get
			{
				if(_AlertNewItem)
					return "是(默认)";
				else
					return "否";
			}
			set
			{
				// Only an exact match with the default yes label gives true; any other text sets
				// false and cascades.
				if(value.Equals("是(默认)"))
					AlertNewItem=true;
				else
					AlertNewItem=false;
			}
		}

		[Browsable(false)]
		public bool PurgeUnreadItem
		{
			get{return _PurgeUnreadItem;}
			set
			{
				foreach(Feed f in this.Feeds)
					f.PurgeUnreadItem=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.PurgeUnreadItem=value;
				_PurgeUnreadItem=value;
			}
		}
		[DescriptionAttribute("是否清除未读项"),DefaultValue("是(默认)"),CategoryAttribute("清除设置"),TypeConverter(typeof(YesOrNoConverter))]
		public string strPurgeUnreadItem
		{
			get
			{
				if(_PurgeUnreadItem)
					return "是(默认)";
				else
					return "否";
			}
			set
			{
				if(value.Equals("是(默认)"))
					PurgeUnreadItem=true;
				else
					PurgeUnreadItem=false;
			}
		}

		
		[Browsable(false)]
		public AutoOpenLinkEnum AutoOpenLink
		{
			get{return _AutoOpenLink;}
			set
			{
				foreach(Feed f in this.Feeds)
					f.AutoOpenLink=value;
				foreach(FeedCategory newFeedCategory in this.FeedCategorys)
					newFeedCategory.AutoOpenLink=value;
				_AutoOpenLink=value;
			}
		}
		/// <summary>
		/// Unknown enum values and unknown labels both fall back to NoDescription.
		/// </summary>
		[DescriptionAttribute("自动打开链接"),DefaultValue("不存在描述时(默认)"),CategoryAttribute("目录设置"),TypeConverter(typeof(AutoOpenLinkConverter))]
		public string strAutoOpenLink
		{
			get
			{
				switch(_AutoOpenLink)
				{
					case AutoOpenLinkEnum.NoDescription:
						return "不存在描述时(默认)";
					case AutoOpenLinkEnum.Alawys:
						return "总是";
					case	AutoOpenLinkEnum.Never:
						return "从不";
					default:
						return "不存在描述时(默认)";
				}
			}
			set
			{
				switch(value)
				{
					case "不存在描述时(默认)":
						AutoOpenLink=AutoOpenLinkEnum.NoDescription;
						break;
					case "总是":
						AutoOpenLink=AutoOpenLinkEnum.Alawys;
						break;
					case	"从不":
						AutoOpenLink=AutoOpenLinkEnum.Never;
						break;
					default:
						AutoOpenLink=AutoOpenLinkEnum.NoDescription;
						break;
				}
			}
		}
		#endregion


		/// <summary>
		/// Depth-first search that returns the first feed whose Url equals the argument by ordinal
		/// string comparison. Direct feeds are checked before descending; returns null when nothing
		/// matches.
		/// </summary>
		public Feed IsExistUrl(string Url)
		{
			foreach(Feed c in Feeds)
			{
				if(c.Url==Url)
					return c;
			}
			foreach(FeedCategory newFeedCategory in FeedCategorys)
			{
				Feed c=newFeedCategory.IsExistUrl(Url);
				if(c!=null)
					return c;
			}
			return null;
		}


		#region	序列化
		/// <summary>
		/// Writes a version tag of 1 plus the settings, the parent and both child collections.
		/// Counts stay zero after loading until CalcItemCount runs, which needs a tree node
		/// attached first.
		/// </summary>
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
            info.AddValue("Version", 1);
			info.AddValue("Name",this._Name); 
			info.AddValue("ParentCategory",this._ParentCategory,typeof(BlogReader.FeedCategory));
			info.AddValue("MaxAge",this._MaxAge); 
			info.AddValue("RefreshRate",this._RefreshRate); 
			info.AddValue("MaxItemCount",this._MaxItemCount); 
			info.AddValue("AlertNewItem",this._AlertNewItem); 
			info.AddValue("PurgeUnreadItem",this._PurgeUnreadItem); 
			info.AddValue("AutoOpenLink",this._AutoOpenLink,this._AutoOpenLink.GetType()); 
			info.AddValue("Feeds",this._Feeds,this._Feeds.GetType()); 
			info.AddValue("FeedCategorys",this._FeedCategorys,this._FeedCategorys.GetType()); 
		}

		/// <summary>
		/// Every field is set to its default first, so a stream whose version is not 1 yields an
		/// empty category with default settings instead of failing.
		/// </summary>
		protected FeedCategory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			_Name="";
			_ParentCategory=null ;
			_MaxAge=14;
			_RefreshRate=60;
			_MaxItemCount=int.MaxValue;
			_AlertNewItem=true;
			_PurgeUnreadItem=true;
			_AutoOpenLink=AutoOpenLinkEnum.NoDescription;
			_Feeds=new FeedCollection();
			_FeedCategorys=new FeedCategoryCollection();
			_FeedTreeNode=null;
			_ItemCount=0;
			_UnreadCount=0;


			int Version = info.GetInt32("Version");

		   if (Version==1)
			{

                this._Name = info.GetString("Name");
                this._ParentCategory = (BlogReader.FeedCategory)info.GetValue("ParentCategory", typeof(BlogReader.FeedCategory));
                this._MaxAge = info.GetInt32("MaxAge");
                this._RefreshRate = info.GetInt32("RefreshRate");
                this._MaxItemCount = info.GetInt32("MaxItemCount");
                this._AlertNewItem = info.GetBoolean("AlertNewItem");
                this._PurgeUnreadItem = info.GetBoolean("PurgeUnreadItem");
                this._AutoOpenLink = (AutoOpenLinkEnum)info.GetValue("AutoOpenLink", this._AutoOpenLink.GetType());
                this._Feeds = (FeedCollection)info.GetValue("Feeds", this._Feeds.GetType());
                this._FeedCategorys = (FeedCategoryCollection)info.GetValue("FeedCategorys", this._FeedCategorys.GetType());			
			}

		}

        #endregion 
	}

}
