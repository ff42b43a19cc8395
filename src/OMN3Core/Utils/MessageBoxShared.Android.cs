using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;

using Xamarin.Forms;

using Syncfusion.SfRadialMenu.XForms;

using XLabs.Forms.Controls;
using OMN3;
using OMN3.Util;
using OMN2.Grids;
using Java.Nio;
using OMN3Core.Find;
using OMN2.Map;
using OMN3Core.Helpers;
using System.Text.RegularExpressions;
using XLabs.Platform.Services.Media;
using XLabs.Platform.Services.IO;
using XLabs.Ioc;
using P42.Utils;
using omn3Functions.Shared.Suppot.Utils;
using OMN3Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace OMN3Core.Utils
{
	public static class MessageBoxShared
	{
		public static async Task ShowAsync(string text, string caption, int fontSize = 0)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			await MsgBox?.Show(text, caption, fontSize);
		}

		/// <summary>
		/// The dialog task is not awaited, so this returns before the user answers.
		/// </summary>
		public static void ShowNonAsync(string text, string caption)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			MsgBox?.Show(text, caption, 0);  // No ASync
		}

		public static async Task<bool> ShowCheckboxAsync(string text, string caption)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			var Result = await MsgBox?.ShowCheckbox(text, caption);
			return Result;
		}

		public static async Task<bool> ShowQuestionAsync(string text, string caption)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			if (MsgBox == null)
				return false;
			var Result = await MsgBox.ShowQuestion(text, caption);
			return Result;
		}
		/// <summary>
		/// With no message box service this returns false, not null.
		/// </summary>
		public static async Task<bool?> ShowQuestionCancelAsync(string text, string caption)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			if (MsgBox == null)
				return false;
			bool? Result = false;
			Result = await MsgBox.ShowQuestionCancel(text, caption);
			return Result;
		}
		/// <summary>
		/// Prompts again until the input is valid. Cancelling or entering nothing returns "". A
		/// rejected entry is shown as the starting text of the next prompt.
		/// </summary>
		public static async Task<string> ShowInputAsync(string text, string caption, string initialText, bool aPassword = false)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			if (MsgBox == null)
				return "";
			var rgx = new Regex("^[a-zA-Z0-9\\s-._]+$");
			string res = "";
			do
			{
				if (aPassword)
					res = await MsgBox.ShowPassword(text, caption, initialText);
				else
					res = await MsgBox.ShowInput(text, caption, initialText);
				if (string.IsNullOrEmpty(res))
					return "";

				if (aPassword)
				{
					// Accepts 6 to 259 characters.
					if (res.Length < 260 && res.Length > 5)   // Minimum password length 6
						return res;
					else
						await ShowAsync("Password must be between 6 and 260 characters in length.", "Input Error");
				}
				else
				{
					// Non-password input must be under 260 characters and match rgx.
					if (res.Length < 260 && rgx.IsMatch(res))
						return res;
					else
						await ShowAsync("Input must be 260 characters or less and only contain letters A-Z, a-z, 0-9, dash, underscore, dot and space.", "Input Error");
				}
				initialText = res;
			} while (res != "");
			return res;
		}
		/// <summary>
		/// The out parameter must be set on every path. With no service it is "" and the result is
		/// false.
		/// </summary>
		internal static bool SaveFileDialog(out string aFileName, GPX aGpx)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			if (MsgBox != null)
				return MsgBox.SaveFileDialog(out aFileName, aGpx);
			aFileName = "";
			return false;
		}

		internal static bool OpenFileDialog(out string aFileName)
		{
			var MsgBox = Startup.ServiceProvider.GetService<OMN3Core.Interfaces.IMessageBoxService>();
			if (MsgBox != null)
				return MsgBox.OpenFileDialog(out aFileName);
			aFileName = "";
			return false;
		}
	}
}
