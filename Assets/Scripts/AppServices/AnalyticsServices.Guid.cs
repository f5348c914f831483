using System;

namespace Assets.Scripts.AppServices {
	public partial class AnalyticsServices {

		// The installation id is kept as text in the analytics data file; a missing or damaged one is not a Guid.
		private static bool TryParseGuid(string value, out Guid result) {
			// Accepts both the dashed and "N" forms. On false, result is Guid.Empty.
			return Guid.TryParse(value, out result);
		}
	}
}
