/*
 * Maps a boolean unit setting to a picker index and back: true becomes index 0 and false becomes
 * index 1, while ConvertBack turns index 0 into true and any other int into false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace OMN3.Converters.Settings
{
	/// <summary>
	/// This converter maps a boolean unit setting to a picker index and back
	/// </summary>
	[ExcludeFromCodeCoverage]
	[Preserve(AllMembers = true)]
	public class UnitBoolToIndexConverter : IValueConverter
	{
		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool boolValue)
			{
				return boolValue ? 0 : 1;
			}
			return 0;
		}

		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null parameter gives 0 here, and a non-numeric string throws.
			int items = System.Convert.ToInt32(parameter);
			if (value is int inputValue)
			{

				if (items == 3)
				{
					return inputValue == 0 ? true : false;
				}
				else
				{
					switch (inputValue)
					{
						case 0:
							return true;
						case 1:
							return false;
						default:
							return false;
					}
				}
			}
			// Any value that is not an int converts back to true.
			return true;

		}
	}

}
