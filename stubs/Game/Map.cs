// Stand-in for the game's map, HUD messages, pointer, localisation and audio manager. The map keeps its
// pins; ScreenToWorldPoint is the world point (x, 0, y) of the screen point (x, y); its own click
// handlers do their plain work (a left click is reported, a double click adds a pin).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Icon4 }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public Sprite m_icon;
        public bool m_doubleSize;
    }

    public class SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    public static Minimap instance;
    public bool m_open, m_pinUpdateRequired;
    public float PinInteractRadius = 5f;
    public List<SpriteData> m_icons = new();
    public readonly List<PinData> m_pins = new();

    public static bool IsOpen() => instance != null && instance.m_open;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_icon = m_icons.Find(s => s.m_name == type)?.m_icon };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);

    public PinData GetClosestPin(Vector3 pos, float radius, bool mustBeVisible = true)
    {
        PinData best = null;
        float bestDistance = radius;
        foreach (PinData pin in m_pins)
        {
            var d = pin.m_pos - pos;
            d.y = 0f;
            if (d.magnitude <= bestDistance) (best, bestDistance) = (pin, d.magnitude);
        }
        return best;
    }

    public Vector3 ScreenToWorldPoint(Vector3 screenPos) => new(screenPos.x, 0f, screenPos.y);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapLeftClick() => Console.WriteLine($"[Map] Left click at {ScreenToWorldPoint(ZInput.pointerPosition)}");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapDblClick() => AddPin(ScreenToWorldPoint(ZInput.pointerPosition), PinType.Icon0, "", true, false);
}

public static class ZInput
{
    public static Vector3 pointerPosition => Input.mousePosition;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Localization
{
    public static Localization instance = new();
    /// <summary>The stand-in world's names are plain text already.</summary>
    public string Localize(string text) => text;
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;
    public AudioMixerGroup m_guiMixer = new();
}
