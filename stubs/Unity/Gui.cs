// Stand-in for the Unity engine's immediate-mode GUI. Each control drawn is recorded with its text so
// that the host can print the frame; a control whose text holds the host's pending click answers as
// clicked (a button true, a toggle flipped). GUI.Window calls its function. Event.current is set by the
// host for the frame.
using System.Collections.Generic;

namespace UnityEngine;

public enum EventType { Repaint, KeyDown, Used }

public class Event
{
    public static Event current = new();
    public EventType type;
    public KeyCode keyCode;
    public void Use() => type = EventType.Used;
}

public enum FontStyle { Normal, Bold }
public enum TextAnchor { UpperLeft, MiddleCenter }

public class GUIStyleState { public Color textColor; }
public class RectOffset { public int top; }

public class GUIStyle
{
    public FontStyle fontStyle;
    public TextAnchor alignment;
    public bool richText, wordWrap;
    public int fontSize;
    public GUIStyleState normal = new(), hover = new(), onNormal = new(), onHover = new();
    public RectOffset padding = new();

    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { }
}

public class GUISkin
{
    public GUIStyle label = new(), toggle = new(), button = new(), window = new();
}

public class GUILayoutOption { }

public static class GUI
{
    /// <summary>Each control drawn this frame, as "kind: text".</summary>
    public static readonly List<string> drawn = new();
    /// <summary>The host's pending click: the first control whose text holds it is clicked.</summary>
    public static string click;
    public static GUISkin skin = new();

    public delegate void WindowFunction(int id);

    internal static bool Control(string kind, string text)
    {
        drawn.Add(kind + ": " + text);
        if (string.IsNullOrEmpty(click) || !text.Contains(click)) return false;
        click = null;
        return true;
    }

    public static void DrawTexture(Rect position, Texture image) { }

    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
    {
        drawn.Add("window: " + text);
        func(id);
        return clientRect;
    }
}

public static class GUILayout
{
    public static void Label(string text, GUIStyle style) => GUI.drawn.Add("label: " + text);
    public static bool Button(string text, params GUILayoutOption[] options) => GUI.Control("button", text);
    public static bool Toggle(bool value, string text, GUIStyle style) =>
        GUI.Control(value ? "toggle [x]" : "toggle [ ]", text) ? !value : value;
    public static GUILayoutOption Height(float height) => new();
    public static void Space(float pixels) { }
    public static void FlexibleSpace() { }
    public static void BeginArea(Rect screenRect) { }
    public static void EndArea() { }
    public static void BeginHorizontal() { }
    public static void EndHorizontal() { }
}
