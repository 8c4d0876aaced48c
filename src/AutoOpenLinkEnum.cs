/*
 * Three values numbered 1 to 3; the default zero matches none of them.
 */
namespace BlogReader
{
	public enum AutoOpenLinkEnum
	{
		NoDescription=1,
		Alawys=2,
		Never=3
	 }
}
