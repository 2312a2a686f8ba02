/*
 * Defines the hacking outcomes that act on a star system. Each outcome forces politics, plants a
 * backdoor, ghost colony or traitors, steals loot, a system or a technology, triggers rebellions,
 * or starts a temporary effect. The check methods gate an outcome: the target and empire check,
 * the parameter check and the operation check each add FailureInfo entries and return false on the
 * first rule that fails. Outcomes that need a choice list candidates in FillAvailableParameters,
 * which CheckParameter then validates. ServerApplyEffects posts orders through the server
 * PlayerController, while ClientApplyEffects changes local state directly. The shared abstract
 * system base asserts that the target node holds a colony with an owning empire before effects
 * run.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

/// <summary>
/// Outcome that pushes every population of the target colony onto one chosen politics, named by the
/// parameter, with a strength read from XML.
/// </summary>
public class HackingOperationOutcomeSetPoliticsDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeSetPoliticsDefinition()
  {
  }

  /// <summary>
  /// Score given to the chosen politics. It is an int but lands in the float TargetedScore or in
  /// AddPoliticsScore.
  /// </summary>
  [XmlAttribute]
  public int Power { get; private set; }

  public override bool RequiresParameter
  {
    get
    {
      return true;
    }
  }

  /// <summary>
  /// Reported when no politics can be offered as a parameter. It uses the generic Discard flag
  /// rather than a dedicated reason.
  /// </summary>
  public override StaticString NoParameterFailureFlag
  {
    get
    {
      return ConstructionFlags.Discard;
    }
  }

  public override StaticString ParameterTooltipClass
  {
    get
    {
      return "Politics";
    }
  }

  /// <summary>
  /// Walks every population of the colony and, for each one, every politics in the database. The
  /// chosen politics gets Power and every other active politics gets a target of zero. Example:
  /// parameter "X" with Power 50, on a population with active politics A and B but not X. A and B
  /// are set to 0 and applied, and X is added with a score of 50. Inactive politics other than the
  /// chosen one are left untouched.
  /// </summary>
  public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
  {
    IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
    Game.AssertNotNull(politicsDatabase);
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    Game.AssertNotNull(colony);
    IPopulationOwner<Population> populationOwner;
    // Exploited systems keep their populations on their mothership, so the populations are read
    // from there instead of from the colony itself.
    if (colony is ExploitedStarSystem)
    {
      populationOwner = ((ExploitedStarSystem)colony).Mothership;
    }
    else
    {
      populationOwner = colony;
    }
    foreach (KeyValuePair<StaticString, Population> pair in populationOwner.PopulationsByAffinity)
    {
      // Populations are expected to be PopulationStarSystem. The "as" cast yields null for any
      // other kind, which the assertion then catches.
      PopulationStarSystem population = pair.Value as PopulationStarSystem;
      Game.AssertNotNull(population);
      foreach (PoliticsDefinition politicsDefinition in politicsDatabase)
      {
        PopulationActivePolitics activePolitics;
        // A politics that is not yet active can only be added, not retargeted. After adding it,
        // the loop continues so no ApplyTargetedScoreIntoScore is run for it.
        if (!population.TryGetActivePolitics(politicsDefinition.Name, out activePolitics))
        {
          if (politicsDefinition.Name == parameter)
          {
            population.AddPoliticsScore(politicsDefinition, this.Power);
          }
          continue;
        }
        if (politicsDefinition.Name == parameter)
        {
          activePolitics.TargetedScore = this.Power;
        }
        else
        {
          activePolitics.TargetedScore = 0f;
        }
        // Runs for every active politics, including those just reset to zero, so each active
        // politics is brought to its new target within this call.
        activePolitics.ApplyTargetedScoreIntoScore();
      }
    }
    // Runs after the politics changes. The system base then asserts that the colony and its owner
    // exist.
    base.ClientApplyEffects(hackingOperation, parameter);
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  /// <summary>
  /// Offers the name of every non-neutral politics in the database. Nothing is added when the
  /// target is not a colonized system.
  /// </summary>
  public override void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
  {
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    if (targetSystem == null)
    {
      return;
    }
    IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
    Game.AssertNotNull(politicsDatabase);
    foreach (PoliticsDefinition politicsDefinition in politicsDatabase)
    {
      if (politicsDefinition.IsNeutral)
      {
        continue;
      }
      parameters.Add(politicsDefinition.Name);
    }
  }

  /// <summary>
  /// Accepts any name found in the politics database, neutral ones included. An unknown name
  /// returns false without adding a FailureInfo.
  /// </summary>
  public override bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
  {
    IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
    Game.AssertNotNull(politicsDatabase);
    PoliticsDefinition politicsDefinition;
    if (!politicsDatabase.TryGetValue(parameter, out politicsDefinition))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Localization key; the leading % marks it for Gui.Localize in GetDescription.
  /// </summary>
  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeSetPoliticsEffectDescription";
}

/// <summary>
/// Outcome that plants a backdoor of the hacking empire on the target node, allowing at most one
/// backdoor per empire per node.
/// </summary>
public class HackingOperationOutcomeSpawnBackdoorDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeSpawnBackdoorDefinition()
  {
  }

  /// <summary>
  /// Base rules run first. Then the node's backdoor list is scanned, and the check fails as soon as
  /// one belonging to the hacking empire is found.
  /// </summary>
  public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
  {
    if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
    {
      return false;
    }
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    Game.AssertNotNull(targetSystem);
    for (int index = 0; index < targetSystem.Node.HackingOperationBackdoors.Count; index++)
    {
      HackingOperationBackdoor backdoor = targetSystem.Node.HackingOperationBackdoors[index];
      if (backdoor.Empire == hackingEmpire)
      {
        FailureInfo.Add(FailureFlags.BackdoorAlreadyExistsHere, failureInfos);
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Besides the base rules, the operation fails once it has run into backdoor protection, so a
  /// blocked run cannot still create a backdoor.
  /// </summary>
  public override bool CheckHackingOperation(HackingOperation hackingOperation, List<FailureInfo> failureInfos = null)
  {
    if (!base.CheckHackingOperation(hackingOperation, failureInfos))
    {
      return false;
    }
    if (hackingOperation.HasEncounteredBackdoorProtection())
    {
      FailureInfo.Add(FailureFlags.BackdoorCreationBlockedByEnemyProgram, failureInfos);
      return false;
    }
    return true;
  }

  /// <summary>
  /// The base assertions run first. The backdoor is only requested through an order keyed by empire
  /// index and node position, not created here.
  /// </summary>
  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    OrderSpawnHackingOperationBackdoor order = new OrderSpawnHackingOperationBackdoor(hackingOperation.EmpireIndex, hackingOperation.TargetNode.NodePosition);
    serverPlayerController.PostOrder(order);
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeSpawnBackdoorEffectDescription";
}

/// <summary>
/// Ghost colony outcome, derived directly from HackingOperationOutcomeDefinition rather than the
/// system base. It can aim at bare star system nodes as well as colonized systems, and its
/// parameter is a planet GUID in string form.
/// </summary>
public class HackingOperationOutcomeSpawnGhostSystemDefinition : HackingOperationOutcomeDefinition
{
  public HackingOperationOutcomeSpawnGhostSystemDefinition()
  {
  }

  public override bool CanTargetStarSystemNodes
  {
    get
    {
      return true;
    }
  }

  public override bool CanTargetColonizedStarSystems
  {
    get
    {
      return true;
    }
  }

  public override bool RequiresParameter
  {
    get
    {
      return true;
    }
  }

  public override StaticString NoParameterFailureFlag
  {
    get
    {
      return FailureFlags.NoGhostablePlanetFound;
    }
  }

  public override StaticString ParameterTooltipClass
  {
    get
    {
      return "Planet";
    }
  }

  /// <summary>
  /// Number of the hacker's traitors a foreign colony must hold before a ghost colony may be placed
  /// on its node, unless the hacker already has a ghost system there.
  /// </summary>
  [XmlAttribute]
  public int RequiredTraitorsOnExistingColony { get; private set; }

  /// <summary>
  /// Rules, in order: the hacker must have ghost systems; a colony on the node must belong to a
  /// major empire; that colony needs enough of the hacker's traitors unless the hacker already has
  /// a ghost system on the node; and the node must not be one of the hacker's lost systems.
  /// Example: with RequiredTraitorsOnExistingColony at 3, two traitors and no existing ghost, the
  /// check fails with GhostOnColonyRequiresTraitors carrying 3.
  /// </summary>
  public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
  {
    if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
    {
      return false;
    }
    if (!hackingEmpire.HasGhostSystems)
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    // Fetched for every call but only asserted and used inside the traitor branch.
    IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    if (targetSystem != null)
    {
      if (!(targetSystem.Empire is MajorEmpire))
      {
        FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
        return false;
      }
      if (targetSystem.GetTraitorsCount(hackingEmpire) < this.RequiredTraitorsOnExistingColony)
      {
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        ColonizedStarSystem hackerSystem;
        // Looks up the hacker's own system at this node position. An existing system that is not a
        // ghost still fails.
        if (!colonizedStarSystemRepositoryService.TryGetValue(hackingEmpire, targetSystem.NodePosition, out hackerSystem) || hackerSystem.State != StarSystemState.Ghost)
        {
          FailureInfo.Add(FailureFlags.GhostOnColonyRequiresTraitors, this.RequiredTraitorsOnExistingColony, failureInfos);
          return false;
        }
      }
    }
    DepartmentOfTheInterior departmentOfTheInterior = hackingEmpire.GetAgency<DepartmentOfTheInterior>();
    Game.AssertNotNull(departmentOfTheInterior);
    // Uses the raw target node position, so this rule also applies when no colony stands on the
    // node.
    ColonizedStarSystem lostStarSystem = departmentOfTheInterior.GetLostStarSystem(target.NodePosition);
    if (lostStarSystem != null)
    {
      FailureInfo.Add(FailureFlags.CannotPlaceGhostOnLostSystem, failureInfos);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Lists every planet of the node by GUID without filtering. Colonizability is judged per planet
  /// later in CheckParameter.
  /// </summary>
  public override void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
  {
    StarSystemNode targetNode = HackingOperation.GetTargetNode(target);
    if (targetNode == null)
    {
      return;
    }
    for (int index = 0; index < targetNode.Planets.Count; index++)
    {
      parameters.Add(targetNode.Planets[index].GUID.ToString());
    }
  }

  /// <summary>
  /// Asks for the chosen planet to be colonized in the Ghost state by the hacking empire. The order
  /// carries no transiting populations and is tagged with the Hacking context.
  /// </summary>
  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    Planet planet = this.GetPlanet(hackingOperation.Target, parameter);
    Game.AssertNotNull(planet);
    TransitingPopulation[] transitingPopulations = new TransitingPopulation[0];
    OrderColonize order = new OrderColonize(hackingOperation.Start.Empire.Index, planet.GUID, StarSystemState.Ghost, transitingPopulations);
    order.Context = ColonizationContext.Hacking;
    serverPlayerController.PostOrder(order);
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  /// <summary>
  /// Rejects, in this order: a parameter that resolves to no planet on the node; a planet tagged as
  /// uncolonizable; a system marked uncolonizable; an existing ghost colony on the planet that the
  /// hacker can see; and any reason IsEmpireAbleToColonize adds itself.
  /// </summary>
  public override bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
  {
    Planet planet = this.GetPlanet(target, parameter);
    if (planet == null)
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    if (planet.SimulationObject.Tags.Contains(StarSystemNode.CannotBeColonizedTag))
    {
      FailureInfo.Add(FailureFlags.CannotColonizePlanet, failureInfos);
      return false;
    }
    if (planet.StarSystemNode.CannotBeColonized)
    {
      FailureInfo.Add(FailureFlags.CannotColonizeSystem, failureInfos);
      return false;
    }
    // A ghost colony whose system is still Unknown to the hacker does not block the choice.
    if (planet.GhostColonizedPlanet != null && planet.GhostColonizedPlanet.ColonizedStarSystem.Visibility[hackingEmpire] != EntityVisibility.Layer.Unknown)
    {
      FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
      return false;
    }
    if (!planet.IsEmpireAbleToColonize(hackingEmpire, failureInfos))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Narrows the accepted targets: a colonized system owned by anything other than a major empire
  /// is refused. An uncolonized node arrives with a null targetSystem and passes.
  /// </summary>
  protected override bool CheckTargetType(IHackingOperationTarget target, ColonizedStarSystem targetSystem, Empire hackingEmpire)
  {
    if (!base.CheckTargetType(target, targetSystem, hackingEmpire))
    {
      return false;
    }
    if (targetSystem != null && !(targetSystem.Empire is MajorEmpire))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Turns the parameter back into a planet. A string that cannot be parsed is logged and yields
  /// null, and a GUID that is not on the target node also yields null from GetPlanetByGUID.
  /// </summary>
  private Planet GetPlanet(IHackingOperationTarget target, StaticString parameter)
  {
    // ConvertFromString is called on a default value and its return value is kept; the default is
    // only a starting point.
    GameEntityGUID planetGUID = default(GameEntityGUID);
    try
    {
      planetGUID = planetGUID.ConvertFromString((string)parameter);
    }
    catch (Exception exception)
    {
      Game.LogError("An exception was raised when trying to parse a GUID from '{0}'", parameter);
      Game.LogException(exception);
      return null;
    }
    StarSystemNode targetNode = HackingOperation.GetTargetNode(target);
    Game.AssertNotNull(targetNode);
    return targetNode.GetPlanetByGUID(planetGUID);
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeSpawnGhostSystemEffectDescription";
}

/// <summary>
/// Outcome that turns part of a colony's population into traitors working for the hacking empire.
/// </summary>
public class HackingOperationOutcomeSpawnTraitorsDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeSpawnTraitorsDefinition()
  {
  }

  /// <summary>
  /// Requires a plain Colony state, a major-empire owner, and at least one colonized planet whose
  /// population exceeds the hacker's traitors there. Example: a planet with population 4 and 4
  /// traitors does not qualify, while population 5 does.
  /// </summary>
  public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
  {
    if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
    {
      return false;
    }
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    Game.AssertNotNull(targetSystem);
    if (targetSystem.State != StarSystemState.Colony)
    {
      FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
      return false;
    }
    if (!(targetSystem.Empire is MajorEmpire))
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    // Only the existence of such a planet matters, so the scan stops at the first match.
    ColonizedPlanet traitorablePlanet = null;
    for (int index = 0; index < targetSystem.PlanetsColonized.Count; index++)
    {
      ColonizedPlanet colonizedPlanet = targetSystem.PlanetsColonized[index];
      if (colonizedPlanet.PopulationCount > colonizedPlanet.GetTraitorsCount(hackingEmpire))
      {
        traitorablePlanet = colonizedPlanet;
        break;
      }
    }
    if (traitorablePlanet == null)
    {
      FailureInfo.Add(FailureFlags.NoTraitorablePopulation, failureInfos);
      return false;
    }
    return true;
  }

  /// <summary>
  /// The order names only the system, so the colonized planet scanned in the check is not passed
  /// along.
  /// </summary>
  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(hackingOperation.Target);
    Game.AssertNotNull(targetSystem);
    OrderSpawnTraitorPopulation order = new OrderSpawnTraitorPopulation(hackingOperation.EmpireIndex, targetSystem.GUID);
    serverPlayerController.PostOrder(order);
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeSpawnTraitorsEffectDescription";
}

/// <summary>
/// Outcome that takes a share of a pirate lair's droplist loot for the hacking empire.
/// </summary>
public class HackingOperationOutcomeStealPirateResourcesDefinition : HackingOperationOutcomeSystemDefinition
{
  private SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
  private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();

  public HackingOperationOutcomeStealPirateResourcesDefinition()
  {
  }

  /// <summary>
  /// Multiplier applied to each looted amount. PostDeserialization logs an error when it is zero or
  /// negative.
  /// </summary>
  [XmlAttribute]
  public float LootRatio { get; private set; }

  /// <summary>
  /// Besides the base rules, the target system must be owned by a PirateEmpire; anything else fails
  /// with Discard.
  /// </summary>
  public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
  {
    if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
    {
      return false;
    }
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    Game.AssertNotNull(targetSystem);
    PirateEmpire pirateEmpire = targetSystem.Empire as PirateEmpire;
    if (pirateEmpire == null)
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Base assertions run first, then the target is cast to a pirate lair. With no droplist at the
  /// current pirate power level, the method returns before any transfer or event. Each loot entry
  /// is scaled by LootRatio before the transfer. Example: an amount of 100 with a ratio of 0.5
  /// moves 50. The event receives the unscaled loot together with the ratio.
  /// </summary>
  public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
  {
    base.ClientApplyEffects(hackingOperation, parameter);
    PirateLair pirateLair = HackingOperation.GetTargetSystem(hackingOperation.Target) as PirateLair;
    Game.AssertNotNull(pirateLair);
    IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
    Game.AssertNotNull(piratesManagementService);
    Game.AssertNotNull(piratesManagementService.PowerLevel);
    if (piratesManagementService.PowerLevel.Droplist == null)
    {
      return;
    }
    Empire hackingEmpire = hackingOperation.Start.Empire;
    Game.AssertNotNull(hackingEmpire);
    DepartmentOfTheTreasury departmentOfTheTreasury = hackingEmpire.GetAgency<DepartmentOfTheTreasury>();
    Game.AssertNotNull(departmentOfTheTreasury);
    Dictionary<StaticString, float> loot = piratesManagementService.PowerLevel.Droplist.GetLoot(pirateLair, hackingEmpire);
    foreach (KeyValuePair<StaticString, float> resource in loot)
    {
      departmentOfTheTreasury.TryTransferResources((SimulationObject)hackingEmpire, resource.Key, resource.Value * this.LootRatio);
    }
    IEventService eventService = Services.GetService<IEventService>();
    Game.AssertNotNull(eventService);
    eventService.Notify(new EventResourcesStolenFromPirates(hackingEmpire, pirateLair.Node, loot, this.LootRatio));
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  /// <summary>
  /// Validation only logs the bad ratio; the definition is kept as loaded.
  /// </summary>
  public override void PostDeserialization()
  {
    base.PostDeserialization();
    if (this.LootRatio <= 0f)
    {
      Data.LogError("{0} {1}'s ratio is invalid. Must be > 0", base.GetType(), this.Name);
    }
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeStealPirateResourcesEffectDescription";
}

/// <summary>
/// Outcome that hands the target colony to the hacking empire.
/// </summary>
public class HackingOperationOutcomeStealSystemDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeStealSystemDefinition()
  {
  }

  /// <summary>
  /// Posts the swap under the current owner's index, with the hacking empire passed in both empire
  /// slots.
  /// </summary>
  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    Game.AssertNotNull(colony);
    Empire owner = colony.Empire;
    Empire hackingEmpire = hackingOperation.Start.Empire;
    OrderSwapColonizedStarSystemOwner order = new OrderSwapColonizedStarSystemOwner(owner.Index, colony, hackingEmpire, hackingEmpire, false, false, false, false);
    serverPlayerController.PostOrder(order);
  }

  /// <summary>
  /// When the colony is currently being invaded, the description is wrapped as a failure text with
  /// SystemIsBeingInvaded. Otherwise the plain effect text is returned.
  /// </summary>
  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    if (colony != null && colony.IsBeingInvaded)
    {
      return Gui.FormatFailure((string)FailureFlags.SystemIsBeingInvaded, description, null, null, null, Gui.Rounding.None);
    }
    return description;
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeStealSystemEffectDescription";
}

/// <summary>
/// Outcome that gives the hacker a technology already researched by the target's owner, named by
/// the parameter.
/// </summary>
public class HackingOperationOutcomeStealTechnologyDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeStealTechnologyDefinition()
  {
  }

  public override bool RequiresParameter
  {
    get
    {
      return true;
    }
  }

  public override StaticString NoParameterFailureFlag
  {
    get
    {
      return FailureFlags.NoStealableTechnologyFound;
    }
  }

  public override StaticString ParameterTooltipClass
  {
    get
    {
      return "Technology";
    }
  }

  /// <summary>
  /// The technology is unlocked by name in the hacker's science department before the base asserts
  /// on the colony run.
  /// </summary>
  public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
  {
    DepartmentOfScience departmentOfScience = hackingOperation.Start.Empire.GetAgency<DepartmentOfScience>();
    departmentOfScience.UnlockTechnology((string)parameter, false, true, true, true, true, false);
    base.ClientApplyEffects(hackingOperation, parameter);
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  /// <summary>
  /// The owner check runs before the base rules, so a missing system or a non-major owner fails
  /// with Discard before any base check runs.
  /// </summary>
  public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
  {
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    if (targetSystem == null || !(targetSystem.Empire is MajorEmpire))
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Offers each visible technology that the target's owner has researched and may trade. The list
  /// does not look at what the hacker knows, so it can include technologies the hacker already has,
  /// which CheckParameter then rejects.
  /// </summary>
  public override void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
  {
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    if (targetSystem == null)
    {
      return;
    }
    if (!(targetSystem.Empire is MajorEmpire))
    {
      return;
    }
    DepartmentOfScience targetDepartmentOfScience = targetSystem.Empire.GetAgency<DepartmentOfScience>();
    DepartmentOfScience hackerDepartmentOfScience = hackingEmpire.GetAgency<DepartmentOfScience>();
    if (targetDepartmentOfScience == null || hackerDepartmentOfScience == null)
    {
      return;
    }
    IDatabase<ScienceConstructibleElement> scienceDatabase = Databases.GetDatabase<ScienceConstructibleElement>(false);
    Game.AssertNotNull(scienceDatabase);
    foreach (ScienceConstructibleElement scienceConstructibleElement in scienceDatabase)
    {
      if (!this.IsConstructibleAvailable(scienceConstructibleElement, targetDepartmentOfScience, hackerDepartmentOfScience))
      {
        continue;
      }
      parameters.Add(scienceConstructibleElement.Name);
    }
  }

  /// <summary>
  /// Repeats the owner check, resolves the name in the science database, and then applies the
  /// stricter IsConstructibleValid. Every failure here is reported as Discard.
  /// </summary>
  public override bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
  {
    ColonizedStarSystem targetSystem = HackingOperation.GetTargetSystem(target);
    Game.AssertNotNull(targetSystem);
    if (!(targetSystem.Empire is MajorEmpire))
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    IDatabase<ScienceConstructibleElement> scienceDatabase = Databases.GetDatabase<ScienceConstructibleElement>(false);
    Game.AssertNotNull(scienceDatabase);
    ScienceConstructibleElement scienceConstructibleElement;
    if (!scienceDatabase.TryGetValue(parameter, out scienceConstructibleElement))
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    DepartmentOfScience targetDepartmentOfScience = targetSystem.Empire.GetAgency<DepartmentOfScience>();
    DepartmentOfScience hackerDepartmentOfScience = hackingEmpire.GetAgency<DepartmentOfScience>();
    Game.Assert(targetDepartmentOfScience != null && hackerDepartmentOfScience != null);
    if (!this.IsConstructibleValid(scienceConstructibleElement, targetDepartmentOfScience, hackerDepartmentOfScience))
    {
      FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Judges only the providing side: the element must be a visible TechnologyDefinition that the
  /// provider has researched and may trade.
  /// </summary>
  private bool IsConstructibleAvailable(ScienceConstructibleElement scienceConstructibleElement, DepartmentOfScience departmentOfScienceWhichProvides, DepartmentOfScience departmentOfScienceWhichReceives)
  {
    TechnologyDefinition technologyDefinition = scienceConstructibleElement as TechnologyDefinition;
    if (technologyDefinition == null)
    {
      return false;
    }
    if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible)
    {
      return false;
    }
    if (!departmentOfScienceWhichProvides.IsResearched(technologyDefinition.Name))
    {
      return false;
    }
    if (!departmentOfScienceWhichProvides.IsTradable(technologyDefinition))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Applies the same provider rules as IsConstructibleAvailable and adds receiver rules: the
  /// hacker must not have researched it yet and must be able to trade it too.
  /// </summary>
  private bool IsConstructibleValid(ScienceConstructibleElement scienceConstructibleElement, DepartmentOfScience departmentOfScienceWhichProvides, DepartmentOfScience departmentOfScienceWhichReceives)
  {
    TechnologyDefinition technologyDefinition = scienceConstructibleElement as TechnologyDefinition;
    if (technologyDefinition == null)
    {
      return false;
    }
    if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible)
    {
      return false;
    }
    if (!departmentOfScienceWhichProvides.IsResearched(technologyDefinition.Name))
    {
      return false;
    }
    if (departmentOfScienceWhichReceives.IsResearched(scienceConstructibleElement.Name))
    {
      return false;
    }
    if (!departmentOfScienceWhichProvides.IsTradable(technologyDefinition))
    {
      return false;
    }
    if (!departmentOfScienceWhichReceives.IsTradable(technologyDefinition))
    {
      return false;
    }
    return true;
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeStealTechnologyEffectDescription";
}

/// <summary>
/// Common base for outcomes aimed at a colonized system. Both apply paths assert that the node
/// holds a colony with an owner. The server path asserts after the base call, while the client path
/// asserts before it.
/// </summary>
public abstract class HackingOperationOutcomeSystemDefinition : HackingOperationOutcomeDefinition
{
  protected HackingOperationOutcomeSystemDefinition()
  {
  }

  public override bool CanTargetColonizedStarSystems
  {
    get
    {
      return true;
    }
  }

  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    Game.AssertNotNull(colony);
    Game.AssertNotNull(colony.Empire);
  }

  public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
  {
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    Game.AssertNotNull(colony);
    Game.AssertNotNull(colony.Empire);
    base.ClientApplyEffects(hackingOperation, parameter);
  }
}

/// <summary>
/// Outcome that triggers rebellion in every system of the target colony's owner, not only in the
/// target system.
/// </summary>
public class HackingOperationOutcomeSystemRebellionDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeSystemRebellionDefinition()
  {
  }

  /// <summary>
  /// Systems currently being invaded are skipped. Each order is posted under the owning empire's
  /// index for that system's GUID.
  /// </summary>
  public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
  {
    base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
    ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
    Game.AssertNotNull(colony);
    DepartmentOfTheInterior departmentOfTheInterior = colony.Empire.GetAgency<DepartmentOfTheInterior>();
    Game.AssertNotNull(departmentOfTheInterior);
    for (int index = 0; index < departmentOfTheInterior.ColonizedStarSystems.Count; index++)
    {
      ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[index];
      if (colonizedStarSystem.IsBeingInvaded)
      {
        continue;
      }
      OrderTriggerStarSystemRebellion order = new OrderTriggerStarSystemRebellion(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID);
      serverPlayerController.PostOrder(order);
    }
  }

  public override string GetDescription(HackingOperation hackingOperation)
  {
    string description = Gui.HighlightText(Gui.Localize((string)EffectDescription));
    return description;
  }

  private static readonly StaticString EffectDescription = "%HackingOperationOutcomeSystemRebellionEffectDescription";
}

/// <summary>
/// Variant that starts the temporary effect on the target system instead of on the owning empire.
/// </summary>
public class HackingOperationOutcomeSystemTemporaryEffectDefinition : HackingOperationOutcomeTemporaryEffectDefinition
{
  public HackingOperationOutcomeSystemTemporaryEffectDefinition()
  {
  }

  protected override SimulationObjectWrapper GetTarget(HackingOperation hackingOperation)
  {
    return hackingOperation.TargetSystem;
  }
}

/// <summary>
/// Outcome that starts a temporary effect referenced from XML, either on the hacker or, by default,
/// on the target colony's owner empire as chosen by GetTarget.
/// </summary>
public class HackingOperationOutcomeTemporaryEffectDefinition : HackingOperationOutcomeSystemDefinition
{
  public HackingOperationOutcomeTemporaryEffectDefinition()
  {
  }

  [XmlElement]
  public XmlNamedReference TemporaryEffectReference { get; private set; }

  private TemporaryEffectDefinition temporaryEffectDefinition;

  /// <summary>
  /// Resolves the XML reference and caches the result in temporaryEffectDefinition through the ref
  /// argument.
  /// </summary>
  [XmlIgnore]
  public TemporaryEffectDefinition TemporaryEffectDefinition
  {
    get
    {
      return XmlNamedReference.GetInstanceFromXmlReference(this.TemporaryEffectReference, ref this.temporaryEffectDefinition);
    }
  }

  [XmlAttribute]
  [DefaultValue(false)]
  public bool ApplyOnHacker { get; private set; }

  /// <summary>
  /// When no effect definition resolves, only the base runs. With ApplyOnHacker set, the hacker's
  /// development department starts the effect on the hacker, with the hacker as the extra argument.
  /// Otherwise the owner's department starts it on GetTarget, with GetAdditionalEmpireParameter as
  /// the extra argument, and the target is refreshed afterwards.
  /// </summary>
  public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
  {
    if (this.TemporaryEffectDefinition != null)
    {
      if (this.ApplyOnHacker)
      {
        DepartmentOfDevelopment hackerDepartmentOfDevelopment = hackingOperation.Start.Empire.GetAgency<DepartmentOfDevelopment>();
        Game.AssertNotNull(hackerDepartmentOfDevelopment);
        hackerDepartmentOfDevelopment.StartTemporaryEffect(this.TemporaryEffectDefinition, hackingOperation.Start.Empire, new object[] { hackingOperation.Start.Empire });
      }
      else
      {
        ColonizedStarSystem colony = hackingOperation.GetColonyOnTargetNode();
        Game.AssertNotNull(colony);
        DepartmentOfDevelopment targetDepartmentOfDevelopment = colony.Empire.GetAgency<DepartmentOfDevelopment>();
        Game.AssertNotNull(targetDepartmentOfDevelopment);
        SimulationObjectWrapper effectTarget = this.GetTarget(hackingOperation);
        Empire additionalEmpire = this.GetAdditionalEmpireParameter(hackingOperation);
        targetDepartmentOfDevelopment.StartTemporaryEffect(this.TemporaryEffectDefinition, effectTarget, new object[] { additionalEmpire });
        effectTarget.Refresh(false);
      }
    }
    base.ClientApplyEffects(hackingOperation, parameter);
  }

  /// <summary>
  /// Returns an empty string when there is no definition or when filtering leaves no effect lines.
  /// </summary>
  public override string GetDescription(HackingOperation hackingOperation)
  {
    string formattedTemporaryEffect = this.GetFormattedTemporaryEffect(hackingOperation);
    if (formattedTemporaryEffect != null)
    {
      return Gui.HighlightText(formattedTemporaryEffect);
    }
    return string.Empty;
  }

  /// <summary>
  /// Builds a newline-joined text of the effect's descriptors, with the duration scaled by the
  /// hacker's game speed multiplier and rounded up. Example: a multiplier of 1.5 and a duration of
  /// 5 give 7.5, so 8 is shown. Returns null when nothing survives the property filter.
  /// </summary>
  protected string GetFormattedTemporaryEffect(HackingOperation hackingOperation)
  {
    if (this.TemporaryEffectDefinition == null)
    {
      return null;
    }
    int duration = UnityEngine.Mathf.CeilToInt(hackingOperation.Start.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * this.TemporaryEffectDefinition.Duration);
    // Parses into the static effectDescriptions list shared by every instance, so two formatting
    // calls must not overlap.
    HackingOperationOutcomeDefinition.SimulationEffectParser.ParseSimulationDescriptors(this.TemporaryEffectDefinition.Descriptors, ref effectDescriptions, "ClassEmpire", null, null, true, false, duration, 1f);
    PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, effectDescriptions);
    if (effectDescriptions.Count <= 0)
    {
      return null;
    }
    // The first description seeds the string and later ones are appended after a newline, so no
    // trailing newline is produced.
    string formattedEffects = effectDescriptions[0].ToString();
    for (int index = 1; index < effectDescriptions.Count; index++)
    {
      formattedEffects = formattedEffects + "\n" + effectDescriptions[index].ToString();
    }
    // Emptied after use so the next call on the shared list starts clean. On the empty path there
    // is nothing to clear.
    effectDescriptions.Clear();
    return formattedEffects;
  }

  /// <summary>
  /// Default effect target is the empire owning the colony on the target node.
  /// </summary>
  protected virtual SimulationObjectWrapper GetTarget(HackingOperation hackingOperation)
  {
    return hackingOperation.GetColonyOnTargetNode().Empire;
  }

  /// <summary>
  /// Default extra argument passed to the effect is the hacking empire.
  /// </summary>
  protected virtual Empire GetAdditionalEmpireParameter(HackingOperation hackingOperation)
  {
    return hackingOperation.Start.Empire;
  }

  /// <summary>
  /// Static scratch list reused by GetFormattedTemporaryEffect across all instances of this class
  /// and its subclass.
  /// </summary>
  private static List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
}
