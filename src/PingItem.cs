using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace PingHeim;

/// <summary>
/// The Ping Stone: the item, and the checks and cooldown that every use goes through.
/// </summary>
internal static class PingItem
{
    const string PrefabName = "PingStone";
    const string ItemName = "Ping Stone";

    // The ping and the aggro ping each keep their own timer.
    static float _readyAt, _aggroReadyAt;

    /// <summary>Made by hand from a few plain materials.</summary>
    public static void Register()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= Register;
        var config = new ItemConfig
        {
            Name = ItemName,
            Description = "Ping it to mark what is near on your map.",
            Requirements = new[] { new RequirementConfig("Stone", 10), new RequirementConfig("Flint", 5), new RequirementConfig("Resin", 2) },
        };
        ItemManager.Instance.AddItem(new CustomItem(PrefabName, true, config));
    }

    public static bool IsPingStone(ItemDrop.ItemData item) => item != null && item.m_shared.m_name == ItemName;

    /// <summary>False, with a message, unless a living player carries a stone that is ready; then the cooldown starts.</summary>
    public static bool TryUse(Player player, bool aggro)
    {
        if (player == null) return false;
        float wait = (aggro ? _aggroReadyAt : _readyAt) - UnityEngine.Time.time;
        string refused = player.IsDead() ? "The dead can't ping."
            : !player.GetInventory().GetAllItems().Exists(IsPingStone) ? "You need a Ping Stone."
            : wait > 0f ? $"The stone is still humming ({wait:0}s)."
            : null;
        if (refused != null) { player.Message(MessageHud.MessageType.Center, refused); return false; }

        if (aggro) _aggroReadyAt = UnityEngine.Time.time + PingHeimPlugin.Cooldown.Value;
        else _readyAt = UnityEngine.Time.time + PingHeimPlugin.Cooldown.Value;
        return true;
    }

    public static void Use(Player player)
    {
        if (!TryUse(player, false)) return;
        ScanResult r = Scanner.Run(player);
        PingSound.Play();
        player.Message(MessageHud.MessageType.Center,
            $"Ping: {r.Monsters} creatures, {r.Traders} traders, {r.Players} players, {r.Structures} buildings, {r.Portals} portals");
    }
}
