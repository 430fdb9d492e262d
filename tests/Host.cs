using System.IO;
using PingHeim;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PingHeim.Tests;

/// <summary>
/// The plug-in loaded once, as the example host loads it, with a .cfg file that sets Radius to 60;
/// each test gets a new world and reads what the game printed.
/// </summary>
internal static class Host
{
    static readonly StringWriter Out = new();

    static Host()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText($"BepInEx/config/{PingHeimPlugin.Guid}.cfg", "[Ping]\nRadius = 60\n");
        System.Console.SetOut(Out);
        World.Start(typeof(PingHeimPlugin).Assembly);
    }

    public static string Printed => Out.ToString();

    /// <summary>A new world past every cooldown, "You" holding the stone unless told otherwise.</summary>
    public static Player Fresh(bool stone = true)
    {
        World.Clear();
        Time.time += 1000f;
        World.Frame();
        if (stone) World.Give("PingStone");
        Out.GetStringBuilder().Clear();
        return Player.m_localPlayer;
    }

    /// <summary>The stone's attack opens the box; "Ping now" pings.</summary>
    public static void Ping()
    {
        Player.m_localPlayer.StartAttack(null, false);
        World.Frame(click: "Ping now");
        World.Frame();
    }

    public static Minimap.PinData Pin(string label) => Minimap.instance.m_pins.Find(p => p.m_name == label);
}
