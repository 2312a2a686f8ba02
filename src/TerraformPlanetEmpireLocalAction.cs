/*
 * Turns a planet into the terraformed state described by an industry constructible when the
 * construction-based empire action ends, or restores it when the constructible carries the
 * destroyed tag. Load resolves the net property name from the initiating fleet action's definition
 * and the constructible from the industry database, then hooks planet events and registers this
 * action as the planet's terraformation in progress. Release undoes that registration. If the
 * planet is terraformed or newly colonized while the action is at or before its Main state, the
 * action cancels itself.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;

public class TerraformPlanetEmpireLocalAction : PlanetConstructionEmpireLocalAction
{
    public static readonly StaticString InitiateActionDefinitionReference = "InitiateTerraformPlanetFleetAction";
    public static readonly StaticString InitiateRestoreActionDefinitionReference = "InitiateRestorePlanetFleetAction";
    public static readonly StaticString ActionDefinitionReference = "TerraformPlanetEmpireLocalAction";
    public static readonly StaticString RestoreActionDefinitionReference = "RestorePlanetEmpireLocalAction";

    /// <summary>
    /// Filled by Load from the initiating definition and returned by NetPropertyName; it is null
    /// before Load runs.
    /// </summary>
    private StaticString netPropertyName;

    public TerraformPlanetEmpireLocalAction(ulong entityActionID, TerraformPlanetEmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedPlanetConstructible context)
			: base(entityActionID, definition, initiator, context)
		{
		}

#region Protected Constructors and Destructors

    protected TerraformPlanetEmpireLocalAction()
    {
    }

#endregion

#region Public Properties

    public PlanetTerraformationDefinition PlanetTerraformationDefinition
    {
        get
        {
            return this.Constructible as PlanetTerraformationDefinition;
        }
    }

#endregion

#region Protected Properties

    protected override StaticString NetPropertyName
    {
        get
        {
            return this.netPropertyName;
        }
    }

#endregion

#region Public Methods and Operators

    /// <summary>
    /// Returns false when the context or definition is missing, when the constructible name is not
    /// in the IndustryConstructibleElement database, or when base.Load fails. Constructible and
    /// IsRestoration are set before base.Load is called.
    /// </summary>
    public override bool Load()
    {
        if (this.Context == null || this.Definition == null)
        {
            return false;
        }

        EntityActionContext_InitiatedPlanetConstructible entityActionContext_InitiatedPlanetConstructible = this.Context as EntityActionContext_InitiatedPlanetConstructible;
        Game.AssertNotNull(entityActionContext_InitiatedPlanetConstructible);
        InitiateTerraformationEmpireActionFleetActionDefinition initiateTerraformationEmpireActionFleetActionDefinition = entityActionContext_InitiatedPlanetConstructible.InitiateActionDefinition as InitiateTerraformationEmpireActionFleetActionDefinition;
        Game.AssertNotNull(initiateTerraformationEmpireActionFleetActionDefinition);
        this.netPropertyName = initiateTerraformationEmpireActionFleetActionDefinition.NetPropertyName;
        IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
        Game.AssertNotNull(database);
        IndustryConstructibleElement value;
        if (!database.TryGetValue(entityActionContext_InitiatedPlanetConstructible.ConstructibleName, out value))
        {
            Game.LogError("Could not retrieve IndustryConstructibleElement '{0}'", new object[]
			{
				entityActionContext_InitiatedPlanetConstructible.ConstructibleName
			});
            return false;
        }

        this.Constructible = (value as PlanetTerraformationDefinition);
        Game.AssertNotNull(this.Constructible);
        // A constructible tagged with DestroyedTag marks this as a restoration rather than a plain
        // terraformation.
        this.IsRestoration = this.Constructible.Tags.Contains(InitiateTerraformationEmpireActionFleetActionDefinition.DestroyedTag);
        if (!base.Load())
        {
            return false;
        }

        // The handlers added here have to be removed again in Release, which also clears
        // TerraformationInProgress.
        if (this.planet != null)
        {
            this.planet.OnTerraformed += this.Planet_OnTerraformed;
            this.planet.OnColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
            this.planet.TerraformationInProgress = this;
            this.planet.OnChangePlanetConstructionStatus();
        }

        return true;
    }

    /// <summary>
    /// Unhooks the planet and clears its in-progress marker before base.Release runs.
    /// </summary>
    public override void Release()
    {
        if (this.planet != null)
        {
            this.planet.OnTerraformed -= this.Planet_OnTerraformed;
            this.planet.OnColonizedPlanetChanged -= this.Planet_OnColonizedPlanetChanged;
            this.planet.TerraformationInProgress = null;
            this.planet.OnChangePlanetConstructionStatus();
        }

        base.Release();
    }

#endregion

#region Protected Methods

    /// <summary>
    /// Applies the terraformation to the context planet and, for a restoration, records the
    /// restoring empire. It then raises EventJuggernautLocalActionEnded before the base
    /// termination.
    /// </summary>
    protected override void ClientTerminate()
    {
        EntityActionContext_InitiatedPlanetConstructible entityActionContext_InitiatedPlanetConstructible = this.Context as EntityActionContext_InitiatedPlanetConstructible;
        Game.AssertNotNull(entityActionContext_InitiatedPlanetConstructible);
        entityActionContext_InitiatedPlanetConstructible.Planet.Terraform(this.PlanetTerraformationDefinition, this.Empire);
        if (this.IsRestoration)
        {
            entityActionContext_InitiatedPlanetConstructible.Planet.EmpireWhoRestoredIndex = this.Empire.Index;
        }

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventJuggernautLocalActionEnded(this.Initiator.GetEmpire(), this.GameNode, this.Definition.Name));
        base.ClientTerminate();
    }

#endregion

#region Private Methods

    /// <summary>
    /// Any terraformation of the planet cancels this action, provided it has not moved past Main in
    /// the state order.
    /// </summary>
    private void Planet_OnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        if (this.State <= EntityActionState.Main)
        {
            this.CancelAction(false);
        }
    }

    /// <summary>
    /// Only a change to a non-null colonized planet cancels the action; the planet losing its
    /// colony is ignored.
    /// </summary>
    private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
    {
        if (e.NewColonizedPlanet == null)
        {
            return;
        }

        if (this.State <= EntityActionState.Main)
        {
            this.CancelAction(false);
        }
    }

#endregion

#region Properties and Indexers

    /// <summary>
    /// Set in Load from the constructible's tags, and used in ClientTerminate to decide whether to
    /// record the restoring empire.
    /// </summary>
    public bool IsRestoration { get; private set; }

#endregion
}
