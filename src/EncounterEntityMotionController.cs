using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a formation: each time the leader moves, every registered follower is told the leader's
/// place and heading.
/// </summary>
public class EncounterEntityMotionController
{
	private readonly List<EncounterEntityMotionFollower> followers = new List<EncounterEntityMotionFollower>();

	private Vector3 leaderPosition;

	private Quaternion leaderRotation = Quaternion.identity;

	public void RegisterFollower(EncounterEntityMotionFollower follower, bool isLeader)
	{
		if (!this.followers.Contains(follower))
		{
			this.followers.Add(follower);
		}
		follower.SetLeader(this.leaderPosition, this.leaderRotation);
	}

	public void SetLeader(Vector3 position, Quaternion rotation)
	{
		this.leaderPosition = position;
		this.leaderRotation = rotation;
		for (int i = 0; i < this.followers.Count; i++)
		{
			this.followers[i].SetLeader(position, rotation);
		}
	}
}
