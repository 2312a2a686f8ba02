/*
 * Keeps a label tied to the panel and anchor it is bound to, and records the anchor's world
 * position when it is refreshed. Bind marks the position dirty so the owning panel refreshes it.
 * Unbind clears the binding and renames the object back to its type name before notifying
 * listeners.
 */
using UnityEngine;

/// <summary>
/// A label drawn over a galaxy entity and joined to it by a pole; it follows the anchor it is bound to.
/// </summary>
public class BaseLabelWithPole : BaseLabel
{
	public AgeTransform LabelPole;

	protected Transform anchor;

	public ILabelsWithPolePanel Client { get; private set; }

	public virtual bool IsBound
	{
		get
		{
			return this.Client != null;
		}
	}

	public bool PositionDirty { get; set; }

	public Vector3 WorldPosition { get; private set; }

	public void Bind(ILabelsWithPolePanel client, Transform labelAnchor)
	{
		this.Client = client;
		this.anchor = labelAnchor;
		this.gameObject.name = this.GetBoundGameObjectName();
		this.PositionDirty = true;
	}

	public override void Unbind()
	{
		this.Client = null;
		this.anchor = null;
		this.gameObject.name = this.GetType().ToString();
		base.Unbind();
	}

	public virtual void RefreshPositionAndSize()
	{
		if (this.anchor != null)
		{
			this.RefreshPositionAndSize(this.anchor.position);
		}

		// Cleared even when there is no anchor, so a panel that checks PositionDirty skips this
		// label afterwards.
		this.PositionDirty = false;
	}

	protected void RefreshPositionAndSize(Vector3 worldPosition)
	{
		this.WorldPosition = worldPosition;
	}

	public StaticString CurrentLayerDescriptor { get; private set; }

	public virtual void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
	{
		this.CurrentLayerDescriptor = targetLayerDescriptor;
		// LabelMetaModifier components on the label itself and anywhere below it, not only direct
		// children, animate to the new layer.
		foreach (LabelMetaModifier metaModifier in this.GetComponentsInChildren<LabelMetaModifier>())
		{
			metaModifier.AnimateToLayer(targetLayerDescriptor);
		}
	}

	protected virtual string GetBoundGameObjectName()
	{
		return this.GetType().ToString() + "_bound";
	}
}
