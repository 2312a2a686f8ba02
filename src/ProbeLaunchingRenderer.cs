// Stand-in for the galaxy view technique's probe-launch preview renderer: keeps its instances and draws nothing.
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Draws the probe-launch preview: one instance per cursor, from the launching fleet to the picked
/// point, with the probe's vision radius, lifetime and speed.
/// </summary>
public class ProbeLaunchingRenderer : GalaxyViewTechniqueAncillary
{
	private readonly List<ProbeLaunchingRenderer.ProbeLaunchingInstance> instances = new List<ProbeLaunchingRenderer.ProbeLaunchingInstance>();

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ProbeLaunchingRenderer>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<ProbeLaunchingRenderer>();
		base.UnbindServices(serviceContainer);
	}

	public IList<ProbeLaunchingRenderer.ProbeLaunchingInstance> Instances
	{
		get
		{
			return this.instances;
		}
	}

	public ProbeLaunchingRenderer.ProbeLaunchingInstance CreateProbeLaunchingInstance(Vector3 startPos, Vector3 endPos, float radius, int statusColorIndex, Color color)
	{
		ProbeLaunchingRenderer.ProbeLaunchingInstance instance = new ProbeLaunchingRenderer.ProbeLaunchingInstance();
		instance.StartPos = startPos;
		instance.EndPos = endPos;
		instance.Radius = radius;
		instance.StatusColorIndex = statusColorIndex;
		instance.Color = color;
		this.instances.Add(instance);
		return instance;
	}

	public void ReleaseProbeLaunchingInstance(ProbeLaunchingRenderer.ProbeLaunchingInstance instance, Color fadeColor)
	{
		instance.Color = fadeColor;
		this.instances.Remove(instance);
	}

	public class ProbeLaunchingInstance
	{
		public Vector3 StartPos { get; set; }

		public Vector3 EndPos { get; set; }

		public float Radius { get; set; }

		public float LifeTime { get; set; }

		public float Speed { get; set; }

		public int StatusColorIndex { get; set; }

		public Color Color { get; set; }
	}
}
