using System.Collections.Generic;
using UnityEngine;

namespace PingHeim;

/// <summary>
/// Things are found by reading ZDOMan's objects, not by walking the loaded
/// instances: the data is what this client holds for every object it knows of,
/// whether or not it has been loaded.
///
/// There is no spatial index in the data, so finding what's near is a linear scan
/// of every ZDO this client holds.
///
/// What a thing is, is judged by the components of its prefab in ZNetScene:
/// Player, Trader, Character, TeleportWorld and Piece. A prefab that isn't in
/// ZNetScene is left out.
/// </summary>
internal static class Scanner
{
    /// <summary>
    /// The same kinds as PingKind, plus None for prefabs that aren't shown.
    /// </summary>
    enum Kind { None, Monster, Trader, Player, Structure, Portal }

    class Info
    {
        public Kind Kind;
        public string Name = "";
        public bool Hostile;
    }

    /// <summary>
    /// Entries of kind None are kept too, so an unknown prefab is only looked up once.
    /// </summary>
    static readonly Dictionary<int, Info> Cache = new();

    static Info InfoFor(int prefabHash)
    {
        // Looking a prefab up in ZNetScene is the one per-object cost in this
        // loop, so it's done once per prefab.
        if (Cache.TryGetValue(prefabHash, out var cached)) return cached;

        var info = new Info();
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabHash) : null;
        if (prefab != null)
        {
            // Players and traders are tested before Character, because a player prefab also counts
            // as a Character.
            if (prefab.GetComponent<Player>() != null)
            {
                info.Kind = Kind.Player;
            }
            else if (prefab.GetComponent<Trader>() != null)
            {
                info.Kind = Kind.Trader;
                var creature = prefab.GetComponent<Character>();
                if (creature != null) info.Name = Localization.instance.Localize(creature.m_name);
            }
            else if (prefab.GetComponent<Character>() != null)
            {
                var character = prefab.GetComponent<Character>();
                info.Kind = Kind.Monster;
                info.Name = Localization.instance.Localize(character.m_name);
                // The faction, not the prefab's name, decides what is hostile.
                var f = character.m_faction;
                // Every faction not listed here counts as hostile.
                info.Hostile = f != Character.Faction.AnimalsVeg && f != Character.Faction.Players
                    && f != Character.Faction.Dverger && f != Character.Faction.PlayerSpawned
                    && f != Character.Faction.TrainingDummy;
            }
            else if (prefab.GetComponent<TeleportWorld>() != null)
            {
                info.Kind = Kind.Portal;
            }
            else if (prefab.GetComponent<Piece>() != null && prefab.GetComponent<Plant>() == null)
            {
                // Plants are pieces as well, but they aren't a building.
                info.Kind = Kind.Structure;
            }
        }

        Cache[prefabHash] = info;
        return info;
    }

    /// <summary>
    /// Cheapest test first: distance is tested before the prefab is looked up.
    /// </summary>
    public static ScanResult Run(Player player)
    {
        var result = new ScanResult();
        if (ZDOMan.instance == null || player == null) return result;

        Vector3 at = player.transform.position;
        float radius = PingHeimPlugin.Radius.Value;
        // Comparing squared distances avoids a square root for each object.
        float radiusSq = radius * radius;

        // Not yourself.
        ZDOID own = player.m_nview != null && player.m_nview.GetZDO() != null
            ? player.m_nview.GetZDO().m_uid : ZDOID.None;

        // A full scan: take down what the last one put.
        Marks.ClearTemporary();

        // Structures come out of the loop as clusters, because there are too many
        // of them to mark one by one.
        float cluster = Mathf.Max(1f, PingHeimPlugin.StructureCluster.Value);
        var sum = new Dictionary<long, Vector3>();
        var count = new Dictionary<long, int>();

        foreach (var zdo in ZDOMan.instance.m_objectsByID.Values)
        {
            if (zdo == null) continue;
            Vector3 p = zdo.GetPosition();
            // Only horizontal distance counts; height is ignored.
            float dx = p.x - at.x, dz = p.z - at.z;
            if (dx * dx + dz * dz > radiusSq) continue;

            var info = InfoFor(zdo.GetPrefab());
            switch (info.Kind)
            {
                case Kind.Monster:
                    // Dead and tamed creatures are skipped according to the settings.
                    if (zdo.GetBool(ZDOVars.s_dead, false)) break;
                    if (!PingHeimPlugin.IncludeTamed.Value && zdo.GetBool(ZDOVars.s_tamed, false)) break;
                    if (PingHeimPlugin.OnlyHostile.Value && !info.Hostile) break;
                    Marks.Add(PingKind.Monster, p,
                        PingHeimPlugin.MobNames.Value ? info.Name : "");
                    result.Monsters++;
                    break;

                case Kind.Trader:
                    Marks.Add(PingKind.Trader, p, info.Name);
                    result.Traders++;
                    break;

                case Kind.Player:
                    if (zdo.m_uid == own) break;
                    Marks.Add(PingKind.Player, p, zdo.GetString(ZDOVars.s_playerName, ""));
                    result.Players++;
                    PingNet.Notify(zdo, at);
                    break;

                case Kind.Portal:
                    // A portal someone built carries its creator; one placed by
                    // the world has creator 0.
                    if (zdo.GetLong(ZDOVars.s_creator, 0) == 0) break;
                    // Counted only when Marks.Add accepts the mark.
                    if (Marks.Add(PingKind.Portal, p, zdo.GetString(ZDOVars.s_tag, ""), 3f))
                        result.Portals++;
                    break;

                case Kind.Structure:
                    // Only things built.
                    if (zdo.GetLong(ZDOVars.s_creator, 0) == 0) break;
                    // The x cell goes in the high 32 bits and the z cell in the low 32 bits. The
                    // uint cast keeps a negative z from sign-extending over the x bits. With
                    // cluster 20 and p = (45, y, -5), this gives x cell 2 and z cell -1, so the
                    // key is (2 << 32) ^ 0xFFFFFFFF.
                    long cell = ((long)Mathf.FloorToInt(p.x / cluster) << 32)
                        ^ (uint)Mathf.FloorToInt(p.z / cluster);
                    sum[cell] = sum.TryGetValue(cell, out var s) ? s + p : p;
                    count[cell] = count.TryGetValue(cell, out var c) ? c + 1 : 1;
                    break;
            }
        }

        // A base is marked once, at the centre of the pieces that share a cell.
        foreach (var (cell, cellSum) in sum)
        {
            // This is the mean position of the pieces. Three pieces summing to (30, 0, 60) give
            // (10, 0, 20).
            var centre = cellSum / count[cell];
            if (Marks.Add(PingKind.Structure, centre, "", cluster * 0.6f)) result.Structures++;
        }

        return result;
    }
}

internal struct ScanResult
{
    public int Monsters, Traders, Players, Structures, Portals;
}
