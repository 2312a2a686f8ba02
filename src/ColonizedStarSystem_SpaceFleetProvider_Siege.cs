/*
 * Starts sieges from the server side and marks siege state stale when docked fleets change.
 * ServerStartSiegeIFN does nothing unless the empire has a server controller, the system is not
 * already under siege and the siege action definition says it can be executed here. It then posts
 * an entity action order for this system. The siege action definition is looked up in the database
 * once and cached in a private field.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;

/// <summary>
/// A star system can siege other star systems.
/// </summary>
public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	#region ISpaceFleetProvider implementation

	public bool SiegeDirty { get; set; }

	/// <summary>
	/// Cached on first access; the assert fires when the database lacks the referenced action. The
	/// cast yields null if the entry is of another definition type.
	/// </summary>
	private SiegeStarSystemActionDefinition SiegeStarSystemActionDefinition
	{
		get
		{
			if (this.privateSiegeStarSystemActionDefinition == null)
			{
				IDatabase<EntityActionDefinition> entityActionDefinitionDatabase = Databases.GetDatabase<EntityActionDefinition>(false);
				Game.AssertNotNull(entityActionDefinitionDatabase);

				EntityActionDefinition entityActionDefinition;
				bool success = entityActionDefinitionDatabase.TryGetValue(SiegeStarSystemAction.ActionDefinitionReference, out entityActionDefinition);
				Game.Assert(success, "Could not retrieve EntityActionDefinition '{0}'", SiegeStarSystemAction.ActionDefinitionReference);

				this.privateSiegeStarSystemActionDefinition = entityActionDefinition as SiegeStarSystemActionDefinition;
			}

			return this.privateSiegeStarSystemActionDefinition;
		}
	}

	public void ServerStartSiegeIFN()
	{
		if (this.Empire == null || this.Empire.PlayerControllers.Server == null)
		{
			return;
		}

		if (this.IsUnderSiege)
		{
			return;
		}

		if (!this.SiegeStarSystemActionDefinition.CanBeExecuted(this))
		{
			return;
		}

		Order order = new global::OrderEntityAction(this.empireIndex, this.SiegeStarSystemActionDefinition.Name, this, null);
		this.Empire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// Docked fleet changes may start or end a siege and change orbiting fleet effects, so both are
	/// flagged for recomputation.
	/// </summary>
	private void Node_DockedFleetsModified(object sender, EventArgs e)
	{
		this.SiegeDirty = true;
		this.OrbitingFleetEffectsDirty = true;
	}
	#endregion

}
