/*
 * Handles the stone's aggro ping, and turns the stone's primary attack into opening the ping
 * options popup. Use goes through every character and keeps living, untamed, hostile monsters
 * within the configured radius. Bosses are kept only when AggroBosses is on. It takes network
 * ownership of each kept creature where needed, then sets it alerted and hunting the player.
 * Afterwards it plays the sound, shares the count through PingNet and shows it on screen.
 */
using UnityEngine;

namespace PingHeim
{
    /// <summary>Aggro ping: alerts every hostile creature near the player.</summary>
    internal static class AggroPing
    {
        public static void Use(Player player)
        {
            // When PingItem.TryUse refuses, nothing else happens: no sound, no sharing, no
            // message.
            if (!PingItem.TryUse(player, true)) return;

            float radius = PingHeimPlugin.AggroRadius.Value;
            int hit = 0;
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c.IsPlayer() || c.IsDead() || c.IsTamed()) continue;
                if (c.IsBoss() && !PingHeimPlugin.AggroBosses.Value) continue;
                // Compares squared distances to avoid a square root; a radius of 30 gives a limit
                // of 900.
                if ((c.transform.position - player.transform.position).sqrMagnitude > radius * radius) continue;
                var ai = c.GetComponent<MonsterAI>();
                if (ai == null || !BaseAI.IsEnemy(c, player)) continue;

                // Only the machine that owns a creature may change its mind, or the change doesn't stick.
                if (c.m_nview != null && c.m_nview.IsValid() && !c.m_nview.IsOwner())
                    c.m_nview.ClaimOwnership();

                ai.SetAlerted(true);
                ai.m_targetCreature = player;
                ai.SetHuntPlayer(true);
                hit++;
            }

            PingSound.Play();
            PingNet.ShareAggro(player, hit);
            player.Message(MessageHud.MessageType.Center,
                hit == 0 ? "Aggro ping: nothing came" : $"Aggro ping! {hit} creature{(hit == 1 ? "" : "s")} heard you");
        }
    }

    /// <summary>The stone: primary attack opens it.</summary>
    [HarmonyLib.HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    internal static class StoneAttackPatch
    {
        private static bool Prefix(Humanoid __instance, ref bool __result)
        {
            // Returning true lets the normal attack run for other characters and for any other
            // item in hand.
            if (__instance != Player.m_localPlayer) return true;
            if (!PingItem.IsPingStone(__instance.GetRightItem())) return true;

            // Returning false skips the original StartAttack, and setting __result to false
            // reports that no attack began.
            __result = false;
            if (!PingOptions.PopupOpen) PingOptions.OpenPopup();
            return false;
        }
    }
}
