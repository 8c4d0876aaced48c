/*
 * Typed list wrappers over CollectionBase, one for each element type the reader keeps: items,
 * comments, channels, threads, feeds, feed categories, refresh threads, channel event args,
 * favorites, favorite categories and ints. Each class casts to and from object around the untyped
 * base.List, so every add, insert, set and remove passes through CollectionBase's validation and
 * an ArrayList underneath. The constructors are internal, so only code in this assembly creates
 * these collections; other callers receive them and edit them through the public members. The
 * classes share one shape, so a change to one usually belongs in all of them.
 */
using System;

namespace BlogReader
{
	#region ItemCollection
	/// <summary>
	/// Serializable lets the collection go through binary serialization together with its inner
	/// ArrayList; that succeeds only if the stored Item objects are serializable as well.
	/// </summary>
	[System.Serializable]
	public sealed class ItemCollection : System.Collections.CollectionBase 
	{
		/// <summary>
		/// Empty collection; it is internal, so only this assembly can build one.
		/// </summary>
		internal ItemCollection() { }
		/// <summary>
		/// Fills from an array through AddRange, so a null array gives an empty collection rather
		/// than an exception.
		/// </summary>
		internal ItemCollection(Item[] initialValue) => this.AddRange(initialValue);
		/// <summary>
		/// The getter casts the stored object back to Item. The setter goes through base.List, so a
		/// null value is rejected and an index outside 0 to Count-1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Item this[int index] { get => ((Item)base.List[index]); set => base.List[index] = value; }

		/// <summary>
		/// Appends at the end and returns the new index, which equals Count before the call.
		/// Duplicates are allowed, and a null value throws ArgumentNullException from
		/// CollectionBase's default validation.
		/// </summary>
		public int Add(Item value)
		{
			return base.List.Add(value);
		}
		public void AddRange(Item[] value)
		{
			// A null or empty array does nothing. Items are added one at a time, so a null element
			// throws only after the earlier ones are stored; for [a, null, c], only a stays added.
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
				{
					this.Add(value[i]);
				}
			}
		}
		/// <summary>
		/// Contains, IndexOf and Remove compare with Equals, which means reference equality unless
		/// Item overrides it; IndexOf returns the first match or -1.
		/// </summary>
		public bool Contains(Item value) => base.List.Contains(value);
		public void CopyTo(Item[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(Item value) => base.List.IndexOf(value);
		/// <summary>
		/// Insert accepts any index from 0 to Count; for example, Insert(0, x) on [a, b] gives [x,
		/// a, b], shifting each existing item up by one.
		/// </summary>
		public void Insert(int index, Item value) => base.List.Insert(index, value);
		/// <summary>
		/// Removes only the first match, and throws ArgumentException when the value is not in the
		/// list.
		/// </summary>
		public void Remove(Item value) => base.List.Remove(value);

	}
	#endregion
	#region CommentItemCollection
	[System.Serializable]
	public sealed class CommentItemCollection : System.Collections.CollectionBase 
	{
		internal CommentItemCollection() { }
		internal CommentItemCollection(CommentItem[] initialValue) => this.AddRange(initialValue);
		public CommentItem this[int index] { get => ((CommentItem)base.List[index]); set => base.List[index] = value; }

		/// <summary>
		/// Same contract as ItemCollection.Add: the value is appended, its index is returned and
		/// null is rejected.
		/// </summary>
		public int Add(CommentItem value)
		{
			return base.List.Add(value);
		}
		public void AddRange(CommentItem[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(CommentItem value) => base.List.Contains(value);
		public void CopyTo(CommentItem[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(CommentItem value) => base.List.IndexOf(value);
		public void Insert(int index, CommentItem value) => base.List.Insert(index, value);
		public void Remove(CommentItem value) => base.List.Remove(value);

	}
	#endregion
	#region ChannelCollection
	[System.Serializable]
	public sealed class ChannelCollection : System.Collections.CollectionBase 
	{
		internal ChannelCollection() { }
		internal ChannelCollection(Channel[] initialValue) => this.AddRange(initialValue);
		public Channel this[int index] { get => ((Channel)base.List[index]); set => base.List[index] = value; }

		public int Add(Channel value)
		{
			return base.List.Add(value);
		}
		/// <summary>
		/// For example, adding [a, b] to a collection that already holds one channel puts a at
		/// index 1 and b at index 2.
		/// </summary>
		public void AddRange(Channel[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(Channel value) => base.List.Contains(value);
		public void CopyTo(Channel[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(Channel value) => base.List.IndexOf(value);
		public void Insert(int index, Channel value) => base.List.Insert(index, value);
		public void Remove(Channel value) => base.List.Remove(value);

	}
	#endregion
	#region ThreadCollection
	[System.Serializable]
	public sealed class ThreadCollection : System.Collections.CollectionBase 
	{
		internal ThreadCollection() { }
		internal ThreadCollection(System.Threading.Thread[] initialValue) => this.AddRange(initialValue);
		public System.Threading.Thread this[int index] { get => ((System.Threading.Thread)base.List[index]); set => base.List[index] = value; }

		/// <summary>
		/// The collection holds only references; adding a Thread does not start, join or otherwise
		/// manage it.
		/// </summary>
		public int Add(System.Threading.Thread value)
		{
			return base.List.Add(value);
		}
		public void AddRange(System.Threading.Thread[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		/// <summary>
		/// Thread does not override Equals, so Contains is true only for the same Thread object,
		/// not for another thread with the same name.
		/// </summary>
		public bool Contains(System.Threading.Thread value) => base.List.Contains(value);
		public void CopyTo(System.Threading.Thread[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(System.Threading.Thread value) => base.List.IndexOf(value);
		public void Insert(int index, System.Threading.Thread value) => base.List.Insert(index, value);
		public void Remove(System.Threading.Thread value) => base.List.Remove(value);

	}
	#endregion
	#region FeedCollection
	[System.Serializable]
	public sealed class FeedCollection : System.Collections.CollectionBase 
	{
		internal FeedCollection() { }
		internal FeedCollection(Feed[] initialValue) => this.AddRange(initialValue);
		public Feed this[int index] { get => ((Feed)base.List[index]); set => base.List[index] = value; }

		public int Add(Feed value)
		{
			return base.List.Add(value);
		}
		public void AddRange(Feed[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(Feed value) => base.List.Contains(value);
		/// <summary>
		/// CopyTo writes Count entries into the array starting at index, and throws if the array
		/// has too little room from that point on.
		/// </summary>
		public void CopyTo(Feed[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(Feed value) => base.List.IndexOf(value);
		public void Insert(int index, Feed value) => base.List.Insert(index, value);
		public void Remove(Feed value) => base.List.Remove(value);

	}
	#endregion
	#region FeedCategoryCollection
	[System.Serializable]
	public sealed class FeedCategoryCollection : System.Collections.CollectionBase 
	{
		internal FeedCategoryCollection() { }
		internal FeedCategoryCollection(FeedCategory[] initialValue) => this.AddRange(initialValue);
		/// <summary>
		/// Setting an index replaces the category in place, so Count stays the same.
		/// </summary>
		public FeedCategory this[int index] { get => ((FeedCategory)base.List[index]); set => base.List[index] = value; }

		public int Add(FeedCategory value)
		{
			return base.List.Add(value);
		}
		public void AddRange(FeedCategory[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(FeedCategory value) => base.List.Contains(value);
		public void CopyTo(FeedCategory[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(FeedCategory value) => base.List.IndexOf(value);
		public void Insert(int index, FeedCategory value) => base.List.Insert(index, value);
		public void Remove(FeedCategory value) => base.List.Remove(value);

	}
	#endregion
	#region RefreshChannelThreadCollection
	[System.Serializable]
	public sealed class RefreshChannelThreadCollection : System.Collections.CollectionBase 
	{
		internal RefreshChannelThreadCollection() { }
		internal RefreshChannelThreadCollection(RefreshChannelThread[] initialValue) => this.AddRange(initialValue);
		public RefreshChannelThread this[int index] { get => ((RefreshChannelThread)base.List[index]); set => base.List[index] = value; }

		public int Add(RefreshChannelThread value)
		{
			return base.List.Add(value);
		}
		public void AddRange(RefreshChannelThread[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		/// <summary>
		/// Matching is by Equals, so two distinct refresh-thread objects count as different unless
		/// their type defines otherwise.
		/// </summary>
		public bool Contains(RefreshChannelThread value) => base.List.Contains(value);
		public void CopyTo(RefreshChannelThread[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(RefreshChannelThread value) => base.List.IndexOf(value);
		public void Insert(int index, RefreshChannelThread value) => base.List.Insert(index, value);
		public void Remove(RefreshChannelThread value) => base.List.Remove(value);

	}
	#endregion
	#region ChannelEventArgsCollection
	/// <summary>
	/// Unlike the other collections in this file, this one has no Serializable attribute, so it
	/// cannot go through binary serialization.
	/// </summary>
	public sealed class ChannelEventArgsCollection : System.Collections.CollectionBase 
	{
		internal ChannelEventArgsCollection() { }
		internal ChannelEventArgsCollection(ChannelEventArgs[] initialValue) => this.AddRange(initialValue);
		public ChannelEventArgs this[int index] { get => ((ChannelEventArgs)base.List[index]); set => base.List[index] = value; }

		public int Add(ChannelEventArgs value)
		{
			return base.List.Add(value);
		}
		public void AddRange(ChannelEventArgs[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(ChannelEventArgs value) => base.List.Contains(value);
		public void CopyTo(ChannelEventArgs[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(ChannelEventArgs value) => base.List.IndexOf(value);
		public void Insert(int index, ChannelEventArgs value) => base.List.Insert(index, value);
		public void Remove(ChannelEventArgs value) => base.List.Remove(value);

	}
	#endregion
	#region FavoriteItemCollection
	[System.Serializable]
	public sealed class FavoriteItemCollection : System.Collections.CollectionBase 
	{
		internal FavoriteItemCollection() { }
		internal FavoriteItemCollection(FavoriteItem[] initialValue) => this.AddRange(initialValue);
		public FavoriteItem this[int index] { get => ((FavoriteItem)base.List[index]); set => base.List[index] = value; }

		public int Add(FavoriteItem value)
		{
			return base.List.Add(value);
		}
		/// <summary>
		/// As in the other AddRange methods, an empty array leaves Count unchanged, and a null
		/// element stops the loop with the earlier favorites already added.
		/// </summary>
		public void AddRange(FavoriteItem[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(FavoriteItem value) => base.List.Contains(value);
		public void CopyTo(FavoriteItem[] array, int index) => base.List.CopyTo(array, index);
		/// <summary>
		/// IndexOf returns the position of the first equal favorite, or -1 when none matches.
		/// </summary>
		public int IndexOf(FavoriteItem value) => base.List.IndexOf(value);
		public void Insert(int index, FavoriteItem value) => base.List.Insert(index, value);
		public void Remove(FavoriteItem value) => base.List.Remove(value);

	}
	#endregion
	#region FavoriteCategoryCollection
	[System.Serializable]
	public sealed class FavoriteCategoryCollection : System.Collections.CollectionBase 
	{
		internal FavoriteCategoryCollection() { }
		internal FavoriteCategoryCollection(FavoriteCategory[] initialValue) => this.AddRange(initialValue);
		public FavoriteCategory this[int index] { get => ((FavoriteCategory)base.List[index]); set => base.List[index] = value; }

		public int Add(FavoriteCategory value)
		{
			return base.List.Add(value);
		}
		/// <summary>
		/// The loop runs in array order, so the categories keep the order of the input array after
		/// the existing ones.
		/// </summary>
		public void AddRange(FavoriteCategory[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		public bool Contains(FavoriteCategory value) => base.List.Contains(value);
		public void CopyTo(FavoriteCategory[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(FavoriteCategory value) => base.List.IndexOf(value);
		public void Insert(int index, FavoriteCategory value) => base.List.Insert(index, value);
		public void Remove(FavoriteCategory value) => base.List.Remove(value);

	}
	#endregion
	#region IntCollection
	[System.Serializable]
	public sealed class IntCollection : System.Collections.CollectionBase 
	{
		internal IntCollection() { }
		internal IntCollection(System.Int32[] initialValue) => this.AddRange(initialValue);
		/// <summary>
		/// Values are boxed on the way into the list and unboxed by the cast in the getter.
		/// </summary>
		public System.Int32 this[int index] { get => ((System.Int32)base.List[index]); set => base.List[index] = value; }

		/// <summary>
		/// Zero and negative numbers are ordinary values here; the null check in validation never
		/// applies to an Int32.
		/// </summary>
		public int Add(System.Int32 value)
		{
			return base.List.Add(value);
		}
		public void AddRange(System.Int32[] value)
		{
			if (value != null && value.Length > 0)
			{
				for (int i = 0; i < value.Length; i++)
					this.Add(value[i]);
			}
		}
		/// <summary>
		/// Boxed Int32 values compare by number. For example, with [5, 7, 5], Contains(5) is true
		/// and IndexOf(5) is 0.
		/// </summary>
		public bool Contains(System.Int32 value) => base.List.Contains(value);
		public void CopyTo(System.Int32[] array, int index) => base.List.CopyTo(array, index);
		public int IndexOf(System.Int32 value) => base.List.IndexOf(value);
		public void Insert(int index, System.Int32 value) => base.List.Insert(index, value);
		/// <summary>
		/// Remove(5) on [5, 7, 5] leaves [7, 5]; removing a number that is not in the list throws
		/// ArgumentException instead of doing nothing.
		/// </summary>
		public void Remove(System.Int32 value) => base.List.Remove(value);

	}
	#endregion
}
