namespace BlogReader
{
	//可视化风格 Mozilla  XP  Win9x  DoubleDots   Lines
	public enum VisualStyles
	{
		/// <summary>
		/// Mozilla is fixed at 0; the others follow as 1 to 4.
		/// </summary>
		Mozilla=0,
		XP,
		Win9x,
		DoubleDots,
		Lines
	}
}
