using System;
using System.Linq;
using Assets.Scripts;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// The rules of GameProgress that upgrades (J26-J28) rest on.
    /// </summary>
    public class ProgressTests
    {
        [Fact]
        public void UpgradeTakesItsCostFromTheStars()
        {
            var progress = new GameProgress();
            var cost = Specification.UpgradePart.GetCost(UpgradePartTypeId.Armory, 2);
            // One star more than the cost, so exactly 1 must remain.
            progress.AddStars(cost + 1);

            progress.Upgrade(UpgradePartTypeId.Armory);

            Assert.Equal(2, progress.Parts.Single(p => p.Part == UpgradePartTypeId.Armory).Level);
            Assert.Equal(1, progress.Stars);
        }

        [Fact]
        public void UpgradeIsRefusedWithoutEnoughStarsOrAtMaxLevel()
        {
            var progress = new GameProgress();
            // A new progress has no stars. A refused upgrade throws OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => progress.Upgrade(UpgradePartTypeId.Engine));

            var part = progress.Parts.Single(p => p.Part == UpgradePartTypeId.Engine);
            part.Level = Specification.UpgradePart.GetMaxLevel(UpgradePartTypeId.Engine);
            progress.AddStars(1000);
            // There are enough stars, so this refusal comes from the max level.
            Assert.Throws<OperationCanceledException>(() => progress.Upgrade(UpgradePartTypeId.Engine));
            // A refused upgrade takes no stars.
            Assert.Equal(1000, progress.Stars);

            // No charges are left to get in the way, so the refusal comes from the max level
            // alone.
            progress.SetExtraWeaponCount(ExtraWeaponId.Freeze, 0);
            var weapon = progress.ExtraWeapons.Single(w => w.Id == ExtraWeaponId.Freeze);
            weapon.Level = Specification.ExtraWeapon.GetMaxLevel(ExtraWeaponId.Freeze);
            Assert.Throws<OperationCanceledException>(() => progress.Upgrade(ExtraWeaponId.Freeze));
        }

        [Fact]
        public void DiscardUpgradesRefundsLevelAndBoughtStars()
        {
            var progress = new GameProgress();
            progress.Levels.Add(new LevelProgressInfo { Level = 1, Stars = 3 });
            progress.Levels.Add(new LevelProgressInfo { Level = 2, Stars = 2 });
            progress.AddStars(5);
            progress.AddAdvStars(20);
            progress.Upgrade(UpgradePartTypeId.Engine);
            progress.Upgrade(ExtraWeaponId.Boost);

            progress.DiscardUpgrades();

            // 3 + 2 level stars plus 20 bought stars gives 25. The 5 from AddStars is not added on
            // top.
            Assert.Equal(25, progress.Stars);
            Assert.All(progress.Parts, p => Assert.Equal(1, p.Level));
            Assert.All(progress.ExtraWeapons, w => Assert.Equal(1, w.Level));
        }
    }
}
