namespace Assets.Scripts.AppServices
{
  // Ids of the tips: the first field of the lines of Resources/Data/Tips.txt and the keys kept in GameProgress once shown.
  public static class TipId
  {
    /// <summary>
    /// Values must match the first field of the Tips.txt lines exactly; a mismatch only logs a
    /// warning and the callback runs at once.
    /// </summary>
    public const string ArmorPartUnlocked = "ArmorPartUnlocked";
    public const string BoostUnlocked = "BoostUnlocked";
    public const string FreezeUnlocked = "FreezeUnlocked";
    public const string GetStars = "GetStars";
    public const string ImpulseBombUnlocked = "ImpulseBombUnlocked";
    public const string MagnetPartUnlocked = "MagnetPartUnlocked";
    public const string MegaBombPartUnlocked = "MegaBombPartUnlocked";
    public const string MegaBombUsage = "MegaBombUsage";
    public const string RepairPartUnlocked = "RepairPartUnlocked";
    public const string RewardStars = "RewardStars";
    public const string ShieldPartUnlocked = "ShieldPartUnlocked";
    public const string SurvivalModeGoal = "SurvivalModeGoal";
    public const string SurvivalModeScore = "SurvivalModeScore";
    public const string TimeWarpUnlocked = "TimeWarpUnlocked";
  }
}
