using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An answer to a contextual term: its prerequisites, its effects, the population events it
/// triggers and the term the exchange moves on to (none ends it).
/// </summary>
public class ContextualDiplomaticTermChoice : IPrerequisiteProvider
{
	public static readonly StaticString ContextualFleetRemovalRefuse = new StaticString("ContextualFleetRemovalRefuse");

	public ContextualDiplomaticTermChoice()
	{
		this.Effects = new ContextualDiplomaticTermEffect[0];
		this.Prerequisites = new Prerequisite[0];
	}

	public StaticString Name { get; set; }

	public bool IsPositive { get; set; }

	public ContextualDiplomaticTermDefinition ResultingTermDefinition { get; set; }

	public ContextualDiplomaticTermEffect[] Effects { get; set; }

	public PopulationEventDefinition[] PopulationEventDefinitions { get; set; }

	public Prerequisite[] Prerequisites { get; set; }

	/// <summary>
	/// The choice can be taken when its prerequisites hold and every effect can apply.
	/// </summary>
	public bool IsAvailable(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, PrerequisiteContext prerequisiteContext, List<FailureInfo> failureInfos)
	{
		bool available = true;
		for (int index = 0; index < this.Prerequisites.Length; index++)
		{
			Prerequisite prerequisite = this.Prerequisites[index];
			if (prerequisite != null && !prerequisite.Check(prerequisiteContext))
			{
				available = false;
				if (failureInfos != null && prerequisite.Flags != null)
				{
					for (int flagIndex = 0; flagIndex < prerequisite.Flags.Length; flagIndex++)
					{
						failureInfos.Add(new FailureInfo(prerequisite.Flags[flagIndex]));
					}
				}
			}
		}
		for (int index = 0; index < this.Effects.Length; index++)
		{
			if (this.Effects[index] != null && !this.Effects[index].IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
			{
				available = false;
			}
		}
		return available;
	}

	/// <summary>
	/// The descriptions of the visible effects, one a line.
	/// </summary>
	public string GetEffectDescriptions(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		List<string> descriptions = new List<string>();
		for (int index = 0; index < this.Effects.Length; index++)
		{
			if (this.Effects[index] != null && !this.Effects[index].Hidden)
			{
				this.Effects[index].FillEffectDescriptions(exchange, this, empireWithChoice, otherEmpire, context, descriptions);
			}
		}
		return string.Join("\n", descriptions.ToArray());
	}

	/// <summary>
	/// What the choice costs the empire answering: the resources its transfer effects take from that empire, one
	/// stock a resource.
	/// </summary>
	public ResourceStock[] GetCostsAsResourceStocks(Empire empireThatPays)
	{
		List<ResourceStock> costs = new List<ResourceStock>();
		for (int index = 0; index < this.Effects.Length; index++)
		{
			ContextualDiplomaticTermEffect_TransferDiplomaticResource transfer = this.Effects[index] as ContextualDiplomaticTermEffect_TransferDiplomaticResource;
			if (empireThatPays == null || transfer == null || transfer.Target == ContextualDiplomaticTermEffect_TransferDiplomaticResource.TargetType.OtherEmpire)
			{
				continue;
			}

			ResourceStock cost = costs.Find(stock => stock.ResourceName == transfer.ResourceName);
			if (cost == null)
			{
				costs.Add(new ResourceStock(transfer.ResourceName, transfer.Amount));
			}
			else
			{
				cost.Stock += transfer.Amount;
			}
		}
		return costs.ToArray();
	}

	/// <summary>
	/// Applies every effect for the empire answering (the active one) toward the other.
	/// </summary>
	public void ApplyEffects(ContextualDiplomaticExchange exchange)
	{
		Empire empireWithChoice = exchange.FirstEmpireIsActive ? exchange.FirstEmpire : exchange.SecondEmpire;
		Empire otherEmpire = exchange.FirstEmpireIsActive ? exchange.SecondEmpire : exchange.FirstEmpire;
		IGameEntity context = exchange.GetContext();
		for (int index = 0; index < this.Effects.Length; index++)
		{
			if (this.Effects[index] != null)
			{
				this.Effects[index].ApplyEffect(exchange, empireWithChoice, otherEmpire, context);
			}
		}
	}
}
