namespace BlogReader
{
	/// <summary>
	/// NetSearch 博客搜索类型
	/// </summary>
	public enum NetSearch
	{
		/// <summary>
		/// Values start at 1, so zero matches no search site.
		/// </summary>
		FeedSter=1,
		DayPop=2,
		BlogDigger=3
	}
}
