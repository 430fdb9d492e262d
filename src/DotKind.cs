/*
 * Declares an internal enum with four kinds: Monster, Trader, Player and Structure.
 */
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace PingHeim
{
    internal enum DotKind { Monster, Trader, Player, Structure }
}
