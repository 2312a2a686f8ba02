using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A contextual diplomatic term: the offer one empire may make to another about a context, how
/// long it cools down once used and whether a war declaration cancels the exchange it opened.
/// </summary>
public class ContextualDiplomaticTermDefinition : DatatableElement, IPrerequisiteProvider
{
	public const string OtherEmpireContextName = "$OtherEmpire";

	public enum WarDeclarationType
	{
		None,
		SenderOnly,
		ReceiverOnly,
		Both
	}

	public WarDeclarationType CancelOnWarDeclaration { get; set; }

	/// <summary>
	/// Turns before the same pair of empires may use the term again on the same context.
	/// </summary>
	public int Cooldown { get; set; }

	/// <summary>
	/// A subterm is only reached through a choice of another term, never offered directly.
	/// </summary>
	public bool IsSubterm { get; set; }

	public ContextualDiplomaticTermChoice[] Choices { get; set; }

	/// <summary>
	/// What change between two empires makes the term worth re-checking (none: every update).
	/// </summary>
	public ContextualDiplomaticTermDefinition.TermCondition Condition { get; set; }

	public Prerequisite[] Prerequisites { get; set; }

	/// <summary>
	/// Adds the contexts the term can be offered on between the two empires. The term is offered
	/// without a context (GameEntityGUID.Zero) when its prerequisites hold for the first empire.
	/// </summary>
	public void FillAvailableContexts(Empire firstEmpire, Empire secondEmpire, PrerequisiteContext prerequisiteContext, List<GameEntityGUID> contexts, List<FailureInfo> failureInfos)
	{
		if (this.IsSubterm || firstEmpire == null || secondEmpire == null || firstEmpire == secondEmpire)
		{
			return;
		}
		if (this.Prerequisites != null)
		{
			for (int index = 0; index < this.Prerequisites.Length; index++)
			{
				Prerequisite prerequisite = this.Prerequisites[index];
				if (prerequisite != null && !prerequisite.Check(prerequisiteContext))
				{
					if (failureInfos != null && prerequisite.Flags != null)
					{
						for (int flagIndex = 0; flagIndex < prerequisite.Flags.Length; flagIndex++)
						{
							failureInfos.Add(new FailureInfo(prerequisite.Flags[flagIndex]));
						}
					}
					return;
				}
			}
		}
		if (!contexts.Contains(GameEntityGUID.Zero))
		{
			contexts.Add(GameEntityGUID.Zero);
		}
	}

	/// <summary>
	/// Adds one dynamic context per parameter each dynamic effect of the choices can take.
	/// </summary>
	public void FillAvailableDynamicContexts(Empire firstEmpire, Empire secondEmpire, bool secondEmpireHasChoice, List<ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts)
	{
		if (this.Choices == null)
		{
			return;
		}
		Empire empireWithChoice = secondEmpireHasChoice ? secondEmpire : firstEmpire;
		Empire otherEmpire = secondEmpireHasChoice ? firstEmpire : secondEmpire;
		List<object> parameters = new List<object>();
		for (int choiceIndex = 0; choiceIndex < this.Choices.Length; choiceIndex++)
		{
			ContextualDiplomaticTermChoice choice = this.Choices[choiceIndex];
			if (choice == null || choice.Effects == null)
			{
				continue;
			}
			for (int effectIndex = 0; effectIndex < choice.Effects.Length; effectIndex++)
			{
				ContextualDiplomaticTermSubDynamicEffect dynamicEffect = choice.Effects[effectIndex] as ContextualDiplomaticTermSubDynamicEffect;
				if (dynamicEffect == null)
				{
					continue;
				}
				parameters.Clear();
				dynamicEffect.FillAvailableParameters(firstEmpire, empireWithChoice, otherEmpire, parameters);
				for (int parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
				{
					dynamicEffectContexts.Add(new ContextualDiplomaticTermDynamicEffectContext(choice.Name, effectIndex, parameters[parameterIndex]));
				}
			}
		}
	}

	/// <summary>
	/// True when the term can still run between the two empires on the context, with the given
	/// dynamic parameters (each must still be accepted by its effect).
	/// </summary>
	public bool CheckContext(Empire firstEmpire, Empire secondEmpire, bool secondEmpireHasChoice, IGameEntity context, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicContexts)
	{
		if (firstEmpire == null || secondEmpire == null || firstEmpire == secondEmpire || firstEmpire.HasBeenEliminated || secondEmpire.HasBeenEliminated)
		{
			return false;
		}
		if (dynamicContexts == null || this.Choices == null)
		{
			return true;
		}
		Empire empireWithChoice = secondEmpireHasChoice ? secondEmpire : firstEmpire;
		Empire otherEmpire = secondEmpireHasChoice ? firstEmpire : secondEmpire;
		foreach (ContextualDiplomaticTermDynamicEffectContext dynamicContext in dynamicContexts.Values)
		{
			ContextualDiplomaticTermChoice choice = this.GetChoice(dynamicContext.Name);
			if (choice == null || choice.Effects == null || dynamicContext.EffectIndex < 0 || dynamicContext.EffectIndex >= choice.Effects.Length)
			{
				return false;
			}
			ContextualDiplomaticTermSubDynamicEffect dynamicEffect = choice.Effects[dynamicContext.EffectIndex] as ContextualDiplomaticTermSubDynamicEffect;
			if (dynamicEffect != null && !dynamicEffect.CheckParameter(empireWithChoice, otherEmpire, dynamicContext.Parameter))
			{
				return false;
			}
		}
		return true;
	}

	public ContextualDiplomaticTermChoice GetChoice(StaticString choiceName)
	{
		if (this.Choices == null)
		{
			return null;
		}
		for (int index = 0; index < this.Choices.Length; index++)
		{
			if (this.Choices[index] != null && this.Choices[index].Name == choiceName)
			{
				return this.Choices[index];
			}
		}
		return null;
	}

	public class TermCondition
	{
		public ContextualDiplomacyFlag Flag { get; set; }
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Choices == null)
		{
			this.Choices = new ContextualDiplomaticTermChoice[0];
		}
		for (int index = 0; index < this.Choices.Length; index++)
		{
			ContextualDiplomaticTermChoice choice = this.Choices[index];
			if (choice == null || choice.Effects == null)
			{
				continue;
			}
			for (int effectIndex = 0; effectIndex < choice.Effects.Length; effectIndex++)
			{
				if (choice.Effects[effectIndex] != null)
				{
					choice.Effects[effectIndex].PostDeserialization(this);
				}
			}
		}
	}
}
