/*
 * Static balance and configuration tables for the game, grouped into nested classes by subject:
 * upgrade parts, extra weapons, level makeup, ship stats, bombs, magnet, submarines, rockets,
 * rewards, fish, the demo level, survival settings and graphics-quality switches. Most methods
 * switch on an enum and return a constant or a small formula, and throw
 * ArgumentOutOfRangeException for any value without a case. Ship, Magnet and the availability
 * checks read the player's GameProgress and pass part levels through UpgradePart.GetValue, so a
 * change to one of those formulas also changes the ship stats built on it. Level.GetMaxScore
 * combines GetSubmarinesCountForLevel with Submarine.GetRewardsCount and Reward.GetScore. The only
 * mutable state is the Graphics quality snapshot, which LockCurrentValue sets and
 * UnlockCurrentValue clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helpers;
using Assets.Scripts.Scenes.Level.Fishes;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts
{
    public static class Specification
    {
        /// <summary>
        /// Per-part tables for the upgrade screen and ship stats: unlock level, localized texts,
        /// level cap, value at a level and cost of a level.
        /// </summary>
        public static class UpgradePart
        {
            /// <summary>
            /// A part counts as available when the progress forces it, when demo mode is on, or
            /// when the current level has reached the part's unlock level. For example, Shield
            /// unlocks at 50, so CurrentLevel 49 gives false and 50 gives true.
            /// </summary>
            public static bool IsPartAvailable(UpgradePartTypeId part, GameProgress progress)
            {
                // Both overrides are checked before the threshold lookup, so in those cases
                // GetPartAvailabilityLevel is never called and cannot throw.
                if (progress.IsPartAvailabilityForced(part) || progress.DemoMode)
                {
                    return true;
                }

                var level = GetPartAvailabilityLevel(part);

                return progress.CurrentLevel >= level;
            }

            /// <summary>
            /// Unlock level per part, compared with &gt;= in IsPartAvailable, so a part opens on
            /// the threshold level itself. Any part without a case throws, as in every switch in
            /// this class, so a new part id needs a case in each of them.
            /// </summary>
            public static int GetPartAvailabilityLevel(UpgradePartTypeId part)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                    case UpgradePartTypeId.Armory:
                        return 0;

                    case UpgradePartTypeId.Armor:
                        return 10;

                    case UpgradePartTypeId.Repair:
                        return 30;

                    case UpgradePartTypeId.Shield:
                        return 50;

                    case UpgradePartTypeId.MegaBomb:
                        return 70;

                    case UpgradePartTypeId.Magnet:
                        return 90;

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Maps each part to its own ResourceStrings key and translates it for the given
            /// language.
            /// </summary>
            public static string GetPartName(UpgradePartTypeId part, Language language)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        return Localization.Translate(language, ResourceStrings.Engine);

                    case UpgradePartTypeId.Armor:
                        return Localization.Translate(language, ResourceStrings.Armor);

                    case UpgradePartTypeId.Armory:
                        return Localization.Translate(language, ResourceStrings.Armory);

                    case UpgradePartTypeId.Repair:
                        return Localization.Translate(language, ResourceStrings.Repair);

                    case UpgradePartTypeId.Shield:
                        return Localization.Translate(language, ResourceStrings.Shield);

                    case UpgradePartTypeId.MegaBomb:
                        return Localization.Translate(language, ResourceStrings.MegaBomb);

                    case UpgradePartTypeId.Magnet:
                        return Localization.Translate(language, ResourceStrings.Magnet);

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Short unit text shown next to a part's value. Each part has its own key.
            /// </summary>
            public static string GetValueUnit(UpgradePartTypeId part, Language language)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        return Localization.Translate(language, ResourceStrings.EngineValueUnit);

                    case UpgradePartTypeId.Armor:
                        return Localization.Translate(language, ResourceStrings.ArmorValueUnit);

                    case UpgradePartTypeId.Armory:
                        return Localization.Translate(language, ResourceStrings.ArmoryValueUnit);

                    case UpgradePartTypeId.Repair:
                        return Localization.Translate(language, ResourceStrings.RepairValueUnit);

                    case UpgradePartTypeId.Shield:
                        return Localization.Translate(language, ResourceStrings.ShieldValueUnit);

                    case UpgradePartTypeId.MegaBomb:
                        return Localization.Translate(language, ResourceStrings.MegaBombValueUnit);

                    case UpgradePartTypeId.Magnet:
                        return Localization.Translate(language, ResourceStrings.MagnetValueUnit);

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Same lookup as GetValueUnit but with the long-form keys. The declared return type is
            /// object, so callers get the translated text typed as object.
            /// </summary>
            public static object GetValueUnitLong(UpgradePartTypeId part, Language language)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        return Localization.Translate(language, ResourceStrings.EngineValueUnitLong);

                    case UpgradePartTypeId.Armor:
                        return Localization.Translate(language, ResourceStrings.ArmorValueUnitLong);

                    case UpgradePartTypeId.Armory:
                        return Localization.Translate(language, ResourceStrings.ArmoryValueUnitLong);

                    case UpgradePartTypeId.Repair:
                        return Localization.Translate(language, ResourceStrings.RepairValueUnitLong);

                    case UpgradePartTypeId.Shield:
                        return Localization.Translate(language, ResourceStrings.ShieldValueUnitLong);

                    case UpgradePartTypeId.MegaBomb:
                        return Localization.Translate(language, ResourceStrings.MegaBombValueUnitLong);

                    case UpgradePartTypeId.Magnet:
                        return Localization.Translate(language, ResourceStrings.MagnetValueUnitLong);

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Every listed part caps at 10. GetCost, the Shield and MegaBomb formula in GetValue,
            /// the Ship interpolations and DemoLevel.GetPartLevel all read this cap, so changing it
            /// moves all of them.
            /// </summary>
            public static int GetMaxLevel(UpgradePartTypeId part)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        return 10;

                    case UpgradePartTypeId.Armor:
                        return 10;

                    case UpgradePartTypeId.Armory:
                        return 10;

                    case UpgradePartTypeId.Repair:
                        return 10;

                    case UpgradePartTypeId.Shield:
                        return 10;

                    case UpgradePartTypeId.MegaBomb:
                        return 10;

                    case UpgradePartTypeId.Magnet:
                        return 10;

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Turns a part level into the number the game uses for that part. Level 1 is the base,
            /// and each branch but Shield and MegaBomb grows linearly from there.
            /// </summary>
            public static int GetValue(UpgradePartTypeId part, int level)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        // Engine: level 1 gives 500, level 5 gives 2500, level 10 gives 5000. Ship
                        // normalizes this range to 0..1, so only the ratio matters there.
                        return 500 + (level - 1) * 500;

                    case UpgradePartTypeId.Armor:
                        // Armor: 50 per level, 50 at level 1 and 500 at level 10. Ship.GetHealth
                        // returns this directly.
                        return 50 + (level - 1) * 50;

                    case UpgradePartTypeId.Armory:
                        // Armory value equals the level, and Ship.GetMaxBombs returns it, so level
                        // 4 gives 4.
                        return level;

                    case UpgradePartTypeId.Repair:
                        // Repair: 3 per level, 30 at level 10.
                        return level * 3;

                    case UpgradePartTypeId.Shield:
                    case UpgradePartTypeId.MegaBomb:
                        // Shield and MegaBomb share one curve that falls from 180 at level 1 to 60
                        // at the cap. With cap 10, maxLevelIndex is 9. Level 5 gives t = 4/9 ≈
                        // 0.444, Lerp gives about 126.67, and FloorToInt gives 126. Mathf.Lerp
                        // clamps t to 0..1, so levels past the cap stay at 60.
                        var maxLevel = UpgradePart.GetMaxLevel(part);
                        var maxLevelIndex = maxLevel - 1;

                        // Level 1 - 180 seconds recharge time.
                        // Level N - 60 seconds recharge time.
                        // Where N - MaxLevel
                        return Mathf.FloorToInt(Mathf.Lerp(180, 60, ((float) (level - 1)/maxLevelIndex)));

                    case UpgradePartTypeId.Magnet:
                        // Magnet: 5 per level, 50 at level 10. Magnet.GetRadius scales it.
                        return 5 + (level - 1) * 5;

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Price of buying a given level. It does not depend on the part except through the
            /// cap. Traced: level 3 gives 4, level 6 gives 5 + 2*2 = 9, level 8 gives 11 + 3 = 14,
            /// level 10 gives 20.
            /// </summary>
            public static int GetCost(UpgradePartTypeId part, int level)
            {
                var maxLevel = GetMaxLevel(part);
                if (level > maxLevel)
                {
                    // Levels past the cap return int.MaxValue, so a comparison against any balance
                    // fails. Adding to this value would overflow.
                    return int.MaxValue;
                }
                // Cheap band: cost is level + 1, e.g. level 2 gives 3.
                if (level.IsWithin(2, 4))
                {
                    return level + 1;
                }
                // Middle band: cost rises by 2 per level from the band start.
                if (level.IsWithin(5, 7))
                {
                    return 5 + (level - 4)*2;
                }

                // Every level that is not in the two bands and not above the cap ends up here,
                // where the cost rises by 3 per level.
                return 11 + (level - 7) * 3;
            }

            /// <summary>
            /// Description text for the part's info message, one key per part.
            /// </summary>
            public static string GetMessageInfo(UpgradePartTypeId part, Language language)
            {
                switch (part)
                {
                    case UpgradePartTypeId.Engine:
                        return Localization.Translate(language, ResourceStrings.EngineInfo);

                    case UpgradePartTypeId.Armor:
                        return Localization.Translate(language, ResourceStrings.ArmorInfo);

                    case UpgradePartTypeId.Armory:
                        return Localization.Translate(language, ResourceStrings.ArmoryInfo);

                    case UpgradePartTypeId.Repair:
                        return Localization.Translate(language, ResourceStrings.RepairInfo);

                    case UpgradePartTypeId.Shield:
                        return Localization.Translate(language, ResourceStrings.ShieldInfo);

                    case UpgradePartTypeId.MegaBomb:
                        return Localization.Translate(language, ResourceStrings.MegaBombInfo);

                    case UpgradePartTypeId.Magnet:
                        return Localization.Translate(language, ResourceStrings.MagnetInfo);

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }

            /// <summary>
            /// Returns the same translated text for every part.
            /// </summary>
            public static string GetMessageMaxLevel(UpgradePartTypeId part, Language language)
            {
                return Localization.Translate(language, ResourceStrings.UpgradeIsOfMaxLevel);
            }

            /// <summary>
            /// Returns the same translated text for every part.
            /// </summary>
            public static string GetMessageNotEnoughStars(UpgradePartTypeId part, Language language)
            {
                return Localization.Translate(language, ResourceStrings.UpgradeNotEnoughStars);
            }

            /// <summary>
            /// Two colors that a pulse moves between. Both entries share a hue and go from alpha 00
            /// to alpha A3, and available and unavailable parts use different hues. Each call
            /// parses the hex strings with ToColor and builds a new array.
            /// </summary>
            public static Color[] GetPartImagePulseColors(bool available)
            {
                return available
                    ? new[] {"#3BD23600".ToColor(), "#3BD236A3".ToColor()}
                    : new[] {"#D2363600".ToColor(), "#D23636A3".ToColor()};
            }

            /// <summary>
            /// Two fully opaque colors (alpha FF) for the confirm pulse. A new array is built on
            /// each call.
            /// </summary>
            public static Color[] GetConfirmImagePulseColors()
            {
                return new[] { "#4D4D4DFF".ToColor(), "#0F420EFF".ToColor() };
            }
        }

        /// <summary>
        /// Tables for extra weapons: unlock level, level cap, value and cost.
        /// </summary>
        public static class ExtraWeapon
        {

            /// <summary>
            /// Same rule as UpgradePart.IsPartAvailable: forced availability or demo mode wins,
            /// otherwise the current level must reach the weapon's unlock level.
            /// </summary>
            public static bool IsAvailable(ExtraWeaponId id, GameProgress progress)
            {
                if (progress.IsExtraWeaponAvailabilityForced(id) || progress.DemoMode)
                {
                    return true;
                }

                var level = GetAvailabilityLevel(id);

                return progress.CurrentLevel >= level;
            }

            /// <summary>
            /// Unlock levels: Freeze from the start, then Boost at 60, ImpulseBomb at 100 and
            /// TimeWarp at 140. Unlisted ids throw.
            /// </summary>
            public static int GetAvailabilityLevel(ExtraWeaponId id)
            {
                switch (id)
                {
                    case ExtraWeaponId.Freeze:
                        return 0;
                    case ExtraWeaponId.Boost:
                        return 60;
                    case ExtraWeaponId.ImpulseBomb:
                        return 100;
                    case ExtraWeaponId.TimeWarp:
                        return 140;

                    default:
                        throw new ArgumentOutOfRangeException("id", id, null);
                }
            }

            /// <summary>
            /// Returns 10 for any id without checking it, unlike GetAvailabilityLevel and GetValue,
            /// which throw for unlisted ids.
            /// </summary>
            public static int GetMaxLevel(ExtraWeaponId id)
            {
                return 10;
            }

            /// <summary>
            /// Each listed weapon returns 1 at every level. The level argument does not change the
            /// result.
            /// </summary>
            public static int GetValue(ExtraWeaponId id, int level)
            {
                switch (id)
                {
                    case ExtraWeaponId.Freeze:
                        return 1;

                    case ExtraWeaponId.ImpulseBomb:
                        return 1;

                    case ExtraWeaponId.TimeWarp:
                        return 1;
                    case ExtraWeaponId.Boost:
                        return 1;
                    default:
                        throw new ArgumentOutOfRangeException("id", id, null);
                }
            }

            /// <summary>
            /// Flat cost of 10 for any id and level. The id is not checked.
            /// </summary>
            public static int GetCost(ExtraWeaponId id, int level)
            {
                return 10;
            }
        }

        /// <summary>
        /// Level-wide tables: spawn areas, spawn delays, submarine counts and the highest score a
        /// level can yield.
        /// </summary>
        public static class Level
        {
            /// <summary>
            /// Allowed position range for each submarine size, given as (min, max). The Large and
            /// Huge ranges lie entirely below zero. A new dictionary is built on each call, so
            /// callers may change it.
            /// </summary>
            public static Dictionary<SubmarineSize, MinMaxValue<float>> GetPositionLimits()
            {
                return new Dictionary<SubmarineSize, MinMaxValue<float>>
                {
                    {SubmarineSize.Small, new MinMaxValue<float>(-150f, 70f)},
                    {SubmarineSize.Medium, new MinMaxValue<float>(-300f, 50f)},
                    {SubmarineSize.Large, new MinMaxValue<float>(-330f, -150f)},
                    {SubmarineSize.Huge, new MinMaxValue<float>(-330f, -300f)},
                };
            }

            /// <summary>
            /// Delay range with a fixed minimum of 1 and an upper bound that shrinks by 1.25 per
            /// 100 levels, without clamping past level 100. Level 20 gives 4.75, so the range is
            /// (1, 4.75). Level 400 gives 0, which is floored to 2 when clamped (range (1, 2)) and
            /// to 1 otherwise (range (1, 1)). The upper bound therefore never drops below the
            /// minimum.
            /// </summary>
            public static MinMaxValue<float> GetSubmarinesSpawnDelay(int level, bool clamped)
            {
                var result = Mathf.LerpUnclamped(5f, 3.75f, level / 100f);
                return clamped ? new MinMaxValue<float>(1f, Mathf.Max(result, 2f)) : new MinMaxValue<float>(1f, Mathf.Max(result, 1f));
            }

            /// <summary>
            /// Splits the level number into submarines per size, so the four counts add up to the
            /// level. Medium and Large get a share of the level that depends on its band, Small
            /// takes the rest, and every tenth level swaps one submarine for a single Huge.
            /// </summary>
            public static Dictionary<SubmarineSize, int> GetSubmarinesCountForLevel(int level)
            {
                // The default shares are zero, so low levels get only Small submarines. For
                // example, level 15 gives 15 Small.
                Dictionary<SubmarineSize, float> probabilities = new Dictionary<SubmarineSize, float>
                {
                    { SubmarineSize.Medium , 0f },
                    { SubmarineSize.Large , 0f }
                };

                // Middle band: 40% Medium, no Large. Level 30 starts at 12 Medium and 18 Small.
                if (level.IsWithin(21, 40))
                {
                    probabilities = new Dictionary<SubmarineSize, float>
                    {
                        { SubmarineSize.Medium , 0.40f },
                        { SubmarineSize.Large , 0f }
                    };
                }
                else if (level > 40)
                {
                    // Levels above 40: 30% Medium and 20% Large. Level 41 gives round(12.3) = 12
                    // Medium, round(8.2) = 8 Large and 21 Small.
                    probabilities = new Dictionary<SubmarineSize, float>
                    {
                        { SubmarineSize.Medium , 0.30f },
                        { SubmarineSize.Large , 0.20f }
                    };
                }

                // Mathf.RoundToInt rounds halves to the even integer, so level 45 gives 13.5 → 14
                // Medium, with 9 Large and 22 Small.
                var mediumCount = Mathf.RoundToInt(level * probabilities[SubmarineSize.Medium]);
                var largeCount = Mathf.RoundToInt(level * probabilities[SubmarineSize.Large]);
                // Small absorbs whatever the rounded Medium and Large counts leave, which keeps
                // the total equal to the level.
                var smallCount = level - (mediumCount + largeCount);
                var hugeCount = 0;
                // On every tenth level, one Huge is added, the Large count moves into Small minus
                // one for the Huge, and Large drops to zero. The total stays equal to the level.
                // Level 30 ends as 17 Small, 12 Medium, 0 Large, 1 Huge. Level 50 ends as 34
                // Small, 15 Medium, 0 Large, 1 Huge.
                if (level % 10 == 0)
                {
                    hugeCount = 1;
                    smallCount = smallCount + largeCount - 1;
                    largeCount = 0;
                }

                return new Dictionary<SubmarineSize, int>
                {
                    { SubmarineSize.Small, smallCount },
                    { SubmarineSize.Medium, mediumCount },
                    { SubmarineSize.Large, largeCount },
                    { SubmarineSize.Huge, hugeCount },
                };
            }

            /// <summary>
            /// Per-size cap that grows with the level through unclamped interpolation, so it keeps
            /// rising past 100. Level 0 gives 3/2/1, level 50 gives round(5.5) = 6, 4 and 2, and
            /// level 100 gives 8/6/3. Huge is always 1.
            /// </summary>
            public static Dictionary<SubmarineSize, int> GetSubmarinesMaxCount(int level)
            {
                var smallSubmarineCount = Mathf.RoundToInt(Mathf.LerpUnclamped(3f, 8f, level / 100f));
                var mediumSubmarineCount = Mathf.RoundToInt(Mathf.LerpUnclamped(2f, 6f, level / 100f));
                var largeSubmarineCount = Mathf.RoundToInt(Mathf.LerpUnclamped(1f, 3f, level / 100f));
                var hugeSubmarineCount = 1;

                return new Dictionary<SubmarineSize, int>
                {
                    {SubmarineSize.Small, smallSubmarineCount},
                    {SubmarineSize.Medium, mediumSubmarineCount},
                    {SubmarineSize.Large, largeSubmarineCount},
                    {SubmarineSize.Huge, hugeSubmarineCount},
                };
            }

            /// <summary>
            /// Sum over sizes of submarine count × rewards per submarine × score per reward,
            /// wrapped in a SecureNumber. Level 30: 17×1×50 + 12×2×100 + 0 + 1×5×300 = 850 + 2400 +
            /// 1500 = 4650.
            /// </summary>
            public static SecureNumber GetMaxScore(int level)
            {
                // Each size's Reward.GetScore SecureNumber is cast to int before it is multiplied.
                var submarinesRewardScoreCounts = GetSubmarinesCountForLevel(level)
                    .Select(kvp => Specification.Submarine.GetRewardsCount(kvp.Key) * (int)Specification.Reward.GetScore(kvp.Key) *
                                   kvp.Value);

                return new SecureNumber(submarinesRewardScoreCounts.Sum());
            }
        }

        /// <summary>
        /// Ship stats derived from the player's upgrade levels. Each method picks its part from
        /// progress.Parts with LINQ Single, which throws InvalidOperationException when that part
        /// is missing or appears more than once.
        /// </summary>
        public class Ship
        {
            /// <summary>
            /// Health equals the Armor value at the stored level, e.g. 50 at level 1.
            /// </summary>
            public static int GetHealth(GameProgress progress)
            {
                var armorProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Armor);
                return UpgradePart.GetValue(UpgradePartTypeId.Armor, armorProgress.Level);
            }

            /// <summary>
            /// Repair speed equals the Repair value, 3 per level.
            /// </summary>
            public static int GetRepairSpeed(GameProgress progress)
            {
                var repairProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Repair);
                return UpgradePart.GetValue(UpgradePartTypeId.Repair, repairProgress.Level);
            }

            /// <summary>
            /// Normalizes the Engine value to t = (value(level) − value(1)) / (value(cap) −
            /// value(1)) and maps t onto 0.75..1.75. Level 5: (2500 − 500) / (5000 − 500) ≈ 0.444,
            /// giving a speed of about 1.194.
            /// </summary>
            public static float GetMaxSpeed(GameProgress progress)
            {
                var engineUpgradeProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Engine);
                var engineMaxLevel = UpgradePart.GetMaxLevel(UpgradePartTypeId.Engine);
                var engineMinValue = UpgradePart.GetValue(UpgradePartTypeId.Engine, 1);
                // The float cast on the divisor is required. With integer division t would be 0
                // for every level below the cap.
                var lerp = (UpgradePart.GetValue(UpgradePartTypeId.Engine, engineUpgradeProgress.Level) - engineMinValue) /
                           ((float)(UpgradePart.GetValue(UpgradePartTypeId.Engine, engineMaxLevel) - engineMinValue));

                // Mathf.Lerp clamps t, so levels outside 1..cap stay at 0.75 or 1.75.
                return Mathf.Lerp(0.75f, 1.75f, lerp);
            }

            /// <summary>
            /// Same engine normalization as GetMaxSpeed, mapped onto 1.5..2.25. Level 5 gives about
            /// 1.833. The four engine methods repeat this computation, so a change to one should be
            /// made in all four.
            /// </summary>
            public static float GetMaxEnginePitch(GameProgress progress)
            {
                var engineUpgradeProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Engine);
                var engineMaxLevel = UpgradePart.GetMaxLevel(UpgradePartTypeId.Engine);
                var engineMinValue = UpgradePart.GetValue(UpgradePartTypeId.Engine, 1);
                var lerp = (UpgradePart.GetValue(UpgradePartTypeId.Engine, engineUpgradeProgress.Level) - engineMinValue) /
                           ((float)(UpgradePart.GetValue(UpgradePartTypeId.Engine, engineMaxLevel) - engineMinValue));

                return Mathf.Lerp(1.5f, 2.25f, lerp);
            }

            /// <summary>
            /// Same engine normalization, mapped in reverse: 1 at level 1 down to 0.25 at the cap,
            /// so a higher engine level shortens the time.
            /// </summary>
            public static float GetAccelerationTime(GameProgress progress)
            {
                var engineUpgradeProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Engine);
                var engineMaxLevel = UpgradePart.GetMaxLevel(UpgradePartTypeId.Engine);
                var engineMinValue = UpgradePart.GetValue(UpgradePartTypeId.Engine, 1);
                var lerp = (UpgradePart.GetValue(UpgradePartTypeId.Engine, engineUpgradeProgress.Level) - engineMinValue) /
                           ((float)(UpgradePart.GetValue(UpgradePartTypeId.Engine, engineMaxLevel) - engineMinValue));

                return Mathf.Lerp(1f, 0.25f, lerp);
            }

            /// <summary>
            /// Same engine normalization, falling from 0.5 at level 1 to 0.1 at the cap.
            /// </summary>
            public static float GetDecelerationTime(GameProgress progress)
            {
                var engineUpgradeProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Engine);
                var engineMaxLevel = UpgradePart.GetMaxLevel(UpgradePartTypeId.Engine);
                var engineMinValue = UpgradePart.GetValue(UpgradePartTypeId.Engine, 1);
                var lerp = (UpgradePart.GetValue(UpgradePartTypeId.Engine, engineUpgradeProgress.Level) - engineMinValue) /
                           ((float)(UpgradePart.GetValue(UpgradePartTypeId.Engine, engineMaxLevel) - engineMinValue));

                return Mathf.Lerp(0.5f, 0.1f, lerp);
            }

            /// <summary>
            /// Returns the Shield value from GetValue as a float, i.e. the 180-to-60 curve: 180 at
            /// level 1 and 60 at the cap.
            /// </summary>
            public static float GetShieldRecoverySpeed(GameProgress progress)
            {
                var shieldProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Shield);
                return UpgradePart.GetValue(UpgradePartTypeId.Shield, shieldProgress.Level);
            }

            /// <summary>
            /// Returns the MegaBomb value on the same 180-to-60 curve as Shield.
            /// </summary>
            public static float GetMegaBombRecoverySpeed(GameProgress progress)
            {
                var megaBombProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.MegaBomb);
                return UpgradePart.GetValue(UpgradePartTypeId.MegaBomb, megaBombProgress.Level);
            }

            /// <summary>
            /// Bomb count equals the Armory level. armoryProgress.Part is always Armory here
            /// because of the Single filter.
            /// </summary>
            public static int GetMaxBombs(GameProgress progress)
            {
                var armoryProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Armory);
                return UpgradePart.GetValue(armoryProgress.Part, armoryProgress.Level);
            }
        }

        /// <summary>
        /// Fixed bomb tuning values. The damage of 1 also sets Huge submarine health in
        /// Submarine.GetHealth and Survival.GetSubmarineHealth.
        /// </summary>
        public static class Bomb
        {
            public static MinMaxValue<float> GetSpeed()
            {
                return new MinMaxValue<float>(0.4f, 1.5f);
            }

            public static int GetDamage()
            {
                return 1;
            }

            public static float GetDecelerationTime()
            {
                return 0.3f;
            }

            public static float GetAnimationSpeed()
            {
                return 0.4f;
            }
        }

        /// <summary>
        /// Fixed tuning values for the mega bomb. It matches Bomb except that its minimum speed is
        /// 0.5 instead of 0.4.
        /// </summary>
        public static class MegaBomb
        {
            public static MinMaxValue<float> GetSpeed()
            {
                return new MinMaxValue<float>(0.5f, 1.5f);
            }

            public static float GetDecelerationTime()
            {
                return 0.3f;
            }

            public static float GetAnimationSpeed()
            {
                return 0.4f;
            }

            public static int GetDamage()
            {
                return 1;
            }
        }

        /// <summary>
        /// Magnet reach and pull.
        /// </summary>
        public static class Magnet
        {
            public static float GetBound()
            {
                return 100f;
            }

            /// <summary>
            /// Radius is the Magnet value × 1.5 plus GetBound() + 25. Level 1: 5 × 1.5 + 125 =
            /// 132.5. Level 10: 50 × 1.5 + 125 = 200.
            /// </summary>
            public static float GetRadius(GameProgress progress)
            {
                var magnetProgress = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Magnet);

                var additional = GetBound() + 25f;

                return UpgradePart.GetValue(UpgradePartTypeId.Magnet, magnetProgress.Level) * 1.5f + additional;
            }

            /// <summary>
            /// Returns the range 0.5 to 5 without reading progress, so the upgrade level does not
            /// affect it.
            /// </summary>
            public static MinMaxValue<float> GetForce(GameProgress progress)
            {
                return new MinMaxValue<float>(0.5f, 5);
            }
        }

        /// <summary>
        /// Per-size submarine tables.
        /// </summary>
        public static class Submarine
        {
            /// <summary>
            /// Speed ranges drop with size: Small 0.55–0.7 down to Huge 0.3–0.4.
            /// </summary>
            public static MinMaxValue<float> GetSpeed(SubmarineSize size)
            {
                switch (size)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<float>(0.55f, 0.7f);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<float>(0.45f, 0.6f);

                    case SubmarineSize.Large:
                        return new MinMaxValue<float>(0.35f, 0.5f);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<float>(0.3f, 0.4f);

                    default:
                        throw new ArgumentOutOfRangeException("size", size, null);
                }
            }

            /// <summary>
            /// Only Huge has non-zero health: bomb damage × (level / 10) × 2 with integer division.
            /// Level 30 and level 35 both give 6, and levels below 10 give 0.
            /// </summary>
            public static int GetHealth(SubmarineSize size, int level)
            {
                switch (size)
                {
                    case SubmarineSize.Small:
                    case SubmarineSize.Medium:
                    case SubmarineSize.Large:
                        return 0;

                    case SubmarineSize.Huge:
                        return Specification.Bomb.GetDamage() * (level / 10) * 2;

                    default:
                        throw new ArgumentOutOfRangeException("size", size, null);
                }
            }

            /// <summary>
            /// Range of delays between rockets for each size. Huge uses 9–12, longer than Large at
            /// 6–10.
            /// </summary>
            public static MinMaxValue<float> GetRocketsSpawnDelay(SubmarineSize size)
            {
                switch (size)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<float>(8f, 12);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<float>(7f, 11);

                    case SubmarineSize.Large:
                        return new MinMaxValue<float>(6f, 10);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<float>(9f, 12);

                    default:
                        throw new ArgumentOutOfRangeException("size", size, null);
                }
            }

            /// <summary>
            /// Rewards per submarine: 1, 2, 3 and 5 from Small to Huge. GetMaxScore multiplies by
            /// these counts.
            /// </summary>
            public static int GetRewardsCount(SubmarineSize size)
            {
                switch (size)
                {
                    case SubmarineSize.Small:
                        return 1;

                    case SubmarineSize.Medium:
                        return 2;

                    case SubmarineSize.Large:
                        return 3;

                    case SubmarineSize.Huge:
                        return 5;

                    default:
                        throw new ArgumentOutOfRangeException("size", size, null);
                }
            }
        }

        /// <summary>
        /// Rocket tables keyed by the size of the submarine that fires. Bigger sizes give slower,
        /// larger rockets that deal more damage.
        /// </summary>
        public static class Rocket
        {
            public static MinMaxValue<float> GetSpeed(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<float>(0.065f, 0.07f);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<float>(0.055f, 0.06f);

                    case SubmarineSize.Large:
                        return new MinMaxValue<float>(0.045f, 0.05f);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<float>(0.035f, 0.04f);

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            public static float GetSize(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return 0.85f;

                    case SubmarineSize.Medium:
                        return 0.95f;

                    case SubmarineSize.Large:
                        return 1.05f;

                    case SubmarineSize.Huge:
                        return 1.15f;

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            /// <summary>
            /// Damage rises by 30 per size step, from 30 for Small to 120 for Huge.
            /// </summary>
            public static int GetDamage(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return 30;

                    case SubmarineSize.Medium:
                        return 60;

                    case SubmarineSize.Large:
                        return 90;

                    case SubmarineSize.Huge:
                        return 120;

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }
        }

        /// <summary>
        /// Reward tables keyed by the size of the submarine that drops them.
        /// </summary>
        public static class Reward
        {
            /// <summary>
            /// Integer size range per reward. Each size's range starts where the previous one ends:
            /// 25–28, 28–31, 31–34, 34–37.
            /// </summary>
            public static MinMaxValue<int> GetSize(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<int>(25, 28);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<int>(28, 31);

                    case SubmarineSize.Large:
                        return new MinMaxValue<int>(31, 34);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<int>(34, 37);

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            /// <summary>
            /// Force ranges all start at 0. The upper bound grows with size, up to 2 for Huge.
            /// </summary>
            public static MinMaxValue<float> GetForce(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<float>(0f, 1f);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<float>(0f, 1.15f);

                    case SubmarineSize.Large:
                        return new MinMaxValue<float>(0f, 1.4f);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<float>(0f, 2);

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            public static MinMaxValue<float> GetSpeed(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return new MinMaxValue<float>(0.07f, 0.075f);

                    case SubmarineSize.Medium:
                        return new MinMaxValue<float>(0.065f, 0.07f);

                    case SubmarineSize.Large:
                        return new MinMaxValue<float>(0.06f, 0.065f);

                    case SubmarineSize.Huge:
                        return new MinMaxValue<float>(0.055f, 0.06f);

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            /// <summary>
            /// Timeout falls by 1 per size step, from 12 for Small to 9 for Huge.
            /// </summary>
            public static float GetAfloatTimeout(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return 12f;

                    case SubmarineSize.Medium:
                        return 11f;

                    case SubmarineSize.Large:
                        return 10f;

                    case SubmarineSize.Huge:
                        return 9f;

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }

            /// <summary>
            /// Score per reward, returned as a new SecureNumber: 50, 100, 150 and 300. GetMaxScore
            /// casts it to int.
            /// </summary>
            public static SecureNumber GetScore(SubmarineSize submarineSize)
            {
                switch (submarineSize)
                {
                    case SubmarineSize.Small:
                        return new SecureNumber(50);

                    case SubmarineSize.Medium:
                        return new SecureNumber(100);

                    case SubmarineSize.Large:
                        return new SecureNumber(150);

                    case SubmarineSize.Huge:
                        return new SecureNumber(300);

                    default:
                        throw new ArgumentOutOfRangeException("submarineSize", submarineSize, null);
                }
            }
        }

        /// <summary>
        /// Per-fish tables for movement, grouping, explosion response, animation and image size.
        /// Small1 to Small4 share most values.
        /// </summary>
        public static class Fish
        {
            public static MinMaxValue<float> GetControllerMovementSpeed(FishId fish)
            {
                switch (fish)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return new MinMaxValue<float>(7f, 20f);

                    case FishId.Small5:
                        return new MinMaxValue<float>(8f, 22f);

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return new MinMaxValue<float>(7f, 20f);

                    case FishId.Big1:
                        return new MinMaxValue<float>(5f, 20f);

                    default:
                        throw new ArgumentOutOfRangeException("fish", fish, null);
                }
            }

            public static MinMaxValue<float> GetControllerTargetVerticalBounds(FishId fish)
            {
                switch (fish)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return new MinMaxValue<float>(100, 300);

                    case FishId.Small5:
                        return new MinMaxValue<float>(150, 200);

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return new MinMaxValue<float>(250, 50);

                    case FishId.Big1:
                        return new MinMaxValue<float>(450, 25);

                    default:
                        throw new ArgumentOutOfRangeException("fish", fish, null);
                }
            }

            /// <summary>
            /// Big1 returns 0. Its GetGroupCount of (1, 1) and fixed 10×10 group size also describe
            /// a single fish rather than a group.
            /// </summary>
            public static float GetGroupDensity(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return 15f;

                    case FishId.Small5:
                        return 10f;

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return 70f;

                    case FishId.Big1:
                        return 0f;

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            /// <summary>
            /// Integer range of fish per group. Medium groups are the largest at 15–18.
            /// </summary>
            public static MinMaxValue<int> GetGroupCount(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return new MinMaxValue<int>(4, 6);

                    case FishId.Small5:
                        return new MinMaxValue<int>(7, 9);

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return new MinMaxValue<int>(15, 18);

                    case FishId.Big1:
                        return new MinMaxValue<int>(1, 1);

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            /// <summary>
            /// Range of group area sizes as Vector2 pairs.
            /// </summary>
            public static MinMaxValue<Vector2> GetGroupSize(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return new MinMaxValue<Vector2>(new Vector2(90, 40), new Vector2(110, 50));

                    case FishId.Small5:
                        return new MinMaxValue<Vector2>(new Vector2(125, 20), new Vector2(175, 30));

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return new MinMaxValue<Vector2>(new Vector2(125, 50), new Vector2(150, 60));

                    case FishId.Big1:
                        return new MinMaxValue<Vector2>(new Vector2(10, 10), new Vector2(10, 10));

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            /// <summary>
            /// Sensitivity falls with fish size: 100 for Small, 75 for Medium, 50 for Big1.
            /// </summary>
            public static float GetExplosionSensitivity(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                    case FishId.Small5:
                        return 100;

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return 75;

                    case FishId.Big1:
                        return 50;

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            public static MinMaxValue<float> GetMovementSmoothTime(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                        return new MinMaxValue<float>(6f, 0.5f);

                    case FishId.Small5:
                        return new MinMaxValue<float>(6, 1);

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return new MinMaxValue<float>(7, 1.5f);

                    case FishId.Big1:
                        return new MinMaxValue<float>(7, 1f);

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            /// <summary>
            /// Unlike the other lookups, this one returns a new random value on each call through
            /// UnityEngine.Random.Range. Two calls for the same fish can differ, and the result
            /// depends on Unity's random state.
            /// </summary>
            public static float GetPositionDistortionScale(FishId fishId)
            {
                switch (fishId)
                {
                    case FishId.Small1:
                    case FishId.Small2:
                    case FishId.Small3:
                    case FishId.Small4:
                    case FishId.Small5:
                        return UnityEngine.Random.Range(1f, 3f);

                    case FishId.Medium1:
                    case FishId.Medium2:
                        return UnityEngine.Random.Range(1f, 2f);

                    case FishId.Big1:
                        return UnityEngine.Random.Range(1f, 1.5f);

                    default:
                        throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }
            }

            /// <summary>
            /// Animator hashes are computed once, when the class initializes, so lookups do not
            /// rehash the names. Each FishId must have an entry here or GetAnimationHash throws.
            /// </summary>
            private static readonly Dictionary<FishId, int> _animation = new Dictionary<FishId, int>
            {
                {FishId.Small1, Animator.StringToHash("FishSmall1Animation")},
                {FishId.Small2, Animator.StringToHash("FishSmall2Animation")},
                {FishId.Small3, Animator.StringToHash("FishSmall3Animation")},
                {FishId.Small4, Animator.StringToHash("FishSmall4Animation")},
                {FishId.Small5, Animator.StringToHash("FishSmall5Animation")},

                {FishId.Medium1, Animator.StringToHash("FishMedium1Animation")},
                {FishId.Medium2, Animator.StringToHash("FishMedium2Animation") },

                {FishId.Big1, Animator.StringToHash("FishBig1Animation")},
            };

            /// <summary>
            /// Image size per fish. Small1 to Small3 share 16×16, and Big1 is the largest at
            /// 100×40.
            /// </summary>
            private static readonly Dictionary<FishId, Vector2> _size = new Dictionary<FishId, Vector2>
            {
                {FishId.Small1, new Vector2(16f, 16f)},
                {FishId.Small2, new Vector2(16f, 16f)},
                {FishId.Small3, new Vector2(16f, 16f)},
                {FishId.Small4, new Vector2(24f, 8f)},
                {FishId.Small5, new Vector2(32f, 6f)},

                {FishId.Medium1, new Vector2(30f, 8f)},
                {FishId.Medium2, new Vector2(40f, 10f)},

                {FishId.Big1, new Vector2(100f, 40f)},
            };

            /// <summary>
            /// The ContainsKey check throws ArgumentOutOfRangeException for unknown ids, matching
            /// the switch-based lookups, instead of the KeyNotFoundException the dictionary indexer
            /// would throw.
            /// </summary>
            public static int GetAnimationHash(FishId fishId)
            {
                if (!_animation.ContainsKey(fishId))
                {
                    throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }

                return _animation[fishId];
            }

            /// <summary>
            /// Same guard as GetAnimationHash, applied to the size table.
            /// </summary>
            public static Vector2 GetImageSize(FishId fishId)
            {
                if (!_size.ContainsKey(fishId))
                {
                    throw new ArgumentOutOfRangeException("fishId", fishId, null);
                }

                return _size[fishId];
            }
        }

        /// <summary>
        /// Fixed values for the demo level: level number, displayed name and preset part levels.
        /// </summary>
        public static class DemoLevel
        {
            public static int GetLevel()
            {
                return 21;
            }

            public static string GetLevelName()
            {
                return "-";
            }

            /// <summary>
            /// Preset upgrade level per part. Armor and Repair follow the level cap, so they become
            /// 10 with the current cap. Unlisted parts throw.
            /// </summary>
            public static int GetPartLevel(UpgradePartTypeId part)
            {
                switch (part)
                {
                    // Show available upgrade only
                    case UpgradePartTypeId.Engine:
                        return 6;

                    // Show upgrades + extra weapons
                    case UpgradePartTypeId.Armory:
                    case UpgradePartTypeId.Shield:
                    case UpgradePartTypeId.MegaBomb:
                    case UpgradePartTypeId.Magnet:
                        return 8;

                    // Show all upgrades
                    case UpgradePartTypeId.Armor:
                    case UpgradePartTypeId.Repair:
                        return UpgradePart.GetMaxLevel(part);

                    default:
                        throw new ArgumentOutOfRangeException("part", part, null);
                }
            }
        }

        /// <summary>
        /// Fixed survival-mode tuning values, plus a level-independent submarine health.
        /// </summary>
        public static class Survival
        {
            public static int GetStartLevel()
            {
                return 6;
            }

            public static int GetLevelIncrement()
            {
                return 6;
            }

            public static float GetLevelMultiplier()
            {
                return 1.5f;
            }

            public static float GetIncrementTimeout()
            {
                return 450;
            }

            /// <summary>
            /// Only Huge has health, fixed at bomb damage × 3 = 3. Unlike Submarine.GetHealth, it
            /// does not grow with level.
            /// </summary>
            public static int GetSubmarineHealth(SubmarineSize size)
            {
                switch (size)
                {
                    case SubmarineSize.Small:
                    case SubmarineSize.Medium:
                    case SubmarineSize.Large:
                        return 0;

                    case SubmarineSize.Huge:
                        return Specification.Bomb.GetDamage() * 3;

                    default:
                        throw new ArgumentOutOfRangeException("size", size, null);
                }
            }
        }

        /// <summary>
        /// Switches for visual effects derived from the graphics quality setting, with an optional
        /// snapshot that freezes the setting.
        /// </summary>
        public static class Graphics
        {
            /// <summary>
            /// Static and shared by all callers. While it is null, every read goes to the live
            /// settings. While it holds a value, reads return that value even if the settings
            /// change.
            /// </summary>
            private static GraphicsQuality? _graphicsQuality;

            private static GraphicsQuality GraphicsQuality
            {
                // The GameManager instance is cast to GameManager with an explicit cast, which
                // throws InvalidCastException if it holds another type.
                get { return _graphicsQuality ?? ((GameManager)UnityFramework.ApplicationBase.InstanceInternal.GameManager).Settings.GraphicsQuality; }
            }

            /// <summary>
            /// Takes a snapshot of the current setting. There is no nesting count: a second Lock
            /// overwrites the snapshot, and one Unlock clears it for everyone.
            /// </summary>
            public static void LockCurrentValue()
            {
                _graphicsQuality = ((GameManager)UnityFramework.ApplicationBase.InstanceInternal.GameManager).Settings.GraphicsQuality;
            }

            /// <summary>
            /// Clears the snapshot so reads follow the live settings again.
            /// </summary>
            public static void UnlockCurrentValue()
            {
                _graphicsQuality = null;
            }

            /// <summary>
            /// Each switch uses either == Max (top tier only) or &gt;= Medium (Medium and above).
            /// The &gt;= checks compare the enum's underlying values, so they depend on Medium
            /// being ordered below Max.
            /// </summary>
            public static bool BackgroundBubblesEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool SubmarineEngineJetEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool SubmarineEngineBubblesEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            /// <summary>
            /// Returns true at every quality. The fire effects of each explosion and the bomb
            /// explosion bubbles are treated the same way.
            /// </summary>
            public static bool SubmarineExplosionFireEnabled
            {
                get { return true; }
            }

            public static bool SubmarineExplosionSmokeEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool SubmarineExplosionShowerEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool SubmarineExplosionBubblesEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool RocketEngineJetEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool RocketEngineBubblesEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool RocketExplosionFireEnabled
            {
                get { return true; }
            }

            public static bool RocketExplosionSmokeEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool RocketExplosionShowerEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }


            /// <summary>
            /// Needs Medium or above, like the other jet and smoke switches.
            /// </summary>
            public static bool BombBubblesEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool BombExplosionFireEnabled
            {
                get { return true; }
            }

            public static bool BombExplosionSmokeEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool BombExplosionShowerEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            /// <summary>
            /// Returns true at every quality, unlike the bubble switches for submarine and rocket
            /// effects, which need Max.
            /// </summary>
            public static bool BombExplosionBubblesEnabled
            {
                get { return true; }
            }

            public static bool RewardDisappearParticlesEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool ShipEngineEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }

            public static bool ShipExplosionFireEnabled
            {
                get { return true; }
            }

            /// <summary>
            /// Needs Max, while submarine, rocket and bomb explosion smoke need only Medium.
            /// </summary>
            public static bool ShipExplosionSmokeEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool ShipExplosionShowerEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            public static bool LevelCompletedStarSmokeEnabled
            {
                get { return GraphicsQuality == GraphicsQuality.Max; }
            }

            /// <summary>
            /// Needs Medium or above, while the level-completed star smoke needs Max.
            /// </summary>
            public static bool LevelCompletedStarShowerEnabled
            {
                get { return GraphicsQuality >= GraphicsQuality.Medium; }
            }
        }
    }
}
