/*
 * Contract for a feed entry held in a FeedCategory, with name, counts and removal operations.
 */
namespace BlogReader
{
	/// <summary>
	/// 基本资讯项接口
	/// </summary>
	public interface IFeed
	{
		FeedCategory ParentCategory{set;get;}
		void MoveOut();
		void Delete();
		string Name{set;get;}
		string Description{get;}
		int ItemCount{set;get;}
		int UnreadCount{set;get;}
	}
}
