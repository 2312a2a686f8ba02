/*
 * Lets a colony spawn its ships at another system. CanSpawnShipsElsewhere is true only for live
 * colonies of an empire with ghost systems unlocked. CanBeAShipSpawnPoint accepts only ghost
 * systems that are not being invaded, and it reports those two failures through failureInfos.
 * SetShipsSpawnPoint stores the chosen system and its GUID and raises ShipsSpawnPointChanged;
 * unlike the population spawn point, the old and new points are not notified.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

/// <summary>
/// A star system can spawn ships elsewhere.
/// </summary>
public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	public event System.Action ShipsSpawnPointChanged;

	public Fleet LastSpawnedFleet { get; set; }

	/// <summary>
	/// Null when no spawn point is set; the serialized GUID is kept in step by SetShipsSpawnPoint.
	/// </summary>
	public ColonizedStarSystem ShipsSpawnPoint { get; private set; }

	#region ISpaceFleetProvider implementation
	public bool CanSpawnShipsElsewhere
	{
		get
		{
			if (this.Destroyed)
			{
				return false;
			}

			if (this.Empire == null)
			{
				return false;
			}

			if (!this.Empire.HasGhostSystems)
			{
				return false;
			}

			if (this.State != StarSystemState.Colony)
			{
				return false;
			}

			return true;
		}
	}

	public bool CanBeAShipSpawnPoint(List<FailureInfo> failureInfos = null)
	{
		if (this.Destroyed)
		{
			return false;
		}

		if (this.Empire == null)
		{
			return false;
		}

		// Ghosts must be unlocked.
		if (!this.Empire.HasGhostSystems)
		{
			return false;
		}

		if (this.State != StarSystemState.Ghost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntGhost, failureInfos);
			return false;
		}

		if (this.IsBeingInvaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingInvaded, failureInfos);
			return false;
		}

		return true;
	}

	public void SetShipsSpawnPoint(ColonizedStarSystem shipsSpawnPoint)
	{
		this.ShipsSpawnPoint = shipsSpawnPoint;
		// The GUID is Zero when the spawn point is cleared.
		this.shipsSpawnPointGUID = (this.ShipsSpawnPoint != null) ? this.ShipsSpawnPoint.GUID : GameEntityGUID.Zero;

		if (this.ShipsSpawnPointChanged != null)
		{
			this.ShipsSpawnPointChanged();
		}
	}
	#endregion
}
