/*
 * Describes the nine store product ids: three star packs, five part unlocks and an unlock-all
 * bundle. GetInfo gives the display text: the star count as a string for packs, a translated name
 * for unlocks. IsSupported is true for any id GetInfo knows. IsAvailable decides from game
 * progress whether a product is still worth offering, and IsHighlighted marks the bundle.
 */
using System;
using UnityFramework;
using UnityFramework.API;

namespace Assets.Scripts.AppServices
{
  public static class StoreProducts
  {
    public const string Stars20 = "com.teltanor.seabattle.game_stars_20";
    public const string Stars50 = "com.teltanor.seabattle.game_stars_50";
    public const string Stars100 = "com.teltanor.seabattle.game_stars_100";
    public const string UnlockArmor = "com.teltanor.seabattle.game_unlock_armor";
    public const string UnlockRepair = "com.teltanor.seabattle.game_unlock_repair";
    public const string UnlockShield = "com.teltanor.seabattle.game_unlock_shield";
    public const string UnlockMegaBomb = "com.teltanor.seabattle.game_unlock_megabomb";
    public const string UnlockMagnet = "com.teltanor.seabattle.game_unlock_magnet";
    public const string UnlockAll = "com.teltanor.seabattle.game_unlock_all_5";
    
    public static bool IsSupported(string id, Language language)
    {
      return GetInfo(id, language) != null;
    }

    public static string GetInfo(string id, Language language)
    {
      // Unknown ids yield null rather than throwing, which IsSupported relies on.
      switch (id)
      {
        case Stars20:       return "20";
        case Stars50:       return "50";
        case Stars100:      return "100";
        case UnlockArmor:   return language.Translate(ResourceStrings.UnlockArmor);
        case UnlockRepair:  return language.Translate(ResourceStrings.UnlockRepair);
        case UnlockShield:  return language.Translate(ResourceStrings.UnlockShield);
        case UnlockMegaBomb:return language.Translate(ResourceStrings.UnlockMegaBomb);
        case UnlockMagnet:  return language.Translate(ResourceStrings.UnlockMagnet);
        case UnlockAll:     return language.Translate(ResourceStrings.UnlockAll);
        default:
          return null;
      }
    }

    public static bool IsAvailable(string id, GameProgress progress)
    {
      // Unlike GetInfo, this throws ArgumentOutOfRangeException for an unknown id, so ids should
      // pass IsSupported first.
      switch (id)
      {
        case Stars20:
        case Stars50:
        case Stars100:
          // Star packs are always offered, since they can be bought repeatedly.
          return true;
        
        case UnlockArmor:
          // Each unlock is offered only while its part is not yet available in the progress.
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Armor, progress);
        case UnlockRepair:
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Repair, progress);
        case UnlockShield:
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Shield, progress);
        case UnlockMegaBomb:
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.MegaBomb, progress);
        case UnlockMagnet:
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Magnet, progress);
        
        case UnlockAll:
          // The bundle stays on offer while any of the five parts is locked; with only Magnet
          // still locked it is available, and it drops out once all five are available.
          return !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Armor, progress) || 
                 !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Repair, progress) || 
                 !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Shield, progress) ||
                 !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.MegaBomb, progress) ||
                 !Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Magnet, progress);
          
        default:
          throw new ArgumentOutOfRangeException(nameof(id));
      }
    }

    public static bool IsHighlighted(string id)
    {
      return id == UnlockAll;
    }

    public static int GetSupportedProductsCount()
    {
      // Fixed at 9, matching the nine constants and switch cases; it must be changed along with
      // them.
      return 9;
    }
  }
}
