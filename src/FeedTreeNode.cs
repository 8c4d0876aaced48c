/*
 * Tree view node bound to either one feed or one category, exposed through IFeed. A category node
 * builds its whole subtree at construction by recursing through CreateChildNodes. A non-simple
 * node stores itself as the model's FeedTreeNode and listens to its own CountChanged, so a
 * RefreshCount call from the model ends in RefreshText on the UI thread; simple nodes skip both
 * steps. The node also answers whether a feed lies beneath it and flattens a category into fresh
 * channels.
 */
using System;
using System.Windows.Forms;


namespace BlogReader
{
	/// <summary>
	/// A tree node that shows a feed or a feed category.
	/// </summary>
	public class FeedTreeNode:TreeNode
	{
		#region	Private Members
		/// <summary>
		/// Each constructor sets either the feed or the category, and _IFeed holds whichever one it
		/// is.
		/// </summary>
		private FeedCategory _FeedCategory=null;
		private Feed _Feed=null;
		private	IFeed _IFeed=null;
		#endregion

		#region	Constructors

		public event EventHandler CountChanged;

		public IFeed IFeed
		{
			get{return this._IFeed;}
		}

		public FeedTreeNode(Feed feed):this(feed,false)
		{
			this._Feed=feed;
			this._Feed.FeedTreeNode=this ;
			this._IFeed=feed;
			this.ImageIndex=0;
			this.SelectedImageIndex=0;
			this.CountChanged+=new EventHandler(FeedTreeNode_CountChanged);
		}

		/// <summary>
		/// 简化的构造方法,不监视事件
		/// </summary>
		/// <param name="feed"></param>
		/// <param name="isSimple"></param>
		public FeedTreeNode(Feed feed,bool isSimple):base(feed.Name)
		{
			this._Feed=feed;
			this._IFeed=feed;
			this.ImageIndex=0;
			this.SelectedImageIndex=0;
			// A simple node leaves the feed's back-pointer alone, so a second view of the same
			// feed does not take over count refreshes from the main tree.
			if(!isSimple )
			{
				this._Feed.FeedTreeNode=this ;
				this.CountChanged+=new EventHandler(FeedTreeNode_CountChanged);
			}
		}


		public  FeedTreeNode(FeedCategory feedCategory) :this(feedCategory,false)
		{
		}


		public  FeedTreeNode(FeedCategory feedCategory,bool isSimple) : base(feedCategory.Name)
		{
			this._FeedCategory= feedCategory;
			this._IFeed=feedCategory;
			this.ImageIndex=1;
			this.SelectedImageIndex=1;
			// Children are built before the back-pointer is set, with the same isSimple flag
			// carried down the subtree.
			base.Nodes.AddRange(this.CreateChildNodes(_FeedCategory,isSimple)) ;
			if(!isSimple )
			{
				this._FeedCategory.FeedTreeNode=this;
				this.CountChanged+=new EventHandler(FeedTreeNode_CountChanged);
			}
		}

		#endregion

		#region	Event Handler
		private void FeedTreeNode_CountChanged(object sender, EventArgs e)
		{
			// CountChanged may be raised off the UI thread, so the text update goes through the
			// owning TreeView's Invoke; the node must already belong to a tree.
			this.TreeView.Invoke(new MethodInvoker(RefreshText));
		}
		#endregion

		public void RefreshCount()
		{
			this.CountChanged(this,new EventArgs());
		}

		public void RefreshText()
		{
			// A feed named News with 3 unread of 10 items shows News(3/10).
			this.Text=this._IFeed.Name+'('+this._IFeed.UnreadCount+'/'+this._IFeed.ItemCount+')';
		}

		public FeedCategory FeedCategory
		{
			get{return this._FeedCategory;}
		}

		public Feed Feed
		{
			get{return this._Feed;}
		}

		/// <summary>
		/// 判断该Feed是否存在
		/// </summary>
		/// <param name="feed"></param>
		/// <returns></returns>
		public bool IsExistFeed(Feed feed)
		{
			// A feed node compares its own feed by reference; a category node searches its
			// descendants.
			if(this.Feed!=null)
				if(this.Feed==feed)
					return true;
				else
					return false;
			else
				return IsExistFeed(feed,this);
		}

		/// <summary>
		/// 递归判断该Feed是否存在
		/// </summary>
		/// <param name="feed"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private bool IsExistFeed(Feed feed,FeedTreeNode node)
		{
			// Category children are searched recursively, and the first match ends the walk.
			foreach(FeedTreeNode childNode in node.Nodes)
			{
				if(childNode.Feed!=null)
				{
					if(childNode.Feed==feed)
						return true;
				}
				else
					if(IsExistFeed(feed,childNode))
						return true;
			}
			return false;
		}
		/// <summary>
		/// Builds a new Channel for each feed in this category and its subcategories, direct feeds
		/// before each subcategory's feeds.
		/// </summary>
		public ChannelCollection LoadChannel()
		{
			ChannelCollection Channels=new ChannelCollection() ;
			LoadChannel(this._FeedCategory,Channels);
			return Channels;
		}

		private void LoadChannel(FeedCategory feedCategory,ChannelCollection Channels)
		{
			Channel c;
			foreach(Feed f in feedCategory.Feeds)
			{
				c=new Channel(f);
				Channels.Add(c);
			}
			foreach(FeedCategory newFeedCategory in feedCategory.FeedCategorys)
				LoadChannel(newFeedCategory,Channels);
		}

		private FeedTreeNode[] CreateChildNodes(FeedCategory currentCategory, bool isSimple)
		{
			FeedCollection feeds=currentCategory.Feeds ;
			FeedCategoryCollection feedCategorys=currentCategory.FeedCategorys ;
			// Feeds fill the first slots and categories the rest. With 2 feeds and 3 categories,
			// slots 0-1 hold feeds and slots 2-4 take categories 0-2 through i - feeds.Count.
			FeedTreeNode[] childeNodes=new FeedTreeNode[feeds.Count+feedCategorys.Count] ;

			for(int i=0;i<feeds.Count;i++)
				childeNodes[i] = new FeedTreeNode(feeds[i] ,isSimple);
			for (int i = feeds.Count; i < feeds.Count + feedCategorys.Count; i++)
				childeNodes[i] = new FeedTreeNode(feedCategorys[i - feeds.Count] ,isSimple);
			return childeNodes;
		}
	}
}
