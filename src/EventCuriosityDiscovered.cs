using System.Collections.Generic;
using Cyrotor.Unity.Game;

/// <summary>
/// An empire found a curiosity; the effects it had are listed.
/// </summary>
public class EventCuriosityDiscovered : EventOnCuriosity
{
	public EventCuriosityDiscovered(Empire empire, Curiosity curiosity, List<CuriosityEffectInfo> curiosityEffectInfos) : base(empire, curiosity)
	{
		this.CuriosityEffectInfos = curiosityEffectInfos ?? new List<CuriosityEffectInfo>();
	}

	public List<CuriosityEffectInfo> CuriosityEffectInfos { get; private set; }
}
