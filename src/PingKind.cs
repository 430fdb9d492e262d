/*
 * Names the kinds of things a ping marks on the map.
 */
namespace PingHeim;

internal enum PingKind
{
    Monster,
    Trader,
    Player,
    Structure,
    Portal,
    Spawner
}
