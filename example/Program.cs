// The example host: does the game's part of loading the plug-in on the stand-ins, then plays it from
// commands on standard input, one frame a command. See the README for the commands.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

World.Start(typeof(PingHeim.PingHeimPlugin).Assembly);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Everything after # is dropped and runs of spaces collapse. So "spawn  Boar 3 4 # near" gives
    // the words spawn, Boar, 3 and 4, and a blank or comment-only line is skipped.
    string[] w = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    // Parses with the invariant culture, so 2.5 always reads as two and a half. "2,5" or a missing
    // word throws an exception that the catch below reports.
    float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
    Console.WriteLine("> " + string.Join(' ', w));
    try
    {
        switch (w[0])
        {
            case "spawn":
                // The first word after the name and two numbers that is not a flag becomes the
                // label, or empty if there is none. The flags may stand anywhere, so "spawn
                // portal_wood 20 20 wild Home" gives the label Home and sets wild.
                World.Spawn(w[1], F(2), F(3), w.Skip(4).FirstOrDefault(a => a is not ("tamed" or "dead" or "wild")) ?? "",
                    w.Contains("tamed"), w.Contains("dead"), w.Contains("wild"));
                World.Frame();
                break;
            case "store": World.Store(int.Parse(w[1])); World.Frame(); break;
            case "give":
                if (!World.Give(w[1])) Console.WriteLine("No such item: " + w[1]);
                World.Frame();
                break;
            case "drop": World.Drop(); World.Frame(); break;
            case "attack": Player.m_localPlayer.StartAttack(null, false); World.Frame(); break;
            case "gui":
                // The words after gui are joined with single spaces into the label to click, as in
                // "gui Close (Esc)". The controls drawn in that frame are listed afterwards.
                World.Frame(click: w.Length > 1 ? string.Join(' ', w.Skip(1)) : null);
                GUI.drawn.ForEach(c => Console.WriteLine("  " + c));
                break;
            case "key":
                World.Frame(Enum.Parse<KeyCode>(w[1], true));
                // Both are asked after the key's frame, and a missing local player counts as not
                // taken.
                bool took = Player.m_localPlayer != null && Player.m_localPlayer.TakeInput();
                bool controller = Player.m_localPlayer?.GetComponent<PlayerController>().TakeInput() ?? false;
                Console.WriteLine($"The game took it: player {(took ? "yes" : "no")}, controller {(controller ? "yes" : "no")}");
                break;
            case "map": Minimap.instance.m_open = w[1] == "open"; World.Frame(); break;
            case "mouse": Input.mousePosition = new Vector3(F(1), F(2), 0f); World.Frame(); break;
            case "click": Minimap.instance.OnMapLeftClick(); World.Frame(); break;
            case "dblclick": Minimap.instance.OnMapDblClick(); World.Frame(); break;
            case "wait": World.Wait(F(1)); break;
            case "relog": World.Relog(); World.Frame(); break;
            case "pins":
                World.Frame();
                foreach (var pin in Minimap.instance.m_pins)
                {
                    // A drawn icon is told by the colour at its centre.
                    var t = pin.m_icon?.texture;
                    // Index of the centre pixel, row by row: for a 32 by 32 texture, 16 * 32 + 16
                    // = 528.
                    Color32 c = t != null ? t.pixels[t.height / 2 * t.width + t.width / 2] : default;
                    string colour = t != null ? $" #{c.r:X2}{c.g:X2}{c.b:X2}" : "";
                    Console.WriteLine($"  {pin.m_type} \"{pin.m_name}\" at {pin.m_pos}, icon {pin.m_icon?.name}{colour}{(pin.m_doubleSize ? ", big" : "")}");
                }
                break;
            default: Console.WriteLine("Unknown command: " + w[0]); break;
        }
    }
    catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException)
    {
        Console.WriteLine("Can't do that: " + e.Message);
    }
}
