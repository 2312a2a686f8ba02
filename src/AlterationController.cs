using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the alterations of one battle view entity: each is bound to the entity on ignition,
/// updated each frame with the scaled frame time, and told of the entity's events.
/// </summary>
public class AlterationController
{
	private readonly List<Alteration> alterations = new List<Alteration>();

	public AlterationController(IAlterable owner)
	{
		this.Owner = owner;
		this.DeltaTimeScaleFactor = 1f;
	}

	public enum Events
	{
		Destruction,
		DestructionComplete,
	}

	public IAlterable Owner { get; private set; }

	public float DeltaTimeScaleFactor { get; set; }

	public bool Ignited { get; private set; }

	public void AddAlteration(Alteration alteration)
	{
		this.alterations.Add(alteration);
		if (this.Ignited)
		{
			alteration.Ignite(this.Owner);
		}
	}

	public IEnumerator Ignite()
	{
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].Ignite(this.Owner);
		}
		this.Ignited = true;
		yield break;
	}

	public void Update()
	{
		float deltaTime = UnityEngine.Time.deltaTime * this.DeltaTimeScaleFactor;
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].Update(deltaTime);
		}
	}

	public void HandleEvent(Events alterationEvent)
	{
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].HandleEvent(alterationEvent);
		}
	}

	public void Release()
	{
		for (int i = 0; i < this.alterations.Count; i++)
		{
			this.alterations[i].Release();
		}
		this.alterations.Clear();
		this.Ignited = false;
		this.Owner = null;
	}
}
