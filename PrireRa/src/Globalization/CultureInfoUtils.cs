/*
 * Turns culture names into CultureInfo objects and lets callers notify subscribers of a static
 * event that the UI culture changed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace PrireRa.Globalization
{
	public static class CultureInfoUtils
	{
		public static event EventHandler UICultureChanged;

		public static IEnumerable<CultureInfo> GetCultures(params string[] names)
		{
			// Deferred: CultureInfo objects are created, and bad names throw, only when the result
			// is enumerated.
			return names.Select(name => new CultureInfo(name));
		}

		public static void RaiseUICultureChanged()
		{
			UICultureChanged?.Invoke(null, EventArgs.Empty);
		}
	}
}
