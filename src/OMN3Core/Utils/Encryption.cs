using System.Text;

using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using OMN3.Util;

using P42.Utils;


namespace OMN3Core.Utils
{
	/// <summary>
	/// Encryption
	/// </summary>
	public static class Encryption
	{
		static byte[] entropy = Encoding.Unicode.GetBytes("YOUR_ENCRYPTION_KEY");
		/// <summary>
		/// Encrypt and Decrypt must use the same password. Changing it makes already stored values
		/// undecryptable.
		/// </summary>
		private static readonly string encryptionPassword = "YOUR_ENCRYPTION_KEY";

		/// <summary>
		/// Encrypt the specified value.
		/// </summary>
		/// <returns>The encrypt.</returns>
		/// <param name="value">Value.</param>
		public static string Encrypt(string value )
		{
			return Crypto.Encrypt(value, encryptionPassword);
		}

		/// <summary>
		/// Decrypt the specified value.
		/// </summary>
		/// <returns>The decrypt.</returns>
		/// <param name="value">Value.</param>
		public static string Decrypt(string value)
		{
			return Crypto.Decrypt(value, encryptionPassword);
		}
	}
}
