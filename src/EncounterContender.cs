using System;
using System.Collections.Generic;

/// <summary>
/// An empire taking part in a battle within a group: its fleets, whether it fights or retreats, and
/// how far it has gone through the battle's steps.
/// </summary>
public class EncounterContender : IDisposable
{
	public EncounterContender(Empire empire, EncounterContenderRole role, EncounterContenderState state, Empire displayedEmpire, OrderJoinEncounter.EncounterContenderJoinData contenderJoinData)
	{
		this.Empire = empire;
		this.Role = role;
		this.State = state;
		this.DisplayedEmpire = displayedEmpire;
		this.ContenderJoinData = contenderJoinData;
		this.EncounterMode = EncounterMode.Manual;
		this.Garrisons = new EncounterGarrison[0];
	}

	public event EventHandler<EncounterContenderStateChangedEventArgs> StateChanged;

	public OrderJoinEncounter.EncounterContenderJoinData ContenderJoinData { get; private set; }

	public Empire DisplayedEmpire { get; private set; }

	public Empire Empire { get; private set; }

	public EncounterMode EncounterMode { get; set; }

	public EncounterGarrison[] Garrisons { get; private set; }

	public EncounterGroup Group { get; set; }

	public EncounterContenderRole Role { get; private set; }

	public EncounterContenderState State { get; private set; }

	/// <summary>
	/// Hands the ship to the garrison it belongs to; false when none of this contender's is its own.
	/// </summary>
	public bool AddShipInGarrison(IEncounterShipRequestedData ship)
	{
		for (int i = 0; i < this.Garrisons.Length; i++)
		{
			if (this.Garrisons[i].AddShip(ship))
			{
				return true;
			}
		}

		return false;
	}

	public void Dispose()
	{
		this.Garrisons = new EncounterGarrison[0];
		this.Group = null;
		this.StateChanged = null;
	}

	/// <summary>
	/// The first garrison on the front line, or the first one at all when every one is a reinforcement.
	/// </summary>
	public EncounterGarrison GetMainGarrison()
	{
		for (int i = 0; i < this.Garrisons.Length; i++)
		{
			if (!this.Garrisons[i].Reinforcement)
			{
				return this.Garrisons[i];
			}
		}

		return (this.Garrisons.Length > 0) ? this.Garrisons[0] : null;
	}

	public void ParseSetup(EncounterContenderSetup contenderSetup)
	{
		List<EncounterGarrison> garrisons = new List<EncounterGarrison>();
		if (contenderSetup != null)
		{
			for (int i = 0; i < contenderSetup.GarrisonSetups.Count; i++)
			{
				garrisons.Add(new EncounterGarrison(contenderSetup.GarrisonSetups[i]));
			}
		}

		this.Garrisons = garrisons.ToArray();
	}

	public void SetState(EncounterContenderState state)
	{
		if (this.State == state)
		{
			return;
		}

		EncounterContenderState previousState = this.State;
		this.State = state;
		if (this.StateChanged != null)
		{
			this.StateChanged(this, new EncounterContenderStateChangedEventArgs(previousState, state));
		}
	}
}
