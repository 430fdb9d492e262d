/*
 * Runs the plug-in end to end through the test host. Each test begins with Host.Fresh, which
 * returns the local player, then builds a scene with World.Spawn and moves time with World.Frame
 * and World.Wait. It then checks the text gathered in Host.Printed and the pins on the minimap.
 * Settings are static and shared by all tests, so a test that changes one puts it back before it
 * ends.
 */
using UnityEngine;
using Xunit;

namespace PingHeim.Tests;

/// <summary>One test a job of the plug-in, through the plug-in as the host starts it.</summary>
public class JobTests
{
    [Fact]
    public void Start_uses_the_cfg_file_registers_the_stone_and_loads_the_sound()
    {
        Host.Fresh();
        World.Spawn("Greydwarf", 55, 0);
        World.Spawn("Greydwarf", 65, 0);
        // Both creatures lie within the default 100 m of a player at the origin. A count of 1
        // therefore holds only if the cfg file sets a radius between 55 and 65 m; the volume is
        // the default 0.8.
        Host.Ping();
        Assert.Contains("Ping: 1 creatures", Host.Printed);
        Assert.Contains("[Sound] PingHeimPing at volume 0.8", Host.Printed);
    }

    [Fact]
    public void The_stone_s_attack_opens_the_box_which_holds_input_and_cursor_until_it_shuts()
    {
        var you = Host.Fresh();
        (Cursor.lockState, Cursor.visible) = (CursorLockMode.Locked, false);
        // With the stone in hand, the attack is taken over: it returns false and opens the box
        // instead.
        Assert.False(you.StartAttack(null, false));
        World.Frame();
        Assert.Contains("button: Ping now", GUI.drawn);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        Assert.False(you.StartAttack(null, false));
        Assert.False(you.TakeInput());
        Assert.False(you.GetComponent<PlayerController>().TakeInput());

        World.Frame(KeyCode.Escape);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Assert.True(you.TakeInput());
        Assert.DoesNotContain("an attack with", Host.Printed);

        you.StartAttack(null, false);
        World.Frame(click: "Close (Esc)");
        Assert.True(you.TakeInput());
        you.StartAttack(null, false);
        // Clearing the local player while the box is open must also release input on the next
        // frame.
        Player.m_localPlayer = null;
        World.Frame();
        Assert.True(you.TakeInput());

        Player.m_localPlayer = you;
        World.Drop();
        World.Give("Club");
        Assert.True(you.StartAttack(null, false));
        Assert.Contains("an attack with Club", Host.Printed);
    }

    [Fact]
    public void A_ping_marks_what_it_should_skips_the_rest_and_a_second_is_refused_while_cooling_down()
    {
        Host.Fresh();
        World.Spawn("Greydwarf", 10, 0);
        World.Spawn("Greydwarf", 12, 0, dead: true);
        World.Spawn("Greydwarf", 14, 0, tamed: true);
        World.Spawn("Boar", 16, 0);
        World.Spawn("Haldor", -10, 0);
        World.Spawn("Player", 0, 20, "Bob");
        World.Spawn("portal_wood", 20, 20, "Home");
        World.Spawn("portal_wood", 22, 20, "Twin");
        World.Spawn("portal_wood", -20, 20, "Wild", wild: true);
        World.Spawn("wood_wall", 21, 25);
        World.Spawn("wood_wall", 25, 35);
        World.Spawn("wood_wall", 45, -15);
        World.Spawn("wood_wall", -30, -30, wild: true);
        World.Spawn("sapling_carrot", 5, 30);
        Host.Ping();
        // Under the defaults the dead and the tamed Greydwarf drop out, leaving one Greydwarf and
        // the Boar. The sapling counts as no building, and the wild wall gets no mark.
        Assert.Contains("Ping: 2 creatures, 1 traders, 1 players, 2 buildings, 1 portals", Host.Printed);
        var buildings = Minimap.instance.m_pins.FindAll(p => p.m_type == PingHeimPlugin.StructureIcon.Value);
        Assert.Equal(2, buildings.Count);
        // The walls at (21, 25) and (25, 35) share one 20 m cluster and one mark midway, at ((21 +
        // 25) / 2, (25 + 35) / 2) = (23, 30). The wall at (45, -15) keeps its own mark.
        Assert.Contains(buildings, p => p.m_pos.Equals(new Vector3(23, 0, 30)));
        Assert.Contains(buildings, p => p.m_pos.Equals(new Vector3(45, 0, -15)));

        Host.Ping();
        // No time has passed, so the whole default cooldown of 10 s remains.
        Assert.Contains("The stone is still humming (10s).", Host.Printed);
    }

    [Fact]
    public void Marks_show_their_kind_fade_give_way_to_the_next_ping_and_follow_the_toggles()
    {
        Host.Fresh();
        var greydwarf = World.Spawn("Greydwarf", 10, 0);
        World.Spawn("portal_wood", 20, 20, "Home");
        Host.Ping();
        Assert.Equal("PingHeimIcon", Host.Pin("Greydwarf").m_icon.name);
        Assert.Equal(PingHeimPlugin.PortalIcon.Value, Host.Pin("Home").m_type);

        Minimap.instance.m_open = true;
        World.Frame(click: "Creatures");
        World.Frame();
        Assert.Null(Host.Pin("Greydwarf"));
        World.Frame(click: "Creatures");
        World.Frame();
        Assert.NotNull(Host.Pin("Greydwarf"));

        // The portal is refreshed by the second ping; the creature, dead by then, is not marked again.
        World.Wait(240);
        greydwarf.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_dead, true);
        Host.Ping();
        Assert.Null(Host.Pin("Greydwarf"));
        // With DotMinutes at 5, a mark fades 300 s after its ping. The portal, refreshed by the
        // ping at 240 s, is still there at 360 s and gone at 540 s.
        World.Wait(120);
        Assert.NotNull(Host.Pin("Home"));
        World.Wait(180);
        Assert.Empty(Minimap.instance.m_pins);
    }

    [Fact]
    public void A_click_on_the_map_box_is_the_box_s_and_elsewhere_the_map_s()
    {
        Host.Fresh();
        Minimap.instance.m_open = true;
        Input.mousePosition = new Vector3(100, 600, 0);
        Minimap.instance.OnMapLeftClick();
        // At (100, 600) the mouse is over the plug-in's box on the map, so neither click reaches
        // the map.
        Minimap.instance.OnMapDblClick();
        Assert.DoesNotContain("[Map]", Host.Printed);
        Assert.Empty(Minimap.instance.m_pins);

        Input.mousePosition = new Vector3(600, 600, 0);
        Minimap.instance.OnMapLeftClick();
        Minimap.instance.OnMapDblClick();
        Assert.Contains("[Map] Left click at (600, 0, 600)", Host.Printed);
        Assert.Single(Minimap.instance.m_pins);
    }

    [Fact]
    public void A_kept_mark_is_saved_comes_back_after_logging_in_and_a_second_click_lets_it_fade()
    {
        Host.Fresh();
        World.Spawn("Greydwarf", 10.04f, 5);
        Host.Ping();
        Minimap.instance.m_open = true;
        Input.mousePosition = new Vector3(10, 5, 0);
        Minimap.instance.OnMapLeftClick();
        World.Frame();
        Assert.Contains("[TopLeft] Kept on your map.", Host.Printed);
        Assert.DoesNotContain("[Map]", Host.Printed);
        // The kept mark is saved in the player's custom data, with the x of 10.04 written as 10.
        Assert.Equal("M|10|0|5|Greydwarf|0", Player.m_localPlayer.m_customData["PingHeim.Places"]);

        World.Relog();
        World.Wait(600);
        // 600 s is twice the fade time, yet the kept mark, reloaded after the relog, is still
        // shown.
        Assert.NotNull(Host.Pin("Greydwarf (kept)"));
        Minimap.instance.OnMapLeftClick();
        Assert.Contains("It will fade in 5 minutes.", Host.Printed);
        World.Wait(299);
        Assert.NotNull(Host.Pin("Greydwarf"));
        // The second click starts the normal 300 s fade: the mark is there at 299 s and gone at
        // 300 s.
        World.Wait(1);
        Assert.Empty(Minimap.instance.m_pins);
    }

    [Fact]
    public void The_aggro_key_alerts_hostile_creatures_in_range_and_tells_everybody()
    {
        var you = Host.Fresh();
        MonsterAI Ai(string prefab, float x, bool tamed = false, bool dead = false) =>
            World.Spawn(prefab, x, 0, tamed: tamed, dead: dead).GetComponent<MonsterAI>();
        var near = Ai("Greydwarf", 10);
        var others = new[] { Ai("Greydwarf", 5, tamed: true), Ai("Greydwarf", 6, dead: true), Ai("Greydwarf", 31), Ai("Boar", 3) };
        var boss = Ai("Eikthyr", 8);
        World.Frame(PingHeimPlugin.AggroKey.Value);
        // Within the 30 m aggro radius only the live, untamed Greydwarf at 10 m is alerted. The
        // tamed one, the dead one, the one at 31 m, the Boar and, with AggroBosses off, the boss
        // are not.
        Assert.True(near.m_alerted && near.m_huntPlayer);
        Assert.Same(you, near.m_targetCreature);
        Assert.All(others, ai => Assert.False(ai.m_alerted));
        Assert.False(boss.m_alerted);
        Assert.Contains("[RPC] PingHeim_Aggro(You, 1) to everybody", Host.Printed);
        Assert.Contains("[Center] Aggro ping! 1 creature heard you", Host.Printed);
        Assert.Contains("[Sound] PingHeimPing", Host.Printed);
        // The call to everybody also runs on this peer, but the sender is not told of its own
        // aggro ping.
        Assert.DoesNotContain("fired an aggro ping", Host.Printed);

        PingHeimPlugin.AggroBosses.Value = true;
        World.Wait(10);
        World.Frame(PingHeimPlugin.AggroKey.Value);
        PingHeimPlugin.AggroBosses.Value = false;
        Assert.True(boss.m_alerted);
    }

    [Fact]
    public void A_pinged_player_is_told_and_others_hear_of_an_aggro_ping()
    {
        Host.Fresh();
        var bob = World.Spawn("Player", 0, 20, "Bob").GetComponent<ZNetView>().GetZDO();
        Host.Ping();
        // A pinged player is told by a call sent only to the peer that owns that player's object.
        Assert.Contains($"[RPC] PingHeim_Notify(You, (0, 0, 0)) to peer {bob.GetOwner()}", Host.Printed);

        // What reaches this peer from another's.
        ZRoutedRpc.instance.Receive(3, "PingHeim_Notify", "Cara", new Vector3(7, 0, 8));
        ZRoutedRpc.instance.Receive(3, "PingHeim_Aggro", "Cara", 3);
        World.Frame();
        Assert.Contains("[Center] Cara pinged you from (7, 0, 8)", Host.Printed);
        Assert.Equal(new Vector3(7, 0, 8), Host.Pin("Cara").m_pos);
        Assert.Contains("[TopLeft] Cara fired an aggro ping: 3 creatures came", Host.Printed);
    }

    [Fact]
    public void The_big_object_report_runs_once_on_the_host_40s_after_a_player_exists()
    {
        Host.Fresh();
        World.Spawn("portal_wood", 1, 2);
        World.Store(1);
        World.Spawn("wood_wall", 3, 4);
        World.Store(3);
        PingHeimPlugin.LogBigObjects.Value = true;
        ZNet.instance.m_isServer = false;
        World.Wait(60);
        ZNet.instance.m_isServer = true;
        World.Wait(40);
        // There is no report while this peer is not the host, nor in the first 40 s after it
        // becomes the host.
        Assert.DoesNotContain("Big-object", Host.Printed);
        World.Wait(100);
        PingHeimPlugin.LogBigObjects.Value = false;
        // Exactly one report comes in the next 100 s; splitting on the heading gives one more part
        // than the number of times it occurs.
        Assert.Equal(1, Host.Printed.Split("Big-object check:").Length - 1);
        Assert.Contains("Big-object check: 2 objects hold stored data, 4 KB in all.", Host.Printed);
        // Sizes stored with World.Store(1) and World.Store(3) show as 1.0 and 3.0 KB, 4 KB in all,
        // with the larger listed first. Carriage returns are removed so that the two-line match
        // also holds with Windows line ends.
        Assert.Contains($"Big object: wood_wall at (3, 0, 4), 3.0 KB (data key {ZDOVars.s_items}).\n"
            + $"[Info:PingHeim] Big object: portal_wood at (1, 0, 2), 1.0 KB", Host.Printed.Replace("\r", ""));
    }
}
