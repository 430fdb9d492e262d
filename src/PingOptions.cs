using System;
using BepInEx.Configuration;
using UnityEngine;

namespace PingHeim;

/// <summary>
/// The box that opens when you use the stone with Shift held, and the toggles that
/// show up on the open map.
///
/// Both are drawn in OnGUI on top of the map. While the box is up,
/// Player.TakeInput() and PlayerController.TakeInput() are made to return false, so
/// the character doesn't carry on moving behind it.
///
/// Where the pointer is over the box on the map, the map would take the click
/// instead and drop a pin there. So Minimap.OnMapLeftClick and OnMapDblClick are
/// skipped outright while the pointer is over the box.
/// </summary>
internal static class PingOptions
{
    /// <summary>
    /// Any fixed id works here, so long as no other window drawn in the same OnGUI uses it.
    /// </summary>
    const int WindowId = 37286;
    static bool _popup;
    static CursorLockMode _lockBefore;
    static bool _visibleBefore;

    public static bool PopupOpen => _popup;

    public static void OpenPopup()
    {
        // DrawPopup frees the cursor every frame, so saving again while open would store that
        // freed state and ClosePopup would then restore it.
        if (_popup) return;
        _popup = true;
        // Kept so ClosePopup can hand back the cursor exactly as the game had it.
        _lockBefore = Cursor.lockState;
        _visibleBefore = Cursor.visible;
    }

    public static void ClosePopup()
    {
        // With the box already shut, restoring would bring back a stale cursor state.
        if (!_popup) return;
        _popup = false;
        Cursor.lockState = _lockBefore;
        Cursor.visible = _visibleBefore;
    }

    // The box has to read at 1280x720 and at 3840x2160 alike, so the size and the
    // text follow the height.
    static float Scale => Mathf.Clamp(Screen.height / 1080f, 0.8f, 2.5f);

    static GUIStyle _title, _toggle, _small;

    static Rect MapRect()
    {
        float s = Scale;
        // At 1080 lines this is 210 by 238; at 2160 it is 420 by 476 and sits 32 in from the left.
        // At 720, Scale clamps to 0.8, giving 168 by 190.
        float w = 210f * s, h = 238f * s;
        return new Rect(16f * s, Screen.height * 0.3f, w, h);
    }

    public static bool MouseOverMapBox()
    {
        // The box is only drawn with the map open, so no click is swallowed otherwise.
        if (!Minimap.IsOpen()) return false;
        var m = Input.mousePosition;
        var r = MapRect();
        // Input.mousePosition counts y up from the bottom, while GUI rects count down from the
        // top, so y is flipped.
        return r.Contains(new Vector2(m.x, Screen.height - m.y));
    }

    public static void Draw()
    {
        // The popup takes the place of the map box; the two are never drawn together.
        if (_popup)
        {
            DrawPopup();
            return;
        }
        if (!Minimap.IsOpen()) return;
        EnsureStyles();

        var box = MapRect();
        GUI.DrawTexture(box, Background());
        GUILayout.BeginArea(new Rect(box.x + 10f * Scale, box.y + 6f * Scale,
            box.width - 20f * Scale, box.height - 12f * Scale));
        GUILayout.Label("Ping Stone", _title);
        DrawToggles();
        GUILayout.EndArea();
    }

    static void DrawPopup()
    {
        var player = Player.m_localPlayer;
        // Without a living player the box is closed, which also gives the cursor and input back.
        if (player == null || player.IsDead()) { ClosePopup(); return; }

        // With the box up the cursor has to be free to use it.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        var ev = Event.current;
        if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape)
        {
            // Used so no other GUI code sees the same Escape press this frame.
            ev.Use();
            ClosePopup();
            return;
        }

        EnsureStyles();
        float s = Scale;
        float width = 360f * s, height = 330f * s;
        var box = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
        // The window is drawn over this texture so it has an opaque backing.
        GUI.DrawTexture(box, Background());
        GUI.Window(WindowId, box, DrawPopupWindow, "Ping Stone");
    }

    static void DrawPopupWindow(int id)
    {
        float s = Scale;
        GUILayout.Space(8f * s);
        GUILayout.Label("Choose what a ping shows on your map.", _small);
        GUILayout.Space(4f * s);
        DrawToggles();
        GUILayout.FlexibleSpace();
        GUILayout.Label("Hold Shift while using the stone to open this box. The same "
                        + "choices appear on the map.", _small);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Ping now", GUILayout.Height(32f * s)))
        {
            // Closed before pinging, so cursor and input are restored whatever the ping does.
            ClosePopup();
            PingItem.Use(Player.m_localPlayer);
        }
        if (GUILayout.Button("Close (Esc)", GUILayout.Height(32f * s))) ClosePopup();
        GUILayout.EndHorizontal();
    }

    static void DrawToggles()
    {
        Row(PingHeimPlugin.ShowMobs, "Creatures", PingKind.Monster);
        Row(PingHeimPlugin.ShowNpcs, "Traders", PingKind.Trader);
        Row(PingHeimPlugin.ShowPlayers, "Players", PingKind.Player);
        Row(PingHeimPlugin.ShowStructures, "Buildings", PingKind.Structure);
        Row(PingHeimPlugin.ShowPortals, "Portals", PingKind.Portal);
    }

    static void Row(ConfigEntry<bool> entry, string label, PingKind kind)
    {
        // Taking the colour from Marks keeps each swatch the same colour as that kind's marks. It
        // needs richText on _toggle.
        string color = ColorUtility.ToHtmlStringRGB(Marks.ColorOf(kind));
        bool value = GUILayout.Toggle(entry.Value, $" <color=#{color}>■</color> {label}", _toggle);
        // OnGUI runs several times a frame, so the entry is written only when a click changed it.
        if (value != entry.Value) entry.Value = value;
    }

    static Texture2D _background;

    static Texture2D Background()
    {
        if (_background != null) return _background;
        // A single pixel, stretched by DrawTexture, made once and reused.
        _background = new Texture2D(1, 1);
        _background.SetPixel(0, 0, new Color(0.1f, 0.08f, 0.06f, 0.94f));
        _background.Apply();
        return _background;
    }

    static void EnsureStyles()
    {
        float s = Scale;
        // GUI.skin can only be read inside OnGUI, so the styles are built here on first use.
        if (_title == null)
        {
            _title = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter
            };
            _toggle = new GUIStyle(GUI.skin.toggle) { richText = true };
            _toggle.normal.textColor = _toggle.hover.textColor =
                _toggle.onNormal.textColor = _toggle.onHover.textColor = Color.white;
            _small = new GUIStyle(GUI.skin.label) { wordWrap = true };
        }
        // Sizes are set on every call, so they follow a change of resolution.
        _title.fontSize = Mathf.RoundToInt(20f * s);
        _toggle.fontSize = Mathf.RoundToInt(18f * s);
        _toggle.padding.top = Mathf.RoundToInt(3f * s);
        _small.fontSize = Mathf.RoundToInt(14f * s);
        GUI.skin.button.fontSize = Mathf.RoundToInt(16f * s);
        GUI.skin.window.fontSize = Mathf.RoundToInt(20f * s);
    }
}

/// <summary>
/// Takes the game's input away for as long as the box is up.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Player), "TakeInput")]
internal static class TakeInputPatch
{
    static void Postfix(ref bool __result)
    {
        if (PingOptions.PopupOpen) __result = false;
    }
}

[HarmonyLib.HarmonyPatch(typeof(PlayerController), "TakeInput")]
internal static class ControllerTakeInputPatch
{
    static void Postfix(ref bool __result)
    {
        if (PingOptions.PopupOpen) __result = false;
    }
}

/// <summary>
/// A click on the box over the map is the box's, not the map's.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Minimap), "OnMapLeftClick")]
internal static class MapLeftClickPatch
{
    static bool Prefix()
    {
        // Returning false skips the map's own handler.
        return !PingOptions.MouseOverMapBox();
    }
}

[HarmonyLib.HarmonyPatch(typeof(Minimap), "OnMapDblClick")]
internal static class MapDoubleClickPatch
{
    static bool Prefix()
    {
        return !PingOptions.MouseOverMapBox();
    }
}

/// <summary>
/// A click on a mark on the open map keeps it, or lets a kept one fade. It runs after the
/// box's patch, so a click on the box stays the box's.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Minimap), "OnMapLeftClick")]
[HarmonyLib.HarmonyPriority(HarmonyLib.Priority.Low)]
internal static class MapKeepClickPatch
{
    static bool Prefix(Minimap __instance, bool __runOriginal)
    {
        // Returning false skips the map's own handler when a mark was kept or let go.
        return __runOriginal && !Marks.ToggleAtClick(__instance);
    }
}
