/*
 * Empire event for a finished ground battle that also answers honor queries by asking the battle
 * for each empire's gain.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;

public class EventGroundBattleFinished : EmpireEvent, IHonorProviderEvent, IHonorGainProvider
{
	public GroundBattle GroundBattle { get; private set; }

	public EventGroundBattleFinished(Empire empire, GroundBattle groundBattle)
		: base(empire, new object[] { groundBattle })
	{
		this.GroundBattle = groundBattle;
	}

	public Single ComputeHonorGain(Empire empire)
	{
		return this.GroundBattle.ComputeHonorGain(empire);
	}

	/// <summary>
	/// The as cast returns null if the base Empire is not a Cyrotor.Unity.Game.Empire.
	/// </summary>
	Cyrotor.Unity.Game.Empire IHonorProviderEvent.Empire
	{
		get
		{
			return base.Empire as Cyrotor.Unity.Game.Empire;
		}
	}
}
