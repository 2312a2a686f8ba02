using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// One star system line of the lost roots connectivity notification.
/// </summary>
public class LostRootsConnectivityNodeLine : GuiBehaviour
{
	public GameObject Client { get; private set; }

	public GameEntityGUID SystemID { get; private set; }

	public void Bind(GameObject client, GameEntityGUID systemID)
	{
		this.Client = client;
		this.SystemID = systemID;
	}

	public void Unbind()
	{
		this.Client = null;
		this.SystemID = GameEntityGUID.Zero;
	}
}
