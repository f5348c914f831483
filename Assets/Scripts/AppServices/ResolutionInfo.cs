namespace Assets.Scripts.AppServices
{
	/// <summary>
	/// Why the ad manager resolved its configuration as it did (sent to analytics).
	/// </summary>
	public static class ResolutionInfo
	{
		public const string NoSessions = "No sessions";
		public const string DisplayRateInFixedRange = "Display rate in fixed range";
		/// <summary>
		/// Delay buckets run on from one another, from under an hour to more than three days.
		/// </summary>
		public const string DelayFrom0HTo1H = "Delay from 0h to 1h";
		public const string DelayFrom1HTo6H = "Delay from 1h to 6h";
		public const string DelayFrom6HTo12H = "Delay from 6h to 12h";
		public const string DelayFrom12HTo1D = "Delay from 12h to 1d";
		public const string DelayFrom1DTo3D = "Delay from 1d to 3d";
		public const string DelayMoreThan3D = "Delay more than 3d";
	}
}
