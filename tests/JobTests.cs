/*
 * Checks the plug-in through the example's measured lines at skill 50. With defaults, or with the
 * master switch off, every line must match the game's own numbers. With one setting changed, one
 * line must move to its expected value. The load test reads back the config file the plug-in wrote
 * and the log it produced on start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SetUpSkills;
using Xunit;

namespace Tests
{
    /// <summary>The jobs, each through the example's lines with a setting changed, at skill 50.</summary>
    public class JobTests : PluginTest
    {
        // The game's numbers at skill 50, as the descriptions in Cfg.cs state them.
        private static readonly Dictionary<string, float> Vanilla = new Dictionary<string, float>
        {
            ["Bows skill factor"] = 0.5f, ["Bow full draw (s)"] = 1.5f, ["Crossbow reload (s)"] = 3f,
            ["Bow draw stamina drain"] = 8.35f, ["Staff draw eitr drain"] = 4.175f,
            ["Bow attack stamina"] = 8.35f, ["Staff attack eitr"] = 16.7f, ["Staff attack health"] = 8.35f,
            ["Bow damage min"] = 0.55f, ["Bow damage max"] = 0.85f, ["Shield block power"] = 25f,
            ["Run stamina (per s)"] = 7.5f, ["Run speed factor"] = 1.125f, ["Sneak stamina (per s)"] = 2.3483f,
            ["Stealth in darkness"] = 0.35f, ["Stealth in full light"] = 0.8f, ["Dodge stamina"] = 7.5f,
            ["Jump force"] = 12f, ["Build stamina"] = 7.5f, ["Place durability"] = 0.75f,
            ["Bows xp for next level"] = 182.6064f, ["Bows xp per RaiseSkill"] = 1f, ["Bows level after a death"] = 47.5f,
        };

        /// <summary>
        /// Each game number must lie within 0.001 of its line; the failure message names the line
        /// and the value it got.
        /// </summary>
        private static void AssertVanilla(Dictionary<string, float> lines)
        {
            foreach (KeyValuePair<string, float> line in Vanilla)
                Assert.True(System.Math.Abs(line.Value - lines[line.Key]) < 0.001f, line.Key + " = " + lines[line.Key]);
            // The damage roll is random, so only its range is checked: at skill 50 the centre is
            // lerp(0.4, 1, 0.5) = 0.7, and ±0.15 gives 0.55 to 0.85.
            float roll = lines["Bow damage roll"];
            Assert.InRange(roll, 0.55f, 0.85f);
        }

        [Fact]
        public void LoadWritesEverySettingAndInstallsEveryPatch()
        {
            // The patch and value counts are fixed here, so adding or removing a patch or a knob
            // means changing these numbers.
            Assert.Contains("Installed 25 patches.", StartLog);
            Assert.DoesNotContain("Warning", StartLog);
            Assert.Contains("Ready. 127 tunable values in " + Plugin.Config.ConfigFilePath, StartLog);
            string file = File.ReadAllText(Plugin.Config.ConfigFilePath);
            // A "\n" is prepended so that a section at the very start of the file also splits on
            // "\n["; Skip(1) drops the text before it, and each chunk is keyed by its name up to
            // ']'.
            Dictionary<string, string> sections = ("\n" + file).Split("\n[").Skip(1).ToDictionary(s => s.Split(']')[0]);
            foreach (Knob knob in Tuning.Knobs.Values)
                Assert.Matches("\n# [^\n]+\n" + Regex.Escape(knob.Entry.Key) + " = ", sections[knob.Entry.Section]);
            Assert.Contains("\nEnabled = true\n", sections["General"]);
        }

        [Fact]
        public void DefaultsGiveTheGamesNumbers()
        {
            AssertVanilla(Lines());
        }

        [Fact]
        public void MasterSwitchOffGivesTheGamesNumbers()
        {
            // Every knob is set away from its default first, so matching the game's numbers proves
            // that the switch bypasses the knobs, not merely that the defaults are neutral.
            foreach (Knob knob in Tuning.Knobs.Values)
                knob.Entry.Value = 0.3f;
            Cfg.Enabled.Value = false;
            AssertVanilla(Lines());
        }

        [Fact]
        public void SkillCurveReshapesEveryBowsEffect()
        {
            Set("Curve.Bows.Level0Factor", 0.2f);
            Set("Curve.Bows.Level100Factor", 0.8f);
            Set("Curve.Bows.Exponent", 2f);
            Dictionary<string, float> lines = Lines();
            Assert.Equal(0.35f, lines["Bows skill factor"], 4);
            Assert.Equal(1.8f, lines["Bow full draw (s)"], 4);
            Assert.Equal(8.845f, lines["Bow draw stamina drain"], 4);
            Assert.Equal(8.845f, lines["Bow attack stamina"], 4);
            Assert.Equal(0.46f, lines["Bow damage min"], 4);
            Assert.Equal(16.7f, lines["Staff attack eitr"], 4);
        }

        [Fact]
        public void BowDrawTakesTheSecondsPairAndLogsEachDrawStart()
        {
            Set("Bows.DrawTimeSecondsAtSkill0", 3f);
            Set("Bows.DrawTimeSecondsAtSkill100", 1f);
            Cfg.IsDebug.Value = true;
            // Three seconds at skill 0 and one at skill 100 meet at 2 s at skill 50.
            Assert.Equal(2f, Lines()["Bow full draw (s)"], 4);
            Assert.Equal(2f, Lines()["Bow full draw (s)"], 4);
            // FullDraw steps many frames, yet each of the two Lines calls must log exactly one
            // draw start, so the count is 2.
            Assert.Equal(2, Regex.Matches(Log, "Draw start: skill=Bows factor=0.5 base=2.5s duration=2s").Count);
        }

        [Theory]
        [InlineData("Bows.DrawTimeMultAtSkill0", 1.4f, "Bow full draw (s)", 2f)]
        [InlineData("Bows.DrawTimeMultAtSkill100", 0.6f, "Bow full draw (s)", 2f)]
        [InlineData("Crossbows.ReloadTimeMultAtSkill0", 1.5f, "Crossbow reload (s)", 4f)]
        [InlineData("Crossbows.ReloadTimeMultAtSkill100", 1f, "Crossbow reload (s)", 4f)]
        [InlineData("Combat.DrawStaminaReductionAtSkill100", 1f, "Bow draw stamina drain", 5f)]
        [InlineData("Combat.DrawEitrReductionAtSkill100", 1f, "Staff draw eitr drain", 2.5f)]
        [InlineData("Combat.AttackStaminaReductionAtSkill100", 1f, "Bow attack stamina", 5f)]
        [InlineData("Combat.AttackEitrReductionAtSkill100", 1f, "Staff attack eitr", 10f)]
        [InlineData("Combat.AttackHealthReductionAtSkill100", 1f, "Staff attack health", 5f)]
        [InlineData("Damage.MinFactorAtSkill0", 0.6f, "Bow damage min", 0.65f)]
        [InlineData("Damage.MaxFactorAtSkill100", 0.8f, "Bow damage max", 0.75f)]
        [InlineData("Damage.RandomRange", 0f, "Bow damage roll", 0.7f)]
        [InlineData("Blocking.BlockPowerBonusAtSkill100", 1f, "Shield block power", 30f)]
        [InlineData("Run.StaminaMultAtSkill0", 2f, "Run stamina (per s)", 12.5f)]
        [InlineData("Run.StaminaMultAtSkill100", 1f, "Run stamina (per s)", 10f)]
        [InlineData("Run.SpeedBonusAtSkill100", 1f, "Run speed factor", 1.5f)]
        [InlineData("Sneak.StaminaExponent", 1f, "Sneak stamina (per s)", 3.125f)]
        [InlineData("Sneak.StaminaMultAtSkill0", 0.25f, "Sneak stamina (per s)", 1.25f)]
        [InlineData("Sneak.StaminaMultAtSkill100", 1f, "Sneak stamina (per s)", 5f)]
        [InlineData("Sneak.StealthBaseAtSkill100", 0f, "Stealth in darkness", 0.25f)]
        [InlineData("Sneak.StealthLightWeightAtSkill100", 0f, "Stealth in full light", 0.6f)]
        [InlineData("Dodge.StaminaMultAtSkill0", 2f, "Dodge stamina", 12.5f)]
        [InlineData("Dodge.StaminaMultAtSkill100", 1f, "Dodge stamina", 10f)]
        [InlineData("Jump.ForceBonusAtSkill100", 1f, "Jump force", 15f)]
        [InlineData("Building.StaminaReductionAtSkill100", 1f, "Build stamina", 5f)]
        [InlineData("Building.PlaceDurabilityReductionMultiplier", 2f, "Place durability", 0.5f)]
        [InlineData("Experience.CurveExponent", 1f, "Bows xp for next level", 26f)]
        [InlineData("Experience.CurveScale", 1f, "Bows xp for next level", 364.7129f)]
        [InlineData("Experience.Bows.GainMultiplier", 0f, "Bows xp per RaiseSkill", 0f)]
        [InlineData("Experience.DeathLossFactor", 0.2f, "Bows level after a death", 40f)]
        public void SettingChangesItsLine(string key, float value, string line, float expected)
        {
            Set(key, value);
            Assert.Equal(expected, Lines()[line], 3);
        }
    }
}
