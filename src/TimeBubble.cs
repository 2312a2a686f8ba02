/*
 * A time bubble is a simulation object that an empire places on a galaxy node for a number of
 * turns. It applies its definition's descriptors to the star system node, to colonized star
 * systems at that node position and to fleets docked there. The constructor fixes the node
 * position, the remaining turns and vision, and builds the simulation object. Load must come next:
 * it attaches the bubble to the empire, resolves GameNode and subscribes to docked-entity and
 * colonized-system changes. OnBubbleCreated and OnBubbleDestroyed add or remove effects on all
 * current targets, the handlers keep later arrivals and departures in step, and Release
 * unsubscribes.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class TimeBubble : SimulationObjectWrapper, IGameEntityWithVision, IVisibleEntity, IGalaxyEntityMappingOverride, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	/// <summary>
	/// Set in Load and cleared in Release. ApplyEffectsOnAllTargets reads it, so effects can only
	/// be applied after Load.
	/// </summary>
	protected IColonizedStarSystemRepositoryService systemRepositoryService;

	/// <summary>
	/// Looked up in BuildSimulationObject and shared by every time bubble.
	/// </summary>
	private static readonly StaticString ClassDescriptorReference = "ClassTimeBubble";

	public TimeBubble(GameEntityGUID guid, TimeBubbleDefinition definition, Empire empire, GameNode node)
		: base(string.Format("{0}#{1}", definition.Name, node.GUID))
	{
		this.GUID = guid;
		this.Definition = definition;
		this.NodePosition = node.NodePosition;
		// The duration is scaled by the empire's game speed multiplier and rounded up; for
		// example, a Duration of 3 with a multiplier of 1.5 gives 4.5, so 5 turns.
		this.TurnRemaining = Mathf.CeilToInt((float)((float)definition.Duration * ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
		this.SetVisionActive(visionActive: true, fogOfWarProviderActive: true);
		IGameService service = Services.GetService<IGameService>();
		Game game = service.Game as Game;
		// Visibility is sized by the current game's empire count.
		this.Visibility = new EntityVisibility(game.EmpiresCount);
		// Must come after Definition is set, because it reads Definition.TypeDescriptor.
		this.BuildSimulationObject();
	}

	protected TimeBubble()
	{
		// Leaves the rest of the state for the serialize methods and Load to fill.
		this.FogOfWarActive = true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// GameNode and Empire are not serialized. Load rebuilds them from the stored NodePosition
		// and the empire it is given.
		this.GUID = serializer.SerializeAttribute("GUID", this.GUID);
		this.NodePosition = serializer.SerializeAttribute("NodePosition", this.NodePosition);
		this.VisionActive = serializer.SerializeAttribute("VisionActive", this.VisionActive);
		this.TurnRemaining = serializer.SerializeAttribute("TurnRemaining", this.TurnRemaining);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The definition is stored as a database reference under "ModuleReference" and resolved
		// back through the TimeBubbleDefinition database.
		this.Definition = (TimeBubbleDefinition)serializer.SerializeElement("ModuleReference", new DatabaseElementSerializer<TimeBubbleDefinition>(this.Definition, Databases.GetDatabase<TimeBubbleDefinition>()));
		this.Visibility = serializer.SerializeElement("Visibility", this.Visibility);
	}

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			// Reads GameNode, so it is only usable after Load.
			return this.GameNode.GalaxyPosition;
		}
	}

	#region IVisionEntity Implementation

	public bool VisionActive { get; set; }

	public bool VisionDirty { get; set; }

	public float VisionRange { get { return GetPropertyValue(SimulationProperties.TimeBubble.VisionRadius); } }
	#endregion
	#region IFogOfWarProviderEntity Implementation

	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	public float FogOfWarRadius { get { return GetPropertyValue(SimulationProperties.TimeBubble.FogOfWarRadius); } }
	#endregion
	#region IGameEntityWithVision Implementation

	public float AntiVisionStrength { get { return 0; } }

	public float VisionStrength { get { return 0; } }

	public bool CanShareVision { get { return true; } }

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }


	public EntityVisibility Visibility { get; set; }

	public bool VisibilityActive { get { return true; } }

	public bool VisibilityDirty { get; set; }

	public float VisibilityRadius { get { return GameNode.VisibilityRadius; } }

	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		this.VisionActive = visionActive;
		this.FogOfWarActive = fogOfWarProviderActive;
	}

	public void SetVisionAndFogOfWarDirty()
	{
		// Marks vision dirty and records a fog diff toward the current radius and position.
		this.VisionDirty = true;

		this.SetFogOfWarDirty();
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		this.FogOfWarDiffData = fogOfWarDiff;
		this.FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		// The previous diff's new radius and position become the old values here, so successive
		// calls chain one move onto the next.
		this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.NewFogOfWarRadius, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		this.FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty()
	{
		// Uses the current radius and GalaxyPosition, so it needs GameNode to be set.
		this.SetFogOfWarDirty(this.FogOfWarRadius, GalaxyPosition);
	}


	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}

	#endregion
	#region IGameEntity implementation

	public GameEntityGUID GUID { get; private set; }

	#endregion

	public TimeBubbleDefinition Definition { get; set; }

	public Empire Empire { get; private set; }

	public GameNode GameNode { get; set; }

	public StarSystemNode StarSystemNode
	{
		get { return this.GameNode as StarSystemNode; }
	}

	public NodePosition NodePosition { get; private set; }

	public int TurnRemaining { get; set; }


	public virtual void Load(Empire empire)
	{
		Visibility.Load(this);

		this.Empire = empire;

		// Add the time bubble as a child of the empire.
		this.Empire.AddChild(this);
		// The non-silent refresh lets the empire's simulation take the new child into account.
		this.Empire.Refresh(silent: false);

		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		// GameNode comes from the saved NodePosition. GalaxyPosition, fog updates and effect
		// application all depend on it.
		this.GameNode = positioningService.GetGameNode(this.NodePosition);

		// Register to the node's docked entities changes so the effects follow the fleets docked at the node.
		this.GameNode.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;

		systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(systemRepositoryService);

		systemRepositoryService.OnColonizedStarSystemCollectionChanged += ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;

		// Runs last because it reads GameNode's position, which is only known after the lookup
		// above.
		SetVisionAndFogOfWarDirty();
	}

	public virtual void OnBubbleCreated()
	{
		// Puts the bubble on the owning empire's exposed visibility layer.
		Visibility.SetLayer(this.Empire, EntityVisibility.Layer.Exposed, false, false);

		Definition.OnBubbleCreated(this);
		// The definition hook runs before the effects reach the node, the colonized systems and
		// the docked fleets.
		ApplyEffectsOnAllTargets(CollectionChangeAction.Add);

		// A sound plays only when the owner is the local player's empire.
		if (this.Empire == global::Gui.PlayerEmpire)
		{
			Gui.PlaySound(3311459218u);
		}
	}

	public virtual void OnBubbleDestroyed()
	{
		Definition.OnBubbleDestroyed(this);
		// Mirrors OnBubbleCreated: the hook runs first, then the descriptors are removed from
		// every current target.
		ApplyEffectsOnAllTargets(CollectionChangeAction.Remove);
		
		if (this.Empire == global::Gui.PlayerEmpire)
		{
			Gui.PlaySound(2825401778u);
		}
	}

	public virtual void Release()
	{
		// The null checks let Release run even if Load never did, and stop later events from
		// reaching a released bubble.
		if (this.systemRepositoryService != null)
		{
			this.systemRepositoryService.OnColonizedStarSystemCollectionChanged -= this.ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;
			this.systemRepositoryService = null;
		}

		if (GameNode != null)
		{
			GameNode.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
			GameNode = null;
		}

		Empire = null;
	}

	#region IGalaxyEntityMappingOverride Implementation

	bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
	{
		// Matches ClassDescriptorReference, the same class name used for the simulation
		// descriptor.
		mappingName = "ClassTimeBubble";
		return true;
	}

	bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		string name = this.Definition.Name;
		string subString = "TimeBubble";
		// The definition name must start with "TimeBubble", and the remainder is registered as
		// Name; for example, "TimeBubbleAlpha" registers "Alpha".
		Data.Assert(name.StartsWith(subString));
		string value = name.Substring(subString.Length);
		context.Register("Name", value);
		return true;
	}

	#endregion

	private void ApplyEffects(Cyrotor.Unity.Simulation.SimulationObject targetSimulationObject)
	{
		// Adds every descriptor from the definition, then refreshes the target once instead of
		// after each descriptor.
		for (int i = 0; i < this.Definition.Descriptors.Length; i++)
		{
			targetSimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
		}
		targetSimulationObject.Refresh();
	}

	private void RemoveEffects(Cyrotor.Unity.Simulation.SimulationObject targetSimulationObject)
	{
		for (int i = 0; i < this.Definition.Descriptors.Length; i++)
		{
			targetSimulationObject.RemoveDescriptor(this.Definition.Descriptors[i]);
		}
		targetSimulationObject.Refresh();
	}

	private void ApplyEffectsOnAllTargets(CollectionChangeAction action)
	{
		// Only a GameNode that is a StarSystemNode receives effects on the node itself; on any
		// other node, effects reach only colonized systems and docked fleets.
		if (this.StarSystemNode != null)
		{
			if (action == CollectionChangeAction.Add)
			{
				ApplyEffects(this.StarSystemNode.SimulationObject);
			}
			else if (action == CollectionChangeAction.Remove)
			{
				RemoveEffects(this.StarSystemNode.SimulationObject);
			}
		}

		// The colonized systems are looked up by this bubble's node position.
		foreach (ColonizedStarSystem colonizedStarSystem in this.systemRepositoryService.GetValues(this.NodePosition))
		{
			this.OnColonizedStarSystemCollectionChange(colonizedStarSystem, action);
		}

		foreach (Fleet fleet in this.GameNode.DockedEntities)
		{
			OnDockedFleetCollectionChange(fleet, action);
		}
	}

	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		Game.AssertNotNull(database);

		SimulationDescriptor classDescriptor;
		if (!database.TryGetValue(TimeBubble.ClassDescriptorReference, out classDescriptor))
		{
			Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] { ClassDescriptorReference });
		}

		this.AddDescriptor(classDescriptor, silent: true);

		Game.AssertNotNull(this.Definition.TypeDescriptor);
		this.AddDescriptor(this.Definition.TypeDescriptor, silent: true);
		this.Refresh(silent: false);
	}

	protected virtual void OnColonizedStarSystemCollectionChange(ColonizedStarSystem colonizedStarSystem, CollectionChangeAction action)
	{
		// Any action other than Add or Remove is ignored.
		if (action == CollectionChangeAction.Add)
		{
			this.ApplyEffects(colonizedStarSystem);
		}
		else if (action == CollectionChangeAction.Remove)
		{
			this.RemoveEffects(colonizedStarSystem);
		}
	}

	protected virtual void OnDockedFleetCollectionChange(Fleet fleet, CollectionChangeAction action)
	{
		if (action == CollectionChangeAction.Add)
		{
			this.ApplyEffects(fleet);
		}
		else if (action == CollectionChangeAction.Remove)
		{
			this.RemoveEffects(fleet);
		}
	}

	private void ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;

		// Skips destroyed systems and systems at other node positions, because the repository
		// event covers every colonized system.
		if (colonizedStarSystem.Destroyed || colonizedStarSystem.NodePosition != this.NodePosition)
			return;

		this.OnColonizedStarSystemCollectionChange(colonizedStarSystem, e.Action);
	}

	private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Fleet fleet = e.Element as Fleet;
		// Docked-entity events are expected to carry fleets, and the assert checks this before
		// effects are applied.
		Game.AssertNotNull(fleet);
		this.OnDockedFleetCollectionChange(fleet, e.Action);
	}
}
