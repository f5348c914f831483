/*
 * Keeps the player's saved progress in memory: stars, two scores, upgrade part and extra weapon
 * levels, level results, and sets of shown tips, facts, handled feedbacks and used codes.
 * GameProgress wraps the serializable GameProgressXml, filling its lists from it in CopyFrom and
 * writing them back out in CopyTo. Mutating methods change the private fields first and only then
 * raise the matching change event. CopyFrom and Reset raise every event, so listeners can refresh
 * fully after a load or wipe. Parts and extra weapons are seeded in the constructor, and loaded
 * data can only update entries that already exist there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Scripts.Specification;
using UnityFramework;
using UnityFramework.Data;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts
{
    public class GameProgress : StateDtoWrapper<GameProgressXml>
    {
        /// <summary>
        /// Returns a fixed name to the base wrapper; the string is never built or parsed in this
        /// class.
        /// </summary>
        protected override String FileName { get { return "bc57a95a-168f-4374-b31c-cdfb07891457"; } }

        /// <summary>
        /// One entry per part, created in the constructor, and never added to or removed
        /// afterwards; Upgrade relies on each part appearing exactly once because it looks entries
        /// up with Single.
        /// </summary>
        private readonly List<UpgradePartProgressInfo> _parts;
        private readonly List<ExtraWeaponProgressInfo> _extraWeapons;
        /// <summary>
        /// Acts as a set: ForcePartAvailability checks Contains before adding, so each id appears
        /// at most once.
        /// </summary>
        private readonly List<UpgradePartTypeId> _forcePartAvailability;
        private readonly List<ExtraWeaponId> _forceExtraWeaponAvailability;
        /// <summary>
        /// Kept sorted by Level ascending after CopyFrom; CurrentLevel and DiscardUpgrades read it.
        /// </summary>
        private readonly List<LevelProgressInfo> _levels;
        /// <summary>
        /// These four string lists act as sets of ids that have been seen or used; their add
        /// methods skip duplicates and raise no event.
        /// </summary>
        private readonly List<String> _tips;
        private readonly List<String> _facts;
        private readonly List<String> _feedbacks;
        private readonly List<String> _codes;
        /// <summary>
        /// Spendable stars, including those counted in _advStars.
        /// </summary>
        private Int32 _stars;
        /// <summary>
        /// Stars added through AddAdvStars; kept apart from level stars so DiscardUpgrades can
        /// rebuild the total.
        /// </summary>
        private Int32 _advStars;
        private Int32 _extraWeaponBuffer;
        /// <summary>
        /// Both scores are held as SecureNumber in memory and stored as plain Int32 in
        /// GameProgressXml.
        /// </summary>
        private SecureNumber _score;
        private SecureNumber _scoreSurvival;
        private Int32 _rateUsLevel;
        private Int32 _rank;
        private Int32 _rankSurvival;
		private Boolean _demoMode;
        private Boolean _betaTestInvitationShown;

        public event Action StarsChanged;
        public event Action ScoreChanged;
        public event Action PartsChanged;
        public event Action ExtraWeaponChanged;
        public event Action ExtraWeaponBufferChanged;
        public event Action LevelsChanged;

        /// <summary>
        /// Every part and extra weapon starts at level 1, which is the floor that Reset and
        /// DiscardUpgrades restore.
        /// </summary>
        public GameProgress()
        {
            _parts = new List<UpgradePartProgressInfo>
            {
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Engine, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Armor, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Armory, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Repair, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Shield, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.MegaBomb, Level = 1 },
                new UpgradePartProgressInfo { Part = UpgradePartTypeId.Magnet, Level = 1 }
            };

            _extraWeapons = new List<ExtraWeaponProgressInfo>
            {
                new ExtraWeaponProgressInfo { Id = ExtraWeaponId.Freeze, Level = 1 },
                new ExtraWeaponProgressInfo { Id = ExtraWeaponId.ImpulseBomb, Level = 1 },
                new ExtraWeaponProgressInfo { Id = ExtraWeaponId.Boost, Level = 1 },
                new ExtraWeaponProgressInfo { Id = ExtraWeaponId.TimeWarp, Level = 1 }
            };

            _forcePartAvailability = new List<UpgradePartTypeId>();
            _forceExtraWeaponAvailability = new List<ExtraWeaponId>();
            _levels = new List<LevelProgressInfo>();
            _tips = new List<String>();
            _facts = new List<String>();
            _feedbacks = new List<String>();
            _codes = new List<String>();

            _score = new SecureNumber(0);
            _scoreSurvival = new SecureNumber(0);
        }

        public Int32 Stars { get { return _stars; } }

        public SecureNumber Score { get { return _score; } }

        public SecureNumber ScoreSurvival { get { return _scoreSurvival; } }

        public Int32 ExtraWeaponBuffer { get { return _extraWeaponBuffer; } }

        public List<UpgradePartProgressInfo> Parts { get { return _parts; } }

        public List<ExtraWeaponProgressInfo> ExtraWeapons { get { return _extraWeapons; } }

        public List<LevelProgressInfo> Levels { get { return _levels; } }

        /// <summary>
        /// Highest Level among the recorded results, or 0 when none are recorded; for results with
        /// levels 1, 2 and 4 it returns 4.
        /// </summary>
        public Int32 CurrentLevel { get { return _levels.Any() ? Levels.Max(l => l.Level) : 0; } }

        public Int32 RateUsLevel { get { return _rateUsLevel; } set { _rateUsLevel = value; } }

        public Int32 Rank { get { return _rank; } set { _rank = value; } }

        public Int32 RankSurvival { get { return _rankSurvival; } set { _rankSurvival = value; } }

        public Boolean DemoMode { get { return _demoMode; } set { _demoMode = value; } }

        public Boolean BetaTestInvitationShown { get { return _betaTestInvitationShown; } set { _betaTestInvitationShown = value; } }

        /// <summary>
        /// Scalar fields are replaced outright, while parts and extra weapons are merged by id. A
        /// source entry whose id has no match in the constructor's list is dropped. A list entry
        /// that is absent from the source keeps its current level.
        /// </summary>
        public override void CopyFrom(GameProgressXml source)
        {
            _stars = source.Stars;
            _advStars = source.AdvStars;
            _score = new SecureNumber(source.Score);
            _scoreSurvival = new SecureNumber(source.ScoreSurvival);
            _extraWeaponBuffer = source.ExtraWeaponBuffer;
            _rateUsLevel = source.RateUsLevel;
            _rank = source.Rank;
            _rankSurvival = source.RankSurvival;
            _demoMode = source.DemoMode;
            _betaTestInvitationShown = source.BetaTestInvitationShown;

            if (source.Parts != null)
                foreach (var part in source.Parts)
                {
                    var target = Parts.FirstOrDefault(p => p.Part == part.Part);
                    if (target != null)
                        target.Level = part.Level;
                }

            if (source.ExtraWeapons != null)
                foreach (var extraWeapon in source.ExtraWeapons)
                {
                    var target = ExtraWeapons.FirstOrDefault(p => p.Id == extraWeapon.Id);
                    if (target != null)
                    {
                        target.Level = extraWeapon.Level;
                        // Extra weapons take their Count from the source as well as their Level;
                        // parts have only a level.
                        target.Count = extraWeapon.Count;
                    }
                }

            _forcePartAvailability.Clear();
            if (source.ForcePartAvailability != null)
                source.ForcePartAvailability.ForEach(_forcePartAvailability.Add);

            _forceExtraWeaponAvailability.Clear();
            if (source.ForceExtraWeaponAvailability != null)
                source.ForceExtraWeaponAvailability.ForEach(_forceExtraWeaponAvailability.Add);

            _levels.Clear();
            // Sorting here puts level results in ascending order whatever order the stored array
            // had.
            if (source.Levels != null)
                source.Levels.OrderBy(l => l.Level).ForEach(_levels.Add);

            _tips.Clear();
            if (source.Tips != null)
                source.Tips.ForEach(_tips.Add);

            _facts.Clear();
            if (source.Facts != null)
                source.Facts.ForEach(_facts.Add);

            _feedbacks.Clear();
            if (source.Feedbacks != null)
                source.Feedbacks.ForEach(_feedbacks.Add);

            _codes.Clear();
            if (source.Codes != null)
                source.Codes.ForEach(_codes.Add);

            // Listeners learn about the load only after every field has been copied, so a handler
            // never sees a half-filled state.
            NotifyChanged();
        }

        /// <summary>
        /// ToArray makes new arrays, but the part, weapon and level entries are classes, so the
        /// destination shares the same instances with this object rather than copies of them.
        /// </summary>
        public override void CopyTo(GameProgressXml destination)
        {
            destination.Stars = _stars;
            destination.AdvStars = _advStars;
            destination.Score = (Int32)_score;
            destination.ScoreSurvival = (Int32)_scoreSurvival;
            destination.ExtraWeaponBuffer = _extraWeaponBuffer;
            destination.Parts = _parts.ToArray();
            destination.ExtraWeapons = _extraWeapons.ToArray();
            destination.ForcePartAvailability = _forcePartAvailability.ToArray();
            destination.ForceExtraWeaponAvailability = _forceExtraWeaponAvailability.ToArray();
            destination.Levels = _levels.ToArray();
            destination.Tips = _tips.ToArray();
            destination.Facts = _facts.ToArray();
            destination.Feedbacks = _feedbacks.ToArray();
            destination.Codes = _codes.ToArray();
            destination.RateUsLevel = RateUsLevel;
            destination.Rank = _rank;
            destination.RankSurvival = _rankSurvival;
            destination.DemoMode = _demoMode;
            destination.BetaTestInvitationShown = _betaTestInvitationShown;
        }

        /// <summary>
        /// Clears stars, scores, levels and ranks and drops levels back to 1. Extra weapon counts,
        /// the buffer, forced availability, tips, facts, feedbacks, codes, RateUsLevel, DemoMode
        /// and BetaTestInvitationShown are left as they are.
        /// </summary>
        public override void Reset()
        {
            Log.Warning("Reset GameProgress");
            _stars = 0;
            _advStars = 0;
            _score = new SecureNumber(0);
            _scoreSurvival = new SecureNumber(0);
            _parts.ForEach(p => {
                p.Level = 1; 
            });
            _extraWeapons.ForEach(p => {
                p.Level = 1;
            });
            _levels.Clear();
            _rank = 0;
            _rankSurvival = 0;
            NotifyChanged();
        }

        /// <summary>
        /// Refunds every spent star by recomputing the total from earned stars rather than adding
        /// costs back. For example, level results worth 3 and 2 stars plus 5 advertised stars give
        /// 10, however many upgrades had been bought.
        /// </summary>
        public void DiscardUpgrades()
        {
            var stars = Levels.Sum(l => l.Stars);
            _stars = stars + _advStars;
            _parts.ForEach(p =>
            {
                p.Level = 1;
            });
            _extraWeapons.ForEach(e =>
            {
                e.Level = 1;
            });
            NotifyPartsChanged();
            NotifyExtraWeaponChanged();
            NotifyStarsChanged();
        }

        /// <summary>
        /// Increases _stars only, so DiscardUpgrades drops these stars when it recomputes the
        /// total.
        /// </summary>
        public void AddStars(Int32 amount)
        {
            _stars += amount;
            NotifyStarsChanged();

		}

        /// <summary>
        /// Adds to both counters, so the amount is spendable now and also survives a later
        /// DiscardUpgrades.
        /// </summary>
        public void AddAdvStars(Int32 amount)
        {
            _stars += amount;
            _advStars += amount;
            NotifyStarsChanged();
        }

        public void AddScore(SecureNumber amount)
        {
            _score += amount;
            NotifyScoreChanged();
        }

		public void SetScore(SecureNumber score)
		{
		    _score = score;
		    NotifyScoreChanged();
		}

        public void AddScoreSurvival(SecureNumber amount)
        {
            _scoreSurvival += amount;
            NotifyScoreChanged();
        }

		/// <summary>
		/// Throws OperationCanceledException when the part is already at its maximum level or the
		/// player cannot afford the next one; the state is untouched in either case. The price is
		/// that of the target level, so a part at level 2 is charged GetCost(part, 3).
		/// </summary>
		public void Upgrade(UpgradePartTypeId part)
        {
            // Single throws if the part is missing from _parts or listed twice.
            var partInfo = _parts.Single(p => p.Part == part);
            var partMaxLevel = UpgradePart.GetMaxLevel(part);
            if (partInfo.Level >= partMaxLevel)
                throw new OperationCanceledException();

            var cost = UpgradePart.GetCost(part, partInfo.Level + 1);
            if (cost > _stars)
                throw new OperationCanceledException();

            // Both guards have passed here, so cost is at most _stars when it is subtracted.
            partInfo.Level++;
            _stars = Math.Max(0, _stars - cost);
            NotifyPartsChanged();
            NotifyStarsChanged();
        }

        /// <summary>
        /// Follows the same rules as the part overload: it throws at the max level or when stars
        /// are short, and charges the cost of Level + 1.
        /// </summary>
        public void Upgrade(ExtraWeaponId extraWeaponId)
        {
            var info = _extraWeapons.Single(p => p.Id == extraWeaponId);
            var maxLevel = ExtraWeapon.GetMaxLevel(extraWeaponId);
            if (info.Level >= maxLevel)
                throw new OperationCanceledException();

            var cost = ExtraWeapon.GetCost(extraWeaponId, info.Level + 1);
            if (cost > _stars)
                throw new OperationCanceledException();

            info.Level++;
            _stars = Math.Max(0, _stars - cost);
            NotifyExtraWeaponChanged();
            NotifyStarsChanged();
        }

        /// <summary>
        /// PartsChanged fires even when the part was already forced.
        /// </summary>
        public void ForcePartAvailability(UpgradePartTypeId part)
        {
            if (!_forcePartAvailability.Contains(part))
                _forcePartAvailability.Add(part);

            NotifyPartsChanged();
        }

        public Boolean IsPartAvailabilityForced(UpgradePartTypeId part)
        {
            return _forcePartAvailability.Contains(part);
        }

        public void ForceExtraWeaponAvailability(ExtraWeaponId extraWeaponId)
        {
            if (!_forceExtraWeaponAvailability.Contains(extraWeaponId))
                _forceExtraWeaponAvailability.Add(extraWeaponId);

            NotifyExtraWeaponChanged();
        }

        public Boolean IsExtraWeaponAvailabilityForced(ExtraWeaponId extraWeaponId)
        {
            return _forceExtraWeaponAvailability.Contains(extraWeaponId);
        }

        /// <summary>
        /// Unknown ids read as 0 rather than throwing.
        /// </summary>
        public Int32 GetExtraWeaponCount(ExtraWeaponId extraWeaponId)
        {
            var info = _extraWeapons.FirstOrDefault(i => i.Id == extraWeaponId);
            return info != null ? info.Count : 0;
        }

        /// <summary>
        /// An unknown id is ignored, and then no event is raised.
        /// </summary>
        public void SetExtraWeaponCount(ExtraWeaponId extraWeaponId, Int32 count)
        {
            var info = _extraWeapons.FirstOrDefault(i => i.Id == extraWeaponId);
            if (info != null)
            {
                info.Count = count;
                NotifyExtraWeaponChanged();
            }
        }

        public void ExtraWeaponBufferIncrease()
        {
            _extraWeaponBuffer++;
            NotifyExtraWeaponBufferChanged();
        }

        /// <summary>
        /// Floors at zero; a decrease at zero does nothing and raises no event.
        /// </summary>
        public void ExtraWeaponBufferDecrease()
        {
            if (_extraWeaponBuffer > 0)
            {
                _extraWeaponBuffer--;
                NotifyExtraWeaponBufferChanged();
            }
        }

        public Boolean IsTipShown(String id)
        {
            return _tips.Contains(id);
        }

        /// <summary>
        /// Recording an id twice keeps one copy; nothing is notified, and the change reaches
        /// storage only through CopyTo.
        /// </summary>
        public void TipShown(String id)
        {
            if (!_tips.Contains(id))
                _tips.Add(id);
        }

        public Boolean IsFactShown(String id)
        {
            return _facts.Contains(id);
        }

        public void FactShown(String id)
        {
            if (!_facts.Contains(id))
                _facts.Add(id);
        }

        /// <summary>
        /// Empties only the facts set, so every fact counts as unshown again; tips, feedbacks and
        /// codes are unaffected.
        /// </summary>
        public void ResetShownFacts()
        {
            _facts.Clear();
        }

        public Boolean IsFeedbackHandled(String id)
        {
            return _feedbacks.Contains(id);
        }
        
        public void FeedbackHandled(String id)
        {
            if (!_feedbacks.Contains(id))
                _feedbacks.Add(id);
        }

        public Boolean IsCodeUsed(String id)
        {
            return _codes.Contains(id);
        }

        public void CodeUsed(String id)
        {
            if (!_codes.Contains(id))
                _codes.Add(id);
        }

        /// <summary>
        /// Fires each event once, in a fixed order, with stars after parts and weapons.
        /// </summary>
        private void NotifyChanged()
        {
            NotifyPartsChanged();
            NotifyExtraWeaponChanged();
            NotifyExtraWeaponBufferChanged();
            NotifyScoreChanged();
            NotifyStarsChanged();
            NotifyLevelsChanged();
        }

        private void NotifyStarsChanged()
        {
            // Copying the delegate to a local makes the null check and the call use the same value
            // even if a subscriber detaches in between.
            var handler = StarsChanged;
            if (handler != null)
                handler();
        }

        private void NotifyScoreChanged()
        {
            var handler = ScoreChanged;
            if (handler != null)
                handler();
        }

        private void NotifyPartsChanged()
        {
            var handler = PartsChanged;
            if (handler != null)
                handler();
        }

        private void NotifyExtraWeaponChanged()
        {
            var handler = ExtraWeaponChanged;
            if (handler != null)
                handler();
        }

        private void NotifyExtraWeaponBufferChanged()
        {
            var handler = ExtraWeaponBufferChanged;
            if (handler != null)
                handler();
        }

        private void NotifyLevelsChanged()
        {
            var handler = LevelsChanged;
            if (handler != null)
                handler();
        }
    }

    /// <summary>
    /// Only Part and Level are stored; the part's cost and max level come from UpgradePart.
    /// </summary>
    [Serializable]
    public class UpgradePartProgressInfo
    {
        public UpgradePartTypeId Part;
        public Int32 Level;
    }

    [Serializable]
    public class ExtraWeaponProgressInfo
    {
        public ExtraWeaponId Id;
        public Int32 Level;
        public Int32 Count;
    }

    /// <summary>
    /// Stars from these entries is what DiscardUpgrades sums; TimeStamp is stored as text and is
    /// not read in this class.
    /// </summary>
    [Serializable]
    public class LevelProgressInfo
    {
        public Int32 Level;
        public Int32 Stars;
        public Int32 Score;
		public String TimeStamp;
	}
	
    /// <summary>
    /// Serializable mirror of GameProgress in which lists become arrays and secure scores become
    /// plain ints; a null array is read back as an empty list, or as no change for parts and
    /// weapons.
    /// </summary>
    [Serializable]
    public class GameProgressXml : IStateDto
    {
        public int Stars;
        public int AdvStars;
        public int Score;
        public int ScoreSurvival;
        public Int32 ExtraWeaponBuffer;
        public UpgradePartProgressInfo[] Parts;
        public ExtraWeaponProgressInfo[] ExtraWeapons;
        public UpgradePartTypeId[] ForcePartAvailability;
        public ExtraWeaponId[] ForceExtraWeaponAvailability;
        public LevelProgressInfo[] Levels;
        public String[] Tips;
        public String[] Facts;
        public String[] Feedbacks;
        public String[] Codes;
        public Int32 RateUsLevel;
        public Int32 Rank;
        public Int32 RankSurvival;
        public Boolean DemoMode;
        public Boolean BetaTestInvitationShown;
    }
}
