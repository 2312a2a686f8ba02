/*
 * Population of one colonized planet or one spaceport. It also keeps the traitor populations
 * living there. Two lists track traitors: an owned list, which is serialized and whose entries are
 * bound to this object, and a wider list that also holds mothership traitors. Add and remove
 * operations bind or unbind the owner and can ask the star-system repository service to refresh
 * traitors. They can also notify the star system of the change. Shrinking the population trims
 * owned traitors so they never outnumber its count. LoadGame must run after deserialization to
 * rebuild the wider list and register the traitors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

[SerializationVersion(2u)]
public class PopulationPlanet : Population, ITraitorPopulationOwner
{
  public static readonly StaticString SimulationClass = new StaticString("ClassPopulationPlanet");
  /// <summary>
  /// Owned traitors: serialized, bound to this owner, and released by Dispose or by destroying
  /// removals.
  /// </summary>
  private List<TraitorPopulation> traitorPopulations = new List<TraitorPopulation>();
  /// <summary>
  /// Superset of the owned list plus mothership traitors. It is not serialized and is rebuilt in
  /// LoadGame.
  /// </summary>
  private List<TraitorPopulation> traitorPopulationsIncludingMothershipOnes = new List<TraitorPopulation>();
  /// <summary>
  /// Read-only wrapper around the wider list, created on first access.
  /// </summary>
  private ReadOnlyCollection<TraitorPopulation> readOnlyTraitorPopulationsIncludingMothershipOnes;
  private IGameEntityRepositoryService entityRepositoryService;

  public PopulationPlanet(ColonizedPlanet colonizedPlanet, PopulationDefinition populationDefinition)
    : base((SimulationObjectWrapper) colonizedPlanet, populationDefinition, true)
  {
  }

  /// <summary>
  /// A spaceport population has no parent object, so ColonizedPlanet is null and traitor
  /// notifications go through Spaceport instead.
  /// </summary>
  public PopulationPlanet(Spaceport spaceport, PopulationDefinition populationDefinition)
    : base((SimulationObjectWrapper) null, populationDefinition, false)
  {
    this.Spaceport = spaceport;
  }

  protected PopulationPlanet()
  {
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    uint versionNumber = versionProvider.GetVersionNumber();
    // The TraitorPopulationGUIDs element is skipped in every version. Traitor populations
    // themselves are read or written only from version 2 on, so older saves load with an empty
    // owned list.
    serializer.Skip("TraitorPopulationGUIDs");
    if (versionNumber < 2u)
      return;
    this.traitorPopulations = serializer.SerializeElement<TraitorPopulation>("TraitorPopulations", this.traitorPopulations);
  }

  public ReadOnlyCollection<TraitorPopulation> TraitorPopulations
  {
    get
    {
      if (this.readOnlyTraitorPopulationsIncludingMothershipOnes == null)
        this.readOnlyTraitorPopulationsIncludingMothershipOnes = this.traitorPopulationsIncludingMothershipOnes.AsReadOnly();
      return this.readOnlyTraitorPopulationsIncludingMothershipOnes;
    }
  }

  public void LoadGame(Spaceport spaceport, Game game)
  {
    this.Spaceport = spaceport;
    this.LoadGame(game);
  }

  public void LoadGame(Game game)
  {
    // The repository service stored here is also used when traitors are destroyed and by Dispose.
    this.entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
    Game.AssertNotNull((object) this.entityRepositoryService);
    // Copies each deserialized owned traitor into the wider list, binds it to this owner and
    // registers it. Mothership traitors are not restored here.
    for (int index = 0; index < this.traitorPopulations.Count; ++index)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulations[index];
      this.traitorPopulationsIncludingMothershipOnes.Add(traitorPopulation);
      traitorPopulation.LoadGame((ITraitorPopulationOwner) this, game);
      this.entityRepositoryService.Register((IGameEntity) traitorPopulation);
    }
  }

  public void AddTraitorPopulation(TraitorPopulation population, bool silent = false)
  {
    this.traitorPopulations.Add(population);
    this.traitorPopulationsIncludingMothershipOnes.Add(population);
    population.BindOwner((ITraitorPopulationOwner) this);
    // A silent add only updates the lists and the binding, with no repository refresh or
    // star-system notification.
    if (silent)
      return;
    IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
    Game.AssertNotNull((object) service);
    // A colonized planet takes precedence over a spaceport. With neither set, nothing is notified.
    if (this.ColonizedPlanet != null)
    {
      Game.AssertNotNull((object) this.ColonizedPlanet.Planet);
      Game.AssertNotNull((object) this.ColonizedPlanet.Planet.StarSystemNode);
      Game.AssertNotNull((object) this.ColonizedPlanet.ColonizedStarSystem);
      service.RefreshTraitors(this.ColonizedPlanet.Planet.StarSystemNode);
      this.ColonizedPlanet.ColonizedStarSystem.NotifyTraitorCollectionChanged(CollectionChangeAction.Add, population);
    }
    else
    {
      if (this.Spaceport == null)
        return;
      Game.AssertNotNull((object) this.Spaceport.StarSystem);
      service.RefreshTraitors(this.Spaceport.StarSystem.Node);
      this.Spaceport.StarSystem.NotifyTraitorCollectionChanged(CollectionChangeAction.Add, population);
    }
  }

  public void RemoveTraitorPopulation(TraitorPopulation population, bool silent = false, bool destroy = false)
  {
    // The owner is unbound before removal from both lists. Remove on a missing entry leaves a list
    // unchanged.
    population.BindOwner((ITraitorPopulationOwner) null);
    this.traitorPopulations.Remove(population);
    this.traitorPopulationsIncludingMothershipOnes.Remove(population);
    if (!silent)
    {
      IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
      Game.AssertNotNull((object) service);
      if (this.ColonizedPlanet != null)
      {
        Game.AssertNotNull((object) this.ColonizedPlanet.Planet);
        Game.AssertNotNull((object) this.ColonizedPlanet.Planet.StarSystemNode);
        Game.AssertNotNull((object) this.ColonizedPlanet.ColonizedStarSystem);
        service.RefreshTraitors(this.ColonizedPlanet.Planet.StarSystemNode);
        this.ColonizedPlanet.ColonizedStarSystem.NotifyTraitorCollectionChanged(CollectionChangeAction.Remove, population);
      }
      else if (this.Spaceport != null)
      {
        Game.AssertNotNull((object) this.Spaceport.StarSystem);
        service.RefreshTraitors(this.Spaceport.StarSystem.Node);
        this.Spaceport.StarSystem.NotifyTraitorCollectionChanged(CollectionChangeAction.Remove, population);
      }
    }
    // Only a destroying removal unregisters the traitor and releases it, using the service
    // captured in LoadGame. Otherwise the traitor survives unbound.
    if (!destroy)
      return;
    this.entityRepositoryService.Unregister((IGameEntity) population);
    population.Release();
  }

  /// <summary>
  /// Mothership traitors go only into the wider list. They are counted by GetTraitorsCount and
  /// exposed by TraitorPopulations, but are never bound, serialized or released here.
  /// </summary>
  public void AddMothershipTraitorPopulation(TraitorPopulation population)
  {
    this.traitorPopulationsIncludingMothershipOnes.Add(population);
  }

  public void RemoveMothershipTraitorPopulation(TraitorPopulation population)
  {
    this.traitorPopulationsIncludingMothershipOnes.Remove(population);
  }

  /// <summary>
  /// Removes all traitors on the PopulationPlanet.
  /// </summary>
  public void RemoveAllTraitors()
  {
    // Each call removes index 0 and shrinks the list, so the loop ends once the list is empty.
    // Removals are silent and destroying.
    while (this.traitorPopulations.Count > 0)
      this.RemoveTraitorPopulation(this.traitorPopulations[0], true, true);
  }

  public bool RemoveTraitors(int count, List<TraitorPopulation> traitorsList, bool silent = false)
  {
    // Takes traitors from the front without destroying them and hands them to the caller's list. A
    // removal notifies only if the caller did not request silence and either count or the
    // remaining list has dropped to 1. For example, count 3 with 5 traitors notifies only on the
    // third removal.
    for (; count > 0 && this.traitorPopulations.Count > 0; --count)
    {
      TraitorPopulation population = this.traitorPopulations[0];
      this.RemoveTraitorPopulation(population, silent || count > 1 && this.traitorPopulations.Count > 1, false);
      traitorsList.Add(population);
    }
    // The result reflects the whole list, including entries the caller passed in.
    return traitorsList.Count > 0;
  }

  public bool DestroyEmpireTraitor(Empire empire)
  {
    // Scans backwards and destroys only the last traitor that includes the empire.
    for (int index = this.traitorPopulations.Count - 1; index >= 0; --index)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulations[index];
      if (!traitorPopulation.Empires.Contains(empire))
        continue;
      this.RemoveTraitorPopulation(traitorPopulation, true, true);
      return true;
    }
    return false;
  }

  public bool RemoveEmpireTraitors(Empire empire)
  {
    bool removedAny = false;
    // Iterates backwards so destroying entries does not shift unvisited indices. A traitor shared
    // with other empires only loses this empire; one held by this empire alone is destroyed.
    for (int index = this.traitorPopulations.Count - 1; index >= 0; --index)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulations[index];
      if (!traitorPopulation.Empires.Contains(empire))
        continue;
      removedAny = true;
      if (traitorPopulation.Empires.Count > 1)
        traitorPopulation.RemoveEmpire(empire);
      else
        this.RemoveTraitorPopulation(traitorPopulation, true, true);
    }
    return removedAny;
  }

  public bool HasTraitors(Empire empire)
  {
    // Checks only owned traitors, unlike GetTraitorsCount, which also counts mothership traitors.
    for (int index = 0; index < this.traitorPopulations.Count; ++index)
    {
      if (this.traitorPopulations[index].Empires.Contains(empire))
        return true;
    }
    return false;
  }

  public int GetTraitorsCount(Empire empire)
  {
    int traitorsCount = 0;
    for (int index = 0; index < this.traitorPopulationsIncludingMothershipOnes.Count; ++index)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulationsIncludingMothershipOnes[index];
      if (traitorPopulation.Empires.Contains(empire))
        ++traitorsCount;
    }
    return traitorsCount;
  }

  /// <summary>
  /// Gets the traitor population by guid.
  /// </summary>
  /// <param name="guid">The unique Id.</param>
  /// <returns>A TraitorPopulation or null.</returns>
  public TraitorPopulation GetTraitorPopulation(GameEntityGUID guid)
  {
    for (int index = 0; index < this.traitorPopulations.Count; ++index)
    {
      var traitorPop = this.traitorPopulations[index];
      if (traitorPop.GUID == guid)
        return traitorPop;
    }
    return (TraitorPopulation) null;
  }

  /// <summary>
  /// Gets the first traitor population that is not owned by the supplied empire
  /// </summary>
  /// <param name="empire">The supplied Empire.</param>
  /// <returns>A TraitorPopulation or null.</returns>
  public TraitorPopulation GetTraitorPopulationSuitableForEmpire(Empire empire)
  {
    for (int index = 0; index < this.traitorPopulations.Count; ++index)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulations[index];
      if (!traitorPopulation.Empires.Contains(empire))
        return traitorPopulation;
    }
    return (TraitorPopulation) null;
  }
  
  public Empire GetEmpire()
  {
    // A colonized planet's empire wins over a spaceport's. Null is returned when neither is set.
    if (this.ColonizedPlanet != null)
      return this.ColonizedPlanet.Empire;
    if (this.Spaceport != null)
      return this.Spaceport.Empire;
    return (Empire) null;
  }

  public override StaticString DefaultSimulationClass
  {
    get
    {
      return PopulationPlanet.SimulationClass;
    }
  }

  public ColonizedPlanet ColonizedPlanet
  {
    get
    {
      return this.ParentObject as ColonizedPlanet;
    }
  }

  public Spaceport Spaceport { get; private set; }

  public void AddPopulation(int populationToAddCount)
  {
    // Zero is a no-op. Otherwise the count base value becomes the current count plus the amount,
    // followed by a refresh.
    if (populationToAddCount == 0)
      return;
    this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float) (this.Count + populationToAddCount));
    this.Refresh(false);
  }

  public void RemovePopulation(int populationToRemoveCount)
  {
    if (populationToRemoveCount == 0)
      return;
    this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float) (this.Count - populationToRemoveCount));
    this.Refresh(false);
    // Drops owned traitors from the end until there are no more traitors than population, without
    // destroying them. Only the last removal notifies. For example, a count of 5 minus 3 with 4
    // traitors removes two: the first silently and the second with notification.
    while (this.traitorPopulations.Count > this.Count)
    {
      TraitorPopulation traitorPopulation = this.traitorPopulations[this.traitorPopulations.Count - 1];
      bool silent = this.traitorPopulations.Count > this.Count + 1;
      this.RemoveTraitorPopulation(traitorPopulation, silent, false);
    }
  }

  protected override void Dispose(bool disposing)
  {
    // Cleanup only runs if LoadGame stored the repository service. Owned traitors are unregistered
    // and released, then both lists are cleared.
    if (disposing && this.entityRepositoryService != null)
    {
      for (int index = this.traitorPopulations.Count - 1; index >= 0; --index)
      {
        TraitorPopulation traitorPopulation = this.traitorPopulations[index];
        this.entityRepositoryService.Unregister((IGameEntity) traitorPopulation);
        traitorPopulation.Release();
      }
      this.traitorPopulations.Clear();
      this.traitorPopulationsIncludingMothershipOnes.Clear();
      this.entityRepositoryService = (IGameEntityRepositoryService) null;
    }
    base.Dispose(disposing);
  }

  protected override void CreateSimulationObject()
  {
    this.SimulationObject = new SimulationObject(new StaticString("PopulationPlanet" + (string) this.Affinity));
  }

  protected override void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
  {
    base.BuildSimulationObject(parentObject, populationDefinition, doBind);
    // Aspirations are refreshed after the base build.
    this.RefreshActiveAspirations();
  }
}
