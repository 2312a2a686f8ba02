/*
 * Serializable pair of phoneme flags, edited as enum flags, and the receiver they go to.
 */
using System;

[Serializable]
public struct LipSyncEventData
{
	[UnityEngine.SerializeField]
	[EnumFlag]
	public PhonemeFlag Phoneme;

	[UnityEngine.SerializeField]
	public LipSyncEventReceiver Receiver;
}
