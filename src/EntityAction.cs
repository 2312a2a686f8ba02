using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;

/// <summary>
/// An action an entity (fleet, ship, empire, ...) carries out over one or more turns. The client
/// drives it through ClientExecute: initialize, start, then update while Main; once terminating
/// (cancelled or terminated) it runs ClientTerminate and ClientFinalize and ends Finalized.
/// </summary>
public abstract class EntityAction : ISerializable
{
	/// <summary>
	/// The definition's costs with the initiator's bonuses, fixed by the server when the action
	/// starts; subclasses may add to them.
	/// </summary>
	protected EntityActionComputedCost[] computedCosts = new EntityActionComputedCost[0];

	// The initiator read from a save, found again by Load.
	private GameEntityGUID initiatorGUID;

	protected EntityAction(ulong entityActionID, EntityActionDefinition definition, IEntityActionInitiator initiator, EntityActionContext context)
	{
		this.Id = entityActionID;
		this.Definition = definition;
		this.Initiator = initiator;
		this.Context = context;
		this.State = EntityActionState.None;
	}

	protected EntityAction()
	{
		this.State = EntityActionState.None;
	}

	public ulong Id { get; private set; }

	public EntityActionDefinition Definition { get; private set; }

	public IEntityActionInitiator Initiator { get; private set; }

	public EntityActionContext Context { get; private set; }

	public EntityActionState State { get; private set; }

	public bool HasTurnBegun { get; set; }

	public bool IsCancelled { get; private set; }

	public virtual bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public virtual List<ICost> GetCosts()
	{
		return new List<ICost>();
	}

	public virtual bool CanBeCancelled()
	{
		return this.State == EntityActionState.Main || this.State == EntityActionState.WaitingForTerminationSignal;
	}

	/// <summary>
	/// Moves the action on from its current state, as far as it can go in one call.
	/// </summary>
	public void ClientExecute()
	{
		if (this.State == EntityActionState.None)
		{
			this.ClientPayCosts();
			this.ClientInitialize();
			this.State = EntityActionState.Initialized;
		}
		if (this.State == EntityActionState.Initialized)
		{
			this.State = EntityActionState.Main;
			this.ClientStart();
		}
		if (this.State == EntityActionState.Main)
		{
			this.ClientUpdate();
		}
		if (this.State == EntityActionState.Terminating)
		{
			if (this.IsCancelled)
			{
				this.ClientCancel();
			}
			else
			{
				this.ClientTerminate();
			}
			this.ClientFinalize();
			this.State = EntityActionState.Finalized;
		}
	}

	public virtual void DoCancelAction(bool refund = false)
	{
		if (this.State >= EntityActionState.Terminating)
		{
			return;
		}
		this.IsCancelled = true;
		this.State = EntityActionState.Terminating;
		this.ClientExecute();
	}

	/// <summary>
	/// Cancels the action from inside (its conditions no longer hold); nothing is refunded.
	/// </summary>
	public void CancelAction(bool notifyGUI = false)
	{
		this.DoCancelAction(false);
	}

	public void DoTerminateAction()
	{
		if (this.State >= EntityActionState.Terminating)
		{
			return;
		}
		this.TerminateAction();
		this.ClientExecute();
	}

	/// <summary>
	/// Marks the action as terminating; the next ClientExecute finishes it.
	/// </summary>
	public void TerminateAction()
	{
		if (this.State < EntityActionState.Terminating)
		{
			this.State = EntityActionState.Terminating;
		}
	}

	/// <summary>
	/// The client stops updating the action and waits for the server's termination order.
	/// </summary>
	public void SetAsWaitingForTerminationSignal()
	{
		if (this.State == EntityActionState.Main)
		{
			this.State = EntityActionState.WaitingForTerminationSignal;
		}
	}

	public virtual bool Load()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		IEntityActionInitiator initiator;
		if (this.Initiator == null && gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<IEntityActionInitiator>(this.initiatorGUID, out initiator))
		{
			this.Initiator = initiator;
		}
		return this.Definition != null && this.Initiator != null && (this.Context == null || this.Context.Load());
	}

	public virtual void Release()
	{
		if (this.Context != null)
		{
			this.Context.Dispose();
		}
	}

	public virtual void ClientBeginTurn()
	{
	}

	public virtual void ClientEndTurn()
	{
	}

	public virtual bool ServerInitialize()
	{
		if (this.Definition == null || this.Initiator == null)
		{
			return false;
		}
		ICostResolutionContext costResolutionContext = this.Initiator as ICostResolutionContext;
		ICost[] costs = this.Definition.Costs;
		if (costResolutionContext != null && costs != null)
		{
			this.computedCosts = new EntityActionComputedCost[costs.Length];
			for (int i = 0; i < costs.Length; i++)
			{
				this.computedCosts[i] = new EntityActionComputedCost(costs[i].ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Definition, costs[i]));
			}
		}
		return true;
	}

	public virtual void ServerBeginTurn(PlayerController serverPlayerController)
	{
	}

	public virtual void ServerUpdate(PlayerController playerController)
	{
	}

	public virtual void ServerTurnEnded(PlayerController playerController)
	{
	}

	public virtual void ServerEndTurn()
	{
	}

	public virtual void ServerCancel()
	{
		this.DoCancelAction(false);
	}

	public virtual void ServerTerminate()
	{
	}

	public virtual void Serialize(BinaryWriter writer)
	{
		writer.Write((byte)this.State);
		writer.Write(this.HasTurnBegun);
		writer.Write(this.IsCancelled);
		writer.Write(this.computedCosts.Length);
		for (int i = 0; i < this.computedCosts.Length; i++)
		{
			writer.Write((string)this.computedCosts[i].ResourceName);
			writer.Write(this.computedCosts[i].Value);
		}
	}

	public virtual void Deserialize(BinaryReader reader)
	{
		this.State = (EntityActionState)reader.ReadByte();
		this.HasTurnBegun = reader.ReadBoolean();
		this.IsCancelled = reader.ReadBoolean();
		this.computedCosts = new EntityActionComputedCost[reader.ReadInt32()];
		for (int i = 0; i < this.computedCosts.Length; i++)
		{
			string resourceName = reader.ReadString();
			this.computedCosts[i] = new EntityActionComputedCost(resourceName, reader.ReadSingle());
		}
	}

	// The definition is written by name and the initiator by GUID; both are found again on read and by Load.
	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Id = serializer.SerializeAttribute<ulong>("ID", this.Id);
		this.State = serializer.SerializeAttribute<EntityActionState>("State", this.State);
		this.HasTurnBegun = serializer.SerializeAttribute<bool>("HasTurnBegun", this.HasTurnBegun);
		this.IsCancelled = serializer.SerializeAttribute<bool>("IsCancelled", this.IsCancelled);
		string definitionName = serializer.SerializeAttribute<string>("Definition", (this.Definition != null) ? this.Definition.Name.ToString() : null);
		if (serializer.Mode == Serializer.SerializationMode.Read && !string.IsNullOrEmpty(definitionName))
		{
			this.Definition = EntityActionDefinition.GetEntityActionDefinition(definitionName);
		}
		this.initiatorGUID = serializer.SerializeAttribute<GameEntityGUID>("InitiatorGUID", (this.Initiator != null) ? this.Initiator.GUID : this.initiatorGUID);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Context = serializer.SerializeElement<EntityActionContext>("Context", this.Context);
		this.computedCosts = serializer.SerializeElement<EntityActionComputedCost>("ComputedCosts", this.computedCosts) ?? new EntityActionComputedCost[0];
	}

	public override string ToString()
	{
		return string.Format("{0} #{1} ({2})", this.GetType().Name, this.Id, this.State);
	}

	protected virtual void ClientInitialize()
	{
	}

	// The costs the server computed leave the initiator's stock as the action starts.
	private void ClientPayCosts()
	{
		ICostResolutionContext costResolutionContext = this.Initiator as ICostResolutionContext;
		if (costResolutionContext == null)
		{
			return;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		for (int i = 0; i < this.computedCosts.Length; i++)
		{
			departmentOfTheTreasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, this.computedCosts[i].ResourceName, -this.computedCosts[i].Value);
		}
	}

	protected virtual void ClientStart()
	{
	}

	protected virtual void ClientUpdate()
	{
	}

	protected virtual void ClientCancel()
	{
	}

	protected virtual void ClientTerminate()
	{
	}

	protected virtual void ClientFinalize()
	{
	}
}
