/*
 * Replaces the game's skill-based formulas with configurable ones through Harmony prefixes,
 * postfixes and transpilers. PatchAll installs each patch by target type, method name and argument
 * types via ApplyFrom, which counts successes and failures, so a target that cannot be found only
 * leaves that one effect at vanilla values. Each prefix returns true to let the original run while
 * Tuning reports the mod disabled; otherwise it writes __result and returns false to skip the
 * original. Transpilers pass the target's IL to ILTools, which swaps the named literal constants
 * for configured values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using HarmonyLib;
using UnityEngine;

namespace SetUpSkills;

public static class Patches
{
	// Patch kinds accepted by the install helpers.
	private const int Prefix = 0;
	private const int Postfix = 1;
	private const int Transpiler = 2;

	// Reflection on a Valheim field we cannot touch at compile time; resolved once. Null means the
	// local check below falls back to vanilla behaviour rather than throwing every frame.
	private static readonly FieldInfo AttackDrawTimeField =
		AccessTools.Field(typeof(Humanoid), "m_attackDrawTime");

	/// <summary>
	/// Runs after the original, so the vanilla 0..1 factor is reshaped by the configured curve;
	/// with lo 0.2, hi 1 and exponent 2, a factor of 0.5 becomes 0.25 and then 0.2 + 0.8 × 0.25 =
	/// 0.4.
	/// </summary>
	public static void Skills_GetSkillFactor_Postfix(Skills.SkillType skillType, ref float __result)
	{
		__result = Tuning.ApplyCurve(skillType, __result);
	}

	public static bool Humanoid_GetAttackDrawPercentage_Prefix(Humanoid __instance, ref float __result)
	{
		// Either condition hands control back to the original method, so a disabled mod or an
		// unresolved field gives vanilla draw behaviour.
		if (!Tuning.IsEnabled() || AttackDrawTimeField == null) return true;
		ItemDrop.ItemData currentWeapon = __instance.GetCurrentWeapon();
		// Only bow-draw weapons have a draw percentage; anything else, or no weapon, reports 0 and
		// skips the original.
		if (currentWeapon == null || !currentWeapon.m_shared.m_attack.m_bowDraw)
		{
			__result = 0f;
			return false;
		}
		// The cast unboxes the reflected value, so the field must hold a float.
		float drawTime = (float)AttackDrawTimeField.GetValue(__instance);
		if (drawTime <= 0f)
		{
			__result = 0f;
			return false;
		}
		float skillFactor   = __instance.GetSkillFactor(currentWeapon.m_shared.m_skillType);
		float baseDuration  = currentWeapon.m_shared.m_attack.m_drawDurationMin;
		// Absolute seconds are used only when both are positive; otherwise the draw range is the
		// weapon's minimum draw duration times the two multipliers, e.g. base 0.8 with multipliers
		// 1.5 and 0.5 gives 1.2 s to 0.4 s.
		float drawMin = Cfg.BowDrawSeconds0.Value;
		float drawMax = Cfg.BowDrawSeconds100.Value;
		if (drawMin <= 0f || drawMax <= 0f)
		{
			drawMin = baseDuration * Cfg.BowDrawMult0.Value;
			drawMax = baseDuration * Cfg.BowDrawMult100.Value;
		}
		// Continuing the example, a skill factor of 0.5 gives 0.8 s, and a drawTime of 0.4 s
		// yields 0.5.
		float drawDuration  = Mathf.Lerp(drawMin, drawMax, skillFactor);
		// Diagnostic: one line per draw start, so the log shows what each skill actually resolved.
		if (Cfg.IsDebug.Value && drawTime <= Time.fixedDeltaTime * 1.5f)
		{
			// The drawTime test allows only about the first fixed step of a draw, so each draw
			// logs once rather than every frame.
			BepInExPlugin.Dbgl("Draw start: skill=" + currentWeapon.m_shared.m_skillType + " factor=" +
				skillFactor.ToString("0.###") + " base=" + baseDuration.ToString("0.###") +
				"s duration=" + drawDuration.ToString("0.###") + "s");
		}
		// A non-positive duration is a full draw at once rather than a division by zero.
		if (drawDuration <= 0f)
		{
			__result = 1f;
		}
		else
		{
			// Clamp01 holds the percentage at 1 once the draw time passes the full duration.
			__result = Mathf.Clamp01(drawTime / drawDuration);
		}
		return false;
	}

	/// <summary>
	/// Reads the skill of the local player, not of the item's holder, so every reloading weapon
	/// scales by that player's skill.
	/// </summary>
	public static bool ItemData_GetWeaponLoadingTime_Prefix(ItemDrop.ItemData __instance, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		// Weapons without reload, or no local player, get 1 and the original is skipped.
		if (!__instance.m_shared.m_attack.m_requiresReload || Player.m_localPlayer == null)
		{
			__result = 1f;
			return false;
		}
		float skillFactor = Player.m_localPlayer.GetSkillFactor(__instance.m_shared.m_skillType);
		float reload = __instance.m_shared.m_attack.m_reloadTime;
		// With reload 2, multipliers 1 and 0.5 and a factor of 0.6, the result is Lerp(2, 1, 0.6)
		// = 1.4.
		__result = Mathf.Lerp(reload * Cfg.ReloadMult0.Value, reload * Cfg.ReloadMult100.Value, skillFactor);
		return false;
	}

	/// <summary>
	/// The drain falls linearly with skill: drain 10, reduction 0.5 and factor 0.8 give 10 − 10 ×
	/// 0.5 × 0.8 = 6.
	/// </summary>
	public static bool ItemData_GetDrawStaminaDrain_Prefix(ItemDrop.ItemData __instance, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float drain = __instance.m_shared.m_attack.m_drawStaminaDrain;
		if (drain <= 0f)
		{
			__result = 0f;
			return false;
		}
		// Without a local player there is no skill to read, so the unreduced drain is returned.
		if (Player.m_localPlayer == null)
		{
			__result = drain;
			return false;
		}
		float skillFactor = Player.m_localPlayer.GetSkillFactor(__instance.m_shared.m_skillType);
		__result = drain - drain * Cfg.DrawStaminaReduction.Value * skillFactor;
		return false;
	}

	/// <summary>
	/// Same rule as the stamina drain, using the eitr drain and its own reduction knob.
	/// </summary>
	public static bool ItemData_GetDrawEitrDrain_Prefix(ItemDrop.ItemData __instance, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float drain = __instance.m_shared.m_attack.m_drawEitrDrain;
		if (drain <= 0f)
		{
			__result = 0f;
			return false;
		}
		if (Player.m_localPlayer == null)
		{
			__result = drain;
			return false;
		}
		float skillFactor = Player.m_localPlayer.GetSkillFactor(__instance.m_shared.m_skillType);
		__result = drain - drain * Cfg.DrawEitrReduction.Value * skillFactor;
		return false;
	}

	/// <summary>
	/// Harmony matches character and weapon by parameter name; the skill comes from the attacking
	/// character, not from the local player.
	/// </summary>
	public static bool Attack_GetAttackEitr_Prefix(Character character, ItemDrop.ItemData weapon, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float eitr = weapon.m_shared.m_attack.m_attackEitr;
		if (eitr <= 0f)
		{
			__result = 0f;
			return false;
		}
		float skillFactor = character.GetSkillFactor(weapon.m_shared.m_skillType);
		__result = eitr - eitr * Cfg.AttackEitrReduction.Value * skillFactor;
		return false;
	}

	/// <summary>
	/// ILTools replaces the 0.33 literal in the method's IL with the value under the given key.
	/// </summary>
	public static IEnumerable<CodeInstruction> Attack_GetAttackStamina_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceConst(instructions, "Attack.GetAttackStamina", 0.33f, "Combat.AttackStaminaReductionAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Attack_GetAttackHealth_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceConst(instructions, "Attack.GetAttackHealth", 0.33f, "Combat.AttackHealthReductionAtSkill100");
	}

	// Skill-weighted damage spread: a centre lerped over the skill, widened by the configured range.
	private static void DamageRange(Skills instance, Skills.SkillType skillType, out float min, out float max)
	{
		// Worked case: DamageMin0 0.25, DamageMax100 1, range 0.15 and factor 0.4 give a centre of
		// 0.55, so min 0.4 and max 0.7; the clamps keep both inside 0..1.
		float skillFactor = instance.GetSkillFactor(skillType);
		float centre = Mathf.Lerp(Cfg.DamageMin0.Value, Cfg.DamageMax100.Value, skillFactor);
		float range = Cfg.DamageRandomRange.Value;
		min = Mathf.Clamp01(centre - range);
		max = Mathf.Clamp01(centre + range);
	}

	public static bool Skills_GetRandomSkillFactor_Prefix(Skills __instance, Skills.SkillType skillType, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float min, max;
		DamageRange(__instance, skillType, out min, out max);
		// Random.value picks a point between min and max, so each roll lands uniformly in the
		// skill-weighted band.
		__result = Mathf.Lerp(min, max, UnityEngine.Random.value);
		return false;
	}

	/// <summary>
	/// The original returns its range through the ref parameters, so the prefix writes them and
	/// skips the original.
	/// </summary>
	public static bool Skills_GetRandomSkillRange_Prefix(Skills __instance, ref float min, ref float max, Skills.SkillType skillType)
	{
		if (!Tuning.IsEnabled()) return true;
		DamageRange(__instance, skillType, out min, out max);
		return false;
	}

	/// <summary>
	/// __0 and __1 are the first and second arguments by position; a base power of 20 with 0.5 and
	/// a bonus of 0.5 gives 20 + 20 × 0.5 × 0.5 = 25.
	/// </summary>
	public static bool ItemData_GetBlockPower_Prefix(ItemDrop.ItemData __instance, int __0, float __1, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float basePower = __instance.GetBaseBlockPower(__0);
		__result = basePower + basePower * __1 * Cfg.BlockPowerBonus.Value;
		return false;
	}

	public static IEnumerable<CodeInstruction> Character_Jump_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceConst(instructions, "Character.Jump", 0.4f, "Jump.ForceBonusAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_CheckRun_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		// ReplaceLerpPair targets the two literals 1 and 0.5 together, mapping them to the skill-0
		// and skill-100 multipliers.
		return ILTools.ReplaceLerpPair(instructions, "Player.CheckRun", 1f, 0.5f, "Run.StaminaMultAtSkill0", "Run.StaminaMultAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_GetRunSpeedFactor_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceConst(instructions, "Player.GetRunSpeedFactor", 0.25f, "Run.SpeedBonusAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_OnSneaking_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		// The second pass runs on the list from the first, so both replacements land in the same
		// instruction stream.
		List<CodeInstruction> replaced =
			ILTools.ReplaceConst(instructions, "Player.OnSneaking", 0.5f, "Sneak.StaminaExponent");
		return ILTools.ReplaceLerpPair(replaced, "Player.OnSneaking", 1f, 0.25f, "Sneak.StaminaMultAtSkill0", "Sneak.StaminaMultAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_UpdateStealth_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		// Two separate literals, 0.2 and 0.4, are replaced one after another on the same list.
		List<CodeInstruction> replaced =
			ILTools.ReplaceConst(instructions, "Player.UpdateStealth", 0.2f, "Sneak.StealthBaseAtSkill100");
		return ILTools.ReplaceConst(replaced, "Player.UpdateStealth", 0.4f, "Sneak.StealthLightWeightAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_GetDodgeStaminaUse_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceLerpPair(instructions, "Player.GetDodgeStaminaUse", 1f, 0.5f, "Dodge.StaminaMultAtSkill0", "Dodge.StaminaMultAtSkill100");
	}

	public static IEnumerable<CodeInstruction> Player_GetBuildStamina_Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		return ILTools.ReplaceConst(instructions, "Player.GetBuildStamina", 0.5f, "Building.StaminaReductionAtSkill100");
	}

	/// <summary>
	/// Items whose placement skill is None keep the plain use drain.
	/// </summary>
	public static bool Player_GetPlaceDurability_Prefix(Player __instance, ItemDrop.ItemData __0, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float drain = __0.m_shared.m_useDurabilityDrain;
		Skills.SkillType placementDurabilitySkill = __0.m_shared.m_placementDurabilitySkill;
		if (placementDurabilitySkill != Skills.SkillType.None)
		{
			float skillFactor = __instance.GetSkillFactor(placementDurabilitySkill);
			float reduction = __0.m_shared.m_placementDurabilityMax * Cfg.PlaceDurabilityMult.Value;
			// With drain 1, placement maximum 0.5, multiplier 1 and a factor of 1, the drain
			// halves to 0.5.
			drain -= drain * reduction * skillFactor;
		}
		__result = drain;
		return false;
	}

	/// <summary>
	/// Never skips the original; it only scales the gain factor, and a skill with no knob keeps the
	/// factor unchanged.
	/// </summary>
	public static void Skills_RaiseSkill_Prefix(Skills.SkillType skillType, ref float factor)
	{
		if (!Tuning.IsEnabled()) return;
		Knob knob = Cfg.XpGainFor(skillType);
		if (knob != null)
		{
			factor = factor * knob.Value;
		}
	}

	public static bool Skill_GetNextLevelRequirement_Prefix(Skills.Skill __instance, ref float __result)
	{
		if (!Tuning.IsEnabled()) return true;
		float exponent = Cfg.XpCurveExponent.Value;
		float scale = Cfg.XpCurveScale.Value;
		// For level 9, Floor(10) = 10; with exponent 1.5 and scale 1 the requirement is 31.62 +
		// 0.5 ≈ 32.12.
		__result = Mathf.Pow(Mathf.Floor(__instance.m_level + 1f), exponent) * scale + 0.5f;
		return false;
	}

	public static bool Skills_OnDeath_Prefix(Skills __instance)
	{
		if (!Tuning.IsEnabled()) return true;
		float deathLossFactor = Cfg.DeathLossFactor.Value;
		// A negative factor leaves the original death penalty in place.
		if (deathLossFactor < 0f) return true; // sentinel: keep vanilla death penalty
		// The configured factor scales the game's own reduction rate, so 0.5 halves the loss the
		// rate would give.
		__instance.LowerAllSkills(deathLossFactor * Game.m_skillReductionRate);
		return false;
	}

	/// <summary>
	/// Installs the patches, including the server sync hooks that live in ConfigSync.
	/// </summary>
	public static void PatchAll(Harmony harmony)
	{
		int ok = 0;
		int failed = 0;
		Type itemData = typeof(ItemDrop.ItemData);
		// An empty array selects the parameterless overload, while null (used below) looks the
		// method up by name alone.
		Type[] none = new Type[0];
		Apply(harmony, ref ok, ref failed, typeof(Skills), "GetSkillFactor",
			new[] { typeof(Skills.SkillType) }, Postfix, "Skills_GetSkillFactor_Postfix");
		Apply(harmony, ref ok, ref failed, typeof(Humanoid), "GetAttackDrawPercentage",
			none, Prefix, "Humanoid_GetAttackDrawPercentage_Prefix");
		Apply(harmony, ref ok, ref failed, itemData, "GetWeaponLoadingTime",
			none, Prefix, "ItemData_GetWeaponLoadingTime_Prefix");
		Apply(harmony, ref ok, ref failed, itemData, "GetDrawStaminaDrain",
			none, Prefix, "ItemData_GetDrawStaminaDrain_Prefix");
		Apply(harmony, ref ok, ref failed, itemData, "GetDrawEitrDrain",
			none, Prefix, "ItemData_GetDrawEitrDrain_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Attack), "GetAttackEitr",
			new[] { typeof(Character), itemData }, Prefix, "Attack_GetAttackEitr_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Attack), "GetAttackStamina",
			none, Transpiler, "Attack_GetAttackStamina_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Attack), "GetAttackHealth",
			none, Transpiler, "Attack_GetAttackHealth_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Skills), "GetRandomSkillFactor",
			new[] { typeof(Skills.SkillType) }, Prefix, "Skills_GetRandomSkillFactor_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Skills), "GetRandomSkillRange",
			new[] { typeof(float).MakeByRefType(), typeof(float).MakeByRefType(), typeof(Skills.SkillType) },
			Prefix, "Skills_GetRandomSkillRange_Prefix");
		Apply(harmony, ref ok, ref failed, itemData, "GetBlockPower",
			new[] { typeof(int), typeof(float) }, Prefix, "ItemData_GetBlockPower_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Player), "CheckRun",
			null, Transpiler, "Player_CheckRun_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "GetRunSpeedFactor",
			none, Transpiler, "Player_GetRunSpeedFactor_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "OnSneaking",
			null, Transpiler, "Player_OnSneaking_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "UpdateStealth",
			null, Transpiler, "Player_UpdateStealth_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "GetDodgeStaminaUse",
			none, Transpiler, "Player_GetDodgeStaminaUse_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Character), "Jump",
			null, Transpiler, "Character_Jump_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "GetBuildStamina",
			none, Transpiler, "Player_GetBuildStamina_Transpiler");
		Apply(harmony, ref ok, ref failed, typeof(Player), "GetPlaceDurability",
			new[] { itemData }, Prefix, "Player_GetPlaceDurability_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Skills), "RaiseSkill",
			new[] { typeof(Skills.SkillType), typeof(float) }, Prefix, "Skills_RaiseSkill_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Skills.Skill), "GetNextLevelRequirement",
			none, Prefix, "Skill_GetNextLevelRequirement_Prefix");
		Apply(harmony, ref ok, ref failed, typeof(Skills), "OnDeath",
			none, Prefix, "Skills_OnDeath_Prefix");

		// These hooks live in ConfigSync, so ApplyFrom is given that type as the patch host.
		ApplyFrom(harmony, ref ok, ref failed, typeof(ZNet), "Awake",
			null, Postfix, typeof(ConfigSync), "ZNet_Awake_Postfix");
		ApplyFrom(harmony, ref ok, ref failed, typeof(ZNet), "RPC_PeerInfo",
			new[] { typeof(ZRpc), typeof(ZPackage) }, Postfix, typeof(ConfigSync), "ZNet_RPC_PeerInfo_Postfix");
		ApplyFrom(harmony, ref ok, ref failed, typeof(ZNet), "Shutdown",
			new[] { typeof(bool) }, Postfix, typeof(ConfigSync), "ZNet_Shutdown_Postfix");

		// The failure count matches the warnings logged by ApplyFrom.
		BepInExPlugin.Log("Installed " + ok + " patches" +
			(failed > 0 ? ", " + failed + " failed (see warnings above)" : "."));
	}

	private static void Apply(Harmony harmony, ref int ok, ref int failed,
		Type type, string methodName, Type[] args, int kind, string patchName)
	{
		ApplyFrom(harmony, ref ok, ref failed, type, methodName, args, kind, typeof(Patches), patchName);
	}

	private static void ApplyFrom(Harmony harmony, ref int ok, ref int failed,
		Type type, string methodName, Type[] args, int kind, Type patchHost, string patchName)
	{
		try
		{
			// A null argument list looks up by name only; an array must match the parameter types
			// exactly.
			MethodBase target = args == null
				? AccessTools.Method(type, methodName)
				: AccessTools.Method(type, methodName, args);
			// A missing target counts as a failure with a warning but does not stop the remaining
			// installs.
			if (target == null)
			{
				failed++;
				BepInExPlugin.Warn("Could not find " + type.Name + "." + methodName +
					"; that effect stays at vanilla values.");
				return;
			}
			HarmonyMethod replacement = new HarmonyMethod(AccessTools.Method(patchHost, patchName));
			// The kind picks exactly one slot; the other two stay null.
			harmony.Patch(target,
				prefix: kind == Prefix ? replacement : null,
				postfix: kind == Postfix ? replacement : null,
				transpiler: kind == Transpiler ? replacement : null);
			ok++;
		}
		catch (Exception e)
		{
			// Any exception while resolving or patching counts as a failure, and the install loop
			// carries on with the next patch.
			failed++;
			BepInExPlugin.Warn("Failed to patch " + type.Name + "." + methodName + ": " + e.Message);
		}
	}
}
