/*
 * Models a citadel: a simulation object built from a base descriptor plus its definition's
 * descriptors, owning one module child per module definition. After construction, or
 * deserialization followed by Load, Bind attaches it to a colonized star system and that system's
 * node. While the system is a colony the citadel guards the node, first cancelling any guard
 * action of the empire already guarding it, and it intercepts foreign fleets docking there when
 * diplomacy allows. State-change events switch guarding on and off, and Unbind or Dispose detach
 * both event handlers and release guarding. Serialization stores the GUID, the definition as a
 * database reference and, from version 1, the modules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[SerializationVersion(1u)]
public class Citadel : SimulationObjectWrapper, ISerializable, IGameEntity
{
    /// <summary>
    /// Looked up in the descriptor database by BuildSimulationObject; if it is missing an error is
    /// logged and construction goes on.
    /// </summary>
    public static readonly StaticString DefaultDescriptor = "ClassCitadel";
    private IDatabase<SimulationDescriptor> descriptorsDatabase;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Cached at Bind so Unbind can still unsubscribe from the node, and so StartGuarding and
    /// StopGuarding can write the node's guarding fields.
    /// </summary>
    private StarSystemNode starSystemNode;

    public Citadel(GameEntityGUID guid, CitadelDefinition definition)
        : base("Citadel#" + guid)
    {
        this.GUID = guid;
        this.Definition = definition;
        // Must run before BuildSimulationObject, which reads descriptorsDatabase.
        this.RetrieveServices();
        this.BuildSimulationObject();
        Game.AssertNotNull(this.Definition);
        if (this.Definition.ModuleDefinitions != null)
        {
            this.Modules = new BasicModule[this.Definition.ModuleDefinitions.Length];
            for (int i = 0; i < this.Definition.ModuleDefinitions.Length; i++)
            {
                // Each module receives its slot index, so three module definitions give modules at
                // indices 0, 1 and 2; when ModuleDefinitions is null, Modules stays null.
                this.Modules[i] = new BasicModule(this.Definition.ModuleDefinitions[i], i);
                this.AddChild(this.Modules[i]);
            }
        }
    }

    /// <summary>
    /// Sets nothing: GUID, Definition and Modules keep default values until the serialize methods
    /// fill them, and the services stay null until Load calls RetrieveServices.
    /// </summary>
    protected Citadel()
    {
    }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }

    public CitadelDefinition Definition { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    public BasicModule[] Modules { get; private set; }

    public bool CanFireInSpaceBattle
    {
        get
        {
            // Any value above zero allows firing; zero or a negative value does not.
            return base.SimulationObject.GetPropertyValue(SimulationProperties.Citadel.SpaceBattleCanFire) > 0f;
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The serializer returns the value, so the same call works whether writing or reading, and
        // the assignment keeps what was read.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is written as a reference into the CitadelDefinition database, and
        // Element yields the resolved definition when reading.
        DatabaseElementSerializer<CitadelDefinition> databaseElementSerializer = new DatabaseElementSerializer<CitadelDefinition>(this.Definition, Databases.GetDatabase<CitadelDefinition>(false));
        databaseElementSerializer = serializer.SerializeElement<DatabaseElementSerializer<CitadelDefinition>>("Definition", databaseElementSerializer);
        this.Definition = databaseElementSerializer.Element;
        Game.AssertNotNull(this.Definition);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Saves older than version 1 hold no modules, so Modules stays null and Load then skips
        // rebuilding them.
        if (versionNumber >= 1u)
        {
            this.Modules = serializer.SerializeElement<BasicModule>("Modules", this.Modules);
        }
    }

    public void Load()
    {
        // Service references are not serialized, so they are fetched again here.
        this.RetrieveServices();
        // A null or empty Modules array skips the rebuild, so a citadel saved without modules
        // keeps none.
        if (this.Modules != null && this.Modules.Length > 0)
        {
            // Each slot is rebuilt from the current definition, and the deserialized module
            // objects are replaced. The array is sized to ModuleDefinitions.Length, so a saved
            // array of another length is rebuilt to match the definition's list.
            this.Modules = new BasicModule[this.Definition.ModuleDefinitions.Length];
            for (int i = 0; i < this.Definition.ModuleDefinitions.Length; i++)
            {
                this.Modules[i] = new BasicModule(this.Definition.ModuleDefinitions[i], i);
                this.AddChild(this.Modules[i]);
            }
        }
    }

    public bool AddMappingInfo(ref InterpreterContext context)
    {
        // Passing ref lets the caller receive a new context when it passed null.
        if (context == null)
        {
            context = new InterpreterContext();
        }

        context.Register("GUID", this.GUID);
        context.Register("Citadel", this.SimulationObject);
        // ShortAffinityMapping is registered only while the citadel is bound to a system that has
        // an empire; the method returns true in every case.
        if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire != null)
        {
            context.Register("ShortAffinityMapping", this.ColonizedStarSystem.Empire.ShortAffinityMapping);
        }

        return true;
    }

    public void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        this.ColonizedStarSystem = colonizedStarSystem;
        this.ColonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
        this.starSystemNode = colonizedStarSystem.Node;
        this.starSystemNode.OnDockedEntitiesCollectionChanged += this.StarSystemNode_OnDockedEntitiesCollectionChanged;
        // Only a colony is guarded at once; otherwise guarding waits for a state-change event.
        if (colonizedStarSystem.State == StarSystemState.Colony)
        {
            this.StartGuarding();
        }
    }

    public void Unbind()
    {
        if (this.starSystemNode != null)
        {
            this.starSystemNode.OnDockedEntitiesCollectionChanged -= this.StarSystemNode_OnDockedEntitiesCollectionChanged;
            // Guarding is cleared only if this citadel is the node's guard, so a guard set by
            // something else is left as is.
            if (this.starSystemNode.Citadel == this)
            {
                this.StopGuarding();
            }

            this.starSystemNode = null;
        }

        if (this.ColonizedStarSystem != null)
        {
            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.ColonizedStarSystem = null;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Handlers are detached and guarding released before the modules are disposed.
        this.Unbind();
        this.descriptorsDatabase = null;
        this.gameEntityRepositoryService = null;
        if (this.Modules != null)
        {
            for (int i = 0; i < this.Modules.Length; i++)
            {
                // Each module is removed from the children, disposed, and its slot nulled before
                // the array itself is dropped.
                this.RemoveChild(this.Modules[i]);
                this.Modules[i].Dispose();
                this.Modules[i] = null;
            }

            this.Modules = null;
        }

        base.Dispose(disposing);
    }

    private void BuildSimulationObject()
    {
        SimulationDescriptor descriptor;
        if (this.descriptorsDatabase.TryGetValue(Citadel.DefaultDescriptor, out descriptor))
        {
            base.SimulationObject.AddDescriptor(descriptor);
        }
        else
        {
            // With the base descriptor missing, the object carries only the definition's own
            // descriptors.
            Game.LogError("Could not find descriptor {0} in the database.", new object[]
            {
                Citadel.DefaultDescriptor
            });
        }

        if (this.Definition.Descriptors != null)
        {
            for (int i = 0; i < this.Definition.Descriptors.Length; i++)
            {
                base.SimulationObject.AddDescriptor(this.Definition.Descriptors[i]);
            }
        }
    }

    private void RetrieveServices()
    {
        this.descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.descriptorsDatabase);
        Game.AssertNotNull(this.gameEntityRepositoryService);
    }

    private void StartGuarding()
    {
        // An index of -1 means no empire guards the node.
        if (this.starSystemNode.GuardingEmpireIndex != -1)
        {
            // Cancel the guard action for the currently guarding empire.
            Game game = Game.GetGame();
            Game.AssertNotNull(game);

            DepartmentOfLabour departmentOfLabour = game.Empires[this.starSystemNode.GuardingEmpireIndex].GetAgency<DepartmentOfLabour>();
            Game.AssertNotNull(departmentOfLabour);
            // The guard action of whichever empire guards the node, found through that empire's
            // labour department, is cancelled before this citadel takes over.
            GuardEmpireLocalAction guardEmpireAction = departmentOfLabour.GetEmpireLocalActionOnNode<GuardEmpireLocalAction>(this.starSystemNode);
            if (guardEmpireAction != null)
            {
                guardEmpireAction.CancelAction(false);
            }
        }

        // The real and the displayed guarding index are both set to the owner's empire index.
        this.starSystemNode.GuardingEmpireIndex = this.ColonizedStarSystem.Empire.Index;
        this.starSystemNode.GuardingDisplayedEmpireIndex = this.ColonizedStarSystem.Empire.Index;
        this.starSystemNode.Citadel = this;
    }

    private void StopGuarding()
    {
        // Resetting both indices to -1 marks the node as unguarded.
        this.starSystemNode.GuardingEmpireIndex = -1;
        this.starSystemNode.GuardingDisplayedEmpireIndex = -1;
        this.starSystemNode.Citadel = null;
    }

    private void StarSystemNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Removals are ignored; every other collection change is treated as a docking fleet.
        if (e.Action == CollectionChangeAction.Remove)
        {
            return;
        }

        Fleet fleet = e.Element as Fleet;
        Game.AssertNotNull(fleet);

        // Fleets with no empire, or owned by or displayed as the citadel's empire, are ignored; a
        // foreign fleet displayed as the owner's empire is therefore not intercepted.
        if (fleet.Empire == null || fleet.Empire == this.ColonizedStarSystem.Empire || fleet.DisplayedEmpire == this.ColonizedStarSystem.Empire)
        {
            return;
        }

        // The check uses the fleet's displayed empire, not its real one, against the owner's
        // CanIntercept ability.
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.ColonizedStarSystem.Empire, fleet.DisplayedEmpire, DiplomaticAbilityDefinition.Names.CanIntercept))
        {
            fleet.HasBeenIntercepted = true;
            DepartmentOfLabour departmentOfLabour = fleet.Empire.GetAgency<DepartmentOfLabour>();
            Game.AssertNotNull(departmentOfLabour);
            departmentOfLabour.OnFleetIntercepted(fleet);
            // Handling the interception may destroy the fleet, in which case its ships are left
            // untouched.
            if (!fleet.IsDestroyed)
            {
                foreach (Ship ship in fleet.ShipsIncludingHero)
                {
                    // Setting spent movement to float.MaxValue leaves no remaining movement for
                    // any ship, the hero included.
                    ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
                }
            }

            // Refreshes the fleet so the changed ship properties take effect before the node
            // reports the interception.
            fleet.Refresh(false);
            Game.AssertNotNull(this.ColonizedStarSystem);
            Game.AssertNotNull(this.ColonizedStarSystem.Node);
            this.ColonizedStarSystem.Node.NotifyFleetIntercepted(this.ColonizedStarSystem.Empire, fleet);
        }
    }

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // Losing the system releases the node only if this citadel guards it; becoming a colony
        // starts guarding only when it is not already guarding, so the current guard action is not
        // cancelled twice; other states change nothing.
        if (e.State == StarSystemState.Lost && this.starSystemNode.Citadel == this)
        {
            this.StopGuarding();
            return;
        }

        if (e.State == StarSystemState.Colony && this.starSystemNode.Citadel != this)
        {
            this.StartGuarding();
        }
    }
}
