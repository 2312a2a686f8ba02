/*
 * Hero recruitment event with a notification-only mode. When notificationOnly is false, it scores
 * the recruitment and raises a population event chosen by the hero's politics. When
 * notificationOnly is true, it reports an empty score reference, yields no definitions and leaves
 * the raising context null.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventHeroRecruited : EventOnHero, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	private readonly PopulationEventRaisingContext raisingContext;
	/// <summary>
	/// Holds the inverse of notificationOnly and is fixed at construction, and the score reference,
	/// definitions and raising context all follow it.
	/// </summary>
	private bool triggerGameplayEffects;
	private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroRecruited = "PopulationPoliticalEventHeroRecruited";

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get
		{
			return base.Empire;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get
		{
			return base.Instigator;
		}
	}

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			if (this.triggerGameplayEffects)
			{
				return ScoreProviderEvent.HeroRecruited;
			}
			return string.Empty;
		}
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			if (this.triggerGameplayEffects)
			{
				IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
				PopulationEventDefinition eventDefinition = null;
				// With Politics P this formats PopulationPoliticalEventHeroRecruited_P, the same
				// underscore pattern that fleet assignment uses.
				StaticString eventName = string.Format("{0}_{1}", EventHeroRecruited.ReadOnlyPopulationEventDefinitionHeroRecruited, this.Hero.Definition.Politics);
				bool result = eventDatabase.TryGetValue(eventName, out eventDefinition);
				Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { eventName });
				yield return eventDefinition;
			}
			yield break;
		}
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get
		{
			return this.raisingContext;
		}
	}

	public EventHeroRecruited(Empire empire, Hero hero, bool notificationOnly = false) : base(empire, hero)
	{
		this.triggerGameplayEffects = !notificationOnly;
		// Skipped in notification-only mode, so PopulationEventRaisingContext returns null then.
		if (this.triggerGameplayEffects)
		{
			this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
		}
	}
}
