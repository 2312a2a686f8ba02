/// <summary>
/// One clause of a diplomatic contract, between the empire that proposes it and the one that receives it.
/// </summary>
public class DiplomaticTerm
{
	public DiplomaticTerm(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application)
	{
		this.EmpireWhichProposes = empireWhichProposes;
		this.EmpireWhichReceives = empireWhichReceives;
		this.Application = application;
		this.PropositionMethod = DiplomaticContract.PropositionMethod.Negotiation;
		this.DiplomaticCosts = new IDiplomaticCost[0];
	}

	public enum ApplicationMethod
	{
		Symmetrical,
		ProviderOnly,
		ReceiverOnly
	}

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public DiplomaticTerm.ApplicationMethod Application { get; private set; }

	// How a contract holding this term must be put to the other empire.
	public DiplomaticContract.PropositionMethod PropositionMethod { get; set; }

	public IDiplomaticCost[] DiplomaticCosts { get; set; }

	public DiplomaticTermDefinition Definition { get; set; }

	/// <summary>
	/// The term fits the option when the relation between the two empires allows it, the definition's
	/// prerequisites that carry one of the flags hold for the proposing empire and the option does not hold
	/// the term already.
	/// </summary>
	public bool CanApplyTerm(DiplomaticContract contract, DiplomaticOption option, params string[] flags)
	{
		if (contract == null || option == null || option.Terms.Contains(this) || !this.IsAllowedByRelation())
		{
			return false;
		}

		if (this.Definition == null || this.Definition.Prerequisites == null || this.EmpireWhichProposes == null)
		{
			return true;
		}

		Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(this.EmpireWhichProposes.SimulationObject);
		for (int index = 0; index < this.Definition.Prerequisites.Length; index++)
		{
			Cyrotor.Unity.Framework.Prerequisite prerequisite = this.Definition.Prerequisites[index];
			if (prerequisite == null || !DiplomaticTerm.HasAnyFlag(prerequisite, flags))
			{
				continue;
			}

			if (!prerequisite.Check(prerequisiteContext))
			{
				return false;
			}
		}

		return true;
	}

	public bool IsAllowedByRelation()
	{
		if (this.Definition == null || this.Definition.DiplomacyPrerequisites == null)
		{
			return true;
		}

		foreach (EmpireDiplomaticRelationPrerequisite prerequisite in this.Definition.DiplomacyPrerequisites)
		{
			if (!prerequisite.Check(this.EmpireWhichProposes, this.EmpireWhichReceives))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Only the proposing empire gives something.
	/// </summary>
	public bool IsGift
	{
		get
		{
			return this.Application == DiplomaticTerm.ApplicationMethod.ProviderOnly;
		}
	}

	/// <summary>
	/// The orders by which the term takes effect once its contract is signed; the server posts them.
	/// </summary>
	public virtual void FillApplicationOrders(System.Collections.Generic.Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
	}

	public virtual DiplomaticTerm Clone()
	{
		return (DiplomaticTerm)this.MemberwiseClone();
	}

	private static bool HasAnyFlag(Cyrotor.Unity.Framework.Prerequisite prerequisite, string[] flags)
	{
		if (flags == null || flags.Length == 0)
		{
			return true;
		}

		for (int index = 0; index < flags.Length; index++)
		{
			if (prerequisite.HasFlag(flags[index]))
			{
				return true;
			}
		}

		return false;
	}
}
