/*
 * Re-declares the library's SteamNetworkingManager as a serializable, global-namespace subclass
 * that adds no members.
 */
using Cyrotor.Unity.Framework;
using System;

[Serializable]
public class SteamNetworkingManager : Cyrotor.Unity.Steam.SteamNetworkingManager
{
}
