/*
 * Destroys every time bubble of the choosing empire that sits on a node where the other empire has
 * a colonized star system. The description is a fixed localization key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class ContextualDiplomaticTermEffect_RemoveTimeBubbles : ContextualDiplomaticTermEffect
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyRemoveTimeBubblesEffectTitle");

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfTheInterior agency = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		IColonizedStarSystemRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		// Walks from the end, so destroying a bubble that drops out of the list cannot cause a
		// remaining bubble to be skipped.
		for (int timeBubbleIndex = agency.TimeBubbles.Count - 1; timeBubbleIndex >= 0; timeBubbleIndex--)
		{
			TimeBubble timeBubble = agency.TimeBubbles[timeBubbleIndex];
			// Only whether otherEmpire has a system at the bubble's node matters; the found system
			// is not used.
			if (service.TryGetValue(otherEmpire, timeBubble.NodePosition, out ColonizedStarSystem value))
			{
				agency.DestroyTimeBubble(timeBubble);
			}
		}
	}
}
