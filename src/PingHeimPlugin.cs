/*
 * Keeps every setting in a static entry that the rest of the plug-in reads through Value when it
 * needs it, so a change made while the game runs takes effect at once. These fields stay null
 * until Awake binds them, so nothing may read them earlier. After Awake, Update does the plug-in's
 * work once a frame and OnGUI hands drawing to PingOptions.Draw.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace PingHeim;

/// <summary>
/// The plug-in BepInEx starts: binds the settings, registers the Ping Stone once the
/// game's prefabs are there, patches the game and loads the ping sound. Update and
/// OnGUI drive the rest.
/// </summary>
[BepInPlugin(Guid, "PingHeim", "1.0.0")]
public class PingHeimPlugin : BaseUnityPlugin
{
    /// <summary>
    /// BepInEx names the plug-in's cfg file after this id, and it also names the Harmony instance
    /// that owns the patches.
    /// </summary>
    public const string Guid = "pingheim";

    internal static ManualLogSource Log;
    internal static ConfigEntry<float> Radius, StructureCluster, Cooldown, Volume, DotMinutes, AggroRadius;
    internal static ConfigEntry<bool> IncludeTamed, OnlyHostile, MobNames, SizeByStrength, AggroBosses, LogBigObjects;
    internal static ConfigEntry<bool> ShowMobs, ShowNpcs, ShowPlayers, ShowStructures, ShowSpawners, ShowPortals;
    internal static ConfigEntry<Minimap.PinType> StructureIcon, PortalIcon;
    internal static ConfigEntry<KeyCode> AggroKey;

    void Awake()
    {
        Log = Logger;

        // Each Bind keeps the default shown unless the cfg file has a line for that section and
        // key. With the defaults, a ping reaches 100 m and the stone waits 10 s between pings.
        Radius = Config.Bind("Ping", "Radius", 100f, "How far a ping reaches, in metres.");
        StructureCluster = Config.Bind("Ping", "StructureCluster", 20f, "Buildings within a square of this many metres share one mark.");
        IncludeTamed = Config.Bind("Ping", "IncludeTamed", false, "Mark tamed creatures too.");
        OnlyHostile = Config.Bind("Ping", "OnlyHostile", false, "Mark only hostile creatures.");
        MobNames = Config.Bind("Ping", "MobNames", true, "Label creature marks with their names.");
        Cooldown = Config.Bind("Ping", "Cooldown", 10f, "Seconds before the stone can ping again.");
        Volume = Config.Bind("Ping", "Volume", 0.8f, "Volume of the ping sound, 0 to 1.");

        ShowMobs = Config.Bind("Map", "ShowMobs", true, "Show creature marks.");
        ShowNpcs = Config.Bind("Map", "ShowNpcs", true, "Show trader marks.");
        ShowPlayers = Config.Bind("Map", "ShowPlayers", true, "Show player marks.");
        ShowStructures = Config.Bind("Map", "ShowStructures", true, "Show building marks.");
        ShowSpawners = Config.Bind("Map", "ShowSpawners", true, "Show spawner marks.");
        ShowPortals = Config.Bind("Map", "ShowPortals", true, "Show portal marks.");
        DotMinutes = Config.Bind("Map", "DotMinutes", 5f, "Minutes before a mark that isn't kept fades.");
        StructureIcon = Config.Bind("Map", "StructureIcon", Minimap.PinType.Icon2, "Map icon for buildings.");
        PortalIcon = Config.Bind("Map", "PortalIcon", Minimap.PinType.Icon4, "Map icon for portals.");
        SizeByStrength = Config.Bind("Map", "SizeByStrength", true, "Size and colour creature marks by how many stand there.");

        AggroKey = Config.Bind("Aggro", "AggroKey", KeyCode.G, "Key for the aggro ping.");
        AggroRadius = Config.Bind("Aggro", "AggroRadius", 30f, "How far the aggro ping reaches, in metres.");
        AggroBosses = Config.Bind("Aggro", "AggroBosses", false, "Let the aggro ping alert bosses too.");

        LogBigObjects = Config.Bind("Debug", "LogBigObjects", false, "On the host, log the objects holding the most stored data.");

        // Registration is subscribed, not called, so PingItem.Register runs only once Jotunn
        // reports the vanilla prefabs available.
        PrefabManager.OnVanillaPrefabsAvailable += PingItem.Register;
        new Harmony(Guid).PatchAll(typeof(PingHeimPlugin).Assembly);
        // The sound file is looked for beside the plug-in's DLL, whatever folder that is.
        StartCoroutine(PingSound.Load(Path.Combine(Path.GetDirectoryName(typeof(PingHeimPlugin).Assembly.Location), "ping.wav")));
    }

    void Update()
    {
        // These run every frame from the start, in the main menu as well as in a world, so each
        // must cope with no player or network yet.
        PingNet.Hookup();
        Marks.Tick();
        BigObjectReport.Tick();
        // GetKeyDown is true only in the frame the key goes down, so holding the key fires one
        // aggro ping. The local player passed in may be null.
        if (Input.GetKeyDown(AggroKey.Value)) AggroPing.Use(Player.m_localPlayer);
    }

    void OnGUI() => PingOptions.Draw();
}
