using UnityEngine;

namespace PingHeim;

/// <summary>
/// Ping news between players, over the game's routed RPC: a player found by a ping is
/// told who pinged and from where, and everybody hears of an aggro ping.
/// </summary>
internal static class PingNet
{
    const string NotifyRpc = "PingHeim_Notify";
    const string AggroRpc = "PingHeim_Aggro";

    // Handlers are registered once for each routed-RPC instance; a new world brings a new one.
    static ZRoutedRpc _registered;

    public static void Hookup()
    {
        var rpc = ZRoutedRpc.instance;
        if (rpc == null || rpc == _registered) return;
        _registered = rpc;
        rpc.Register<string, Vector3>(NotifyRpc, OnNotify);
        rpc.Register<string, int>(AggroRpc, OnAggro);
    }

    /// <summary>Tells the owner of a pinged player's object who pinged, from where.</summary>
    public static void Notify(ZDO zdo, Vector3 at)
    {
        var me = Player.m_localPlayer;
        if (ZRoutedRpc.instance == null || me == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), NotifyRpc, me.GetPlayerName(), at);
    }

    public static void ShareAggro(Player player, int hit)
    {
        ZRoutedRpc.instance?.InvokeRoutedRPC(ZRoutedRpc.Everybody, AggroRpc, player.GetPlayerName(), hit);
    }

    static void OnNotify(long sender, string who, Vector3 at)
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        player.Message(MessageHud.MessageType.Center, $"{who} pinged you from {at}");
        Marks.Add(PingKind.Player, at, who);
    }

    static void OnAggro(long sender, string who, int hit)
    {
        // The sender has its own message already.
        var player = Player.m_localPlayer;
        if (player == null || sender == ZRoutedRpc.instance.m_id) return;
        player.Message(MessageHud.MessageType.TopLeft, $"{who} fired an aggro ping: {hit} creature{(hit == 1 ? "" : "s")} came");
    }
}
