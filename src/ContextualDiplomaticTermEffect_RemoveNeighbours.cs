/*
 * Finds the choosing empire's outposts and exploited systems that lie next to or close to a system
 * of the other empire. The description appends their names to the title. When applied, it posts
 * one server order per system: exploited systems have their mothership attach action cancelled,
 * and the rest are decolonized. Both the description and the apply step enumerate
 * GetAffectedSystems afresh.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Text;
using Cyrotor.Unity.Simulation.Advanced;

public class ContextualDiplomaticTermEffect_RemoveNeighbours : ContextualDiplomaticTermEffect
{
	private StaticString effectDescription = new StaticString("%ContextualDiplomacyRemoveNeighboursEffectTitle");

	private StaticString vampirilisEffectDescription = new StaticString("%ContextualDiplomacyRemoveNeighboursVampirilisEffectTitle");

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		// Empires with motherships get the alternate title.
		string staticString = empireWithChoice.HasMotherships ? AgeLocalizer.Instance.LocalizeString(vampirilisEffectDescription) : AgeLocalizer.Instance.LocalizeString(effectDescription);
		StringBuilder stringBuilder = new StringBuilder();
		foreach (ColonizedStarSystem affectedSystem in GetAffectedSystems(empireWithChoice, otherEmpire))
		{
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.Append(affectedSystem.LocalizedName);
		}
		if (stringBuilder.Length > 0)
		{
			// Names are comma-separated inside parentheses, for example "Title (Alpha, Beta)".
			// With no affected systems, the bare title is added.
			effectDescriptions.Add($"{staticString} ({stringBuilder})");
		}
		else
		{
			effectDescriptions.Add(staticString);
		}
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		// Without a server controller no orders can be posted, so nothing happens.
		if (empireWithChoice.PlayerControllers.Server == null)
		{
			return;
		}
		DepartmentOfTheInterior agency = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		DepartmentOfTheInterior agency2 = otherEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency2);
		foreach (ColonizedStarSystem affectedSystem in GetAffectedSystems(empireWithChoice, otherEmpire))
		{
			// Exploited systems are not decolonized. Instead, the attach action of the
			// mothership's garrison is cancelled through an order issued under the garrison
			// empire's index.
			if (affectedSystem is ExploitedStarSystem)
			{
				Mothership mothership = ((ExploitedStarSystem)affectedSystem).Mothership;
				Game.AssertNotNull(mothership);
				Garrison garrison = mothership.Garrison;
				Game.AssertNotNull(garrison);
				DepartmentOfLabour agency3 = garrison.Empire.GetAgency<DepartmentOfLabour>();
				Game.AssertNotNull(agency3);
				AttachMothershipFleetAction entityActionByEntityAndType = agency3.GetEntityActionByEntityAndType<AttachMothershipFleetAction>(garrison.GUID);
				Game.AssertNotNull(entityActionByEntityAndType);
				OrderCancelEntityAction order = new OrderCancelEntityAction(garrison.Empire.Index, entityActionByEntityAndType.Id, false);
				empireWithChoice.PlayerControllers.Server.PostOrder(order);
				continue;
			}
			// The third decolonize argument is true only when the empire can neither buy outposts
			// nor use roots. The fourth is canBuyOutposts. For example, canBuyOutposts false and
			// canUseRoots true give false, false.
			bool canBuyOutposts = agency != null && agency.CanBuyOutposts;
			bool canUseRoots = agency != null && agency.CanUseRoots();
			Order order2 = new OrderDecolonize(empireWithChoice.Index, affectedSystem.GUID, !canBuyOutposts && !canUseRoots, canBuyOutposts);
			empireWithChoice.PlayerControllers.Server.PostOrder(order2);
		}
	}

	/// <summary>
	/// A lazy iterator that walks the colonized systems from last to first and yields each outpost
	/// or exploited system that has an otherEmpire system among its neighbours and close systems.
	/// Each enumeration queries the repository again.
	/// </summary>
	public IEnumerable<ColonizedStarSystem> GetAffectedSystems(Empire empireWithChoice, Empire otherEmpire)
	{
		DepartmentOfTheInterior systemsDepartmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(systemsDepartmentOfTheInterior);
		IColonizedStarSystemRepositoryService systemRepository = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(systemRepository);
		int i = systemsDepartmentOfTheInterior.ColonizedStarSystems.Count - 1;
		while (i >= 0)
		{
			ColonizedStarSystem colonizedStarSystem = systemsDepartmentOfTheInterior.ColonizedStarSystems[i];
			if (colonizedStarSystem.State == StarSystemState.Outpost || colonizedStarSystem is ExploitedStarSystem)
			{
				bool isNeighbour = false;
				IEnumerable<ColonizedStarSystem> neighboursAndCloseSystems = systemRepository.GetNeighboursAndCloseSystems(colonizedStarSystem.Node);
				foreach (ColonizedStarSystem colonizedStarSystem2 in neighboursAndCloseSystems)
				{
					if (colonizedStarSystem2.Empire == otherEmpire)
					{
						isNeighbour = true;
						break;
					}
				}
				if (isNeighbour)
				{
					yield return colonizedStarSystem;
				}
			}
			i--;
		}
	}
}
