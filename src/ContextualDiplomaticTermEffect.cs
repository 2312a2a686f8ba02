using System.Collections.Generic;
using Cyrotor.Unity.Game;

/// <summary>
/// One effect of a contextual term's choice: it checks it can apply, describes itself for the
/// choice's text and applies itself to the two empires of the exchange.
/// </summary>
public abstract class ContextualDiplomaticTermEffect
{
	/// <summary>
	/// A hidden effect applies but is left out of the choice's description.
	/// </summary>
	public bool Hidden { get; set; }

	/// <summary>
	/// An effect that acts on the exchange's context entity is not valid without one.
	/// </summary>
	public virtual bool RequiresValidContext
	{
		get
		{
			return false;
		}
	}

	public virtual void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
	}

	public virtual bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
	{
		return empireWithChoice != null && otherEmpire != null && (!this.RequiresValidContext || context != null);
	}

	public abstract void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions);

	public abstract void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context);
}
