/*
 * Checks that game settings and progress written through FilesStorage come back unchanged in a
 * fresh object. Also checks that a missing settings file loads defaults, and that damaged or
 * unreachable storage makes Load return false. Finally, checks that localization picks text by
 * language and formats it. Every Save and Load depends on the constructor having created DataPath
 * and made it the storage root.
 */
using System.IO;
using System.Linq;
using Assets.Scripts;
using UnityFramework;
using UnityFramework.API;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// J4: settings and progress are encrypted JSON files in the data folder, read back at the next start.
    /// </summary>
    public class StorageTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test.
        /// </summary>
        public StorageTests()
        {
            Directory.CreateDirectory(DataPath);
            FilesStorage.InitializeRootDataPath(DataPath);
        }

        [Fact]
        public void SettingsAreSavedEncryptedAndReadBack()
        {
            var settings = new GameSettings();
            settings.Reset();
            settings.Language = Language.Russian;
            settings.Music = false;
            settings.TimeOfDay = TimeOfDaySettings.Random;
            settings.GraphicsQuality = GraphicsQuality.Low;
            settings.ControlMode = ControlMode.Acceleration;
            Assert.True(settings.Save());

            // Single fails unless the save left exactly one file in the folder.
            var file = Directory.GetFiles(DataPath).Single();
            // A property name missing from the file text shows that the settings were not written
            // as plain JSON.
            Assert.DoesNotContain("Language", File.ReadAllText(file));

            var loaded = new GameSettings();
            Assert.True(loaded.Load());
            Assert.Equal(Language.Russian, loaded.Language);
            Assert.False(loaded.Music);
            // Sound is never set after Reset, so this expects the value Reset gave it to survive
            // the round trip.
            Assert.True(loaded.Sound);
            Assert.Equal(TimeOfDaySettings.Random, loaded.TimeOfDay);
            Assert.Equal(GraphicsQuality.Low, loaded.GraphicsQuality);
            Assert.Equal(ControlMode.Acceleration, loaded.ControlMode);
        }

        [Fact]
        public void MissingSettingsFileGivesDefaults()
        {
            var settings = new GameSettings();
            // With no file present, Load still returns true and leaves the defaults checked below.
            Assert.True(settings.Load());
            Assert.Equal(Language.English, settings.Language);
            Assert.True(settings.Music);
            Assert.True(settings.Sound);
            Assert.Equal(GraphicsQuality.Max, settings.GraphicsQuality);
            Assert.Equal(ControlMode.Buttons, settings.ControlMode);
        }

        [Fact]
        public void DamagedFileFailsTheLoad()
        {
            var settings = new GameSettings();
            settings.Reset();
            settings.Save();
            var file = Directory.GetFiles(DataPath).Single();
            // Five arbitrary bytes replace the saved file so that reading it back cannot succeed.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5 });

            var failed = false;
            var loaded = new GameSettings();
            // The handler records that LoadError was raised, which is asserted together with the
            // false return value.
            loaded.LoadError += (dto, exception) => failed = true;
            Assert.False(loaded.Load());
            Assert.True(failed);

            // A data folder whose files cannot be looked up is no missing file: that load fails too.
            FilesStorage.InitializeRootDataPath(null);
            Assert.False(new GameSettings().Load());
        }

        [Fact]
        public void ProgressIsSavedAndReadBack()
        {
            var progress = new GameProgress();
            progress.AddStars(7);
            progress.AddScore(new UnityFramework.Helpers.SecureNumber(1200));
            progress.Levels.Add(new LevelProgressInfo { Level = 1, Stars = 3, Score = 1200 });
            progress.Upgrade(UpgradePartTypeId.Engine);
            progress.TipShown("GetStars");
            progress.ForcePartAvailability(UpgradePartTypeId.Magnet);
            Assert.True(progress.Save());

            var loaded = new GameProgress();
            Assert.True(loaded.Load());
            Assert.Equal(progress.Stars, loaded.Stars);
            // The loaded Score is compared through an int cast.
            Assert.Equal(1200, (int)loaded.Score);
            Assert.Equal(1, loaded.CurrentLevel);
            // A single Upgrade call is expected to leave Engine at level 2.
            Assert.Equal(2, loaded.Parts.Single(p => p.Part == UpgradePartTypeId.Engine).Level);
            Assert.True(loaded.IsTipShown("GetStars"));
            Assert.True(loaded.IsPartAvailabilityForced(UpgradePartTypeId.Magnet));
        }

        [Fact]
        public void LocalizationTranslatesAndFormats()
        {
            // English text comes first and Russian second; Translate picks one by language and
            // fills {0} with the argument 3.
            var text = new ResourceString("Level {0}", "Уровень {0}");
            Assert.Equal("Level 3", Localization.Translate(Language.English, text, 3));
            Assert.Equal("Уровень 3", Localization.Translate(Language.Russian, text, 3));
            Assert.Equal("Yes", Language.English.Translate(ResourceStrings.Yes));
            // Comparing against the Russian field itself avoids restating that text in the test.
            Assert.Equal(ResourceStrings.Yes.Russian, Language.Russian.Translate(ResourceStrings.Yes));
        }
    }
}
