/*
 * Re-declares the library's SteamManager as a serializable, global-namespace subclass that adds no
 * members.
 */
using Cyrotor.Unity.Framework;
using System;

[Serializable]
public class SteamManager : Cyrotor.Unity.Steam.SteamManager
{
}
