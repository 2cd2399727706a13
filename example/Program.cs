// The host's part: loads the plug-in as BepInEx does, then plays the game's side on the stand-ins
// in stubs/. Usage: dotnet run --project example -- <skill level>. Every line of standard input is
// one frame: Update runs once and the lines are printed again.
using System;
using System.Collections.Generic;
using System.Globalization;
using SetUpSkills;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static readonly ItemDrop.ItemData Bow = Item(Skills.SkillType.Bows, a =>
        {
            a.m_bowDraw = true;
            a.m_drawDurationMin = 2.5f;
            a.m_drawStaminaDrain = 10f;
            a.m_attackStamina = 10f;
        });
        public static readonly ItemDrop.ItemData Crossbow = Item(Skills.SkillType.Crossbows, a =>
        {
            a.m_requiresReload = true;
            a.m_reloadTime = 4f;
        });
        public static readonly ItemDrop.ItemData Staff = Item(Skills.SkillType.ElementalMagic, a =>
        {
            a.m_drawEitrDrain = 5f;
            a.m_attackEitr = 20f;
            a.m_attackHealth = 10f;
        });
        public static readonly ItemDrop.ItemData Shield = Item(Skills.SkillType.Blocking, a => { });
        public static readonly ItemDrop.ItemData Hammer = Item(Skills.SkillType.Crafting, a => a.m_attackStamina = 10f);

        /// <summary>
        /// Static field initializers run before this body, so all five items already exist here;
        /// these values sit on SharedData rather than Attack, which Item's callback cannot reach.
        /// </summary>
        static Program()
        {
            Shield.m_shared.m_blockPower = 20f;
            Hammer.m_shared.m_useDurabilityDrain = 1f;
            Hammer.m_shared.m_placementDurabilitySkill = Skills.SkillType.Crafting;
            Hammer.m_shared.m_placementDurabilityMax = 0.5f;
        }

        /// <summary>
        /// Builds an item with the given skill and hands its shared Attack to the callback to fill;
        /// Attack fields the callback leaves unset stay zero or false.
        /// </summary>
        private static ItemDrop.ItemData Item(Skills.SkillType skill, Action<Attack> attack)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared.m_skillType = skill;
            attack(item.m_shared.m_attack);
            return item;
        }

        /// <summary>What the loader does: create the plug-in and wake it.</summary>
        public static BepInExPlugin Start()
        {
            // Awake runs here, before the first Update in Main, as the loader would order them.
            BepInExPlugin plugin = new BepInExPlugin();
            plugin.Awake();
            return plugin;
        }

        /// <summary>
        /// Skills.GetSkill creates a skill on first access, so this loop stores an entry for every
        /// type but None; the death loss in LowerAllSkills touches only stored entries.
        /// </summary>
        public static Player MakePlayer(float level)
        {
            Player player = new Player();
            foreach (Skills.SkillType skill in Enum.GetValues<Skills.SkillType>())
                if (skill != Skills.SkillType.None)
                    player.m_skills.GetSkill(skill).m_level = level;
            return player;
        }

        /// <summary>One value per effect, each from the game's own method, as the game calls it.</summary>
        public static List<KeyValuePair<string, float>> Measure(Player player)
        {
            // The order of the steps below matters: FullDraw leaves the bow equipped, the stamina
            // lines lower m_stamina for good, the hammer is equipped before the build lines, and
            // RaiseSkill adds to the Bows accumulator on every call, so each Print measures a
            // player the earlier steps have changed.
            List<KeyValuePair<string, float>> lines = new List<KeyValuePair<string, float>>();
            void Add(string label, float value) => lines.Add(new KeyValuePair<string, float>(label, value));
            Skills skills = player.m_skills;

            Add("Bows skill factor", player.GetSkillFactor(Skills.SkillType.Bows));
            Add("Bow full draw (s)", FullDraw(player));
            // These three item methods read Player.m_localPlayer rather than the argument, so they
            // measure this player only because Main has made it the local player.
            Add("Crossbow reload (s)", Crossbow.GetWeaponLoadingTime());
            Add("Bow draw stamina drain", Bow.GetDrawStaminaDrain());
            Add("Staff draw eitr drain", Staff.GetDrawEitrDrain());
            // StartAttack writes into the item's shared Attack, so the bow's attack keeps pointing
            // at this player after the call.
            Add("Bow attack stamina", StartAttack(player, Bow).GetAttackStamina());
            Add("Staff attack eitr", Attack.GetAttackEitr(player, Staff));
            Add("Staff attack health", StartAttack(player, Staff).GetAttackHealth());
            float min, max;
            skills.GetRandomSkillRange(out min, out max, Skills.SkillType.Bows);
            Add("Bow damage min", min);
            Add("Bow damage max", max);
            Add("Bow damage roll", skills.GetRandomSkillFactor(Skills.SkillType.Bows));
            Add("Shield block power", Shield.GetBlockPower(Shield.m_quality, player.GetSkillFactor(Skills.SkillType.Blocking)));
            Add("Run stamina (per s)", StaminaUsed(player, () => player.CheckRun(1f)));
            Add("Run speed factor", player.GetRunSpeedFactor());
            Add("Sneak stamina (per s)", StaminaUsed(player, () => player.OnSneaking(1f)));
            player.m_lightLevel = 0f;
            player.UpdateStealth();
            Add("Stealth in darkness", player.m_stealthFactor);
            player.m_lightLevel = 1f;
            player.UpdateStealth();
            Add("Stealth in full light", player.m_stealthFactor);
            Add("Dodge stamina", player.GetDodgeStaminaUse());
            Add("Jump force", player.Jump());
            player.EquipItem(Hammer);
            Add("Build stamina", player.GetBuildStamina());
            Add("Place durability", player.GetPlaceDurability(Hammer));
            Skills.Skill bows = skills.GetSkill(Skills.SkillType.Bows);
            Add("Bows xp for next level", bows.GetNextLevelRequirement());
            // Read as a difference, so the line shows the gain of one call even though the
            // accumulator keeps growing from frame to frame.
            float before = bows.m_accumulator;
            skills.RaiseSkill(Skills.SkillType.Bows, 1f);
            Add("Bows xp per RaiseSkill", bows.m_accumulator - before);
            Player died = MakePlayer(bows.m_level);
            died.m_skills.OnDeath();
            Add("Bows level after a death", died.m_skills.GetSkill(Skills.SkillType.Bows).m_level);
            return lines;
        }

        // Holds the draw frame by frame until the game reports it full.
        private static float FullDraw(Player player)
        {
            // GetAttackDrawPercentage reads the current weapon and gives 0 for one without a bow
            // draw, so the bow must be equipped first.
            player.EquipItem(Bow);
            int frames = 0;
            do
            {
                frames++;
                // The time is rebuilt from the frame count on each pass rather than summed, so the
                // 0.02-second steps do not drift; at skill 50 the 1.5-second draw ends after about
                // 75 frames.
                player.SetAttackDrawTime(frames * Time.fixedDeltaTime);
            } while (player.GetAttackDrawPercentage() < 1f);
            // Clears the draw so the later lines do not see a bow still held drawn.
            player.SetAttackDrawTime(0f);
            return frames * Time.fixedDeltaTime;
        }

        private static Attack StartAttack(Player player, ItemDrop.ItemData weapon)
        {
            Attack attack = weapon.m_shared.m_attack;
            attack.m_character = player;
            attack.m_weapon = weapon;
            return attack;
        }

        private static float StaminaUsed(Player player, Action act)
        {
            // Stamina is not restored afterwards, so each measurement starts lower than the last;
            // only the difference is reported.
            float before = player.m_stamina;
            act();
            return before - player.m_stamina;
        }

        private static void Print(Player player)
        {
            foreach (KeyValuePair<string, float> line in Measure(player))
                Console.WriteLine(line.Key.PadRight(26) + line.Value.ToString("0.00", CultureInfo.InvariantCulture));
        }

        public static void Main(string[] args)
        {
            // The invariant culture takes '.' as the decimal point whatever the locale; with no
            // argument every skill starts at 50.
            float level = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 50f;
            BepInExPlugin plugin = Start();
            // The player must be the local one before Print, as the item methods in Measure read
            // Player.m_localPlayer.
            Player.m_localPlayer = MakePlayer(level);
            Print(Player.m_localPlayer);
            // ReadLine gives null at the end of input, which ends the loop; each line read gives
            // one Update and one printed frame.
            while (Console.ReadLine() != null)
            {
                plugin.Update();
                Print(Player.m_localPlayer);
            }
        }
    }
}
