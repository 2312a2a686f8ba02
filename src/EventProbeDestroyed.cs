/*
 * Event on the star system node of a destroyed mining probe's planet. The probe's empire index
 * comes from Empire and the attacker's index from Instigator.
 */
using System;

public class EventProbeDestroyed : EventOnGameNode
{
	public EventProbeDestroyed(Empire empire, Empire instigator, MiningProbe miningProbe) : base(empire, instigator, miningProbe.Planet.StarSystemNode)
	{
		this.MiningProbe = miningProbe;
	}

	public MiningProbe MiningProbe { get; private set; }

	public int ProbeEmpireIndex
	{
		get
		{
			return this.Empire.Index;
		}
	}

	public int AttackerEmpireIndex
	{
		get
		{
			return this.Instigator.Index;
		}
	}
}
