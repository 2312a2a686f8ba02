using System;
using UnityEngine;

/// <summary>
/// Keeps a ship at its place in its flotilla's formation: the flotilla's motion gives the leader's
/// position and heading, and the follower stands at its offset from it.
/// </summary>
public class EncounterEntityMotionFollower : IDisposable
{
	private Vector3 leaderPosition;

	private Quaternion leaderRotation = Quaternion.identity;

	public EncounterEntityMotionFollower(Vector3 offset, int orderOfAppearance)
	{
		this.Offset = offset;
		this.OrderOfAppearance = orderOfAppearance;
	}

	public Vector3 Offset { get; private set; }

	public int OrderOfAppearance { get; private set; }

	public Vector3 Position
	{
		get
		{
			return this.leaderPosition + this.leaderRotation * this.Offset;
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return this.leaderRotation;
		}
	}

	public void Dispose()
	{
		this.leaderPosition = Vector3.zero;
		this.leaderRotation = Quaternion.identity;
	}

	public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations)
	{
		position = this.Position;
		rotation = this.Rotation;
	}

	/// <summary>
	/// As GetPositionAndRotationAtTime, with an extra offset in the follower's own frame.
	/// </summary>
	public void GetPositionAndRotationAtTime(double time, Vector3 offset, out Vector3 position, out Quaternion rotation, bool ignoreAlterations)
	{
		rotation = this.Rotation;
		position = this.Position + rotation * offset;
	}

	/// <summary>
	/// Called by the flotilla's motion each time the leader moves.
	/// </summary>
	public void SetLeader(Vector3 position, Quaternion rotation)
	{
		this.leaderPosition = position;
		this.leaderRotation = rotation;
	}
}
