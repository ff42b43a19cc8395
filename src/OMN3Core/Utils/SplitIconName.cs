using System;

namespace OMN3Core.Utils
{
	public static class SplitIconName
	{
		/// <summary>
		/// Needs exactly two "##" separators: "a##b##c" gives three parts, and any other count
		/// throws.
		/// </summary>
		public static string[] SplitName(string aIconName)
		{
			string[] splitName = aIconName.Split("##", StringSplitOptions.None);
			if (splitName.Length != 3)
				throw new Exception("Icon Name not containing ##");
			return splitName;
		}
	}
}
