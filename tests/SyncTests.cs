/*
 * Drives live reload and server sync end to end: edits reach the plug-in as a saved config file
 * picked up over repeated Update calls, and settings reach a client as a routed package that a
 * server ZNet builds and a fresh client ZNet replays. The jump force at skill 50 reads 10 with no
 * bonus, 12 at the default bonus of 0.4 and 15 at a bonus of 1, which shows whose values are in
 * force.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SetUpSkills;
using Xunit;

namespace Tests
{
    /// <summary>Live reload through the file watcher and Update, and the server sync on the network stand-in.</summary>
    public class SyncTests : PluginTest
    {
        private const string Jump = "Jump.ForceBonusAtSkill100";

        // Saves the file with the replacements through a rename, as editors do, then runs frames
        // until the log shows the text. The file's own text comes back at the end of the test.
        private void SaveAndUpdateUntil(string logged, params string[] replace)
        {
            string path = Plugin.Config.ConfigFilePath;
            string original = File.ReadAllText(path);
            string edited = original;
            // Replace holds old and new text in turns.
            for (int i = 0; i < replace.Length; i += 2)
                edited = edited.Replace(replace[i], replace[i + 1]);
            try
            {
                File.WriteAllText(path + ".tmp", edited);
                // The move overwrites the file in one step, as an editor's save-by-rename does.
                File.Move(path + ".tmp", path, true);
                // Up to 100 frames 50 ms apart, about five seconds, stopping once the text is
                // logged.
                for (int i = 0; i < 100 && !Log.Contains(logged); i++)
                {
                    Thread.Sleep(50);
                    Plugin.Update();
                }
                Assert.Contains(logged, Log);
            }
            finally
            {
                // Runs even when the assert fails, so the next test starts from the same file.
                File.WriteAllText(path, original);
            }
        }

        private static ZNet Server(params ZRpc[] peers)
        {
            ZNet server = new ZNet(true);
            server.Awake();
            foreach (ZRpc rpc in peers)
                server.Connect(rpc);
            return server;
        }

        private static void PeerInfo(ZNet server, ZRpc rpc, long uid, string name)
        {
            ZPackage info = new ZPackage();
            info.Write(uid);
            info.Write(name);
            server.RPC_PeerInfo(rpc, info);
        }

        // What arrives at a client, as bytes.
        private static void Receive(ZPackage pkg)
        {
            new ZNet(false).Awake();
            // Rebuilding the package from its bytes reads it from the front, as a package off the
            // wire would be.
            ZRoutedRpc.instance.HandleRoutedRPC(1L, ConfigSync.RpcName, new ZPackage(pkg.GetArray()));
        }

        [Fact]
        public void EditedFileIsInForceAfterTheNextUpdate()
        {
            SaveAndUpdateUntil("Reloaded the config file.", "ForceBonusAtSkill100 = 0.4", "ForceBonusAtSkill100 = 1");
            Assert.Equal(15f, Lines()["Jump force"], 4);
        }

        [Fact]
        public void UnreadableFileKeepsTheValuesInForce()
        {
            // The jump edit is valid, but the bad exponent fails the whole reload, so the force
            // stays 12.
            SaveAndUpdateUntil("Could not reload the config file: ",
                "ForceBonusAtSkill100 = 0.4", "ForceBonusAtSkill100 = 1", "Bows.Exponent = 1", "Bows.Exponent = x");
            Assert.Equal(12f, Lines()["Jump force"], 4);
        }

        [Fact]
        public void ServerSendsItsFileAndTheClientKeepsItInMemoryUntilShutdown()
        {
            Set(Jump, 1f);
            ZRpc rpc = new ZRpc();
            ZNet server = Server(rpc);
            PeerInfo(server, rpc, 7L, "Ann");
            // One send, addressed to the peer's uid 7, once its info arrives.
            RoutedCall sent = Assert.Single(ZRoutedRpc.instance.m_sent);
            Assert.Equal(7L, sent.Target);
            Assert.Contains("Sent the skill config to Ann.", Log);
            server.Shutdown(false);

            // The client's own file holds other values.
            Set(Jump, 0f);
            string file = File.ReadAllText(Plugin.Config.ConfigFilePath);
            Receive(sent.Package);
            Assert.Contains("Applied 128 skill settings from the server.", Log);
            Assert.Equal(15f, Lines()["Jump force"], 4);
            // The server's values stay in memory; the client's file is not rewritten.
            Assert.Equal(file, File.ReadAllText(Plugin.Config.ConfigFilePath));
            ZNet.instance.Shutdown(false);
            // Shutdown drops them, and the local bonus 0 gives 10.
            Assert.Equal(10f, Lines()["Jump force"], 4);

            // Joining again in the same run takes the server's values again.
            Receive(sent.Package);
            Assert.Equal(15f, Lines()["Jump force"], 4);
        }

        [Fact]
        public void ServerPushesAReloadToEveryConnectedPeer()
        {
            ZRpc first = new ZRpc();
            ZNet server = Server(first, new ZRpc());
            PeerInfo(server, first, 7L, "Ann");
            // Drops the send from Ann's peer info so only the push is counted.
            ZRoutedRpc.instance.m_sent.Clear();
            SaveAndUpdateUntil("Pushed the reloaded skill config to 2 player(s).");
            // Both connected peers get it, including the one that never sent its info.
            Assert.Equal(2, ZRoutedRpc.instance.m_sent.Count);
        }

        [Fact]
        public void ServerSendsNothingWithoutAuthorityOrToAnUnlistedPeer()
        {
            ZRpc rpc = new ZRpc();
            ZNet server = Server(rpc);
            // Info over a connection the server never made sends nothing.
            PeerInfo(server, new ZRpc(), 8L, "Bob");
            // With authority off, neither a listed peer's info nor a push sends anything.
            Cfg.ServerIsAuthority.Value = false;
            PeerInfo(server, rpc, 7L, "Ann");
            ConfigSync.PushToAll();
            Assert.Empty(ZRoutedRpc.instance.m_sent);
        }

        [Fact]
        public void ClientRefusesAnotherFormat()
        {
            ZPackage pkg = new ZPackage();
            // Format, count, then a key and value per setting.
            pkg.Write(2);
            pkg.Write(1);
            pkg.Write(Jump);
            pkg.Write(1f);
            Receive(pkg);
            Assert.Contains("The server sent config format 2, this build speaks 1. Keeping local settings.", Log);
            Assert.Equal(12f, Lines()["Jump force"], 4);
        }

        [Fact]
        public void ClientIgnoresUnknownKeysAndTakesTheServersSwitch()
        {
            Set(Jump, 1f);
            ZPackage pkg = new ZPackage();
            pkg.Write(1);
            pkg.Write(2);
            pkg.Write(Tuning.EnabledKey);
            // The server's switch is off, so the defaults rule and the local bonus of 1 goes
            // unused: 12, not 15.
            pkg.Write(0f);
            pkg.Write("Old.Key");
            pkg.Write(5f);
            Receive(pkg);
            Assert.Contains("Applied 1 skill settings from the server (1 unknown to this version).", Log);
            Assert.Equal(12f, Lines()["Jump force"], 4);
        }
    }
}
