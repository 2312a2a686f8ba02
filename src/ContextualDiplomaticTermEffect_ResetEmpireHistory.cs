/*
 * Clears the recorded turns of the choosing empire's last fleet attack, neighbour colonization or
 * successful trace against the other empire, depending on three XML flags that default to false.
 * It adds no description text. After loading, a definition with all three flags off is reported as
 * a data error.
 */
using Cyrotor;
using System.ComponentModel;
using System.Xml.Serialization;

public class ContextualDiplomaticTermEffect_ResetEmpireHistory : ContextualDiplomaticTermEffect
{
	[DefaultValue(false)]
	[XmlAttribute]
	public bool ResetAttack { get; private set; }

	[DefaultValue(false)]
	[XmlAttribute]
	public bool ResetColonization { get; private set; }

	[DefaultValue(false)]
	[XmlAttribute]
	public bool ResetHacking { get; private set; }

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, System.Collections.Generic.List<string> effectDescriptions)
	{
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		// Each reset is called with otherEmpire first and empireWithChoice second. A flag that is
		// off leaves its history untouched.
		IContextualDiplomacyService service = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		if (ResetAttack)
		{
			service.ResetTurnOfLastFleetAttack(otherEmpire, empireWithChoice);
		}
		if (ResetColonization)
		{
			service.ResetTurnOfLastNeighbourColonization(otherEmpire, empireWithChoice);
		}
		if (ResetHacking)
		{
			service.ResetTurnOfLastSuccessfulTrace(otherEmpire, empireWithChoice);
		}
	}

	/// <summary>
	/// With all three flags off, ApplyEffect would do nothing, so the definition is logged as an
	/// error.
	/// </summary>
	public override void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
		base.PostDeserialization(definition);
		if (!ResetAttack && !ResetColonization && !ResetHacking)
		{
			Data.LogError("{0} {1} has a {2} with no effects.", definition.GetType(), definition.Name, GetType());
		}
	}
}
