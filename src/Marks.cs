/*
 * Keeps the list of map marks, turns them into minimap pins, and saves the ones the player keeps.
 * Callers add marks through Add. Tick, called repeatedly, expires unkept marks after DotMinutes
 * and creates or removes pins as each kind's visibility setting changes. It also reloads the list
 * when the local player changes and writes kept marks into the player's custom data. Places
 * (structures, portals, spawners) are merged by distance and capped, while other kinds are brief
 * blips. Icons for the non-standard pins are drawn from signed-distance shapes into cached
 * 64-pixel sprites.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace PingHeim
{
    /// <summary>
    /// The marks on your map. Each one has an icon shaped for what it is and a size / colour for how many
    /// are standing there, and each kind of mark can be switched on or off separately.
    /// </summary>
    internal static class Marks
    {
        /// <summary>
        /// One mark. Expires is a Time.time deadline, and 0 when the mark is kept. Pin is the live
        /// map pin, or null while none is shown. Tier picks colour and size and is clamped to 0 to
        /// 4 when used.
        /// </summary>
        private class Record
        {
            public PingKind Kind;
            public Vector3 Position;
            public float Expires;
            public bool Pinned;
            public int Tier;
            public string Label = "";
            public Minimap.PinData Pin;
        }

        /// <summary>
        /// Every mark of every kind; loops that remove from it walk backwards so RemoveAt doesn't
        /// skip entries.
        /// </summary>
        private static readonly List<Record> Records = new List<Record>();
        /// <summary>
        /// Generated sprites keyed as described in SpriteFor, so each colour and size is drawn only
        /// once.
        /// </summary>
        private static readonly Dictionary<int, Sprite> Sprites = new Dictionary<int, Sprite>();

        /// <summary>
        /// Indexed by tier: yellow at 0, through orange and two reds, to purple at 4.
        /// </summary>
        private static readonly Color[] TierColors =
        {
            new Color(1.00f, 0.86f, 0.30f),
            new Color(1.00f, 0.60f, 0.20f),
            new Color(0.93f, 0.22f, 0.18f),
            new Color(0.72f, 0.04f, 0.22f),
            new Color(0.72f, 0.32f, 1.00f),
        };

        // How big each one is drawn: a dot or two is small, a crowd is bigger.
        private static readonly float[] TierScale = { 0.55f, 0.75f, 1.00f, 1.00f, 1.00f };

        /// <summary>
        /// The map and the player that the current pins and records belong to; Tick compares
        /// against these to notice a new map or a new player.
        /// </summary>
        private static Minimap _forMap;
        private static Player _forPlayer;

        /// <summary>
        /// Reads the setting on every call, so flipping it takes effect on the next Tick. Portal,
        /// and any kind not listed, uses ShowPortals.
        /// </summary>
        public static bool IsShown(PingKind kind)
        {
            switch (kind)
            {
                case PingKind.Monster:   return PingHeimPlugin.ShowMobs.Value;
                case PingKind.Trader:    return PingHeimPlugin.ShowNpcs.Value;
                case PingKind.Player:    return PingHeimPlugin.ShowPlayers.Value;
                case PingKind.Structure: return PingHeimPlugin.ShowStructures.Value;
                case PingKind.Spawner:   return PingHeimPlugin.ShowSpawners.Value;
                default:                 return PingHeimPlugin.ShowPortals.Value;
            }
        }

        // Structures, portals and spawners are places; everything else is a momentary blip.
        private static bool IsPlace(PingKind kind) => kind == PingKind.Structure || kind == PingKind.Portal || kind == PingKind.Spawner;

        /// <summary>
        /// With DotMinutes at 2.5, a mark made at Time.time 100 expires at 250.
        /// </summary>
        private static float NewExpiry() => Time.time + PingHeimPlugin.DotMinutes.Value * 60f;

        /// <summary>Clears out everything that would be replaced anyway, so there's nothing to accumulate.</summary>
        public static void ClearTemporary()
        {
            // Removes unkept blips; kept blips and all places survive.
            for (int i = Records.Count - 1; i >= 0; i--)
                if (!IsPlace(Records[i].Kind) && !Records[i].Pinned) { RemovePin(Records[i]); Records.RemoveAt(i); }
        }

        /// <returns>false if the place is already marked nearby or the stone is full.</returns>
        public static bool Add(PingKind kind, Vector3 position, string label, float spacing = 0f, int tier = 0)
        {
            // A place already marked close by is refreshed rather than marked twice.
            if (IsPlace(kind))
            {
                // Only marks of the same kind are compared, on horizontal distance alone. With the
                // default spacing of 0 nothing is ever close enough, so every place is added.
                foreach (Record r in Records)
                    if (r.Kind == kind)
                    {
                        Vector3 d = r.Position - position; d.y = 0;
                        // A kept mark's expiry stays 0; either way the caller is told nothing new
                        // was added.
                        if (d.magnitude < spacing) { if (!r.Pinned) r.Expires = NewExpiry(); return false; }
                    }

                // The cap is compared with the count of every record, blips included, but it is
                // checked only when adding a place.
                if (Records.Count >= MaxPlaces) return false;
            }

            Records.Add(new Record { Kind = kind, Position = position, Label = label ?? "", Tier = tier, Expires = NewExpiry() });
            return true;
        }

        /// <summary>
        /// Click a mark on the map (with the map open) to keep it, or let go of one you've kept.
        /// </summary>
        public static bool ToggleAtClick(Minimap map)
        {
            if (map == null || !Minimap.IsOpen()) return false;

            // Only a pin within the map's interact radius of the pointer counts. A pin with no
            // matching record returns false.
            Minimap.PinData pin = map.GetClosestPin(map.ScreenToWorldPoint(ZInput.pointerPosition), map.PinInteractRadius, true);
            if (pin == null) return false;

            Record rec = null;
            foreach (Record r in Records) if (r.Pin == pin) rec = r;
            if (rec == null) return false;

            // A kept mark has Expires 0, which Tick never expires. Letting go starts the full
            // fading time again rather than resuming the old one.
            rec.Pinned = !rec.Pinned;
            rec.Expires = rec.Pinned ? 0f : NewExpiry();
            RemovePin(rec);                       // the map rebuilds it, with or without the "(kept)" label

            _placesDirty = true;                  // kept marks stay across logging out
            _nextSave = 0f;                       // saved on the next Tick, before you can log out
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft,
                rec.Pinned ? "Kept on your map. Click it again to let it fade." : $"It will fade in {PingHeimPlugin.DotMinutes.Value:0.#} minutes.");
            return true;
        }

        private static void RemovePin(Record record)
        {
            // Nulling Pin is what tells Tick to build a new pin while the kind is shown.
            if (record.Pin == null) return;
            if (Minimap.instance != null) Minimap.instance.RemovePin(record.Pin);
            record.Pin = null;
        }

        private static Minimap.PinData CreatePin(Minimap map, Record record)
        {
            // Structures and portals keep the standard icons; players and monsters use ours.
            string suffix = record.Pinned ? " (kept)" : "";
            // A structure pin shows no label, only "(kept)" once it is kept.
            switch (record.Kind)
            {
                case PingKind.Structure:
                    return map.AddPin(record.Position, PingHeimPlugin.StructureIcon.Value, suffix.Trim(), false, false);
                case PingKind.Portal:
                    return map.AddPin(record.Position, PingHeimPlugin.PortalIcon.Value, record.Label + suffix, false, false);
                default:
                {
                    // Every other kind uses Icon3 with its icon swapped for a generated sprite.
                    Minimap.PinData pin = map.AddPin(record.Position, Minimap.PinType.Icon3, record.Label + suffix, false, false);
                    pin.m_icon = SpriteFor(record.Kind, record.Tier);
                    // Only a real crowd is bigger - a handful is the same size as anything else.
                    pin.m_doubleSize = record.Kind == PingKind.Monster && record.Tier >= 3 && PingHeimPlugin.SizeByStrength.Value;
                    return pin;
                }
            }
        }

        public static void Tick()
        {
            Minimap map = Minimap.instance;

            // A new map instance has none of the old pins, so references are dropped without
            // removing them. This runs before the player check, so RemovePin there never hands
            // stale pins to the new map.
            if (map != _forMap)
            {
                foreach (Record r in Records) r.Pin = null;
                _forMap = map;
            }

            Player p = Player.m_localPlayer;
            // A different character, or none, discards every mark, and the new player's kept marks
            // are loaded.
            if (p != _forPlayer)
            {
                _forPlayer = p;
                foreach (Record r in Records) RemovePin(r);
                Records.Clear();
                if (p != null) LoadPlaces(p);
            }

            if (map == null) return;

            // Logged only once per game run, since _loggedIcons is never cleared.
            if (!_loggedIcons) { _loggedIcons = true; LogIcons(map); }

            bool changed = false;
            for (int i = Records.Count - 1; i >= 0; i--)
            {
                Record r = Records[i];

                // Expires 0 also means no expiry, even on a record that isn't kept.
                if (!r.Pinned && r.Expires > 0f && Time.time >= r.Expires)
                {
                    RemovePin(r);
                    Records.RemoveAt(i);
                    changed = true;
                    continue;
                }

                // Hiding a kind removes its pins but keeps the records, so they come back with the
                // same expiry when shown again.
                bool shown = IsShown(r.Kind);
                if (shown && r.Pin == null) { r.Pin = CreatePin(map, r); changed = true; }
                else if (!shown && r.Pin != null) { RemovePin(r); changed = true; }
            }

            // Asks the minimap to refresh pins only when something was added or removed this tick.
            if (changed) map.m_pinUpdateRequired = true;

            // Saves at most every 2 seconds, but at once after a click keeps a mark or lets one go.
            // The dirty flag stays set while there is no player, so the save is not lost.
            if (_placesDirty && Time.time >= _nextSave && p != null)
            {
                _nextSave = Time.time + 2f;
                _placesDirty = false;
                SavePlaces(p);
            }
        }

        private const string PlacesKey = "PingHeim.Places";
        private const string PlacesVersionKey = "PingHeim.PlacesVersion";
        /// <summary>
        /// Limit on the total record count, checked when adding a place.
        /// </summary>
        private const int MaxPlaces = 1500;

        private static bool _placesDirty;
        private static float _nextSave;

        /// <summary>
        /// One-letter codes for the save string, reversed by KindOf. Structure and any unlisted
        /// kind save as 'S', and any unknown code loads as Structure.
        /// </summary>
        private static char Code(PingKind kind)
        {
            switch (kind)
            {
                case PingKind.Portal:  return 'P';
                case PingKind.Spawner: return 'N';
                case PingKind.Monster: return 'M';
                case PingKind.Trader:  return 'T';
                case PingKind.Player:  return 'L';
                default:               return 'S';
            }
        }

        private static PingKind KindOf(string code)
        {
            switch (code)
            {
                case "P": return PingKind.Portal;
                case "N": return PingKind.Spawner;
                case "M": return PingKind.Monster;
                case "T": return PingKind.Trader;
                case "L": return PingKind.Player;
                default:  return PingKind.Structure;
            }
        }

        /// <summary>
        /// Builds entries like "P|12.5|30|-4.2|Home|0" joined by ';'. Coordinates keep one decimal
        /// in the invariant culture, so 123.46 saves as "123.5" and a comma-decimal locale can't
        /// break the split. Separators inside labels become spaces for the same reason.
        /// </summary>
        private static void SavePlaces(Player player)
        {
            var sb = new StringBuilder();
            foreach (Record r in Records)
            {
                if (!r.Pinned) continue;                 // only what you kept is worth keeping
                if (sb.Length > 0) sb.Append(';');
                sb.Append(Code(r.Kind)).Append('|')
                  .Append(r.Position.x.ToString("0.#", CultureInfo.InvariantCulture)).Append('|')
                  .Append(r.Position.y.ToString("0.#", CultureInfo.InvariantCulture)).Append('|')
                  .Append(r.Position.z.ToString("0.#", CultureInfo.InvariantCulture)).Append('|')
                  .Append(r.Label.Replace(';', ' ').Replace('|', ' ')).Append('|')
                  .Append(r.Tier);
            }
            // With nothing kept, an empty string is stored.
            player.m_customData[PlacesKey] = sb.ToString();
            // Version "2" tells LoadPlaces that these entries are kept marks.
            player.m_customData[PlacesVersionKey] = "2";
        }

        private static void LoadPlaces(Player player)
        {
            // No saved entry, or an empty one, leaves the freshly cleared list empty.
            if (!player.m_customData.TryGetValue(PlacesKey, out string saved) || string.IsNullOrEmpty(saved)) return;

            // Data with no version, or another version, is treated as from before keeps existed.
            // Marking it dirty makes Tick save again under version "2".
            bool migrating = !player.m_customData.TryGetValue(PlacesVersionKey, out string v) || v != "2";
            if (migrating) { player.m_customData[PlacesVersionKey] = "2"; _placesDirty = true; }

            foreach (string part in saved.Split(';'))
            {
                string[] bits = part.Split('|');
                // An entry needs a kind and three coordinates; shorter or unparsable entries are
                // skipped. A missing label becomes "" and a missing tier becomes 0.
                if (bits.Length < 4) continue;
                if (!float.TryParse(bits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) continue;
                if (!float.TryParse(bits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) continue;
                if (!float.TryParse(bits[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)) continue;

                int tier = bits.Length > 5 && int.TryParse(bits[5], out int t) ? t : 0;
                Records.Add(new Record
                {
                    Kind = KindOf(bits[0]),
                    Position = new Vector3(x, y, z),
                    Label = bits.Length > 4 ? bits[4] : "",
                    Tier = tier,
                    // Keeps stay across logging out - unless they were saved before keeps existed,
                    // in which case they get the usual time before they fade.
                    Pinned = !migrating,
                    Expires = migrating ? NewExpiry() : 0f,
                });
            }
        }

        private static bool _loggedIcons;

        /// <summary>
        /// Lists each icon the map knows as name=sprite name, or none when it has no sprite. A
        /// failure only logs a warning.
        /// </summary>
        private static void LogIcons(Minimap map)
        {
            try
            {
                var names = new List<string>();
                foreach (Minimap.SpriteData d in map.m_icons)
                    names.Add($"{d.m_name}={(d.m_icon != null ? d.m_icon.name : "none")}");
                PingHeimPlugin.Log.LogInfo("Map icons: " + string.Join(", ", names));
            }
            catch (Exception e)
            {
                PingHeimPlugin.Log.LogWarning("Couldn't list the map icons: " + e.Message);
            }
        }

        /// <summary>
        /// Out-of-range tiers are clamped: 7 gives the last colour, -1 the first.
        /// </summary>
        public static Color TierColor(int tier) => TierColors[Mathf.Clamp(tier, 0, TierColors.Length - 1)];

        private static Sprite SpriteFor(PingKind kind, int tier)
        {
            // With size-by-strength off, every monster uses the tier-2 sprite, red and full size.
            if (kind == PingKind.Monster && !PingHeimPlugin.SizeByStrength.Value) tier = 2;

            // Monsters get one cache slot per clamped tier, keys 100 to 104; every other kind gets
            // one slot keyed by its enum value.
            int key = kind == PingKind.Monster ? 100 + Mathf.Clamp(tier, 0, 4) : (int)kind;
            // The null check also catches a sprite Unity has destroyed, which is then rebuilt.
            if (Sprites.TryGetValue(key, out Sprite cached) && cached != null) return cached;

            Sprite s;
            switch (kind)
            {
                // TierScale draws tiers 0 and 1 at 55% and 75% size.
                case PingKind.Monster:   s = MakeSprite(TierColor(tier), paw: true, scale: TierScale[Mathf.Clamp(tier, 0, 4)]); break;
                case PingKind.Trader:    s = MakeSprite(new Color(1f, 1f, 1f), paw: false, scale: 1f); break;
                case PingKind.Spawner:   s = MakeSprite(new Color(0.45f, 0.85f, 0.30f), paw: false, scale: 1f, skull: true); break;
                // Players, and any kind without its own case, get a blue head and shoulders.
                default:                 s = MakeSprite(new Color(0.30f, 0.55f, 1.00f), paw: false, scale: 1f); break;
            }

            Sprites[key] = s;
            return s;
        }

        /// <summary>A colour that stands for each kind of mark.</summary>
        public static Color ColorOf(PingKind kind)
        {
            switch (kind)
            {
                case PingKind.Monster: return new Color(0.95f, 0.35f, 0.32f);
                case PingKind.Trader:  return Color.white;
                case PingKind.Player:  return new Color(0.45f, 0.68f, 1f);
                case PingKind.Spawner: return new Color(0.55f, 0.88f, 0.40f);
                default:               return new Color(0.85f, 0.85f, 0.85f);
            }
        }

        // ---------- drawing ----------

        // A pad plus four toes for a paw, a skull for a spawner, otherwise a head over shoulders.
        private static float Ellipse(float u, float v, float cx, float cy, float rx, float ry)
            => (Mathf.Sqrt(((u - cx) / rx) * ((u - cx) / rx) + ((v - cy) / ry) * ((v - cy) / ry)) - 1f) * Mathf.Min(rx, ry);

        /// <summary>
        /// Returns a signed distance that is negative inside the shape; min joins shapes, max
        /// intersects them, and max(a, -b) cuts b out of a. Ellipse is approximate: for a circle of
        /// radius 0.2 it gives -0.2 at the centre and 0.1 at distance 0.3.
        /// </summary>
        private static float Shape(float u, float v, bool paw, bool skull = false)
        {
            if (skull)
            {
                // A skull with two dark sockets.
                float head = Ellipse(u, v, 0.50f, 0.58f, 0.30f, 0.28f);
                // A box with half-width 0.15 and half-height 0.13, centred at (0.5, 0.27), forms
                // the jaw under the head ellipse.
                float box = Mathf.Max(Mathf.Abs(u - 0.5f) - 0.15f, Mathf.Abs(v - 0.27f) - 0.13f);
                float outer = Mathf.Min(head, box);
                float sockets = Mathf.Min(Ellipse(u, v, 0.38f, 0.58f, 0.075f, 0.085f), Ellipse(u, v, 0.62f, 0.58f, 0.075f, 0.085f));
                // Negating the sockets subtracts them from the skull, cutting two holes.
                return Mathf.Max(outer, -sockets);
            }

            // A wide pad low in the square with four toes fanned above it, since v grows upward.
            if (paw) return Mathf.Min(Mathf.Min(Mathf.Min(Mathf.Min(
                Ellipse(u, v, 0.50f, 0.34f, 0.26f, 0.20f),
                Ellipse(u, v, 0.18f, 0.60f, 0.09f, 0.12f)),
                Ellipse(u, v, 0.38f, 0.76f, 0.09f, 0.125f)),
                Ellipse(u, v, 0.62f, 0.76f, 0.09f, 0.125f)),
                Ellipse(u, v, 0.82f, 0.60f, 0.09f, 0.12f));

            // A round head above a disc cut off flat at the top for the shoulders.
            float headDisc = Ellipse(u, v, 0.50f, 0.68f, 0.19f, 0.19f);
            // Taking the max with v - 0.43 keeps only the part of this disc below v = 0.43.
            float shoulders = Mathf.Max(Ellipse(u, v, 0.5f, 0.12f, 0.36f, 0.36f), (v - 0.43f));
            return Mathf.Min(headDisc, shoulders);
        }

        private static Sprite MakeSprite(Color fill, bool paw, float scale, bool skull = false)
        {
            // The 64 by 64 pixels are filled row by row from the bottom, which is Unity's texture
            // origin.
            const int n = 64;
            var pixels = new Color32[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Maps the pixel centre into shape space around the middle. Dividing by scale
                    // widens the range, so a scale of 0.55 draws the shape at 55% size.
                    float u = 0.5f + ((x + 0.5f) / n - 0.5f) / scale;
                    float v = 0.5f + ((y + 0.5f) / n - 0.5f) / scale;

                    // Multiplying back by scale puts the distance in fractions of the texture
                    // width, so d * n below is in pixels.
                    float d = Shape(u, v, paw, skull) * scale;
                    // A one-pixel soft edge: fully filled half a pixel inside, half filled on the
                    // boundary, empty half a pixel outside.
                    float fillAmt = Mathf.Clamp01(0.5f - d * n);
                    // The same ramp moved out by 0.045 of the width, about 2.9 pixels, forms the
                    // outline band.
                    float edgeAmt = Mathf.Clamp01(0.5f - (d - 0.045f) * n);

                    // Outline pixels are near-black, and alpha takes the larger of fill and 90% of
                    // outline coverage.
                    Color c = Color.Lerp(new Color(0f, 0f, 0f, 0.90f), fill, fillAmt);
                    c.a = Mathf.Max(fillAmt, edgeAmt * 0.9f);
                    pixels[y * n + x] = c;
                }

            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = "PingHeimIcon", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            // Color32 bytes match the RGBA32 layout, so the array is copied in as is.
            tex.SetPixelData(pixels, 0);
            // Uploads without mipmaps and keeps the texture readable.
            tex.Apply(false, false);
            // Keeps Unity's unused-asset cleanup from destroying textures and sprites the cache
            // still hands out.
            tex.hideFlags |= HideFlags.DontUnloadUnusedAsset;

            // The pivot is at the centre, with 100 pixels per unit.
            var sprite = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f);
            sprite.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            return sprite;
        }
    }
}
