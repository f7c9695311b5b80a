using System;

namespace PrireRa
{
	/// <summary>
	/// Provides math utilities.
	/// 数学辅助器。
	/// </summary>
	public static class MathUtils
	{
		/// <summary>
		/// The value will be constrained by the <paramref name="min">min value</paramref> and <paramref name="max">max value</paramref> and keep the value in range.
		/// Values that fall outside of the range are mapped to the closest max or min.
		/// 数值约束器内的数值，会被强制约束于范围内。
		/// 范围外的数值，会被修改到与范围值相等。
		/// </summary>
		/// <typeparam name="T">The type of the value. / 数值类型。</typeparam>
		/// <param name="value">The value to constrain. / 要约束的数值。</param>
		/// <param name="min">The min value. / 范围的最小值。</param>
		/// <param name="max">The max value. / 范围的最大值。</param>
		/// <exception cref="ArgumentException"><paramref name="min"/> is greater than the <paramref name="max"/>.</exception>
		public static void Constrain<T>(ref T value, T min, T max) where T : struct, IComparable<T>
		{
			// Equal bounds are allowed and pin the value to that single point; only a min strictly
			// above max is rejected.
			if (min.CompareTo(max) > 0)
            {
				throw new ArgumentException(string.Format("Argument {0} ({1}) must be greater than argument {2} ({3}). ", nameof(max), max, nameof(min), min), nameof(max));
			}

			// Checking min before max means a value below min ends at min, for example 3 clamped
			// to 5..10 becomes 5.
			if (value.CompareTo(min) < 0)
			{
				value = min;
			}

			// Since min is at most max, this check cannot undo the previous one; 12 clamped to
			// 5..10 becomes 10.
			if (value.CompareTo(max) > 0)
			{
				value = max;
			}
		}

		/// <summary>
		/// Determines whether a value is falls within a specified range.
		/// 确保变数的值落于指定的范围。
		/// </summary>
		/// <typeparam name="T">The type of the value. / 数值类型。</typeparam>
		/// <param name="value">The value being tested. / 要检查的数值。</param>
		/// <param name="min">The minimum value of the range. / 范围的最小值。</param>
		/// <param name="max">The maximum value of the range. / 范围的最大值。</param>
		/// <exception cref="ArgumentException"><paramref name="min"/> is greater than the <paramref name="max"/>.</exception>
		/// <returns>True, if value falls between minimum and maximum, inclusively; otherwise, false. / 如果数值落于范围（含），则回传 true，否则回传 false。 </returns>
		public static bool IsInRange<T> (this T value, T min, T max) where T : struct, IComparable<T>
		{
			// The same bound check as Constrain, so both methods reject an inverted range the same
			// way.
			if (min.CompareTo(max) > 0)
			{
				throw new ArgumentException(string.Format("Argument {0} ({1}) must be greater than argument {2} ({3}). ", nameof(max), max, nameof(min), min), nameof(max));
			}

			// Both ends are inclusive: 5 and 10 are in range for 5..10, while 4 and 11 are not.
			return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
		}
	}
}
