// Stand-in for Valheim: only what Better Trader and its host call; both ends of a connection live in one process.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Trader
{
    public List<string> m_randomTalk = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class Game
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown() { }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
}

public class ZNet
{
    public static ZNet instance;
    private readonly bool m_isServer;

    public ZNet(bool isServer)
    {
        m_isServer = isServer;
        instance = this;
    }

    public bool IsServer() => m_isServer;

    /// <summary>
    /// Always false here, whereas Valheim reports whether the process runs as a dedicated server.
    /// </summary>
    public bool IsDedicated() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc) { }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
}

// One end of a connection, and its socket, named after the other end's host.
public class ZRpc
{
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();
    private readonly string m_hostName;
    private ZRpc m_other;

    public ZRpc(string hostName, ZRpc other = null)
    {
        m_hostName = hostName;
        m_other = other;
        if (other != null)
            other.m_other = this;
    }

    public void Register<T>(string name, Action<ZRpc, T> f)
    {
        m_functions[name] = f;
    }

    /// <summary>
    /// Valheim sends this over the network. Here it calls the other end's handler at once in this
    /// process, rewinding a package first.
    /// </summary>
    public void Invoke(string method, object parameter)
    {
        (parameter as ZPackage)?.SetPos(0);
        if (m_other.m_functions.TryGetValue(method, out Delegate function))
            function.DynamicInvoke(m_other, parameter);
    }

    public ZRpc GetSocket() => this;

    public string GetEndPointString() => m_hostName;

    public string GetHostName() => m_hostName;
}

public class ZPackage
{
    private readonly List<object> m_data = new List<object>();
    private int m_pos;

    public void Write(object data) => m_data.Add(data);
    public string ReadString() => (string) m_data[m_pos++];
    public int ReadInt() => (int) m_data[m_pos++];
    public bool ReadBool() => (bool) m_data[m_pos++];
    public float ReadSingle() => (float) m_data[m_pos++];
    public int Size() => m_data.Count;
    public int GetPos() => m_pos;
    public void SetPos(int pos) => m_pos = pos;
}

public class ZRoutedRpc
{
    public long m_serverPeerID;

    private long GetServerPeerID() => m_serverPeerID;
}

public static class ZLog
{
    public static void Log(object o) => Console.WriteLine(o);
}
