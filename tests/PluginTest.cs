using System;
using System.Collections.Generic;
using System.IO;
using Example;
using SetUpSkills;
using Xunit;

// Harmony and the settings are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the plug-in once per run, as the example does, from a fresh config file. Each test
    /// gets a local player at skill 50 and its own log; afterwards every setting is back at its
    /// default.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected static readonly BepInExPlugin Plugin;
        protected static readonly string StartLog;

        private readonly TextWriter console = Console.Out;
        private readonly StringWriter log = new StringWriter();

        static PluginTest()
        {
            if (Directory.Exists("BepInEx"))
                Directory.Delete("BepInEx", true);
            TextWriter original = Console.Out;
            StringWriter start = new StringWriter();
            Console.SetOut(start);
            Plugin = Program.Start();
            Console.SetOut(original);
            StartLog = start.ToString();
        }

        protected PluginTest()
        {
            Player.m_localPlayer = Program.MakePlayer(50f);
            Console.SetOut(log);
        }

        protected string Log
        {
            get { return log.ToString(); }
        }

        protected static void Set(string key, float value)
        {
            Tuning.Knobs[key].Entry.Value = value;
        }

        protected static Dictionary<string, float> Lines()
        {
            return new Dictionary<string, float>(Program.Measure(Player.m_localPlayer));
        }

        public void Dispose()
        {
            Console.SetOut(console);
            ZNet.instance?.Shutdown(false);
            ZRoutedRpc.instance?.m_sent.Clear();
            foreach (Knob knob in Tuning.Knobs.Values)
                knob.Entry.Value = (float)knob.Entry.DefaultValue;
            Cfg.Enabled.Value = true;
            Cfg.IsDebug.Value = false;
            Cfg.ServerIsAuthority.Value = true;
            Tuning.ClearSynced();
        }
    }
}
