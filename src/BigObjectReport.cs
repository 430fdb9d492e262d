/*
 * Logs the twelve largest byte arrays in the world's stored object data, at most once, when
 * LogBigObjects is on. Tick is meant to be called repeatedly. Once this machine is the server with
 * a local player, it waits 40 seconds and then runs Scan. Scan reads ZDOExtraData's private
 * byte-array table by reflection and totals every array's length. It then looks up the object
 * behind each of the largest arrays and logs its prefab name and position.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace PingHeim
{
    /// <summary>
    /// Finds the objects holding the most stored data, and says what they are. This is only run by whoever
    /// hosts the world, and only on request, because it walks every stored object on the server.
    /// </summary>
    internal static class BigObjectReport
    {
        private static bool _done;
        private static float _at;

        public static void Tick()
        {
            if (_done || !PingHeimPlugin.LogBigObjects.Value) return;
            // Whenever these conditions fail, the delay is reset, so it starts over from zero when
            // they hold again.
            if (ZNet.instance == null || !ZNet.instance.IsServer() || Player.m_localPlayer == null) { _at = 0f; return; }

            if (_at == 0f) _at = Time.time + 40f;     // the data needs the zones to be loaded first
            if (Time.time < _at) return;

            // Set before scanning, so a scan that throws is logged once and never retried.
            _done = true;
            try { Scan(); }
            catch (Exception ex) { PingHeimPlugin.Log.LogWarning("Big-object check failed: " + ex.Message); }
        }

        private static void Scan()
        {
            FieldInfo field = AccessTools.Field(typeof(ZDOExtraData), "s_byteArrays");
            var dict = field != null ? field.GetValue(null) as IDictionary : null;
            if (dict == null) { PingHeimPlugin.Log.LogWarning("Big-object check: couldn't find the world's stored data."); return; }

            var rows = new System.Collections.Generic.List<(long bytes, ZDOID id, int key)>();
            long total = 0;
            int count = 0;

            foreach (DictionaryEntry entry in dict)
            {
                count++;
                // count includes entries skipped here, while total counts only arrays actually
                // read.
                if (!(entry.Key is ZDOID id) || !(entry.Value is IEnumerable objectRows)) continue;
                foreach (object row in objectRows)
                {
                    Type t = row.GetType();
                    // Each row's Key and Value are read by reflection, so any pair type that has
                    // those two properties works.
                    PropertyInfo pKey = t.GetProperty("Key"), pVal = t.GetProperty("Value");
                    if (pKey == null || pVal == null) continue;

                    byte[] data = pVal.GetValue(row, null) as byte[];
                    if (data == null) continue;
                    total += data.Length;

                    object key = pKey.GetValue(row, null);
                    // A key that isn't an int is listed as 0. One object can appear several times,
                    // once per key.
                    rows.Add((data.Length, id, key is int i ? i : 0));
                }
            }

            // Integer division truncates, so a total of 1,500 bytes is reported as 1 KB.
            PingHeimPlugin.Log.LogInfo($"Big-object check: {count} objects hold stored data, {total / 1024} KB in all.");

            foreach (var (bytes, id, key) in rows.OrderByDescending(r => r.bytes).Take(12))
            {
                // If the object is no longer known, it is reported as unknown and no position is
                // given.
                ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(id) : null;
                string what = "unknown", where = "";
                if (zdo != null)
                {
                    GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(zdo.GetPrefab()) : null;
                    what = prefab != null ? prefab.name : $"prefab {zdo.GetPrefab()} (not loaded)";
                    Vector3 p = zdo.GetPosition();
                    where = $" at ({p.x:0}, {p.y:0}, {p.z:0})";
                }
                PingHeimPlugin.Log.LogInfo($"Big object: {what}{where}, {bytes / 1024.0:0.0} KB (data key {key}).");
            }
        }
    }
}
