using System;
using System.Collections;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// A probe's object in the galaxy view; it follows the probe's galaxy position and takes part in
/// culling so that probe labels are made only for probes on screen.
/// </summary>
public class GalaxyProbe : GalaxyEntity, IGalaxyEntityWithCulling
{
	public Transform Transform { get; private set; }

	bool IGalaxyEntityWithCulling.Static
	{
		get
		{
			return false;
		}
	}

	float IGalaxyEntityWithCulling.BoundingSphereRadius
	{
		get
		{
			return 0.1f;
		}
	}

	int IGalaxyEntityWithCulling.InternalIndex { get; set; }

	public bool Visible { get; set; }

	public Probe Probe { get; private set; }

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		this.Probe = gameEntity as Probe;
		if (this.Probe == null)
		{
			throw new NullReferenceException("The game entity is not a Probe.");
		}
		this.Transform = this.gameObject.transform;
		this.Transform.position = this.Probe.GalaxyPosition;
		this.Probe.PositionChanged += this.Probe_PositionChanged;
	}

	public override void Release(UnbindType unbindType)
	{
		if (this.Probe != null)
		{
			this.Probe.PositionChanged -= this.Probe_PositionChanged;
			this.Probe = null;
		}
		base.Release(unbindType);
	}

	private void Probe_PositionChanged(object sender, EventArgs e)
	{
		this.Transform.position = this.Probe.GalaxyPosition;
	}
}
