/*
 * Holds every configurable value and binds them all in one pass. Bind creates the three plain
 * BepInEx switches itself and sends everything else through Tuning.Bind, keeping the returned Knob
 * in a static field only where this class names one. Every field stays null, and both dictionaries
 * stay empty, until Bind has run, so Bind must come before any read. The loop at the end turns
 * each entry of AllSkills into a three-knob curve and an xp gain knob, which are later fetched
 * through CurveFor and XpGainFor. Bind makes 31 fixed Tuning.Bind calls plus four for each listed
 * skill.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace SetUpSkills
{
    // Every value the mod can change, grouped by skill.
    //
    // Each one states the vanilla number in its description, because the point of
    // these settings is experimenting: you need to know where you are starting.
    // Most multipliers are written as a multiple of the base, so 1.0 always means
    // "exactly what the game does today" and you can see at a glance which direction
    // is easier or harder.
    public static class Cfg
    {
        /// <summary>
        /// ConfigSync.BuildPackage sends this as 1 or 0 under Tuning.EnabledKey, so clients get the
        /// server's master switch along with the knobs.
        /// </summary>
        public static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Null until Bind runs, which is why BepInExPlugin.Dbgl tests it before reading Value.
        /// </summary>
        public static ConfigEntry<bool> IsDebug;
        /// <summary>
        /// Read only on the server, both when a peer announces itself and in PushToAll after a
        /// reload; false stops both sends.
        /// </summary>
        public static ConfigEntry<bool> ServerIsAuthority;

        // Bows.
        public static Knob BowDrawMult0;
        /// <summary>
        /// Together with BowDrawMult0 this forms the relative pair, scaled by the bow's own base
        /// draw time.
        /// </summary>
        public static Knob BowDrawMult100;
        /// <summary>
        /// The absolute pair defaults to 0, which the description bound below treats as disabled.
        /// By that description, both values must be above 0 before they replace the Mult pair.
        /// </summary>
        public static Knob BowDrawSeconds0;
        public static Knob BowDrawSeconds100;

        // Crossbows.
        public static Knob ReloadMult0;
        /// <summary>
        /// At skill 50, the formula in its description gives Lerp(reload * 1.0, reload * 0.5, 0.5)
        /// = 0.75 of the crossbow's own reload time.
        /// </summary>
        public static Knob ReloadMult100;

        // Combat.
        public static Knob DrawStaminaReduction;
        /// <summary>
        /// Covers the drain while charging, separate from AttackEitrReduction, which covers the
        /// cost of the cast itself.
        /// </summary>
        public static Knob DrawEitrReduction;
        public static Knob AttackEitrReduction;

        // Damage.
        public static Knob DamageMin0;
        /// <summary>
        /// DamageMin0 and this value are the two ends of the damage lerp; RandomRange is then
        /// spread around the point it gives.
        /// </summary>
        public static Knob DamageMax100;
        public static Knob DamageRandomRange;

        // Blocking.
        public static Knob BlockPowerBonus;

        // Building.
        public static Knob PlaceDurabilityMult;

        // Experience.
        public static Knob XpCurveExponent;
        public static Knob XpCurveScale;
        /// <summary>
        /// Defaults to -1, not to the game's 0.05, so the game's own loss is left alone unless a
        /// user sets 0 or more.
        /// </summary>
        public static Knob DeathLossFactor;

        // ------------------------------------------------------------------
        public static readonly Skills.SkillType[] AllSkills = new Skills.SkillType[]
        {
            Skills.SkillType.Swords,
            Skills.SkillType.Knives,
            Skills.SkillType.Clubs,
            Skills.SkillType.Polearms,
            Skills.SkillType.Spears,
            Skills.SkillType.Blocking,
            Skills.SkillType.Axes,
            Skills.SkillType.Bows,
            Skills.SkillType.ElementalMagic,
            Skills.SkillType.BloodMagic,
            Skills.SkillType.Unarmed,
            Skills.SkillType.Pickaxes,
            Skills.SkillType.WoodCutting,
            Skills.SkillType.Crossbows,
            Skills.SkillType.Jump,
            Skills.SkillType.Sneak,
            Skills.SkillType.Run,
            Skills.SkillType.Swim,
            Skills.SkillType.Fishing,
            Skills.SkillType.Cooking,
            Skills.SkillType.Farming,
            Skills.SkillType.Crafting,
            Skills.SkillType.Dodge,
            Skills.SkillType.Ride,
        };

        /// <summary>
        /// Each array has three knobs in a fixed order: Level0Factor at index 0, Level100Factor at
        /// 1 and Exponent at 2. Code that reads it relies on that order.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, Knob[]> curves =
            new Dictionary<Skills.SkillType, Knob[]>();

        /// <summary>
        /// One gain multiplier per skill in AllSkills, stored under the Experience section next to
        /// the global curve knobs.
        /// </summary>
        private static readonly Dictionary<Skills.SkillType, Knob> xpGain =
            new Dictionary<Skills.SkillType, Knob>();

        /// <summary>
        /// Returns null for any skill missing from AllSkills, or for every skill before Bind, so
        /// callers must check. The array returned is the stored one, so writing into it changes it
        /// for every caller.
        /// </summary>
        public static Knob[] CurveFor(Skills.SkillType t)
        {
            Knob[] k;
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for an
            // unlisted skill.
            return curves.TryGetValue(t, out k) ? k : null;
        }

        public static Knob XpGainFor(Skills.SkillType t)
        {
            Knob k;
            // Same lookup as CurveFor: null means the skill has no gain knob and should keep its
            // vanilla gain.
            return xpGain.TryGetValue(t, out k) ? k : null;
        }

        // ------------------------------------------------------------------
        public static void Bind(ConfigFile cfg)
        {
            // Bound with cfg.Bind directly rather than Tuning.Bind, so it is a plain bool entry;
            // ConfigSync adds it to the package by hand as the extra count.
            Enabled = cfg.Bind(
                "General", "Enabled", true,
                "Master switch for the whole mod.\n" +
                "false = every setting below is ignored and the game behaves exactly as it does\n" +
                "without the mod. Useful for checking whether the mod is responsible for something\n" +
                "without having to uninstall it. Takes effect on the next config reload.");

            // From this point Dbgl can write, although the logger already existed before Bind.
            IsDebug = cfg.Bind(
                "General", "IsDebug", false,
                "Writes extra lines to BepInEx/LogOutput.log.\n" +
                "Logs the computed draw duration each time you start drawing a bow, which patches\n" +
                "were installed, and what a server pushed to you. Turn on while tuning, off after.");

            // ConfigSync reads this only on the server; the client's own copy does not affect
            // whether it accepts pushed values.
            ServerIsAuthority = cfg.Bind(
                "ServerSync", "ServerIsAuthority", true,
                "Only read when this copy of the mod is running on a server.\n" +
                "true  = the server sends this entire file to every client that has the mod as it\n" +
                "        connects, so everyone plays on the same balance. The client keeps the\n" +
                "        values in memory only; its own file on disk is never written to, and its\n" +
                "        own settings come back as soon as it disconnects.\n" +
                "false = the server sends nothing and every player uses their own file.\n" +
                "Clients without the mod can always join; they just keep vanilla behaviour.");

            // ---------------- Bows --------------------------------------
            BowDrawMult0 = Tuning.Bind(cfg, "Bows", "DrawTimeMultAtSkill0", 1.0f,
                "How long a full draw takes at Bows 0, as a multiple of the base draw time of the\n" +
                "weapon. Every bow in the game has a base of 2.5 seconds, so 1.0 = 2.50 s.\n" +
                "Higher = slower at low skill, which makes levelling the skill feel more rewarding.\n" +
                "Vanilla 1.0. Example: 1.2 gives 3.00 s at skill 0.");

            // At skill 50 on a 2.5 s bow, the formula in the description gives Lerp(2.5 * 1.0, 2.5
            // * 0.2, 0.5) = Lerp(2.5, 0.5, 0.5) = 1.5 s.
            BowDrawMult100 = Tuning.Bind(cfg, "Bows", "DrawTimeMultAtSkill100", 0.2f,
                "The same multiplier at Bows 100, i.e. how fast a maxed archer can be.\n" +
                "Vanilla 0.2, which on a 2.5 s bow means 0.50 s.\n" +
                "Higher = the skill saves you less time. Example: 0.4 gives 1.00 s at skill 100.\n" +
                "The game interpolates linearly between the two: Lerp(base * this0, base * this100,\n" +
                "skillFactor). This one value is what makes archery feel fast or slow at end game.");

            // Bound even while disabled, so it still appears in the file and in every package
            // ConfigSync sends.
            BowDrawSeconds0 = Tuning.Bind(cfg, "Bows", "DrawTimeSecondsAtSkill0", 0.0f,
                "Draw time at Bows 0 in seconds, as an absolute number, ignoring the base of the\n" +
                "weapon entirely. Use this if you would rather think in seconds than in multipliers,\n" +
                "or if a mod adds bows with a different base and you want them all equal.\n" +
                "0 = disabled. Both this and DrawTimeSecondsAtSkill100 must be above 0 for either\n" +
                "to apply; otherwise the two Mult settings are used.");

            // Using the same lerp with 3.0 and 1.0, skill 50 draws in 2.0 s on any bow, whatever
            // its base.
            BowDrawSeconds100 = Tuning.Bind(cfg, "Bows", "DrawTimeSecondsAtSkill100", 0.0f,
                "Draw time at Bows 100 in seconds, absolute. 0 = disabled.\n" +
                "Setting this pair to 3.0 and 1.0 is the same balance as DrawTimeMult 1.2 / 0.4 for\n" +
                "a stock 2.5 s bow, but it stays 3.0 to 1.0 no matter what bow is equipped.");

            // ---------------- Crossbows ---------------------------------
            ReloadMult0 = Tuning.Bind(cfg, "Crossbows", "ReloadTimeMultAtSkill0", 1.0f,
                "How long reloading takes at Crossbows 0, as a multiple of the reload time of the\n" +
                "weapon. Vanilla 1.0 = the value on the crossbow itself, unchanged.\n" +
                "Higher = slower reload for a beginner.");

            // Used with ReloadMult0 as the two ends of one lerp; raising this value alone only
            // slows high-skill reloads.
            ReloadMult100 = Tuning.Bind(cfg, "Crossbows", "ReloadTimeMultAtSkill100", 0.5f,
                "The same multiplier at Crossbows 100. Vanilla 0.5, so a maxed user reloads in half\n" +
                "the time printed on the item. Higher = the skill helps less.\n" +
                "Vanilla formula: Lerp(reload * this0, reload * this100, skillFactor).");

            // ---------------- Combat ------------------------------------
            DrawStaminaReduction = Tuning.Bind(cfg, "Combat", "DrawStaminaReductionAtSkill100", 0.33f,
                "How much of the stamina drained while holding a bow or staff drawn is removed at\n" +
                "skill 100, as a fraction. Vanilla 0.33, so a maxed archer pays 67% of the drain.\n" +
                "1.0 = holding a full draw is free at skill 100. 0.0 = the skill never helps here.\n" +
                "Vanilla formula: drain - drain * this * skillFactor.");

            // Kept in its own field next to the stamina knob, so the two resources can be tuned
            // apart.
            DrawEitrReduction = Tuning.Bind(cfg, "Combat", "DrawEitrReductionAtSkill100", 0.33f,
                "The same for eitr drained while charging a magic staff. Vanilla 0.33.\n" +
                "Affects Elemental Magic and Blood Magic weapons that charge before firing.");

            // The result is not kept in a field, so nothing in this class reads it. Worked number:
            // a 20 stamina swing at skill 100 costs 20 - 20 * 0.33 * 1 = 13.4.
            Tuning.Bind(cfg, "Combat", "AttackStaminaReductionAtSkill100", 0.33f,
                "How much of the stamina cost of a swing or shot is removed at skill 100, as a\n" +
                "fraction. Vanilla 0.33, so a maxed fighter pays 67% of the cost printed on the item.\n" +
                "This applies to every weapon skill. Raising it is the single biggest lever on how\n" +
                "long a late-game fight can last before you run dry.");

            // Like the stamina version, but for the eitr cost of a cast rather than the drain
            // while charging.
            AttackEitrReduction = Tuning.Bind(cfg, "Combat", "AttackEitrReductionAtSkill100", 0.33f,
                "The same for the eitr cost of casting. Vanilla 0.33.");

            // Not stored in a field either. It uses the same reduction form as the stamina and
            // eitr costs.
            Tuning.Bind(cfg, "Combat", "AttackHealthReductionAtSkill100", 0.33f,
                "The same for attacks that cost health instead of stamina, which in the base game\n" +
                "means Blood Magic. Vanilla 0.33.");

            // ---------------- Damage ------------------------------------
            DamageMin0 = Tuning.Bind(cfg, "Damage", "MinFactorAtSkill0", 0.4f,
                "Damage multiplier at skill 0, before the random spread is applied.\n" +
                "Vanilla 0.4, so a beginner deals 40% of the damage printed on the weapon.\n" +
                "Raise it to make early combat less punishing; lower it to widen the gap between\n" +
                "a novice and a master. This applies to every weapon skill at once.");

            // At skill 50, Lerp(0.4, 1.0, 0.5) = 0.7, which is the midpoint the RandomRange
            // description uses.
            DamageMax100 = Tuning.Bind(cfg, "Damage", "MaxFactorAtSkill100", 1.0f,
                "Damage multiplier at skill 100, before the random spread.\n" +
                "Vanilla 1.0, meaning the number on the weapon tooltip is what a maxed player deals.\n" +
                "Above 1.0 pushes late-game damage past the printed value, which also inflates the\n" +
                "tooltip range the game shows you.\n" +
                "Vanilla formula: Lerp(MinFactorAtSkill0, MaxFactorAtSkill100, skillFactor).");

            // At skill 50 the roll spans 0.7 - 0.15 to 0.7 + 0.15, so 0.55 to 0.85. Setting 0
            // collapses it to exactly 0.7.
            DamageRandomRange = Tuning.Bind(cfg, "Damage", "RandomRange", 0.15f,
                "Half-width of the random roll applied on top of the multiplier above, so the real\n" +
                "multiplier lands anywhere in [mid - this, mid + this], clamped to 0..1 range checks.\n" +
                "Vanilla 0.15. At skill 50 the midpoint is 0.7, so vanilla rolls 0.55 to 0.85.\n" +
                "0 = every hit of the same kind deals exactly the same damage. Higher = swingier.");

            // ---------------- Blocking ----------------------------------
            BlockPowerBonus = Tuning.Bind(cfg, "Blocking", "BlockPowerBonusAtSkill100", 0.5f,
                "Extra block power at Blocking 100, as a fraction of the base value of the shield.\n" +
                "Vanilla 0.5, so a maxed player blocks with 150% of the number on the shield.\n" +
                "Higher = shields scale harder with skill. 0 = the shield is always its base value.\n" +
                "Vanilla formula: base + base * skillFactor * this.");

            // ---------------- Run ---------------------------------------
            Tuning.Bind(cfg, "Run", "StaminaMultAtSkill0", 1.0f,
                "Stamina drained while running, as a multiple of the base drain, at Run 0.\n" +
                "Vanilla 1.0. Higher = running is more expensive before you have trained it.");

            // At skill 50, drain * Lerp(1.0, 0.5, 0.5) = 0.75 of the base drain.
            Tuning.Bind(cfg, "Run", "StaminaMultAtSkill100", 0.5f,
                "The same multiplier at Run 100. Vanilla 0.5, so a maxed runner pays half.\n" +
                "Lower = long-distance travel becomes far cheaper at high skill.\n" +
                "Vanilla formula: drain * Lerp(this0, this100, skillFactor).");

            // At skill 100 with no gear modifier, (1 + 1 * 0.25) * (1 + 0 * 1.5) = 1.25 times base
            // speed.
            Tuning.Bind(cfg, "Run", "SpeedBonusAtSkill100", 0.25f,
                "Extra running speed at Run 100, as a fraction. Vanilla 0.25, meaning plus 25%.\n" +
                "This stacks multiplicatively with the movement modifier of your gear.\n" +
                "Vanilla formula: (1 + skillFactor * this) * (1 + equipmentModifier * 1.5).");

            // ---------------- Sneak -------------------------------------
            Tuning.Bind(cfg, "Sneak", "StaminaMultAtSkill0", 1.0f,
                "Stamina drained while crouched, as a multiple of the base drain, at Sneak 0.\n" +
                "Vanilla 1.0.");

            // Used with Sneak.StaminaMultAtSkill0 and shaped by StaminaExponent before the lerp.
            Tuning.Bind(cfg, "Sneak", "StaminaMultAtSkill100", 0.25f,
                "The same multiplier at Sneak 100. Vanilla 0.25, so a maxed sneak costs a quarter.\n" +
                "Lower = you can stay crouched almost indefinitely at high skill.");

            // At skill 25 the factor is 0.25, and 0.25 ^ 0.5 = 0.5, so the multiplier is Lerp(1.0,
            // 0.25, 0.5) = 0.625, which is halfway to the full saving.
            Tuning.Bind(cfg, "Sneak", "StaminaExponent", 0.5f,
                "Shape of the sneak stamina curve, and the only skill in the game with one.\n" +
                "The skill factor is raised to this power before being interpolated.\n" +
                "Vanilla 0.5, a square root, which front-loads the benefit: the first 25 levels give\n" +
                "half of the total saving. 1.0 makes it a straight line. Above 1.0 back-loads it, so\n" +
                "almost all of the benefit arrives in the last levels.");

            // At skill 100 in darkness (light 0), Lerp(0.5, 0.2, 1) = 0.2. At skill 0 in full
            // light, the fixed end is 0.5 + 1 * 0.5 = 1.0.
            Tuning.Bind(cfg, "Sneak", "StealthBaseAtSkill100", 0.2f,
                "How visible you are at Sneak 100 standing in complete darkness, where 0 is unseen\n" +
                "and 1 is fully visible. Vanilla 0.2. Lower = stealthier.\n" +
                "The skill 0 end of this curve is fixed by the game at 0.5 and is not configurable,\n" +
                "so this sets how much of a difference training Sneak makes at all.\n" +
                "Vanilla formula: Lerp(0.5 + light * 0.5, this + light * LightWeight, skillFactor).");

            // In full daylight at skill 50, Lerp(1.0, 0.2 + 0.4, 0.5) = 0.8.
            Tuning.Bind(cfg, "Sneak", "StealthLightWeightAtSkill100", 0.4f,
                "How much ambient light adds to your visibility at Sneak 100, on top of the base\n" +
                "above. Vanilla 0.4, so a maxed sneak in full daylight sits at 0.2 + 0.4 = 0.6.\n" +
                "Lower = daylight matters less and high-skill stealth works in the open.");

            // ---------------- Dodge -------------------------------------
            Tuning.Bind(cfg, "Dodge", "StaminaMultAtSkill0", 1.0f,
                "Stamina cost of a dodge roll, as a multiple of the base cost, at Dodge 0.\n" +
                "Vanilla 1.0.");

            // With the default 1.0 at skill 0, skill 50 rolls for Lerp(1.0, 0.5, 0.5) = 0.75 of
            // the base cost.
            Tuning.Bind(cfg, "Dodge", "StaminaMultAtSkill100", 0.5f,
                "The same multiplier at Dodge 100. Vanilla 0.5, so a maxed player rolls for half.\n" +
                "Lower = more consecutive rolls in a fight at high skill.");

            // ---------------- Jump --------------------------------------
            Tuning.Bind(cfg, "Jump", "ForceBonusAtSkill100", 0.4f,
                "Extra jump force at Jump 100, as a fraction. Vanilla 0.4, meaning plus 40%.\n" +
                "Applied to both the upward and the forward part of a jump, so raising it makes\n" +
                "high-skill players jump both higher and further. Note that the stamina cost of a\n" +
                "jump is a flat value in the game and is not affected by skill at all.");

            // ---------------- Building ----------------------------------
            Tuning.Bind(cfg, "Building", "StaminaReductionAtSkill100", 0.5f,
                "How much of the stamina cost of placing a piece is removed at the relevant crafting\n" +
                "skill 100, as a fraction. Vanilla 0.5, so a maxed builder pays half.\n" +
                "1.0 = building costs no stamina at skill 100.\n" +
                "Vanilla formula: cost - cost * this * skillFactor.");

            // A multiplier on a value each tool declares, not a replacement, so 1.0 leaves every
            // tool as it is and 0 removes the saving entirely.
            PlaceDurabilityMult = Tuning.Bind(cfg, "Building", "PlaceDurabilityReductionMultiplier", 1.0f,
                "Scales how much durability skill saves your hammer, hoe or cultivator when placing.\n" +
                "Unlike the other settings here the game stores this per tool, so this is a\n" +
                "multiplier on whatever the tool itself declares rather than a fixed number.\n" +
                "Vanilla 1.0 = leave the value of the tool alone. 2.0 = skill saves twice as much\n" +
                "durability. 0 = skill never saves durability.");

            // ---------------- Experience curve --------------------------
            XpCurveExponent = Tuning.Bind(cfg, "Experience", "CurveExponent", 1.5f,
                "How steeply the XP needed per level grows. Vanilla 1.5.\n" +
                "Full vanilla formula: Pow(floor(level + 1), CurveExponent) * CurveScale + 0.5.\n" +
                "Lower = the late levels come much faster; 1.0 makes every level cost the same\n" +
                "amount more than the last instead of accelerating. Higher = a harsher grind.\n" +
                "This is a much stronger lever than GainMultiplier, so change it in small steps.");

            // With the defaults, level 9 needs 10 ^ 1.5 * 0.5 + 0.5, about 16.31 XP. Scale 0.25
            // gives about 8.41, not half, because the + 0.5 is not scaled.
            XpCurveScale = Tuning.Bind(cfg, "Experience", "CurveScale", 0.5f,
                "Flat multiplier on the XP needed per level. Vanilla 0.5.\n" +
                "Halving it roughly doubles overall levelling speed at every level equally, which\n" +
                "makes it a safer knob than CurveExponent if you just want faster progress.");

            // -1 is a sentinel rather than a fraction. By its description, any value of 0 or more
            // replaces the game's loss.
            DeathLossFactor = Tuning.Bind(cfg, "Experience", "DeathLossFactor", -1.0f,
                "Fraction of every skill level lost when you die, before the world modifier is\n" +
                "applied on top. The game ships with 0.05, so a death costs 5% of each skill.\n" +
                "-1 = do not touch it, keep whatever the game uses. 0 = deaths cost no skill.\n" +
                "0.2 = a harsh run where dying really hurts.");

            // ---------------- Per skill: the level 0 .. 1 curve and the xp gain ----------
            // Two values anchor a straight line, which is what the game does everywhere.
            // Level 0 Factor is the headline knob: it is what fixes the problem of skills
            // that do nothing until you train them, because it is the benefit a character
            // with the skill at 0 already has.
            foreach (Skills.SkillType t in AllSkills)
            {
                // The config keys come from the enum member names, so a renamed member in the game
                // produces a new key, and the old entry is left behind.
                string name = t.ToString();

                // The indexer assigns rather than adds, so calling Bind a second time replaces the
                // arrays instead of throwing on a duplicate key.
                curves[t] = new Knob[]
                {
                    Tuning.Bind(cfg, "Curve", name + ".Level0Factor", 0.0f,
                        "What " + name + " is worth at level 0, on a 0 to 1 scale.\n" +
                        "Vanilla 0 = the skill does nothing for you until you train it.\n" +
                        "Raising it gives an untrained character part of the benefit up front, which\n" +
                        "flattens the whole skill. This feeds every effect of " + name + " at once."),

                    Tuning.Bind(cfg, "Curve", name + ".Level100Factor", 1.0f,
                        "What " + name + " is worth at level 100, on a 0 to 1 scale.\n" +
                        "Vanilla 1 = the full benefit the game was designed around.\n" +
                        "Lower it to cap how far the skill can carry you: 0.75 on Bows, for example,\n" +
                        "leaves a maxed archer at three quarters of the usual draw speed bonus, the\n" +
                        "usual damage bonus and the usual stamina saving, all together."),

                    Tuning.Bind(cfg, "Curve", name + ".Exponent", 1.0f,
                        "Shape of the " + name + " curve between the two values above.\n" +
                        "1 = a straight line, which is what the game does.\n" +
                        "Below 1 front-loads it, so the first levels give most of the benefit and\n" +
                        "the grind to 100 matters less.\n" +
                        "Above 1 back-loads it, so the skill stays weak until it is nearly maxed.")
                };

                // By its description this multiplies with the world modifier rather than replacing
                // it, and 0 means the skill never rises.
                xpGain[t] = Tuning.Bind(cfg, "Experience", name + ".GainMultiplier", 1.0f,
                    "How fast " + name + " gains experience. Vanilla 1.\n" +
                    "2 = levels twice as fast, 0.5 = half as fast, 0 = the skill never rises.\n" +
                    "Multiplies with the skill gain rate world modifier rather than replacing it.");
            }
        }
    }
}
