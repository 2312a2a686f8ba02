/*
 * Defines over-time actions that a colonized star system in the outpost state starts on itself,
 * with no context. CheckInitiator requires the outpost state and, when RequiresMigrationFlux is
 * set, an existing migration flux. CheckCosts appends a NumberOfOpponentOutposts variable, taken
 * from the star system repository service, to any caller variables before the base cost check.
 * GetDescriptors exposes the alteration descriptors aimed at the system itself plus the
 * migration-flux descriptors. GetDuration scales the XML Duration by the empire's game speed
 * multiplier.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[XmlRoot("OutpostActionDefinition")]
[XmlType("OutpostActionDefinition")]
public class OutpostActionDefinition : StarSystemActionDefinition, IDescriptorEffectProvider
{
	public  readonly static StaticString ReadOnlyDefaultClass = "ClassColonizedStarSystem";

	/// <summary>
	/// Cache that the property below resolves from MigrationFluxSimulationDescriptorReference.
	/// </summary>
	private SimulationDescriptor[] migrationFluxSimulationDescriptors;

	#region Properties

	[XmlIgnore]
	public SimulationDescriptor[] MigrationFluxSimulationDescriptors
	{
		get
		{
			// The helper gets the cache field by ref, so descriptors it resolves can be kept for
			// later calls.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(MigrationFluxSimulationDescriptorReference, ref migrationFluxSimulationDescriptors);
		}
	}

	[XmlElement(ElementName = "MigrationFluxSimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] MigrationFluxSimulationDescriptorReference { get; private set; }
	/// <summary>
	/// This property is get-only, so XML serialization skips it, and it always returns the
	/// ClassColonizedStarSystem constant.
	/// </summary>
	public StaticString DefaultClass { get { return ReadOnlyDefaultClass; } }

	[XmlAttribute]
	[System.ComponentModel.DefaultValue(false)]
	public bool RequiresMigrationFlux { get; private set; }

	/// <summary>
	/// This action doesn't need a context as it always acts on the initiator.
	/// </summary>
	public override bool IsContextNeeded { get { return false; } }

	/// <summary>
	/// This action cannot find contexts.
	/// </summary>
	public override bool IsAbleToFindAvailableContexts { get { return false; } }

	/// <summary>
	/// This action is over time.
	/// </summary>
	public override bool ActionOverTime { get { return true; } }

	/// <summary>
	/// Base duration of the action, before the game speed multiplier.
	/// </summary>
	[XmlAttribute]
	public int Duration { get; set; }

	#endregion

	#region IDescriptorEffectProvider
	/// <summary>
	/// Get the modifier descriptors.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (EntityFilters != null)
		{
			for (int indexFilter = 0; indexFilter < EntityFilters.Length; indexFilter++)
			{
				EntityFilterDefinition filterDefinition = EntityFilters[indexFilter];
				// Only filters located on Self contribute descriptors, and only from alterations
				// that are SimulationEntityAlterationDefinition; other alteration types are
				// skipped.
				if (filterDefinition.Location == EntityLocationType.Self && filterDefinition.AlterationDefinitions != null)
				{
					for (int indexAlteration = 0; indexAlteration < filterDefinition.AlterationDefinitions.Length; indexAlteration++)
					{
						SimulationEntityAlterationDefinition alterationDefinition = filterDefinition.AlterationDefinitions[indexAlteration] as SimulationEntityAlterationDefinition;
						if (alterationDefinition != null)
						{
							yield return (alterationDefinition.SimulationDescriptor);
						}
					}
				}
			}
		}
		// Enumeration is lazy, so the descriptor references are resolved only when iteration
		// reaches this point.
		if (MigrationFluxSimulationDescriptors != null)
		{
			for (int i = 0; i < MigrationFluxSimulationDescriptors.Length; i++)
			{
				yield return MigrationFluxSimulationDescriptors[i];
			}
		}
		yield break;
	}
	/// <summary>
	/// Returns the duration of the action for the specified empire.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		// Example: a Duration of 5 with a multiplier of 1.5 gives 7.5, which rounds up to 8, so a
		// partial turn is never dropped.
		return (int)System.Math.Ceiling(this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
	}
	#endregion

	#region Entity Action
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[] { });
			return null;
		}

		EntityAction outpostAction = new OutpostAction(entityActionID, this, (ColonizedStarSystem)initiator, null);
		return outpostAction;
	}
	#endregion

	#region ActionContext
	/// <summary>
	/// This action cannot be executed.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Every call logs an error and returns null, because the action acts on its initiator
		// alone.
		Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });
		return null;
	}
	#endregion

	#region Validation
	/// <summary>
	/// The initiator must be a star system in the outpost state, with a migration flux when one is required.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
			return false;

		ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(starSystem);
		if (starSystem.State != StarSystemState.Outpost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
			return false;
		}

		// A missing flux fails the check only when RequiresMigrationFlux is set, and that flag is
		// false when the attribute is absent.
		if (RequiresMigrationFlux && starSystem.OutpostMigrationFlux == null)
		{
			FailureInfo.Add(FailureFlags.OutpostHasNoMigrationSource, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Check the construction costs.
	/// </summary>
	protected override bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
	{
		ColonizedStarSystem starSystem = costResolutionContext as ColonizedStarSystem;
		Game.AssertNotNull(starSystem);

		//Code snippet to get number of opponent outposts on node.
		if (interpreterVariables != null)
		{
			// Caller variables come first and the count is appended after them. For example, two
			// incoming variables give a three-element array with NumberOfOpponentOutposts at index
			// 2.
			KeyValuePair<StaticString, object>[] countVariables = GenerateInterpreterVariablesForCostEvaluation(starSystem);
			KeyValuePair<StaticString, object>[] mergedVariables = new KeyValuePair<StaticString, object>[interpreterVariables.Length + countVariables.Length];
			System.Array.Copy(interpreterVariables, mergedVariables, interpreterVariables.Length);
			System.Array.ConstrainedCopy(countVariables, 0, mergedVariables, interpreterVariables.Length, countVariables.Length);
			interpreterVariables = mergedVariables;
		}
		else
		{
			interpreterVariables = GenerateInterpreterVariablesForCostEvaluation(starSystem);
		}

		return base.CheckCosts(costs, costResolutionContext, entityActionContext, interpreterVariables);
	}

	/// <summary>
	/// Uses Cost Interpreter on counting the number of opposing outposts on a node.
	/// </summary>
	public KeyValuePair<StaticString, object>[] GenerateInterpreterVariablesForCostEvaluation(ColonizedStarSystem system)
	{
		IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		KeyValuePair<StaticString, object>[] interpreterVariables = new KeyValuePair<StaticString, object>[1];
		if (service != null && system != null)
		{
			// One is subtracted from the node's outpost count: three outposts on the node give 2,
			// and a single outpost gives 0.
			interpreterVariables[0] = new KeyValuePair<StaticString, object>((StaticString)"NumberOfOpponentOutposts", service.GetNumberOfOutpostOnNode(system.NodePosition) - 1);
		}
		else
		{
			// Without the service or a system, the count falls back to 0, so the interpreter
			// always finds the variable.
			interpreterVariables[0] = new KeyValuePair<StaticString, object>((StaticString)"NumberOfOpponentOutposts", 0);
		}
		return interpreterVariables;
	}
	#endregion
}
