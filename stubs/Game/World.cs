// Stand-in for the game starting up and for the world that it holds, for the host (the example and the
// tests): it sets the game up with a few prefabs like the game's, loads the plug-ins as BepInEx does,
// raises Jotunn's OnVanillaPrefabsAvailable and puts the local player "You" at (0, 0, 0). Spawning,
// stored data, items, logging in again and frames of the engine are the host's commands.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

public static class World
{
    static readonly Dictionary<string, Action<GameObject>> Prefabs = new()
    {
        ["Greydwarf"] = go => Creature(go, "Greydwarf", Character.Faction.ForestMonsters),
        ["Boar"] = go => Creature(go, "Boar", Character.Faction.AnimalsVeg),
        ["Eikthyr"] = go => Creature(go, "Eikthyr", Character.Faction.Boss).m_boss = true,
        ["Haldor"] = go => { go.AddComponent<Trader>(); go.AddComponent<Character>().m_name = "Haldor"; },
        ["Player"] = go => go.AddComponent<Player>().m_faction = Character.Faction.Players,
        ["portal_wood"] = go => { go.AddComponent<TeleportWorld>(); go.AddComponent<Piece>(); },
        ["wood_wall"] = go => go.AddComponent<Piece>(),
        ["sapling_carrot"] = go => { go.AddComponent<Piece>(); go.AddComponent<Plant>(); },
    };

    static Character Creature(GameObject go, string name, Character.Faction faction)
    {
        go.AddComponent<MonsterAI>();
        var c = go.AddComponent<Character>();
        (c.m_name, c.m_faction) = (name, faction);
        return c;
    }

    static ZDO _last;
    static long _peers;

    public static void Start(Assembly plugin)
    {
        ZNetScene.instance = new ZNetScene();
        foreach (var (name, make) in Prefabs)
        {
            var prefab = new GameObject(name);
            make(prefab);
            ZNetScene.instance.AddPrefab(prefab);
        }
        ObjectDB.instance = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        foreach (string name in new[] { "Stone", "Flint", "Resin", "Club" })
        {
            var item = new GameObject(name);
            var drop = item.AddComponent<ItemDrop>();
            (drop.m_itemData.m_shared.m_name, drop.m_itemData.m_dropPrefab) = (name, item);
            ObjectDB.instance.m_items.Add(item);
        }
        ZNet.instance = new ZNet();
        AudioMan.instance = new GameObject("AudioMan").AddComponent<AudioMan>();
        Chainloader.Load(plugin);
        PrefabManager.VanillaPrefabsAvailable();
        Clear();
    }

    /// <summary>A new world: no objects, stored data or pins, and "You" logged in at (0, 0, 0).</summary>
    public static void Clear()
    {
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc(ZDOMan.instance.m_sessionID);
        ZDOExtraData.Reset();
        Character.s_characters.Clear();
        Minimap.instance = new GameObject("Minimap").AddComponent<Minimap>();
        foreach (var type in Enum.GetValues<Minimap.PinType>())
            Minimap.instance.m_icons.Add(new Minimap.SpriteData { m_name = type, m_icon = new Sprite { name = type.ToString() } });
        Player.m_localPlayer = null;
        LogIn(Spawn("Player", 0f, 0f, "You").GetComponent<Player>());
    }

    /// <summary>An object at (x, 0, z); name is a player's name or a portal's tag; wild has no creator.</summary>
    public static GameObject Spawn(string prefab, float x, float z, string name = "", bool tamed = false, bool dead = false, bool wild = false)
    {
        if (!Prefabs.TryGetValue(prefab, out var make)) throw new ArgumentException("No such prefab: " + prefab);
        var at = new Vector3(x, 0f, z);
        var zdo = _last = ZDOMan.instance.CreateNewZDO(at, ZNetScene.Hash(prefab));
        zdo.Set(ZDOVars.s_tamed, tamed);
        zdo.Set(ZDOVars.s_dead, dead);
        zdo.Set(ZDOVars.s_tag, name);
        zdo.Set(ZDOVars.s_playerName, name);
        if (!wild) zdo.Set(ZDOVars.s_creator, ZDOMan.instance.m_sessionID);

        var go = new GameObject(prefab);
        make(go);
        go.transform.position = at;
        go.AddComponent<ZNetView>().m_zdo = zdo;
        if (go.GetComponent<Character>() is { } c)
        {
            c.m_nview = go.GetComponent<ZNetView>();
            Character.s_characters.Add(c);
            // Another player's object belongs to that player's peer.
            if (c is Player && Player.m_localPlayer != null) zdo.SetOwner(++_peers + ZDOMan.instance.m_sessionID);
        }
        return go;
    }

    /// <summary>The last spawned object gets kb kilobytes of stored data.</summary>
    public static void Store(int kb) => ZDOExtraData.Set(_last.m_uid, ZDOVars.s_items, new byte[kb * 1024]);

    /// <summary>The item into the local player's inventory and right hand; false when there is no such item.</summary>
    public static bool Give(string item)
    {
        var data = ObjectDB.instance.GetItemPrefab(item)?.GetComponent<ItemDrop>().m_itemData.Clone();
        if (data == null) return false;
        Player.m_localPlayer.m_inventory.GetAllItems().Add(data);
        Player.m_localPlayer.m_rightItem = data;
        return true;
    }

    public static void Drop()
    {
        Player.m_localPlayer.m_inventory.GetAllItems().Clear();
        Player.m_localPlayer.m_rightItem = null;
    }

    /// <summary>The character logs out and in again, with its saved data and inventory.</summary>
    public static void Relog()
    {
        var old = Player.m_localPlayer;
        Player.m_localPlayer = null;
        Character.s_characters.Remove(old);
        ZDOMan.instance.m_objectsByID.Remove(old.m_nview.GetZDO().m_uid);
        var p = Spawn("Player", old.transform.position.x, old.transform.position.z, "You").GetComponent<Player>();
        (p.m_customData, p.m_inventory, p.m_rightItem) = (new(old.m_customData), old.m_inventory, old.m_rightItem);
        LogIn(p);
    }

    static void LogIn(Player player)
    {
        player.m_name = player.GetPlayerName();
        player.gameObject.AddComponent<PlayerController>();
        Player.m_localPlayer = player;
    }

    /// <summary>One frame: key (if any) is down and is the GUI's key event; click is the pending GUI click.</summary>
    public static void Frame(KeyCode key = KeyCode.None, string click = null)
    {
        GUI.drawn.Clear();
        GUI.click = click;
        if (key != KeyCode.None) Input.keysDown.Add(key);
        Event.current = new Event { type = key != KeyCode.None ? EventType.KeyDown : EventType.Repaint, keyCode = key };
        MonoBehaviour.Frame();
        Input.keysDown.Clear();
        GUI.click = null;
    }

    /// <summary>Time passes, one frame a second.</summary>
    public static void Wait(float seconds)
    {
        for (int i = 0; i < seconds; i++)
        {
            Time.time += 1f;
            Frame();
        }
    }
}
