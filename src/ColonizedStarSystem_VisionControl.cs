/*
 * Exposes the star system as a vision and fog of war source. Vision range and fog radius come from
 * simulation properties. Writes through the IVisionEntityController interface set the base value,
 * mark the matching dirty flag and refresh the simulation. Vision is inactive while the node is
 * blacked out. Fog of war changes are kept as a diff of old and new radius and position for the
 * controller to apply.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// StarSystem Vision and FogOfWar mecanics are controled by the VisibilityController server side and by the
/// SimulationDrain client side.
/// </summary>
public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	#region IGameEntityWithVision implementation
	public Cyrotor.Unity.Framework.GalaxyPosition GalaxyPosition
	{
		get { return this.Node.GalaxyPosition; }
	}

	/// <summary>
	/// Blackout of the node suppresses vision even when the stored flag is true.
	/// </summary>
	public bool VisionActive
	{
		get
		{
			if (!this.visionActive)
			{
				return false;
			}

			if (this.Node != null && this.Node.IsBlackedOut)
			{
				return false;
			}

			return true;
		}
		set { this.visionActive = value; }
	}

	public bool VisionDirty { get; set; }

	public float VisionRange
	{
		get { return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange); }
	}

	#endregion

	#region IVisionEntityController implementation

	// Vision range is managed by the VisibilityController
	float IVisionEntityController.VisionRange
	{
		get { return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange); }
		set
		{
			SetPropertyBaseValue(SimulationProperties.StarSystem.VisionRange, value);
			this.VisionDirty = true;
			this.Refresh(false);
		}
	}

	// FogOfWar Visibility is managed by the VisibilityController server side
	// and by the SimulationDrain client side.
	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	/// <summary>
	/// The fog radius never falls below the vision range: with vision 5 and fog range 3 it is 5.
	/// </summary>
	public float FogOfWarRadius { get { return Mathf.Max(this.VisionRange, this.GetPropertyValue(SimulationProperties.StarSystem.FogOfWarRange)); } }

	float IVisionEntityController.FogOfWarRadius
	{
		get { return this.FogOfWarRadius; }
		set
		{
			SetPropertyBaseValue(SimulationProperties.StarSystem.FogOfWarRange, value);
			this.SetFogOfWarDirty();
			this.Refresh(false);
		}
	}

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	public float VisionStrength
	{
		get { return 0f; }
	}
	#endregion

	#region ScanPower, CanShareVision and AntiVisionStrength
	// A star system can share its vision when it has no anti-vision strength.
	public bool CanShareVision { get { return AntiVisionStrength <= 0f; } }
	#endregion

	#region Methods
	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		this.VisionActive = visionActive;
		this.FogOfWarActive = fogOfWarProviderActive;
	}

	public void SetVisionAndFogOfWarDirty()
	{
		this.VisionDirty = true;
		this.SetFogOfWarDirty();
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		FogOfWarDiffData = fogOfWarDiff;
		this.FogOfWarDirty = true;
	}

	/// <summary>
	/// On the first change since the last clean state, the previous "new" values become the old
	/// side of the diff. Later changes before a clean keep the original old side and replace only
	/// the new values, so the diff spans every change made in between.
	/// </summary>
	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		if (!this.FogOfWarDirty)
		{
			this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.NewFogOfWarRadius, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
			this.FogOfWarDirty = true;
		}
		else
		{
			this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.LastFogOfWarRadius, newRadius, this.FogOfWarDiffData.LastGalaxyPosition, newGalaxyPosition);
		}
	}
	#endregion Methods
}
