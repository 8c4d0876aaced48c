/*
 * A tree view node that mirrors a FavoriteCategory and links to it in both directions. The
 * constructor creates a child node for each subcategory, and each of those does the same, so
 * building the root node builds the whole subtree. SetCurrentNode marks the chosen category in
 * red.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BlogReader
{
	public class FavoriteTreeNode: System.Windows.Forms.TreeNode
	{

		private FavoriteCategory _FavoriteCategory = null;
		public FavoriteTreeNode(FavoriteCategory favoriteCategory):base(favoriteCategory.Name)
		{
			this._FavoriteCategory = favoriteCategory;
			this._FavoriteCategory.FavoriteTreeNode = this;

			this.ImageIndex = 1;
			this.SelectedImageIndex = 1;
			this.Nodes.AddRange(this.CreateChildNodes(this._FavoriteCategory));
		}
		public FavoriteCategory FavoriteCategory
		{
			get{return this._FavoriteCategory;}
		}
		/// <summary>
		/// The argument is the previous current category. If it differs from this one, its node
		/// turns black and this node turns red. Returns this node's category as the new current
		/// one. A non-null argument must already have its FavoriteTreeNode set.
		/// </summary>
		public FavoriteCategory SetCurrentNode(FavoriteCategory favoriteCategory)
		{
			if(favoriteCategory != this._FavoriteCategory)
			{
				if(favoriteCategory != null)
					favoriteCategory.FavoriteTreeNode.ForeColor = Color.Black;

				this.ForeColor = Color.Red;
			}
			return this._FavoriteCategory;
		}
		private FavoriteTreeNode[] CreateChildNodes(FavoriteCategory currentCategory)
		{
			FavoriteCategoryCollection favoriteCategoryCollection = currentCategory.Categorys;
			FavoriteTreeNode[] favoriteTreeNode = new FavoriteTreeNode[favoriteCategoryCollection.Count];
			for(int i=0;i<favoriteCategoryCollection.Count;i++)
				favoriteTreeNode[i] = new FavoriteTreeNode(favoriteCategoryCollection[i]);
			return favoriteTreeNode;
		}
	}
}
