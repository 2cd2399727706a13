// Stand-in for the game's network: a plain stand-in with no sockets. One process plays one side,
// the server or a client; what a side sends is kept in ZRoutedRpc.m_sent, and the host hands a
// call to the other side as bytes, through ZPackage.GetArray and ZRoutedRpc.HandleRoutedRPC.
using System;
using System.Collections.Generic;
using System.IO;

public class ZNet
{
    public static ZNet instance;

    private readonly bool m_isServer;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public ZNet(bool isServer)
    {
        m_isServer = isServer;
    }

    public void Awake()
    {
        instance = this;
        // Each session has its own routed RPC, with nothing registered on it yet.
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    public bool IsServer()
    {
        return m_isServer;
    }

    public List<ZNetPeer> GetPeers()
    {
        return m_peers;
    }

    /// <summary>A peer connects over this connection; it has no uid or name until it sends its info.</summary>
    public ZNetPeer Connect(ZRpc rpc)
    {
        ZNetPeer peer = new ZNetPeer(rpc);
        m_peers.Add(peer);
        return peer;
    }

    /// <summary>A connected peer announces its uid and player name.</summary>
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = m_peers.Find(p => p.m_rpc == rpc);
        if (peer == null)
            return;
        peer.m_uid = pkg.ReadLong();
        peer.m_playerName = pkg.ReadString();
    }

    public void Shutdown(bool save)
    {
        m_peers.Clear();
        if (instance == this)
            instance = null;
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public ZRpc m_rpc;

    public ZNetPeer(ZRpc rpc)
    {
        m_rpc = rpc;
    }
}

/// <summary>One connection.</summary>
public class ZRpc
{
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
    }

    public byte[] GetArray()
    {
        return m_stream.ToArray();
    }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(long data) { m_writer.Write(data); }
    public void Write(float data) { m_writer.Write(data); }
    public void Write(string data) { m_writer.Write(data); }

    // Reading starts at the beginning of what was written by then.
    private BinaryReader Reader
    {
        get { return m_reader ??= new BinaryReader(new MemoryStream(GetArray())); }
    }

    public int ReadInt() { return Reader.ReadInt32(); }
    public long ReadLong() { return Reader.ReadInt64(); }
    public float ReadSingle() { return Reader.ReadSingle(); }
    public string ReadString() { return Reader.ReadString(); }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    /// <summary>Every call this side was asked to send, for the host to carry to the other side.</summary>
    public readonly List<RoutedCall> m_sent = new List<RoutedCall>();

    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    public void Register<T>(string name, Action<long, T> f) where T : ZPackage
    {
        m_functions[name] = (sender, pkg) => f(sender, (T)pkg);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        m_sent.Add(new RoutedCall(targetPeerID, methodName, (ZPackage)parameters[0]));
    }

    /// <summary>A call that arrived from the other side goes to the handler registered under its name.</summary>
    public void HandleRoutedRPC(long sender, string methodName, ZPackage pkg)
    {
        Action<long, ZPackage> f;
        if (m_functions.TryGetValue(methodName, out f))
            f(sender, pkg);
    }
}

public record RoutedCall(long Target, string Name, ZPackage Package);
