/*
 * A category in a tree of favourites that holds saved items, child categories and a link to its
 * parent. Constructing with a parent adds the new category to that parent's Categorys. Delete
 * empties the category, deletes its children recursively and then detaches it. IsExistItem
 * searches the whole subtree by link. Serialization writes the name, the parent, the children and
 * the items, but never the tree node.
 */
using System;
using System.Runtime.Serialization;

namespace BlogReader
{
	[Serializable]
	public class FavoriteCategory : ISerializable
	{
		private string _Name = "";
		private FavoriteCategory _ParentCategory = null;
		private FavoriteItemCollection _Items = new FavoriteItemCollection();
		private FavoriteCategoryCollection _Categorys = new FavoriteCategoryCollection();

		[NonSerialized]
		private FavoriteTreeNode _FavoriteTreeNode = null;

		#region 序列化方法
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,SerializationFormatter=true)]
		public virtual void GetObjectData( SerializationInfo info, StreamingContext context ) 
		{
			info.AddValue("Version", 1);
			info.AddValue("Name", this._Name);
			// The parent is written as an object reference, so serializing any category also
			// serializes the tree above it.
			info.AddValue("ParentCategory", this._ParentCategory, System.Type.GetType("BlogReader.FavoriteCategory"));
			info.AddValue("Categorys", this._Categorys, this._Categorys.GetType());
			info.AddValue("Items", this._Items, this._Items.GetType());
		}
		
		// The special deserialization constructor. This is required 
		// because the ISerializable interface is implemented. 
		protected FavoriteCategory( SerializationInfo info, StreamingContext context ) 
		{
			this._Name = "";
			this._ParentCategory = null;
			this._Items = new FavoriteItemCollection();
			this._Categorys = new FavoriteCategoryCollection();
			this._FavoriteTreeNode = null;

			int version = info.GetInt32("Version");
			// Any other version leaves an empty, unnamed category with no parent.
			if (version == 1) 
			{
				// Set the values of our member variables. 
				this._Name = info.GetString("Name");
				this._ParentCategory = (FavoriteCategory)info.GetValue("ParentCategory", System.Type.GetType("BlogReader.FavoriteCategory"));
				this._Categorys = (FavoriteCategoryCollection)info.GetValue("Categorys", this._Categorys.GetType());
				this._Items = (FavoriteItemCollection)info.GetValue("Items", this._Items.GetType());
			}
		}
		#endregion
	
		
		public FavoriteTreeNode FavoriteTreeNode
		{
			set{this._FavoriteTreeNode = value;}
			get{return this._FavoriteTreeNode;}
		}
		public string Name
		{
			set{this._Name = value;}
			get{return this._Name;}
		}
		public FavoriteCategory ParentCategory
		{
			set{this._ParentCategory = value;}
			get{return this._ParentCategory;}
		}
		public FavoriteItemCollection Items
		{
			get{return this._Items;}
		}
		public FavoriteCategoryCollection Categorys
		{
			get{return this._Categorys;}
		}
		public FavoriteCategory(string name)
		{
			this._Name = name;
		}
		public FavoriteCategory(string name,FavoriteCategory parentCategory):this(name)
		{
			this._ParentCategory = parentCategory;
			// Requires a non-null parentCategory.
			this._ParentCategory.Categorys.Add(this);
		}
		public void Delete()
		{
			this._Items.Clear();
			// Counts down because each child's Delete removes it from this Categorys, which would
			// shift later indices in an upward loop.
			for(int i=Categorys.Count-1;i>=0;i--)
				this.Categorys[i].Delete();

			// Fails on a category whose _ParentCategory is null, such as a root.
			this._ParentCategory.Categorys.Remove(this);
		}
		public void MoveOut()
		{
			// Detaches from the parent but keeps _ParentCategory, the items and the children
			// unchanged.
			this._ParentCategory.Categorys.Remove(this);
		}
		public bool IsExistItem(string link)
		{
			return this.IsExistItem(link,this);
		}
		/// <summary>
		/// Depth-first search that checks a category's own items before its children and compares
		/// links as exact strings.
		/// </summary>
		private bool IsExistItem(string link,FavoriteCategory favoriteCategory)
		{
			foreach(FavoriteItem item in favoriteCategory.Items)
				if(item.Link == link)
					return true;

			foreach(FavoriteCategory category in favoriteCategory.Categorys)
				if(this.IsExistItem(link,category))
					return true;

			return false;
		}
	}
}
