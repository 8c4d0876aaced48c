/*
 * Two assembly-wide static Hashtables that stay null until other code assigns them.
 */
using System.Collections;

internal class SharedTables
{
	internal static Hashtable Table1;
	internal static Hashtable Table2;
}
