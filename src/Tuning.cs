using System.Collections.Generic;

using BepInEx.Configuration;

using UnityEngine;

namespace SetUpSkills;

/// <summary>
/// A config value together with the key the server syncs it under (its full ini name).
/// </summary>
public class Knob
{
	/// <summary>
	/// "Section.Key" — the same string is the lookup key for synced values.
	/// </summary>
	public readonly string Key;
	public readonly ConfigEntry<float> Entry;

	public Knob(string key, ConfigEntry<float> entry)
	{
		Key = key;
		Entry = entry;
	}

	/// <summary>
	/// Resolved on every read, so a sync or an enable toggle takes effect at once.
	/// </summary>
	public float Value
	{
		get { return Tuning.Resolve(this); }
	}
}

/// <summary>
/// How the server's values are merged with this client's file, for every knob at once.
/// Without a server's values in force, our own config is authoritative.
/// </summary>
public static class Tuning
{
	/// <summary>The master switch's section.key, which gets its own flag when synced.</summary>
	public const string EnabledKey = "General.Enabled";

	private static readonly Dictionary<string, Knob> knobs = new Dictionary<string, Knob>();
	private static readonly Dictionary<string, float> synced = new Dictionary<string, float>();
	private static bool syncedActive;
	private static bool syncedEnabledSet;
	private static bool syncedEnabled;

	/// <summary>True while a server's values are in force.</summary>
	public static bool SyncedActive
	{
		get { return syncedActive; }
	}

	/// <summary>Every registered knob.</summary>
	public static Dictionary<string, Knob> Knobs
	{
		get { return knobs; }
	}

	/// <summary>
	/// Binds one knob and registers it under "Section.Key".
	/// </summary>
	public static Knob Bind(ConfigFile cfg, string section, string key, float def, string desc)
	{
		ConfigEntry<float> entry = cfg.Bind(section, key, def, desc);
		Knob knob = new Knob(section + "." + key, entry);
		// Binding the same section and key twice replaces the earlier registration.
		knobs[knob.Key] = knob;
		return knob;
	}

	/// <summary>
	/// The knob's effective value: its default while disabled, the server's value while synced,
	/// otherwise the local file's.
	/// </summary>
	public static float Resolve(Knob knob)
	{
		// While disabled, the default wins over both the file and the server.
		if (!IsEnabled())
			return (float)knob.Entry.DefaultValue;
		float value;
		// The server may send only some keys. Any key it omits falls back to the local file.
		return syncedActive && synced.TryGetValue(knob.Key, out value) ? value : knob.Entry.Value;
	}

	/// <summary>The same fallback rule as Resolve, without needing the Knob class.</summary>
	public static float ByKey(string key)
	{
		Knob knob;
		if (!knobs.TryGetValue(key, out knob))
			return 0f;
		if (!IsEnabled())
			return (float)knob.Entry.DefaultValue;
		float value;
		return syncedActive && synced.TryGetValue(key, out value) ? value : knob.Entry.Value;
	}

	public static bool IsEnabled()
	{
		// The server's switch counts only if the server actually sent it.
		if (syncedActive && syncedEnabledSet)
			return syncedEnabled;
		// Before Cfg.Enabled is bound, the mod counts as disabled.
		return Cfg.Enabled != null && Cfg.Enabled.Value;
	}

	/// <summary>
	/// Takes over the values from the server. Only keys we know are accepted, so a server
	/// and client that drifted apart cannot inject values that mean nothing here. General.Enabled
	/// goes to its own flag.
	/// </summary>
	public static int ApplySynced(Dictionary<string, float> values)
	{
		// Each sync replaces the previous set rather than merging into it.
		synced.Clear();
		syncedEnabledSet = false;
		syncedEnabled = true;
		int applied = 0;
		foreach (KeyValuePair<string, float> pair in values)
		{
			if (pair.Key == EnabledKey)
			{
				// 1 turns the mod on and 0 turns it off.
				syncedEnabled = pair.Value > 0.5f;
				syncedEnabledSet = true;
				applied++;
			}
			else if (knobs.ContainsKey(pair.Key))
			{
				synced[pair.Key] = pair.Value;
				applied++;
			}
		}
		// This is set even if nothing was applied, and then every knob falls back to the local
		// file.
		syncedActive = true;
		return applied;
	}

	/// <summary>
	/// Back to local authority.
	/// </summary>
	public static void ClearSynced()
	{
		synced.Clear();
		syncedActive = false;
		syncedEnabledSet = false;
	}

	/// <summary>
	/// Turns a raw 0.0-1.0 skill factor into its effective value using the configured
	/// low/high/exponent curve. The values (0, 1, 1) are the identity.
	/// </summary>
	public static float ApplyCurve(Skills.SkillType skillType, float factor)
	{
		if (!IsEnabled()) return factor;
		Knob[] curve = Cfg.CurveFor(skillType);
		if (curve == null) return factor;
		float lo = curve[0].Value;
		float hi = curve[1].Value;
		float exponent = curve[2].Value;
		// The identity shortcut skips the clamp, so an out-of-range factor passes through as is.
		if (lo == 0f && hi == 1f && exponent == 1f) return factor;
		float curved = Mathf.Clamp01(factor);
		// Non-positive exponents are ignored rather than raised.
		if (exponent != 1f && exponent > 0f)
		{
			curved = Mathf.Pow(curved, exponent);
		}
		// lo 0.1, hi 0.9, exponent 2 at factor 0.5 gives 0.1 + 0.8 × 0.25 = 0.3.
		return Mathf.Lerp(lo, hi, curved);
	}
}
