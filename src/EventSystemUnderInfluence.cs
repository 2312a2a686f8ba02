using System;

/// <summary>
/// A system is being converted by another empire's influence; the turns left are worked out
/// from the conversion progress and the net gain per turn.
/// </summary>
public class EventSystemUnderInfluence : EventOnSystemInfluenceCapture
{
	public EventSystemUnderInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire influencingEmpire, float netConversionPerTurn) : base(empire, colonizedStarSystem, influencingEmpire)
	{
		this.NetConversionPerTurn = netConversionPerTurn;
		float progress = (influencingEmpire != null) ? colonizedStarSystem.GetInfluenceConversionProgress(influencingEmpire) : 0f;
		// No gain: the system is never captured at this pace.
		this.RemainingTurns = (netConversionPerTurn > 0f) ? (int)Math.Ceiling((1f - progress) / netConversionPerTurn) : int.MaxValue;
	}

	public float NetConversionPerTurn { get; private set; }

	public int RemainingTurns { get; private set; }
}
