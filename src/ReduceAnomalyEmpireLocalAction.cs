/*
 * Reduces an anomaly on a planet as a planet construction, funded by the fleets' net
 * anomaly-reduction production. Load resolves the AnomalyReductionDefinition named in the context
 * and sets it as Constructible before the base class loads. It then registers itself on the planet
 * as the reduction in progress and listens for changes to the planet's anomalies, which cancel the
 * action while it is at or before Main. On termination it applies the reduction to the context's
 * planet and raises an event naming the action's definition.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

  public class ReduceAnomalyEmpireLocalAction : PlanetConstructionEmpireLocalAction
  {
    public static readonly StaticString InitiateActionDefinitionReference = (StaticString) "InitiateReduceAnomalyFleetAction";

    public AnomalyReductionDefinition AnomalyReductionDefinition
    {
      get
      {
        return this.Constructible as AnomalyReductionDefinition;
      }
    }

    protected override StaticString NetPropertyName
    {
      get
      {
        return SimulationProperties.Fleet.NetAnomalyReductionProduction;
      }
    }

    public ReduceAnomalyEmpireLocalAction(ulong entityActionID, ReduceAnomalyEmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedPlanetConstructible context)
      : base(entityActionID, definition, initiator, context)
    {
    }

    protected ReduceAnomalyEmpireLocalAction()
    {
    }

    public override bool Load()
    {
      IDatabase<AnomalyReductionDefinition> database = Databases.GetDatabase<AnomalyReductionDefinition>(false);
      Diagnostics.Assert(database != null);
      var context_InitiatedPlanetConstructible = this.Context as EntityActionContext_InitiatedPlanetConstructible;
      Diagnostics.Assert(context_InitiatedPlanetConstructible != null);
      AnomalyReductionDefinition reductionDefinition;
      // An unknown name fails Load before base.Load runs, so none of the base class's event
      // handlers are attached.
      if (!database.TryGetValue(context_InitiatedPlanetConstructible.ConstructibleName, out reductionDefinition))
      {
        Diagnostics.LogError("Could not retrieve AnomalyReductionDefinition '{0}'", new object[1]
        {
          (object) context_InitiatedPlanetConstructible.ConstructibleName
        });
        return false;
      }
      this.Constructible = (IConstructible) reductionDefinition;
      Diagnostics.Assert(this.Constructible != null);
      if (!base.Load())
        return false;
      // The planet is set by a successful base.Load; the planet's status is refreshed after the
      // action registers itself, and again when Release clears it.
      if (this.planet != null)
      {
        this.planet.AnomaliesCollectionChanged += new CollectionChangeEventHandler(this.Planet_AnomaliesCollectionChanged);
        this.planet.AnomalyReductionInProgress = this;
        this.planet.OnChangePlanetConstructionStatus();
      }
      return true;
    }

    public override void Release()
    {
      if (this.planet != null)
      {
        this.planet.AnomaliesCollectionChanged -= new CollectionChangeEventHandler(this.Planet_AnomaliesCollectionChanged);
        this.planet.AnomalyReductionInProgress = null;
        this.planet.OnChangePlanetConstructionStatus();
      }
      base.Release();
    }

    protected override void ClientTerminate()
    {
      var context_InitiatedPlanetConstructible = this.Context as EntityActionContext_InitiatedPlanetConstructible;
      Diagnostics.Assert(context_InitiatedPlanetConstructible != null);
      // The reduction is applied to the context's planet, then the event reports the initiating
      // empire, node and definition name.
      this.AnomalyReductionDefinition.ReduceAnomaly(context_InitiatedPlanetConstructible.Planet);
      IEventService service = Services.GetService<IEventService>();
      var juggernautLocalActionEnded = new 
          EventJuggernautLocalActionEnded(this.Initiator.GetEmpire(), 
          this.GameNode, this.Definition.Name);

      service.Notify((GameEvent) juggernautLocalActionEnded);
      base.ClientTerminate();
    }

    private void Planet_AnomaliesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
      // Any change to the anomaly collection, addition or removal, cancels the action until it has
      // passed Main.
      if (this.State > EntityActionState.Main)
        return;
      this.CancelAction(false);
    }
  }
