/*
 * Supplies time to an effects system. When Load finds a GalaxyEncounter among the parents, effect
 * time follows the encounter's CurrentTime; otherwise it runs on smoothed frame time scaled by
 * TimeFactor. The debug keys in Update change that scale or freeze it, and they act only when no
 * encounter was found.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class HxFxSystemTimeParameterEncounter : HxFxSystemAbstractTimeParameter
{
	public bool AllowDebug;
	public bool Freezed;
	public float TimeFactor = 1.0f;
	private double previousTime;
	private GalaxyEncounter encounter;

	public void Update()
	{
		if (this.AllowDebug && this.encounter == null)
		{
			// Factors multiply, so pressing plus and then minus gives 1.1 × 0.9 = 0.99 rather than
			// 1; keypad multiply resets the factor to exactly 1.
			if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
			{
				this.TimeFactor *= 1.1f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				this.TimeFactor *= 0.9f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.KeypadMultiply))
			{
				this.TimeFactor = 1f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.Pause))
			{
				this.Freezed = !this.Freezed;
				if (this.Freezed)
				{
					Diagnostics.Log("HxFx is Freezed");
				}
				else
				{
					Diagnostics.Log("HxFx is Resumed");
				}
			}
		}
	}

	public override void Load(IHxFxSystem hxFxSystemManager)
	{
		base.Load(hxFxSystemManager);
		this.encounter = base.GetComponentInParent<GalaxyEncounter>();
		if (this.encounter != null)
		{
			// Both times start at the encounter's clock, so the first delta is zero instead of the
			// whole time the encounter has already run.
			this.currentTime = this.encounter.CurrentTime;
			this.previousTime = this.encounter.CurrentTime;
			return;
		}
		Diagnostics.Log("In {0} Unable to find a component [{1}] in hierarchy.", new object[]
		{
			base.name,
			typeof(GalaxyEncounter).ToString()
		});
	}

	protected override void FillCurrentTimeAndDeltaTime(ref double currentTime, ref float deltaTime)
	{
		if (this.encounter != null)
		{
			double encounterTime = this.encounter.CurrentTime;
			// The delta is the change in the encounter clock since the previous call; readings of
			// 12.5 and then 12.75 give 0.25, so effects follow encounter time rather than frame
			// time.
			deltaTime = (float)(encounterTime - this.previousTime);
			currentTime = encounterTime;
			this.previousTime = encounterTime;
		}
		else
		{
			float frameDeltaTime = (!this.Freezed) ? Time.smoothDeltaTime : 0f;
			deltaTime = this.TimeFactor * frameDeltaTime;
			currentTime += (double)deltaTime;
		}
	}
}
