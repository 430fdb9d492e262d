// Stand-in for the game's characters, creature AI, items and inventory. The methods that a patch may
// change (Humanoid.StartAttack, Player.TakeInput, PlayerController.TakeInput) do their plain work.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Boss, Dverger, PlayerSpawned, TrainingDummy }

    internal static readonly List<Character> s_characters = new();
    public string m_name = "";
    public Faction m_faction;
    public bool m_boss;
    public ZNetView m_nview;

    public static List<Character> GetAllCharacters() => s_characters;
    public bool IsPlayer() => this is Player;
    public bool IsBoss() => m_boss;
    public bool IsDead() => m_nview.GetZDO().GetBool(ZDOVars.s_dead);
    public bool IsTamed() => m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
}

public class Humanoid : Character
{
    internal Inventory m_inventory = new();
    internal ItemDrop.ItemData m_rightItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    /// <summary>
    /// Here every call prints and returns true; the game's StartAttack can refuse an attack and
    /// return false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        Console.WriteLine($"{m_name}: an attack with {m_rightItem?.m_shared.m_name ?? "bare hands"}.");
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new();

    public string GetPlayerName() => m_nview.GetZDO().GetString(ZDOVars.s_playerName);
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type}] {msg}");

    /// <summary>
    /// Only death blocks input here; the game's Player.TakeInput also returns false while menus,
    /// chat or the console are open.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !IsDead();
}

public class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => Player.m_localPlayer != null;
}

public class BaseAI : MonoBehaviour
{
    /// <summary>Creatures of different factions fight, unless one of them is peaceful.</summary>
    public static bool IsEnemy(Character a, Character b) => a.m_faction != b.m_faction && Fights(a) && Fights(b);
    static bool Fights(Character c) => c.m_faction is not (Character.Faction.AnimalsVeg or Character.Faction.Dverger);
}

public class MonsterAI : BaseAI
{
    public Character m_targetCreature;
    public bool m_alerted, m_huntPlayer;
    public void SetAlerted(bool alert) => m_alerted = alert;
    public void SetHuntPlayer(bool hunt) => m_huntPlayer = hunt;
}

public class Trader : MonoBehaviour { }
public class TeleportWorld : MonoBehaviour { }
public class Piece : MonoBehaviour { }
public class Plant : MonoBehaviour { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class SharedData
    {
        public string m_name = "";
    }

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new();
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}
