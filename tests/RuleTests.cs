/*
 * Checks the rules the patches rest on: which source a setting is read from, how the skill curve
 * maps a factor, which bow draw settings count, and how the IL helpers report constants they
 * cannot match or match more than once.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using SetUpSkills;
using Xunit;

namespace Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests : PluginTest
    {
        private const string Mult0 = "Bows.DrawTimeMultAtSkill0";
        private const string Mult100 = "Bows.DrawTimeMultAtSkill100";

        [Fact]
        public void TuningFallsBackKeyByKey()
        {
            // An unknown key yields 0.
            Assert.Equal(0f, Tuning.ByKey("No.SuchKey"));
            Set(Mult100, 0.4f);
            // Only Mult0 is sent, so Mult100 keeps the local 0.4 set above.
            Tuning.ApplySynced(new Dictionary<string, float> { [Mult0] = 2f });
            // The server's value wins; a key it did not send falls back to the local file.
            Assert.Equal(2f, Tuning.ByKey(Mult0));
            Assert.Equal(0.4f, Cfg.BowDrawMult100.Value);
            // Disabled, the defaults win over both.
            Cfg.Enabled.Value = false;
            // Disabled, the defaults are 1 at skill 0 and 0.2 at skill 100.
            Assert.Equal(1f, Cfg.BowDrawMult0.Value);
            Assert.Equal(0.2f, Tuning.ByKey(Mult100));
            // The server's switch counts over the local one once it is sent.
            Tuning.ApplySynced(new Dictionary<string, float> { [Tuning.EnabledKey] = 1f });
            Assert.True(Tuning.IsEnabled());
            Tuning.ClearSynced();
            Assert.False(Tuning.IsEnabled());
        }

        [Fact]
        public void CurveKeepsTheIdentityAndIgnoresABadExponent()
        {
            // At the default factors the curve hands back its input, and so does the None skill
            // type.
            Assert.Equal(1.5f, Tuning.ApplyCurve(Skills.SkillType.Bows, 1.5f));
            Assert.Equal(0.7f, Tuning.ApplyCurve(Skills.SkillType.None, 0.7f));
            Set("Curve.Bows.Level0Factor", 0.2f);
            Set("Curve.Bows.Level100Factor", 0.8f);
            // An input above 1 comes out at the level-100 factor, 0.8, not past it.
            Assert.Equal(0.8f, Tuning.ApplyCurve(Skills.SkillType.Bows, 1.5f), 5);
            Set("Curve.Bows.Exponent", -1f);
            // 0.5 is what a straight blend gives, 0.2 + (0.8 - 0.2) × 0.5, the same as an exponent
            // of 1.
            Assert.Equal(0.5f, Tuning.ApplyCurve(Skills.SkillType.Bows, 0.5f), 5);
            Set("Curve.Bows.Exponent", 0f);
            Assert.Equal(0.5f, Tuning.ApplyCurve(Skills.SkillType.Bows, 0.5f), 5);
        }

        [Fact]
        public void DrawSecondsNeedBothEndsElseTheMultipliersCount()
        {
            // Only the skill-0 seconds are set, so the 3 seconds are ignored and the 2 seconds
            // come from the multipliers, 1.4 at skill 0 and 0.2 at skill 100.
            Set("Bows.DrawTimeSecondsAtSkill0", 3f);
            Set(Mult0, 1.4f);
            Assert.Equal(2f, Lines()["Bow full draw (s)"], 4);
        }

        [Fact]
        public void TranspilerReportsAMissingOrRepeatedConstant()
        {
            List<CodeInstruction> body = new List<CodeInstruction>
            {
                new CodeInstruction(OpCodes.Ldc_R4, 0.33f),
                new CodeInstruction(OpCodes.Ldc_R4, 0.33f),
                new CodeInstruction(OpCodes.Ret),
            };
            ILTools.ReplaceConst(body, "Test.Missing", 0.4f, "Jump.ForceBonusAtSkill100");
            Assert.Contains("Transpiler on Test.Missing found no constant to replace for Jump.ForceBonusAtSkill100.", Log);
            ILTools.ReplaceLerpPair(body, "Test.Pair", 1f, 0.5f, "Run.StaminaMultAtSkill0", "Run.StaminaMultAtSkill100");
            Assert.Contains("Transpiler on Test.Pair found no constant to replace for Run.StaminaMultAtSkill0 / Run.StaminaMultAtSkill100.", Log);
            List<CodeInstruction> replaced = ILTools.ReplaceConst(body, "Test.Twice", 0.33f, "Combat.AttackStaminaReductionAtSkill100");
            Assert.Contains("Transpiler on Test.Twice replaced 2 constants", Log);
            // Three instructions became five, one more for each replaced constant.
            Assert.Equal(5, replaced.Count);
        }
    }
}
