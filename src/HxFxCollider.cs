// Stand-in for the effects system's collider: keeps its mesh, shield data, flags, index and renderer context; collides with nothing.
using UnityEngine;

public class HxFxCollider : HxFxBehaviour
{
	public Mesh Mesh;

	public HxFxShieldData ShieldData;

	public int RendererContextIndex { get; private set; }

	public int Flags { get; private set; }

	// The collider's index in the effects system, given when it wakes (0 before).
	public int ColliderIndex { get; private set; }

	private static int lastColliderIndex;

	public void Awake()
	{
		HxFxCollider.lastColliderIndex++;
		this.ColliderIndex = HxFxCollider.lastColliderIndex;
	}

	public void SetRendererContextIndex(int rendererContextIndex)
	{
		this.RendererContextIndex = rendererContextIndex;
	}

	public void AddFlags(int flags)
	{
		this.Flags |= flags;
	}
}
