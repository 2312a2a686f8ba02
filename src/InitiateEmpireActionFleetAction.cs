/// <summary>
/// On the server, lets a fleet action start an empire-level action. It looks up the definition
/// named by EmpireLocalActionReference and builds that definition's context for the fleet's empire
/// from the target entity, this definition, the fleet and this action's context. It fails if that
/// context is null, or if CanBeExecuted refuses, in which case it logs a warning. On success it
/// posts an OrderEntityAction through the empire's server player controller and reports true; the
/// fleet action does no further work itself. ToString appends the target entity context to the base
/// text.
/// </summary>
public class InitiateEmpireActionFleetAction : FleetAction
{
	public InitiateEmpireActionFleetAction(ulong entityActionID, InitiateEmpireActionFleetActionDefinition definition, Fleet initiator, EntityActionContext_IGameEntity context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected InitiateEmpireActionFleetAction()
		: base()
	{
	}

	public EntityActionContext_IGameEntity Context_IGameEntity
	{
		get
		{
			return this.Context as EntityActionContext_IGameEntity;
		}
	}

	protected InitiateEmpireActionFleetActionDefinition InitiateEmpireActionFleetActionDefinition
	{
		get
		{
			return this.Definition as InitiateEmpireActionFleetActionDefinition;
		}
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(this.InitiateEmpireActionFleetActionDefinition.EmpireLocalActionReference);
		Game.AssertNotNull(entityActionDefinition);
		EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(this.Fleet.Empire, new object[]
		{
			Context_IGameEntity.IGameEntity,
			this.InitiateEmpireActionFleetActionDefinition,
			this.Fleet,
			Context
		});
		if (entityActionContext == null)
		{
			return false;
		}
		if (!entityActionDefinition.CanBeExecuted(this.Fleet.Empire, entityActionContext, null, null))
		{
			Game.LogWarning("Could not initiate {0} because CanBeExecuted failed.", new object[]
			{
				entityActionDefinition.GetType()
			});
			return false;
		}
		OrderEntityAction order = new OrderEntityAction(FleetEmpireIndex, entityActionDefinition, this.Fleet.Empire, entityActionContext);
		this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
		return true;
	}

	public override string ToString()
	{
		return string.Format("{0}, Path: {1}", base.ToString(), this.Context_IGameEntity.ToString());
	}
}
