using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace OMN3Core.Utils
{
	public static class UserIDHelper
	{
		public static string GetLongUserId(long aShortUserId)
		{
			/* To generate a long UserId for a given int ShortUserId, use the following algorithm:
			 * Turn the ShortUserId into an 11 character string, including leading zeros if necessary.
			 * Start to build the LongUserId string. 
			 * Set the ShortUserId as an unsigned integer
			 * For every one of the 11 characters starting at the End and working back to the Start:
			 *   Calculate the Value of the unsigned integer "Modulo" 10 as an unsigned integer
			 *   Append to the LongUserId string the Value converted to a char
			 *   Append to the LongUserId string the ShortUserId character just processed
			 *   Multiply the uint by the unsigned Int ShortUserId value
			 */
			StringBuilder lLongUserId = new StringBuilder();
			// In the default unchecked context the repeated multiplications wrap modulo 2^32. This
			// changes the check digits, which must stay reproducible.
			uint luIntId = (uint)aShortUserId;
			// Ids with more than 11 digits give a longer padded string, and so a longer result.
			foreach (char lChar in string.Format("{0:00000000000}", aShortUserId).Reverse())
			{
				uint luLastDigit = luIntId % 10;   //Rightmost Digit
				// The result has 22 characters, with a check digit before each id digit. For
				// example, id 12 gives "224180…".
				lLongUserId.Append(luLastDigit.ToString()[0]);
				lLongUserId.Append(lChar);
				luIntId = luIntId * (uint)aShortUserId;
			}
			return lLongUserId.ToString();
		}

		/// <summary>
		/// Reads every second character back from the end. This rebuilds the zero-padded id and
		/// ignores the check digits.
		/// </summary>
		private static Int64 GetShortUserId(string aLongUserId)
		{
			StringBuilder lShortUserId = new StringBuilder();
			for (int lca = aLongUserId.Length - 1; lca >= 0; lca = lca - 2)
			{
				char lChar = aLongUserId[lca];
				lShortUserId.Append(lChar);
			}
			return Convert.ToInt64(lShortUserId.ToString(), CultureInfo.InvariantCulture);
		}
	}
}
