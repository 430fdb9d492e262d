/*
 * Checks the plugin's rules through a simulated host and world. Each test resets with Host.Fresh,
 * changes the world, the settings or saved data, then pings by a key frame or Host.Ping. It then
 * checks the printed text, the minimap pins or the player's custom data.
 */
using UnityEngine;
using Xunit;

namespace PingHeim.Tests;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void The_creature_settings_take_in_the_tamed_leave_out_the_peaceful_and_drop_the_names()
    {
        Host.Fresh();
        World.Spawn("Greydwarf", 10, 0, tamed: true);
        World.Spawn("Boar", 12, 0);
        (PingHeimPlugin.IncludeTamed.Value, PingHeimPlugin.OnlyHostile.Value, PingHeimPlugin.MobNames.Value) = (true, true, false);
        Host.Ping();
        (PingHeimPlugin.IncludeTamed.Value, PingHeimPlugin.OnlyHostile.Value, PingHeimPlugin.MobNames.Value) = (false, false, true);
        // One creature is counted: the tamed Greydwarf is taken in and the Boar is left out as
        // peaceful.
        Assert.Contains("Ping: 1 creatures", Host.Printed);
        var pin = Assert.Single(Minimap.instance.m_pins);
        Assert.Equal(("", new Vector3(10, 0, 0)), (pin.m_name, pin.m_pos));
    }

    [Fact]
    public void Each_use_needs_a_living_player_with_the_stone_and_the_ping_and_the_aggro_ping_cool_down_apart()
    {
        var you = Host.Fresh(stone: false);
        World.Frame(PingHeimPlugin.AggroKey.Value);
        Assert.Contains("[Center] You need a Ping Stone.", Host.Printed);

        World.Give("PingStone");
        Host.Ping();
        World.Frame(PingHeimPlugin.AggroKey.Value);
        Assert.Contains("[Center] Aggro ping: nothing came", Host.Printed);
        // The first ping was 9 seconds ago, so 1 second of cooldown remains; the aggro ping in
        // between did not reset it.
        World.Wait(9);
        Host.Ping();
        Assert.Contains("The stone is still humming (1s).", Host.Printed);
        World.Wait(1);
        Host.Ping();
        // Two pings got through: the first, and the one after the full wait.
        Assert.Equal(2, Host.Printed.Split("[Center] Ping:").Length - 1);

        you.m_nview.GetZDO().Set(ZDOVars.s_dead, true);
        World.Wait(10);
        World.Frame(PingHeimPlugin.AggroKey.Value);
        Assert.Contains("[Center] The dead can't ping.", Host.Printed);
    }

    [Fact]
    public void Marks_saved_without_the_version_come_back_fading_and_bad_entries_are_skipped()
    {
        var you = Host.Fresh();
        // Entries are split on ';' and fields on '|'; "bad" and the entry with "x" in a number
        // field are skipped.
        you.m_customData["PingHeim.Places"] = "P|1.5|0|2|Home;bad;S|x|0|0|Wall";
        World.Relog();
        World.Frame();
        var pin = Assert.Single(Minimap.instance.m_pins);
        Assert.Equal(("Home", new Vector3(1.5f, 0, 2)), (pin.m_name, pin.m_pos));
        Assert.Equal("2", Player.m_localPlayer.m_customData["PingHeim.PlacesVersion"]);
        // Marks loaded without a version fade; after 300 seconds the pins and the saved list are
        // empty.
        World.Wait(300);
        Assert.Empty(Minimap.instance.m_pins);
        Assert.Equal("", Player.m_localPlayer.m_customData["PingHeim.Places"]);
    }

    [Fact]
    public void Places_keep_their_spacing_and_the_cap_refuses_only_places()
    {
        Host.Fresh();
        Assert.True(Marks.Add(PingKind.Portal, new Vector3(0, 0, 100), "", 3f));
        // Refused: it is only about 2.8 apart across the ground, and its 5 units of height are not
        // counted.
        Assert.False(Marks.Add(PingKind.Portal, new Vector3(2, 5, 102), "", 3f));
        Assert.True(Marks.Add(PingKind.Structure, new Vector3(2, 0, 102), "", 3f));
        // Together with the two above, this stores 1499 places.
        for (int i = 1; i < 1498; i++) Marks.Add(PingKind.Portal, new Vector3(4 * i, 0, 100), "", 3f);
        Assert.True(Marks.Add(PingKind.Monster, new Vector3(0, 0, 0), ""));
        Assert.False(Marks.Add(PingKind.Portal, new Vector3(0, 0, -100), "", 3f));
        Assert.True(Marks.Add(PingKind.Monster, new Vector3(0, 0, 0), ""));
    }
}
