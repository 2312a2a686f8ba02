/*
 * Decides when global illumination may be computed in an encounter scene. In edit mode it is ready
 * at once; in play mode it waits until the planetoid renderer service for rendererContextIndex has
 * been found on more than one call and the time counted on those calls passes delayBeforeShoot.
 */
using System;

using Cyrotor.Unity.Graphics;

using UnityEngine;
using Application = UnityEngine.Application;

public class GlobalIlluminationComputerEncounter : GlobalIlluminationComputer
{
	#region Constructors and Finalizer

	public GlobalIlluminationComputerEncounter()
	{
	}

	#endregion

	#region Properties

	public int RendererContextIndex
	{
		get
		{
			return this.rendererContextIndex;
		}
		set
		{
			this.rendererContextIndex = value;
		}
	}

	#endregion

	#region Methods

	protected override bool ReadyToShoot()
	{
		if (!Application.isPlaying)
		{
			return true;
		}

		IPlanetoidRendererService service = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>(this.rendererContextIndex);

		if (service != null)
		{
			this.frameCountWithRendererServiceReady++;
			this.timeWithRendererServiceReady += Time.deltaTime;
		}
		// The counters never reset, so calls without the service only pause them. At 60 frames per
		// second and a delay of 0.5, about 31 ready frames are needed.
		return this.frameCountWithRendererServiceReady > 1 && this.timeWithRendererServiceReady > this.delayBeforeShoot;
	}

	#endregion

	#region Fields

	[SerializeField]
	private float delayBeforeShoot;
	[NonSerialized]
	private int frameCountWithRendererServiceReady;
	[NonSerialized]
	private float timeWithRendererServiceReady;
	[SerializeField]
	[HideInInspector]
	private int rendererContextIndex = 2;
	#endregion
}
