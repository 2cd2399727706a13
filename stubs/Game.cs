// Stand-in for the game: a plain stand-in, not the game. It holds the members the plug-in patches
// and reads, and what the host's part (example, tests) needs to set a player up and play. Each
// method computes the game's own value as the descriptions in src/Cfg.cs state it, so at the
// defaults the plug-in gives the same numbers. A constant the plug-in's transpilers look for
// stands once in its method, beside a field or a local so the compiler cannot fold it.
using System.Collections.Generic;
using UnityEngine;

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Blocking,
        Axes,
        Bows,
        ElementalMagic,
        BloodMagic,
        Unarmed,
        Pickaxes,
        WoodCutting,
        Crossbows,
        Jump,
        Sneak,
        Run,
        Swim,
        Fishing,
        Cooking,
        Farming,
        Crafting,
        Dodge,
        Ride,
    }

    public class Skill
    {
        public float m_level;
        public float m_accumulator;

        public float GetNextLevelRequirement()
        {
            return Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
        }
    }

    /// <summary>The share of every level a death costs, before the world modifier.</summary>
    public float m_deathLowerFactor = 0.05f;

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType skillType)
    {
        Skill skill;
        if (!m_skillData.TryGetValue(skillType, out skill))
            m_skillData[skillType] = skill = new Skill();
        return skill;
    }

    public float GetSkillFactor(SkillType skillType)
    {
        return Mathf.Clamp01(GetSkill(skillType).m_level / 100f);
    }

    public float GetRandomSkillFactor(SkillType skillType)
    {
        float min, max;
        GetRandomSkillRange(out min, out max, skillType);
        return Mathf.Lerp(min, max, Random.value);
    }

    public void GetRandomSkillRange(out float min, out float max, SkillType skillType)
    {
        float centre = Mathf.Lerp(0.4f, 1f, GetSkillFactor(skillType));
        min = Mathf.Clamp01(centre - 0.15f);
        max = Mathf.Clamp01(centre + 0.15f);
    }

    public void RaiseSkill(SkillType skillType, float factor)
    {
        GetSkill(skillType).m_accumulator += factor;
    }

    public void OnDeath()
    {
        LowerAllSkills(m_deathLowerFactor * Game.m_skillReductionRate);
    }

    public void LowerAllSkills(float factor)
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * factor;
            skill.m_accumulator = 0f;
        }
    }
}

public static class Game
{
    /// <summary>The world modifier on the death loss; 1 is the game's default.</summary>
    public static float m_skillReductionRate = 1f;
}

public class Character
{
    public float m_jumpForce = 10f;

    public virtual float GetSkillFactor(Skills.SkillType skill)
    {
        return 0f;
    }

    /// <summary>Returns the upward force of the jump; the same bonus applies to the forward push.</summary>
    public float Jump()
    {
        float bonus = 1f + GetSkillFactor(Skills.SkillType.Jump) * 0.4f;
        return m_jumpForce * bonus;
    }
}

public class Humanoid : Character
{
    private ItemDrop.ItemData m_currentWeapon;
    private float m_attackDrawTime;

    public void EquipItem(ItemDrop.ItemData item)
    {
        m_currentWeapon = item;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        return m_currentWeapon;
    }

    /// <summary>The frame loop sets how long the bow has been held drawn, 0 when it is not.</summary>
    public void SetAttackDrawTime(float seconds)
    {
        m_attackDrawTime = seconds;
    }

    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f)
            return 0f;
        float baseDuration = weapon.m_shared.m_attack.m_drawDurationMin;
        float duration = Mathf.Lerp(baseDuration, baseDuration * 0.2f, GetSkillFactor(weapon.m_shared.m_skillType));
        return duration <= 0f ? 1f : Mathf.Clamp01(m_attackDrawTime / duration);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Skills m_skills = new Skills();
    public float m_stamina = 100f;
    public float m_runStaminaDrain = 10f;
    public float m_sneakStaminaDrain = 5f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_equipmentMovementModifier;
    /// <summary>The light the player stands in, 0 dark to 1 full light; set by the host.</summary>
    public float m_lightLevel;
    /// <summary>How visible the player is, 0 unseen to 1 fully visible.</summary>
    public float m_stealthFactor;

    public override float GetSkillFactor(Skills.SkillType skill)
    {
        return m_skills.GetSkillFactor(skill);
    }

    public void UseStamina(float amount)
    {
        m_stamina -= amount;
    }

    public bool CheckRun(float dt)
    {
        float skillFactor = GetSkillFactor(Skills.SkillType.Run);
        UseStamina(m_runStaminaDrain * Mathf.Lerp(1f, 0.5f, skillFactor) * dt);
        return m_stamina > 0f;
    }

    public float GetRunSpeedFactor()
    {
        float skillFactor = GetSkillFactor(Skills.SkillType.Run);
        return (1f + skillFactor * 0.25f) * (1f + m_equipmentMovementModifier * 1.5f);
    }

    public void OnSneaking(float dt)
    {
        float skillFactor = Mathf.Pow(GetSkillFactor(Skills.SkillType.Sneak), 0.5f);
        UseStamina(m_sneakStaminaDrain * Mathf.Lerp(1f, 0.25f, skillFactor) * dt);
    }

    public void UpdateStealth()
    {
        float skillFactor = GetSkillFactor(Skills.SkillType.Sneak);
        float light = m_lightLevel;
        m_stealthFactor = Mathf.Lerp(0.5f + light * 0.5f, 0.2f + light * 0.4f, skillFactor);
    }

    public float GetDodgeStaminaUse()
    {
        return m_dodgeStaminaUsage * Mathf.Lerp(1f, 0.5f, GetSkillFactor(Skills.SkillType.Dodge));
    }

    /// <summary>The stamina cost of placing a piece with the equipped tool, reduced by its skill.</summary>
    public float GetBuildStamina()
    {
        ItemDrop.ItemData tool = GetCurrentWeapon();
        float cost = tool.m_shared.m_attack.m_attackStamina;
        float skillFactor = GetSkillFactor(tool.m_shared.m_skillType);
        return cost - cost * 0.5f * skillFactor;
    }

    public float GetPlaceDurability(ItemDrop.ItemData item)
    {
        float drain = item.m_shared.m_useDurabilityDrain;
        Skills.SkillType skill = item.m_shared.m_placementDurabilitySkill;
        if (skill != Skills.SkillType.None)
            drain -= drain * item.m_shared.m_placementDurabilityMax * GetSkillFactor(skill);
        return drain;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public class SharedData
        {
            public Skills.SkillType m_skillType;
            public Attack m_attack = new Attack();
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_useDurabilityDrain;
            public Skills.SkillType m_placementDurabilitySkill;
            public float m_placementDurabilityMax;
        }

        public SharedData m_shared = new SharedData();
        public int m_quality = 1;

        public float GetWeaponLoadingTime()
        {
            if (!m_shared.m_attack.m_requiresReload || Player.m_localPlayer == null)
                return 1f;
            float reload = m_shared.m_attack.m_reloadTime;
            return Mathf.Lerp(reload, reload * 0.5f, Player.m_localPlayer.GetSkillFactor(m_shared.m_skillType));
        }

        public float GetDrawStaminaDrain()
        {
            return ReducedDrain(m_shared.m_attack.m_drawStaminaDrain);
        }

        public float GetDrawEitrDrain()
        {
            return ReducedDrain(m_shared.m_attack.m_drawEitrDrain);
        }

        private float ReducedDrain(float drain)
        {
            if (drain <= 0f)
                return 0f;
            if (Player.m_localPlayer == null)
                return drain;
            return drain - drain * 0.33f * Player.m_localPlayer.GetSkillFactor(m_shared.m_skillType);
        }

        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + (quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        public float GetBlockPower(int quality, float skillFactor)
        {
            float basePower = GetBaseBlockPower(quality);
            return basePower + basePower * skillFactor * 0.5f;
        }
    }
}

public class Attack
{
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public bool m_requiresReload;
    public float m_reloadTime;
    public float m_drawStaminaDrain;
    public float m_drawEitrDrain;
    public float m_attackStamina;
    public float m_attackEitr;
    public float m_attackHealth;

    /// <summary>Who attacks with what; set when the attack starts.</summary>
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    public float GetAttackStamina()
    {
        float skillFactor = m_character.GetSkillFactor(m_weapon.m_shared.m_skillType);
        return m_attackStamina - m_attackStamina * 0.33f * skillFactor;
    }

    public float GetAttackHealth()
    {
        float skillFactor = m_character.GetSkillFactor(m_weapon.m_shared.m_skillType);
        return m_attackHealth - m_attackHealth * 0.33f * skillFactor;
    }

    public static float GetAttackEitr(Character character, ItemDrop.ItemData weapon)
    {
        float eitr = weapon.m_shared.m_attack.m_attackEitr;
        if (eitr <= 0f)
            return 0f;
        return eitr - eitr * 0.33f * character.GetSkillFactor(weapon.m_shared.m_skillType);
    }
}
