using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// The tributes empires pay each other after a forced truce; the truce between two empires lasts
/// as long as the longest tribute still running between them.
/// </summary>
public class DiplomaticTributeManager : GameAncillary, IDiplomaticTributeService
{
	private readonly List<DiplomaticTribute> diplomaticTributes = new List<DiplomaticTribute>();

	public event CollectionChangeEventHandler OnTributeCollectionChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IDiplomaticTributeService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IDiplomaticTributeService>();
		base.UnbindServices(serviceContainer);
	}

	public void StartNewDiplomaticTribute(DiplomaticTribute diplomaticTribute)
	{
		if (diplomaticTribute == null)
		{
			throw new ArgumentNullException("diplomaticTribute");
		}
		if (this.diplomaticTributes.Contains(diplomaticTribute))
		{
			return;
		}
		this.diplomaticTributes.Add(diplomaticTribute);
		if (this.OnTributeCollectionChange != null)
		{
			this.OnTributeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, diplomaticTribute));
		}
	}

	// The turns left of the longest tribute between the two empires, whichever pays; -1 when none
	// runs.
	public int GetCurrentStatusDuration(Empire empire, Empire otherEmpire)
	{
		int duration = -1;
		foreach (DiplomaticTribute diplomaticTribute in this.diplomaticTributes)
		{
			bool between = (diplomaticTribute.EmpireWhichProvides == empire && diplomaticTribute.EmpireWhichReceives == otherEmpire) || (diplomaticTribute.EmpireWhichProvides == otherEmpire && diplomaticTribute.EmpireWhichReceives == empire);
			if (between && diplomaticTribute.RemainingDuration > duration)
			{
				duration = diplomaticTribute.RemainingDuration;
			}
		}
		return duration;
	}

	public IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes(Func<DiplomaticTribute, bool> match)
	{
		foreach (DiplomaticTribute diplomaticTribute in this.diplomaticTributes)
		{
			if (match == null || match(diplomaticTribute))
			{
				yield return diplomaticTribute;
			}
		}
	}

	// Each turn end every tribute is paid and has a turn less to run; the truce between two empires
	// ends in cold war with the last tribute between them.
	public void ClientEndTurn()
	{
		for (int index = this.diplomaticTributes.Count - 1; index >= 0; index--)
		{
			DiplomaticTribute diplomaticTribute = this.diplomaticTributes[index];
			Empire provider = diplomaticTribute.EmpireWhichProvides;
			Empire receiver = diplomaticTribute.EmpireWhichReceives;
			if (provider.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(provider.SimulationObject, diplomaticTribute.ResourceName, -diplomaticTribute.ResourceAmountPerTurn))
			{
				receiver.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(receiver.SimulationObject, diplomaticTribute.ResourceName, diplomaticTribute.ResourceAmountPerTurn);
			}
			if (--diplomaticTribute.RemainingDuration > 0)
			{
				continue;
			}
			this.diplomaticTributes.RemoveAt(index);
			if (this.OnTributeCollectionChange != null)
			{
				this.OnTributeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, diplomaticTribute));
			}
			DepartmentOfForeignAffairs providerForeignAffairs = provider.GetAgency<DepartmentOfForeignAffairs>();
			if (this.GetCurrentStatusDuration(provider, receiver) < 0 && providerForeignAffairs.GetDiplomaticRelation(receiver).State.Name == DiplomaticRelationState.Names.Major.Truce)
			{
				providerForeignAffairs.SetDiplomaticRelationState(receiver, DiplomaticRelationState.Names.Major.ColdWar, true);
				receiver.GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(provider, DiplomaticRelationState.Names.Major.ColdWar, true);
			}
		}
	}

	// The tributes still running, with the turns they have left; once loaded they find their empires again.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.diplomaticTributes, "DiplomaticTribute");
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.diplomaticTributes.ForEach(diplomaticTribute => diplomaticTribute.LoadGame(game));
	}

	protected override void Releasing()
	{
		this.diplomaticTributes.Clear();
		base.Releasing();
	}
}
