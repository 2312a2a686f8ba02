/*
 * Handles how other empires see this star system. While slaved to its node, the system copies the
 * node's per-empire visibility layers and invisibility flags into its own Visibility. Every change
 * of its own layer then updates planet visibility for hidden home systems, raises discovery events
 * for hidden homes and ghost systems the first time they become visible to a foreign empire, and
 * marks siege and migration data dirty. It also reports the system to commerce and may raise an
 * empire seen event before forwarding the change to OnVisibilityLayerChanged listeners.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

/// <summary>
/// StarSystem Visibility mecanics are controled by the VisibilityController.
/// Note that Its visibility is a slave of its underlying node visibility indexed by empire.
/// StarSystemOwnership changes are also analysed by the VisibilityController.
/// </summary>
public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	#region IVisibleEntity implementation
	public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnVisibilityLayerChanged;

	public EntityVisibility Visibility { get; private set; }

	/// <summary>
	/// True only for the owner's home system when that empire has a hidden home system.
	/// </summary>
	public bool IsHiddenSystem
	{
		get
		{
			if (this.Empire == null || Node == null)
			{
				return false;
			}

			return this.Empire.HasHiddenHomeSystem && Node.HomeSystemEmpireIndex == this.Empire.Index;
		}
	}

	/// <summary>
	/// Visibility is computed independently only when it is not slaved to the node.
	/// </summary>
	public bool VisibilityActive
	{
		get { return !this.visibilitySlaveToNode; }
	}

	public bool VisibilityDirty { get; set; }

	public float VisibilityRadius
	{
		get { return 0f; }
	}

	public float AntiVisionStrength
	{
		get { return lastObservedAntiVisionStrength; }
	}

	/// <summary>
	/// Sets every foreign empire's layer to Unknown; the owner's own layer is left untouched.
	/// </summary>
	public void ResetVisibility()
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);

		for (int i = 0; i < game.EmpiresCount; i++)
		{
			if (this.empire.Index != i)
			{
				Empire empireTarget = game.Empires[i];
				this.Visibility.SetLayer(empireTarget, EntityVisibility.Layer.Unknown, false, false);
			}
		}

		this.VisibilityDirty = true;
	}

	private void OwnVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		bool visibilityFlag = e.Layer > EntityVisibility.Layer.Unknown;
		bool wasVisibleFlag = e.PreviousLayer > EntityVisibility.Layer.Unknown;
		Empire observer = e.MajorEmpire;

		// For hidden home systems, planet visibility follows the system's own layer instead of the
		// node's.
		if (this.IsHiddenSystem)
		{
			if (visibilityFlag != Node.PlanetsVisibility[observer.Index])
			{
				Node.SetPlanetsVisibility(visibilityFlag, observer);
			}

			// The first sighting by a foreign empire notifies both sides and reports the unique
			// planet discovery to the observer.
			if (visibilityFlag && !wasVisibleFlag && this.Empire.Index != observer.Index)
			{
				IEventService ies = Services.GetService<IEventService>();
				if (ies != null)
				{
					ies.Notify(new EventHiddenHomeSystemDetected(observer, this.Empire, this));
					ies.Notify(new EventHiddenHomeSystemDetected(this.Empire, observer, this));

					Node.NotifyUniquePlanetDiscovery(observer);
				}
			}
		}

		// Discovered ghost system.
		if (this.State == StarSystemState.Ghost && visibilityFlag && !wasVisibleFlag && this.Empire.Index != observer.Index)
		{
			IEventService ies = Services.GetService<IEventService>();
			Game.AssertNotNull(ies);
			ies.Notify(new EventGhostSystemDiscoveredOnOwnedSystem(observer, this.empire, Node));
		}


		this.SiegeDirty = true;
		this.SetMigrationDirty();
		this.UpdateEmpireSeen(e.MajorEmpire);
		DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(this);

		if (OnVisibilityLayerChanged != null)
		{
			OnVisibilityLayerChanged(this, e);
		}
	}

	private void NodeVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (this.visibilitySlaveToNode)
		{
			this.Visibility.SetLayer(e.MajorEmpire, e.Layer);
		}
	}

	private void NodeVisibility_OnInvisibilityChanged(object sender, EntityInvisibilityChangedEventArgs e)
	{
		if (this.visibilitySlaveToNode)
		{
			this.Visibility.SetInvisible(e.EmpireIndex, e.Invisible);
		}
	}

	/// <summary>
	/// This method sends events when a system is discovered by an empire.
	/// </summary>
	private void UpdateEmpireSeen(Empire lookingEmpire)
	{
		if (this.Destroyed || this.Empire == null)
		{
			return;
		}

		if (lookingEmpire == this.Empire)
		{
			return;
		}

		if (this.Node.Visibility[lookingEmpire] < EntityVisibility.Layer.Visible)
		{
			// Not seen by this empire.
			return;
		}

		if (!this.Node.PlanetsVisibility[lookingEmpire.Index])
		{
			// Can't 'see' the system from afar.
			return;
		}

		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventEmpireSeen(lookingEmpire, this.Empire, this, this));
	}
	#endregion
}
