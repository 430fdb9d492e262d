// Stand-in for the game's network objects: ZDOs with position, prefab, owner and values, the ZDO
// manager, stored byte arrays, the prefab scene, ZNet's host flag and the routed RPC. A routed call to
// this peer or to everybody runs here; every call is printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public readonly record struct ZDOID(long UserID, uint ID)
{
    public static ZDOID None => default;
}

public static class ZDOVars
{
    public static readonly int s_dead = 1, s_tamed = 2, s_playerName = 3, s_creator = 4, s_tag = 5, s_items = 6;
}

public class ZDO
{
    public ZDOID m_uid;
    internal Vector3 m_position;
    internal int m_prefab;
    long m_owner;
    readonly Dictionary<int, object> m_values = new();

    public Vector3 GetPosition() => m_position;
    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public void Set(int hash, object value) => m_values[hash] = value;
    T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) ? (T)v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
}

public class ZDOMan
{
    public static ZDOMan instance;
    public long m_sessionID = 1;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    uint m_nextUid;

    public ZDO GetZDO(ZDOID id) => m_objectsByID.GetValueOrDefault(id);

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(m_sessionID, ++m_nextUid), m_position = position, m_prefab = prefabHash };
        zdo.SetOwner(m_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }
}

public static class ZDOExtraData
{
    private static readonly Dictionary<ZDOID, Dictionary<int, byte[]>> s_byteArrays = new();

    public static void Set(ZDOID id, int hash, byte[] value)
    {
        if (!s_byteArrays.TryGetValue(id, out var values)) s_byteArrays[id] = values = new();
        values[hash] = value;
    }

    public static void Reset() => s_byteArrays.Clear();
}

public class ZNetScene
{
    public static ZNetScene instance;
    readonly Dictionary<int, GameObject> m_namedPrefabs = new();

    /// <summary>
    /// string.GetHashCode is randomised per process in .NET, so these hashes hold only within one
    /// run; the game's prefab hashes stay the same across runs.
    /// </summary>
    public static int Hash(string prefabName) => prefabName.GetHashCode();
    public void AddPrefab(GameObject prefab) => m_namedPrefabs[Hash(prefab.name)] = prefab;
    public GameObject GetPrefab(int hash) => m_namedPrefabs.GetValueOrDefault(hash);
}

public class ZNetView : MonoBehaviour
{
    internal ZDO m_zdo;
    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.GetOwner() == ZDOMan.instance.m_sessionID;
    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.instance.m_sessionID);
}

public class ZNet
{
    public static ZNet instance;
    public bool m_isServer = true;
    public bool IsServer() => m_isServer;
}

public class ZRoutedRpc
{
    public const long Everybody = 0;
    public static ZRoutedRpc instance;
    public readonly long m_id;
    readonly Dictionary<string, Action<long, object[]>> m_functions = new();

    public ZRoutedRpc(long id) => m_id = id;

    public void Register<T1, T2>(string name, Action<long, T1, T2> f) =>
        m_functions[name] = (sender, args) => f(sender, (T1)args[0], (T2)args[1]);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        Console.WriteLine($"[RPC] {methodName}({string.Join(", ", parameters)}) to {(targetPeerID == Everybody ? "everybody" : "peer " + targetPeerID)}");
        if (targetPeerID == Everybody || targetPeerID == m_id) Receive(m_id, methodName, parameters);
    }

    /// <summary>A call that reached this peer from sender: runs the handler registered under its name.</summary>
    public void Receive(long sender, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out var f)) f(sender, parameters);
    }
}
