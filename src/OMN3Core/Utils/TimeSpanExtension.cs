using System;

namespace OMN3Core.Utils
{
	public static class TimeSpanExtension
	{
		public static TimeSpan Multiply(this TimeSpan multiplicand, int multiplier)
		{
			return TimeSpan.FromTicks(multiplicand.Ticks * multiplier);
		}
		public static TimeSpan Multiply(this TimeSpan multiplicand, double multiplier)
		{
			// The fractional tick is truncated toward zero. For example, 1 s × 1.5 gives
			// 15,000,000 ticks.
			return TimeSpan.FromTicks((long)(multiplicand.Ticks * multiplier));
		}
	}
}
