using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This file defines things related to managing and displaying rebellions inside a star system.
/// </summary>
public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
	private static readonly StaticString ImminentThresholdRegistry = new StaticString("Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionImminentThreshold");

	private static readonly StaticString ImminentHysteresisRegistry = new StaticString("Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionImminentHysteresis");

	#region IRebellionValueProvider implementation
	#region settings 
	/// <summary>
	/// Rebellion value cannot go lower than 0
	/// </summary>
	protected const float REBELLION_MIN = 0;
	/// <summary>
	/// Rebellion values cannot exceed this maximum value.
	/// </summary>
	protected const float REBELLION_MAX = 100;

	/// <summary>
	/// This property represents a rebellion trigger value at which the system raises a warning that rebellion will be
	/// triggered after a few more turns.
	/// </summary>
	private float ImminentThreshold
	{
		// A negative cached value means not read yet; the registry is read once and the value is
		// cached.
		get
		{
			if (this.imminentThreshold < 0)
			{
				this.imminentThreshold = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(ImminentThresholdRegistry);
			}

			return this.imminentThreshold;
		}
	}

	/// <summary>
	/// This property represents a hysteresis value used to prevent rebellion imminent warning from literally flickering
	/// on and off endlessly, making for a terrible user experience.
	/// </summary>
	private float ImminentHysteresis
	{
		get
		{
			if (this.imminentHysteresis < 0)
			{
				this.imminentHysteresis = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(ImminentHysteresisRegistry);
			}

			return this.imminentHysteresis;
		}
	}
	#endregion

	#region properties
	/// <summary>
	/// Event triggered when rebellion stat changes.
	/// Needed for UI.
	/// </summary>
	public event Action<object> OnRebellionValueChanged;

	/// <summary>
	/// Gets or sets this system's rebellion value, representing the progress toward starting a rebellion.
	/// From 0 to 100 inclusive.
	/// </summary>
	public float RebellionValue
	{
		get { return rebellionValue; }
		set
		{
			// The change event compares the previous value with the unclamped input, so setting
			// 150 while at 100 still raises it.
			float rebellionChangeValue = rebellionValue;
			rebellionValue = Mathf.Clamp(value, REBELLION_MIN, REBELLION_MAX);

			if (rebellionChangeValue != value)
			{
				if (OnRebellionValueChanged != null)
					OnRebellionValueChanged(this);
			}
		}
	}

	/// <summary>
	/// This propery returns the amount of population to remove when this system suffers from a rebellion.
	/// </summary>
	public virtual int PopulationToRemoveAfterRebellion
	{
		// A rebellion removes a quarter of the population, rounded, and never less than one.
		// Example: 10 gives 3 and 2 gives 1.
		get { return Mathf.Max(Mathf.RoundToInt(PopulationCount * 0.25f), 1); }
	}

	public bool ShouldTriggerRebellion { get; set; }

	public RebellionSuppressionAction[] RebellionSuppressionActions { get; private set; }

	public StaticString RebellionLuxuryResourceName { get; private set; }
	#endregion

	#region public methods
	/// <summary>
	/// Per-turn update of the rebellion progress, raising the imminent rebellion notification when needed.
	/// </summary>
	public void UpdateRebellionStatus()
	{
		// Don't waste time if this system isn't doing anything.
		if (RebellionValue != 0 || CanStartRebellionProgress())
		{
			float triggerValue = this.GetRebellionTriggerValue();
			float progressPerTurn = this.GetRebellionProgressPerTurn();
			this.RebellionValue += progressPerTurn;

			// The warning fires once on entering the band and rearms only after dropping a
			// hysteresis below the threshold, which prevents flicker.
			if (RebellionValue >= ImminentThreshold && RebellionValue < triggerValue)
			{
				if (!this.upcomingRebellionNotified)
				{
					IEventService eventService = Services.GetService<IEventService>();
					eventService.Notify(new EventRebellionImminent(empire, this.Node));
					this.upcomingRebellionNotified = true;
				}
			}
			else if (RebellionValue <= ImminentThreshold - ImminentHysteresis)
			{
				this.upcomingRebellionNotified = false;
			}

			// Reaching the trigger value only makes a rebellion possible, and a random roll
			// against the probability decides it every turn.
			if (RebellionValue >= triggerValue)
			{
				float triggerProbability = this.departmentOfTheInterior.GetRebellionTriggerProbability(this);
				float chanceOfRebellion = UnityEngine.Random.Range(0f, 1f);
				if (chanceOfRebellion <= triggerProbability)
				{
					this.ShouldTriggerRebellion = true;
				}
			}

			// Equality with one turn's progress means the value has just started rising from zero,
			// so a luxury is picked at the start of the build-up.
			if (RebellionValue == progressPerTurn)
			{
				PickRebellionLuxury();
			}
		}
	}

	/// <summary>
	/// Updates all potential anti-rebellion actions carried out by this system.
	/// </summary>
	public void UpdateRebellionSuppressionActions()
	{
		// Count down the active actions, if any.
		for (int i = 0; i < RebellionSuppressionActions.Length; i++)
		{
			RebellionSuppressionAction action = RebellionSuppressionActions[i];
			if (action.Duration > 0)
			{
				// Durations of zero are inactive; StopAction runs exactly on the turn the
				// countdown reaches zero.
				action.Duration--;
				if (action.Duration == 0)
				{
					// Stop the action now that it has expired.
					action.StopAction();
				}
			}
		}
	}

	/// <summary>
	/// Returns the rebellion progress of this system for one turn, negative when the rebellion recedes.
	/// </summary>
	public float GetRebellionProgressPerTurn()
	{
		if (this.departmentOfDomesticAffairs == null || this.departmentOfDomesticAffairs.Senate == null)
		{
			return 0f;
		}

		if (this.Node.IsLocked)
		{
			return 0f;
		}

		StaticString propertyName;
		int direction;
		float minimumRebellionIndex = this.empire.GetPropertyValue(SimulationProperties.Empire.HappinessStatusMinimumRebellionIndex);
		// Happiness at or below the empire's minimum rebellion index makes rebellion grow; above
		// it, rebellion decays.
		if (this.CurrentHappinessStatus.Index <= minimumRebellionIndex)
		{
			propertyName = SimulationProperties.Senate.RebellionStarSystemIncreasePerTurn;
			direction = 1;
		}
		else
		{
			propertyName = SimulationProperties.Senate.RebellionStarSystemDecreasePerTurn;
			direction = -1;
		}

		return direction * this.departmentOfDomesticAffairs.Senate.GetPropertyValue(propertyName);
	}

	/// <summary>
	/// Returns the rebellion value at which a rebellion may start.
	/// </summary>
	public float GetRebellionTriggerValue()
	{
		if (this.departmentOfDomesticAffairs == null || this.departmentOfDomesticAffairs.Senate == null)
		{
			// Without a senate the trigger is infinite, so a rebellion can never start.
			return float.PositiveInfinity;
		}

		return this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireTriggerValue);
	}
	#endregion

	#region events
	public void OnRebelliousFleetCreated(object sender, TicketRaisedEventArgs args)
	{
		OrderCreateFleet order = args.Order as OrderCreateFleet;

		if (order != null)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

			Fleet fleet = null;
			if (gameEntityRepositoryService.TryGetValue(order.FleetGUID, out fleet))
			{
				IEventService eventService = Services.GetService<IEventService>();
				eventService.Notify(new EventRebellionRogueFleetCreated(empire, fleet.GetGameNode() as StarSystemNode, fleet));
			}
		}
	}
	#endregion

	#region private methods
	/// <summary>
	/// Saved durations are matched to the actions by name and then discarded; unknown names are
	/// ignored.
	/// </summary>
	private void LoadRebellion()
	{
		this.RebellionSuppressionActions = new RebellionSuppressionAction[]
		{
			new RebellionSuppressionAction_InvestManpower(this),
			new RebellionSuppressionAction_InvestLuxury(this)
		};

		if (this.rebellionSuppressionActionDurations != null)
		{
			foreach (KeyValuePair<StaticString, int> duration in this.rebellionSuppressionActionDurations)
			{
				for (int index = 0; index < this.RebellionSuppressionActions.Length; ++index)
				{
					RebellionSuppressionAction rebellionSuppressionAction = this.RebellionSuppressionActions[index];
					if (rebellionSuppressionAction.Name == duration.Key)
					{
						rebellionSuppressionAction.Duration = duration.Value;
						break;
					}
				}
			}
			this.rebellionSuppressionActionDurations = null;
		}
	}

	private bool CanStartRebellionProgress()
	{
		return !this.IsUnderSiege
			&& !this.IsBeingInvaded
			&& this.HasFullOwnership()
			&& !this.Node.IsLocked;
	}

	/// <summary>
	/// The pick favours luxuries the empire has discovered. Failing that, it takes any level-1
	/// luxury present in this galaxy, and it logs an error and keeps the previous name when none
	/// exists.
	/// </summary>
	private void PickRebellionLuxury()
	{
		// Only major empires can spawn fleets. Sophon etc. have no such power.
		MajorEmpire majorEmpire = this.Empire as MajorEmpire;

		if (majorEmpire == null)
		{
			return;
		}

		// Add all luxury resources with LuxuryState.Discovered
		ResourceDefinition[] resourceDefinitions = Databases.GetDatabase<ResourceDefinition>(false).GetValues();
		List<LuxuryResourceDefinition> luxuriesThatLuxuriousPlebs = new List<LuxuryResourceDefinition>();
		List<LuxuryResourceDefinition> luxuriesThatEmpireHas = new List<LuxuryResourceDefinition>();

		for (int index = 0; index < resourceDefinitions.Length; ++index)
		{
			LuxuryResourceDefinition luxuryResourceDefinition = resourceDefinitions[index] as LuxuryResourceDefinition;

			if (luxuryResourceDefinition == null || luxuryResourceDefinition.ResourceType != ResourceDefinition.Type.Luxury)
			{
				continue;
			}

			luxuriesThatLuxuriousPlebs.Add(luxuryResourceDefinition);

			if (majorEmpire.GetLuxuryState(luxuryResourceDefinition.Name) >= LuxuryState.Known)
			{
				luxuriesThatEmpireHas.Add(luxuryResourceDefinition);
			}
		}

		if (luxuriesThatEmpireHas.Count == 0)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Galaxy galaxy = (gameService.Game as global::Game).Galaxy;

			for (int luxIndex = 0; luxIndex < luxuriesThatLuxuriousPlebs.Count; luxIndex++)
			{
				LuxuryResourceDefinition luxuryResourceDefinition = luxuriesThatLuxuriousPlebs[luxIndex];
				if (luxuryResourceDefinition.Level == 1 && galaxy.IsLuxuryExistent(luxuryResourceDefinition.Name))
				{
					luxuriesThatEmpireHas.Add(luxuryResourceDefinition);
				}
			}
		}

		if (luxuriesThatEmpireHas.Count == 0)
		{
			Diagnostics.LogError("Failed to choose a luxury for {0} rebellion", this.LocalizedName);
			return;
		}

		// Select luxury randomly from those that the empire has or failing that the luxuries that should be present on this instance of the galaxy.
		int rebelliousLuxuryIndex = UnityEngine.Random.Range(0, luxuriesThatEmpireHas.Count);

		// And here it is! We can annoy people for this one now.
		RebellionLuxuryResourceName = luxuriesThatEmpireHas[rebelliousLuxuryIndex].Name;
	}

	#endregion
	#endregion
}
