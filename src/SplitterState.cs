namespace BlogReader
{
	/// <summary>
	/// 狀態
	/// </summary>
	public enum SplitterState
	{
		/// <summary>
		/// Expanding and Collapsing are transitions between Collapsed and Expanded.
		/// </summary>
		Collapsed,
		Expanding,
		Expanded,
		Collapsing
	}
}
