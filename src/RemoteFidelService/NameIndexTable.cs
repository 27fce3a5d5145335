/*
 * Holds one static name-to-integer dictionary shared across the process.
 */
using System.Collections.Generic;

namespace RemoteFidelService
{
	internal class NameIndexTable
	{
		internal static Dictionary<string, int> NameIndex;
	}
}
