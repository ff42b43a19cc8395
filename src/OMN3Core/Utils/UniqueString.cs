using System;
using System.Collections.Generic;
using System.Linq;

namespace OMN3Core.Utils
{
	public static class UniqueString
	{
		/// <summary>
		/// Adds " 1", " 2", … until the name is not in aList. For example, with "Route" and "Route
		/// 1" present, the result is "Route 2". The comparison is case-sensitive.
		/// </summary>
		public static string MakeUnique(List<string> aList, string aString)
		{
			int Cnt = 1;
			string retStr = aString;
			while (aList.Contains(retStr))
			{
				retStr = aString + " " + Cnt.ToString();
				Cnt++;
			}
			return retStr;
		}
	}
}
