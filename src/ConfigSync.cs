using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SetUpSkills
{
    // Makes the balance a server decides on count for everyone on that server,
    // and lets someone edit the file without restarting the game.
    //
    // The server answers every peer individually with a routed RPC as soon as
    // that peer has sent its info, and sends to everyone connected again when
    // the file is reloaded. Clients keep what they receive in memory only and
    // drop it when they disconnect.
    public static class ConfigSync
    {
        /// <summary>
        /// Both sides must use the same name, because the RPC is registered and invoked by this
        /// string.
        /// </summary>
        public const string RpcName = "SetUpSkills_Config";
        /// <summary>
        /// A client rejects any package whose format differs from its own, so changing the package
        /// layout without changing this number would misread the fields.
        /// </summary>
        private const int Format = 1; // bump when the package layout changes

        /// <summary>
        /// ZNet can wake more than once in a session, and each new session brings a new routed
        /// RPC, so this keeps the instance the RPC is registered on: once on each, never twice.
        /// </summary>
        private static ZRoutedRpc registered;
        private static FileSystemWatcher watcher;
        private static volatile bool reloadRequested;
        private static ConfigFile config;

        // ------------------------------------------------------------------
        public static void ZNet_Awake_Postfix()
        {
            if (registered != null && registered == ZRoutedRpc.instance)
                return;

            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null) {
                BepInExPlugin.Warn("ZRoutedRpc was not ready in ZNet.Awake; config sync is off.");
                return;
            }

            rpc.Register<ZPackage>(RpcName, OnReceive);
            registered = rpc;
            BepInExPlugin.Dbgl("Registered the config sync RPC.");
        }

        // Runs on the server once a client has announced itself.
        public static void ZNet_RPC_PeerInfo_Postfix(ZNet __instance, ZRpc rpc)
        {
            // The server pushes only when it is authoritative. A client running this postfix
            // returns here.
            if (__instance == null || !__instance.IsServer() || !Cfg.ServerIsAuthority.Value)
                return;

            // The peer is matched by its connection object. If it is not in the list yet, that
            // player keeps local settings until the next reload push.
            ZNetPeer peer = FindPeer(__instance, rpc);
            if (peer == null) {
                BepInExPlugin.Dbgl("A peer sent its info but is not in the peer list yet; not syncing.");
                return;
            }

            // The routed RPC is addressed by peer uid, not by connection.
            SendTo(peer.m_uid);
            BepInExPlugin.Log("Sent the skill config to " +
                (string.IsNullOrEmpty(peer.m_playerName) ? peer.m_uid.ToString() : peer.m_playerName) + ".");
        }

        private static ZNetPeer FindPeer(ZNet net, ZRpc rpc)
        {
            List<ZNetPeer> peers = net.GetPeers();
            if (peers == null)
                return null;

            for (int i = 0; i < peers.Count; i++) {
                if (peers[i] != null && peers[i].m_rpc == rpc)
                    return peers[i];
            }

            return null;
        }

        private static void SendTo(long peerId)
        {
            ZRoutedRpc rpcHandler = ZRoutedRpc.instance;
            if (rpcHandler == null)
                return;

            rpcHandler.InvokeRoutedRPC(peerId, RpcName, new object[] { BuildPackage() });
        }

        // ------------------------------------------------------------------
        // Sends the current file to everyone already connected, after a reload.
        public static void PushToAll()
        {
            ZNet net = ZNet.instance;
            // Does nothing on clients or when the server is not authoritative, so a reload on a
            // client only changes its own values.
            if (net == null || !net.IsServer() || !Cfg.ServerIsAuthority.Value)
                return;

            List<ZNetPeer> peers = net.GetPeers();
            if (peers == null)
                return;

            int sent = 0;
            for (int i = 0; i < peers.Count; i++) {
                if (peers[i] != null) {
                    SendTo(peers[i].m_uid);
                    sent++;
                }
            }

            if (sent > 0)
                BepInExPlugin.Log("Pushed the reloaded skill config to " + sent + " player(s).");
        }

        // ------------------------------------------------------------------
        // Every knob plus the master switch, as key and value pairs.
        private static ZPackage BuildPackage()
        {
            ZPackage pkg = new ZPackage();
            // The layout is: format, count, then that many string/float pairs. OnReceive reads
            // fields in exactly this order.
            pkg.Write(Format);

            int count = Tuning.Knobs.Count + 1; // +1 for the master switch
            pkg.Write(count);

            pkg.Write(Tuning.EnabledKey);
            // The bool travels as a float, 1 or 0, so that every pair has the same layout.
            pkg.Write(Cfg.Enabled.Value ? 1f : 0f);

            foreach (KeyValuePair<string, Knob> p in Tuning.Knobs) {
                pkg.Write(p.Key);
                pkg.Write(p.Value.Entry.Value);
            }

            return pkg;
        }

        // ------------------------------------------------------------------
        private static void OnReceive(long sender, ZPackage pkg)
        {
            // The server keeps its own file; only clients take the pushed values.
            ZNet net = ZNet.instance;
            // A host playing on its own server also receives these calls. It returns here so its
            // file stays in charge.
            if (net != null && net.IsServer())
                return;

            if (pkg == null)
                return;

            try {
                int format = pkg.ReadInt();
                if (format != Format) {
                    BepInExPlugin.Warn("The server sent config format " + format +
                        ", this build speaks " + Format + ". Keeping local settings.");
                    return;
                }

                int count = pkg.ReadInt();
                // If a key appears twice, the last value wins. Keys this build does not know are
                // counted as unapplied.
                Dictionary<string, float> values = new Dictionary<string, float>(count);
                for (int i = 0; i < count; i++) {
                    string key = pkg.ReadString();
                    float value = pkg.ReadSingle();
                    values[key] = value;
                }

                int applied = Tuning.ApplySynced(values);
                BepInExPlugin.Log("Applied " + applied + " skill settings from the server" +
                    (applied < count ? " (" + (count - applied) + " unknown to this version)" : "") + ".");
            }
            catch (Exception e) {
                BepInExPlugin.Warn("Could not read the config the server sent: " + e.Message);
            }
        }

        // ------------------------------------------------------------------
        public static void ZNet_Shutdown_Postfix()
        {
            // Does nothing if no server values were ever applied.
            if (!Tuning.SyncedActive)
                return;

            Tuning.ClearSynced();
            BepInExPlugin.Log("Disconnected; local skill settings are back in effect.");
        }

        // ------------------------------------------------------------------
        // File watcher and pump.
        //
        // Renaming the file does not trigger Changed, and editors save via rename,
        // so the watcher also listens for Created / Renamed.
        public static void StartWatching(ConfigFile cfg)
        {
            config = cfg;

            try {
                string dir  = System.IO.Path.GetDirectoryName(cfg.ConfigFilePath);
                string name = System.IO.Path.GetFileName(cfg.ConfigFilePath);

                // The watcher is kept in a static field so it stays alive for the whole session.
                watcher = new FileSystemWatcher(dir, name);
                watcher.Changed      += OnConfigFileEvent;
                watcher.Created      += OnConfigFileEvent;
                watcher.Renamed      += OnConfigFileEvent;
                watcher.IncludeSubdirectories = false;
                watcher.EnableRaisingEvents   = true;
            }
            catch (Exception e) {
                BepInExPlugin.Warn("Could not watch the config file for changes: " + e.Message);
            }
        }

        // Watcher events happen on a background thread, so only record that a
        // reload is wanted; PumpReload does the work from Update().
        private static void OnConfigFileEvent(object sender, FileSystemEventArgs e)
        {
            // This only sets a flag. The flag is volatile because it is written from the watcher
            // thread and read on the main thread.
            reloadRequested = true;
        }

        public static void PumpReload()
        {
            if (!reloadRequested)
                return;

            // The flag is cleared before the reload, so a save that lands during the reload queues
            // one more reload instead of being lost.
            reloadRequested = false;

            try {
                // A file written by an editor is seen as changed several times
                // for one save, so being asked twice in a row is normal.
                config.Reload();
                BepInExPlugin.Log("Reloaded the config file.");

                // Only runs if the reload succeeded, so a file that fails to parse is never pushed
                // to clients.
                PushToAll();
            }
            catch (Exception e) {
                BepInExPlugin.Warn("Could not reload the config file: " + e.Message);
            }
        }
    }
}
