/*
 * Starts the mod and holds its logger. Awake stores the BepInEx logger, binds every setting
 * through Cfg, patches with a Harmony instance named by the plugin GUID, then starts watching the
 * config file; Update applies any reload the watcher flagged. Log and Warn print nothing before
 * Awake has set the logger.
 */
using BepInEx;
using HarmonyLib;

namespace SetUpSkills
{
    [BepInPlugin(pluginGuid, pluginName, pluginVersion)]
    public class BepInExPlugin : BaseUnityPlugin
    {
        public const string pluginGuid = "fenvitro.SetUpSkills";
        public const string pluginName = "Set Up Skills";
        public const string pluginVersion = "0.1.0";

        private static BepInEx.Logging.ManualLogSource logger;

        public static void Log(string str)
        {
            if (logger != null)
                logger.LogInfo(str);
        }

        public static void Warn(string str)
        {
            if (logger != null)
                logger.LogWarning(str);
        }

        public static void Dbgl(string str)
        {
            // Dbgl also checks IsDebug for null, because the logger is set before Cfg.Bind runs,
            // and IsDebug stays null until then.
            if (logger != null && Cfg.IsDebug != null && Cfg.IsDebug.Value)
                logger.LogInfo(str);
        }
        public void Awake()
        {
            logger = base.Logger;
            // Cfg.ServerIsAuthority.Value is read by the ConfigSync hooks without a null check, so
            // binding has to come before patching.
            Cfg.Bind(Config);
            Patches.PatchAll(new Harmony(pluginGuid));

            ConfigSync.StartWatching(Config);

            Log("Ready. " + Tuning.Knobs.Count + " tunable values in " + Config.ConfigFilePath);
        }

        public void Update()
        {
            // The file watcher only flags a reload; the reload itself runs here,
            // on the main thread.
            ConfigSync.PumpReload();
        }
    }
}
