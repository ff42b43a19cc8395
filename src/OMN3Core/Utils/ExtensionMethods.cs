using System;
using Android.Graphics;
using omn3Functions.Shared.Suppot.Utils;
using System.Threading.Tasks;

namespace OMN3Core.Utils
{
	public static class ExtensionMethods
	{
		public static void LogExceptions(this Task task)
		{
			// Runs only on fault. Reading t.Exception marks the fault as observed, so it is not
			// raised as an unobserved task exception.
			task.ContinueWith(t =>
			{
				var aggregateException = t.Exception.Flatten();
			},
			TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
