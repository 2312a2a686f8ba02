using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates the small ships flying around stars and planets: anchors are registered with a radius,
/// then ship commands are registered on anchors. The registrations are kept; nothing is drawn.
/// </summary>
public class GalaxyLifeRendererManager : MonoBehaviour
{
	[SerializeField]
	private int shipCountPerShipCommand = 4;

	private readonly Dictionary<int, Transform> anchors = new Dictionary<int, Transform>();
	private readonly Dictionary<int, int> shipCommandAnchors = new Dictionary<int, int>();
	private int nextAnchorIndex;
	private int nextShipCommandIndex;

	public bool Loaded { get; private set; }

	public int ShipCountPerShipCommand
	{
		get
		{
			return this.shipCountPerShipCommand;
		}
	}

	public int RegisterAnchor(Transform anchor, float radius, int orbit)
	{
		int anchorIndex = this.nextAnchorIndex++;
		this.anchors.Add(anchorIndex, anchor);
		return anchorIndex;
	}

	public void UnregisterAnchor(int anchorIndex)
	{
		this.anchors.Remove(anchorIndex);
	}

	public int RegisterShipCommand(int anchorIndex, int shipCount)
	{
		if (!this.anchors.ContainsKey(anchorIndex))
		{
			return -1;
		}

		int shipCommandIndex = this.nextShipCommandIndex++;
		this.shipCommandAnchors.Add(shipCommandIndex, anchorIndex);
		return shipCommandIndex;
	}

	public void UnregisterShipCommand(int shipCommandIndex)
	{
		this.shipCommandAnchors.Remove(shipCommandIndex);
	}

	protected virtual void Awake()
	{
		this.Loaded = true;
	}
}
