/*
 * Builds and keeps UI wrapper objects for game data: factions, traits, technologies and their
 * stages and links, laws, politics, governments, election actions, hulls, modules, unlocks, battle
 * cards and decks, anomalies, resources, ingredients, empires, mods, DLCs, end-game summaries,
 * population definitions, juggernaut specializations and hacking programs. BindServices registers
 * the provider and subscribes to runtime and game changes. A runtime Load rebuilds the
 * definition-based lists from the databases, and a runtime Unload clears part of them and disposes
 * the module simulation objects. Game creation adds per-game wrappers (empires, resources, lesser
 * and pirate factions), and game release drops the empire, resource and ingredient wrappers.
 * Callers read the lists through cached read-only views or find single wrappers with linear name
 * or reference lookups, which mostly log a warning on a miss and return null.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using UnityEngine;

public class GuiWrapperProvider : Manager, IGuiWrapperProviderService, IService
{
    /// <summary>
    /// Set in BindServices once the runtime service is bound; its RuntimeChange event drives Load
    /// and Unload.
    /// </summary>
    private IRuntimeService runtimeService;
    /// <summary>
    /// Set in BindServices once the game service is bound; its GameChange event drives
    /// OnGameCreated and OnGameReleasing.
    /// </summary>
    private IGameService gameService;
    /// <summary>
    /// Fetched lazily by the GuiEndGameSummaries getter and set back to null once summaries finish
    /// loading or on Unload, so a non-null value means the provider is still subscribed to its
    /// events.
    /// </summary>
    private IGameStatisticsManagementService gameStatisticsManagementService;
    private List<GuiFaction> guiFactions = new List<GuiFaction>();
    /// <summary>
    /// Each list below is paired with a lazily created ReadOnlyCollection. AsReadOnly wraps the
    /// list rather than copying it, and the lists are cleared and refilled in place, so a cached
    /// view keeps showing the current contents across rebuilds.
    /// </summary>
    private ReadOnlyCollection<GuiFaction> guiFactionsReadOnly;
    private List<GuiFactionTrait> guiFactionTraits = new List<GuiFactionTrait>();
    private ReadOnlyCollection<GuiFactionTrait> guiFactionTraitsReadOnly;
    private List<GuiElectionAction> guiElectionActions = new List<GuiElectionAction>();
    private ReadOnlyCollection<GuiElectionAction> guiElectionActionsReadOnly;
    private List<GuiTechnology2> guiTechnologies2 = new List<GuiTechnology2>();
    private ReadOnlyCollection<GuiTechnology2> guiTechnologiesReadOnly2;
    /// <summary>
    /// Technologies whose Visibility is Hidden go here instead of guiTechnologies2; they have no
    /// public collection and are reached only through GetGuiTechnology2 with
    /// includeHiddenTechnologies set.
    /// </summary>
    private List<GuiTechnology2> hiddenGuiTechnologies2 = new List<GuiTechnology2>();
    private List<GuiTechnologyStage> guiTechnologyStages = new List<GuiTechnologyStage>();
    private ReadOnlyCollection<GuiTechnologyStage> guiTechnologyStagesReadOnly;
    private List<GuiTechnologyLink2> guiTechnologyLinks = new List<GuiTechnologyLink2>();
    private ReadOnlyCollection<GuiTechnologyLink2> guiTechnologyLinksReadOnly;
    private List<GuiLaw> guiLaws = new List<GuiLaw>();
    private ReadOnlyCollection<GuiLaw> guiLawsReadOnly;
    private List<GuiPlayDeck> guiPlayDecks = new List<GuiPlayDeck>();
    private ReadOnlyCollection<GuiPlayDeck> guiPlayDecksReadOnly;
    private List<GuiPolitics> guiPolitics = new List<GuiPolitics>();
    private ReadOnlyCollection<GuiPolitics> guiPoliticsReadOnly;
    private List<GuiGovernment> guiGovernments = new List<GuiGovernment>();
    private ReadOnlyCollection<GuiGovernment> guiGovernmentsReadOnly;
    private List<GuiHull> guiHulls = new List<GuiHull>();
    private ReadOnlyCollection<GuiHull> guiHullsReadOnly;
    /// <summary>
    /// Parent simulation object for the Module instances built for each ModuleDefinition; Unload
    /// disposes every module and then this container.
    /// </summary>
    private SimulationObject guiModulesContainer;
    private List<GuiModule> guiModules = new List<GuiModule>();
    private ReadOnlyCollection<GuiModule> guiModulesReadOnly;
    private List<GuiAnomaly> guiAnomalies = new List<GuiAnomaly>();
    private ReadOnlyCollection<GuiAnomaly> guiAnomaliesReadOnly;
    private List<GuiResource> guiResources = new List<GuiResource>();
    private ReadOnlyCollection<GuiResource> guiResourcesReadOnly;
    private List<GuiIngredient> guiIngredients = new List<GuiIngredient>();
    private ReadOnlyCollection<GuiIngredient> guiIngredientsReadOnly;
    private List<GuiEmpire> guiEmpires = new List<GuiEmpire>();
    private ReadOnlyCollection<GuiEmpire> guiEmpiresReadOnly;
    private List<GuiBattlePlayCard> guiBattlePlayCards = new List<GuiBattlePlayCard>();
    private ReadOnlyCollection<GuiBattlePlayCard> guiBattlePlayCardsReadOnly;
    private List<GuiUnlock> guiUnlocks = new List<GuiUnlock>();
    private ReadOnlyCollection<GuiUnlock> guiUnlocksReadOnly;
    private List<GuiMod> guiMods = new List<GuiMod>();
    private ReadOnlyCollection<GuiMod> guiModsReadOnly;
    private List<GuiDLC> guiDLCs = new List<GuiDLC>();
    private ReadOnlyCollection<GuiDLC> guiDLCsReadOnly;
    private List<GuiEndGameSummary> guiEndGameSummaries = new List<GuiEndGameSummary>();
    private ReadOnlyCollection<GuiEndGameSummary> guiEndGameSummariesReadOnly;
    private List<GuiMinigameTeam> guiMinigameTeams = new List<GuiMinigameTeam>();
    /// <summary>
    /// Keyed by population definition name; filled by RefreshGuiPopulationDefinitions.
    /// </summary>
    private Dictionary<StaticString, GuiPopulationDefinition> guiPopulationDefinitions = new Dictionary<StaticString, GuiPopulationDefinition>();
    private List<GuiJuggernautSpecialization> guiJuggernautSpecializations = new List<GuiJuggernautSpecialization>();
    private List<GuiHackingProgram> guiHackingPrograms = new List<GuiHackingProgram>();
    private ReadOnlyCollection<GuiHackingProgram> guiHackingProgramsReadOnly;

    /// <summary>
    /// Raised by RefreshGuiFactions after the faction list has been rebuilt from the databases.
    /// </summary>
    public event System.Action OnGuiFactionsRefreshed;

    /// <summary>
    /// Raised on the provider with Add, Remove or Refresh actions whenever guiEndGameSummaries
    /// changes, so UI lists can follow the summaries as they are loaded.
    /// </summary>
    public event EventHandler<CollectionChangeEventArgs> EndGameSummariesCollectionChange;

    public GuiWrapperProvider()
    {
    }

    /// <summary>
    /// Becomes true only when the statistics service reports that summaries finished loading; until
    /// then AddGuiEndGameSummary ignores its input and the GuiEndGameSummaries getter keeps trying
    /// to hook the service.
    /// </summary>
    public bool HasFinishedLoadingEndGameSummaries { get; private set; }

    /// <summary>
    /// Indexes in this list match positions in game.Empires, because BuildEmpireRelatedGuiWrappers
    /// adds one wrapper per empire in array order.
    /// </summary>
    public ReadOnlyCollection<GuiEmpire> GuiEmpires
    {
        get
        {
            return this.guiEmpiresReadOnly ?? (this.guiEmpiresReadOnly = this.guiEmpires.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiElectionAction> GuiElectionActions
    {
        get
        {
            return this.guiElectionActionsReadOnly ?? (this.guiElectionActionsReadOnly = this.guiElectionActions.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiTechnologyStage> GuiTechnologyStages
    {
        get
        {
            return this.guiTechnologyStagesReadOnly ?? (this.guiTechnologyStagesReadOnly = this.guiTechnologyStages.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiFaction> GuiFactions
    {
        get
        {
            return this.guiFactionsReadOnly ?? (this.guiFactionsReadOnly = this.guiFactions.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiFactionTrait> GuiFactionTraits
    {
        get
        {
            return this.guiFactionTraitsReadOnly ?? (this.guiFactionTraitsReadOnly = this.guiFactionTraits.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiAnomaly> GuiAnomalies
    {
        get
        {
            return this.guiAnomaliesReadOnly ?? (this.guiAnomaliesReadOnly = this.guiAnomalies.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiIngredient> GuiIngredients
    {
        get
        {
            return this.guiIngredientsReadOnly ?? (this.guiIngredientsReadOnly = this.guiIngredients.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiLaw> GuiLaws
    {
        get
        {
            return this.guiLawsReadOnly ?? (this.guiLawsReadOnly = this.guiLaws.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiPlayDeck> GuiPlayDecks
    {
        get
        {
            return this.guiPlayDecksReadOnly ?? (this.guiPlayDecksReadOnly = this.guiPlayDecks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiPolitics> GuiPolitics
    {
        get
        {
            return this.guiPoliticsReadOnly ?? (this.guiPoliticsReadOnly = this.guiPolitics.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiGovernment> GuiGovernments
    {
        get
        {
            return this.guiGovernmentsReadOnly ?? (this.guiGovernmentsReadOnly = this.guiGovernments.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiHull> GuiHulls
    {
        get
        {
            return this.guiHullsReadOnly ?? (this.guiHullsReadOnly = this.guiHulls.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiModule> GuiModules
    {
        get
        {
            return this.guiModulesReadOnly ?? (this.guiModulesReadOnly = this.guiModules.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiResource> GuiResources
    {
        get
        {
            return this.guiResourcesReadOnly ?? (this.guiResourcesReadOnly = this.guiResources.AsReadOnly());
        }
    }

    /// <summary>
    /// Holds only technologies that are not Hidden; hidden ones are kept apart in
    /// hiddenGuiTechnologies2.
    /// </summary>
    public ReadOnlyCollection<GuiTechnology2> GuiTechnologies2
    {
        get
        {
            return this.guiTechnologiesReadOnly2 ?? (this.guiTechnologiesReadOnly2 = this.guiTechnologies2.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiTechnologyLink2> GuiTechnologyLinks
    {
        get
        {
            return this.guiTechnologyLinksReadOnly ?? (this.guiTechnologyLinksReadOnly = this.guiTechnologyLinks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiBattlePlayCard> GuiBattlePlayCards
    {
        get
        {
            return this.guiBattlePlayCardsReadOnly ?? (this.guiBattlePlayCardsReadOnly = this.guiBattlePlayCards.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiUnlock> GuiUnlocks
    {
        get
        {
            return this.guiUnlocksReadOnly ?? (this.guiUnlocksReadOnly = this.guiUnlocks.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiMod> GuiMods
    {
        get
        {
            return this.guiModsReadOnly ?? (this.guiModsReadOnly = this.guiMods.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiDLC> GuiDLCs
    {
        get
        {
            return this.guiDLCsReadOnly ?? (this.guiDLCsReadOnly = this.guiDLCs.AsReadOnly());
        }
    }

    /// <summary>
    /// Reading this property starts the summary load: on the first read while loading is
    /// unfinished, it fetches the statistics service, asks it to load, and subscribes to its change
    /// and finish events. The collection fills in through those events, so it can be empty or
    /// partial when first returned.
    /// </summary>
    public ReadOnlyCollection<GuiEndGameSummary> GuiEndGameSummaries
    {
        get
        {
            // If the service is not yet registered, the field stays null and the next read tries
            // again; once a service is held, later reads skip this block until the finish handler
            // or Unload clears the field.
            if (this.HasFinishedLoadingEndGameSummaries == false && this.gameStatisticsManagementService == null)
            {
                this.gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
                if (this.gameStatisticsManagementService != null)
                {
                    this.gameStatisticsManagementService.LoadEndGameSummaries();
                    this.gameStatisticsManagementService.EndGameSummariesCollectionChange += new EventHandler<CollectionChangeEventArgs>(this.GameStatisticsManagementService_EndGameSummariesCollectionChange);
                    this.gameStatisticsManagementService.FinishedLoadingEndGameSummaries += new EventHandler(this.GameStatisticsManagementService_FinishedLoadingEndGameSummaries);
                }
            }
            // The view is returned at once without waiting for loading, so callers should listen
            // to EndGameSummariesCollectionChange for entries that arrive later.
            return this.guiEndGameSummariesReadOnly ?? (this.guiEndGameSummariesReadOnly = this.guiEndGameSummaries.AsReadOnly());
        }
    }

    public ReadOnlyCollection<GuiHackingProgram> GuiHackingPrograms
    {
        get
        {
            return this.guiHackingProgramsReadOnly ?? (this.guiHackingProgramsReadOnly = this.guiHackingPrograms.AsReadOnly());
        }
    }

    /// <summary>
    /// Coroutine run by the Manager framework: the provider registers itself as
    /// IGuiWrapperProviderService and then waits for each dependency in turn.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        Services.AddService<IGuiWrapperProviderService>(this);
        yield return base.BindService<IRuntimeService>(delegate(IRuntimeService service)
        {
            this.runtimeService = service;
        });
        // Subscribing only after the bind yield returns ensures the delegate has stored
        // runtimeService; subscribing earlier would dereference a null field.
        this.runtimeService.RuntimeChange += new EventHandler<RuntimeChangeEventArgs>(this.RuntimeService_RuntimeChange);
        yield return base.BindService<IGameService>(delegate(IGameService service)
        {
            this.gameService = service;
        });
        this.gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
    }

    /// <summary>
    /// Linear search by definition name; returns the first match, or logs a warning and returns
    /// null.
    /// </summary>
    public GuiElectionAction GetGuiElectionAction(StaticString electionActionDefinitionName)
    {
        for (int i = 0; i < this.guiElectionActions.Count; i++)
        {
            if (this.guiElectionActions[i].ElectionActionDefinition.Name == electionActionDefinitionName)
            {
                return this.guiElectionActions[i];
            }
        }

        Gui.LogWarning("Could not find GuiElectionAction named '{0}'", (object[])new object[] { electionActionDefinitionName });
        return null;
    }

    public GuiTechnologyStage GetGuiTechnologyStage(StaticString technologyStageDefinitionName)
    {
        for (int i = 0; i < this.guiTechnologyStages.Count; i++)
        {
            if (this.guiTechnologyStages[i].TechnologyStageDefinition.Name == technologyStageDefinitionName)
                return this.guiTechnologyStages[i];
        }

        Gui.LogWarning("Could not find GuiTechnologyStage named '{0}'", (object[])new object[] { technologyStageDefinitionName });
        return null;
    }

    /// <summary>
    /// Matches by reference on the wrapped Empire; a null empire is rejected with a warning before
    /// the scan.
    /// </summary>
    public GuiEmpire GetGuiEmpire(Empire empire)
    {
        if (empire == null)
        {
            Gui.LogWarning("Trying to get the gui empire of a null empire.");
            return null;
        }
        for (int i = 0; i < this.guiEmpires.Count; i++)
        {
            if (this.guiEmpires[i].Empire == empire)
                return this.guiEmpires[i];
        }
        Gui.LogWarning("Could not find GuiEmpire '{0}'", (object[])new object[] { empire.Name });
        return null;
    }

    /// <summary>
    /// Bounds-checked positional lookup: for example, with three wrappers, index 2 returns the
    /// third and index 3 or -1 logs a warning and returns null.
    /// </summary>
    public GuiEmpire GetGuiEmpire(int empireIndex)
    {
        if (0 <= empireIndex && empireIndex < this.guiEmpires.Count)
            return this.guiEmpires[empireIndex];
        Gui.LogWarning("Could not find GuiEmpire for index '{0}'", (object[])new object[] { empireIndex });
        return null;
    }

    /// <summary>
    /// With allowUnknown set, a miss returns null without logging, for callers that expect some
    /// faction names to have no wrapper.
    /// </summary>
    public GuiFaction GetGuiFaction(StaticString factionName, bool allowUnknown = false)
    {
        for (int i = 0; i < this.guiFactions.Count; i++)
        {
            if (this.guiFactions[i].Faction.Name == factionName)
            {
                return this.guiFactions[i];
            }
        }

        if (!allowUnknown)
        {
            Gui.LogWarning("Could not find GuiFaction named '{0}'", (object[])new object[] { factionName });
        }

        return null;
    }

    public GuiFactionTrait GetGuiFactionTrait(StaticString factionTraitName)
    {
        for (int i = 0; i < this.guiFactionTraits.Count; i++)
        {
            if (this.guiFactionTraits[i].FactionTrait.Name == factionTraitName)
            {
                return this.guiFactionTraits[i];
            }
        }

        Gui.LogWarning("Could not find GuiFactionTrait named '{0}'", (object[])new object[] { factionTraitName });
        return null;
    }

    public GuiAnomaly GetGuiAnomaly(StaticString anomalyName)
    {
        for (int i = 0; i < this.guiAnomalies.Count; i++)
        {
            if (this.guiAnomalies[i].Name == anomalyName)
            {
                return this.guiAnomalies[i];
            }
        }

        Gui.LogWarning("Could not find GuiAnomaly '{0}'", (object[])new object[] { anomalyName });
        return null;
    }

    public GuiIngredient GetGuiIngredient(StaticString ingredientName)
    {
        for (int i = 0; i < this.guiIngredients.Count; i++)
        {
            if (this.guiIngredients[i].Name == ingredientName)
                return this.guiIngredients[i];
        }

        Gui.LogWarning("Could not find GuiIngredient '{0}'", (object[])new object[] { ingredientName });
        return null;
    }

    public GuiLaw GetGuiLaw(StaticString lawDefinitionName)
    {
        for (int i = 0; i < this.guiLaws.Count; i++)
        {
            if (this.guiLaws[i].LawDefinition.Name == lawDefinitionName)
            {
                return this.guiLaws[i];
            }
        }

        Gui.LogWarning("Could not find GuiLaw named '{0}'", (object[])new object[] { lawDefinitionName });
        return null;
    }

    public GuiPlayDeck GetGuiPlayDeck(StaticString playDeckDefinitionName)
    {
        for (int i = 0; i < this.guiPlayDecks.Count; i++)
        {
            if (this.guiPlayDecks[i].Name == playDeckDefinitionName)
            {
                return this.guiPlayDecks[i];
            }
        }

        Gui.LogWarning("Could not find GuiPlayDeck named '{0}'", (object[])new object[] { playDeckDefinitionName });
        return null;
    }

    public GuiPolitics GetGuiPolitics(StaticString politicsDefinitionName)
    {
        for (int i = 0; i < this.guiPolitics.Count; i++)
        {
            if (this.guiPolitics[i].PoliticsDefinition.Name == politicsDefinitionName)
            {
                return this.guiPolitics[i];
            }
        }

        Gui.LogWarning("Could not find GuiPolitics named '{0}'", (object[])new object[] { politicsDefinitionName });
        return null;
    }

    public GuiGovernment GetGuiGovernment(StaticString governmentDefinitionName)
    {
        for (int i = 0; i < this.guiGovernments.Count; i++)
        {
            if (this.guiGovernments[i].Definition.Name == governmentDefinitionName)
                return this.guiGovernments[i];
        }

        Gui.LogWarning("Could not find GuiGovernment named '{0}'", (object[])new object[] { governmentDefinitionName });
        return null;
    }

    public GuiModule GetGuiModule(StaticString moduleDefinitionName)
    {
        for (int i = 0; i < this.guiModules.Count; i++)
        {
            if (this.guiModules[i].ModuleDefinition.Name == moduleDefinitionName)
            {
                return this.guiModules[i];
            }
        }
        Gui.LogWarning("Could not find GuiModule named '{0}'", (object[])new object[] { moduleDefinitionName });
        return null;
    }

    /// <summary>
    /// Matches on the wrapper's Name rather than on a definition object.
    /// </summary>
    public GuiResource GetGuiResource(StaticString resourceName)
    {
        for (int i = 0; i < this.guiResources.Count; i++)
        {
            if (this.guiResources[i].Name == resourceName)
                return this.guiResources[i];
        }
        Gui.LogWarning("Could not find GuiTechnology named '{0}'", (object[])new object[] { resourceName });
        return null;
    }

    /// <summary>
    /// Visible technologies are searched first; the hidden list is searched only on request, so the
    /// same name in both lists resolves to the visible wrapper.
    /// </summary>
    public GuiTechnology2 GetGuiTechnology2(StaticString technologyDefinitionName, bool includeHiddenTechnologies = false)
    {
        for (int i = 0; i < this.guiTechnologies2.Count; i++)
        {
            if (this.guiTechnologies2[i].TechnologyDefinition.Name == technologyDefinitionName)
            {
                return this.guiTechnologies2[i];
            }
        }
        if (includeHiddenTechnologies)
        {
            for (int i = 0; i < this.hiddenGuiTechnologies2.Count; i++)
            {
                if (this.hiddenGuiTechnologies2[i].TechnologyDefinition.Name == technologyDefinitionName)
                {
                    return this.hiddenGuiTechnologies2[i];
                }
            }
        }
        Gui.LogWarning("Could not find GuiTechnology2 named '{0}'", (object[])new object[] { technologyDefinitionName });
        return null;
    }

    public GuiBattlePlayCard GetGuiBattlePlayCard(StaticString encounterPlayDefinitionName)
    {
        for (int i = 0; i < this.guiBattlePlayCards.Count; i++)
        {
            if (this.guiBattlePlayCards[i].EncounterPlayDefinition.Name == encounterPlayDefinitionName)
                return this.guiBattlePlayCards[i];
        }

        Gui.LogWarning("Could not find GuiBattlePlayCard named '{0}'", (object[])new object[] { encounterPlayDefinitionName });
        return null;
    }

    /// <summary>
    /// Matches by reference to the definition rather than by name; a null argument trips the
    /// assertion and, if execution goes on, returns null.
    /// </summary>
    public GuiBattlePlayCard GetGuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition)
    {
        Gui.AssertNotNull(encounterPlayDefinition);
        if (encounterPlayDefinition == null)
            return null;
        for (int i = 0; i < this.guiBattlePlayCards.Count; i++)
        {
            if (this.guiBattlePlayCards[i].EncounterPlayDefinition == encounterPlayDefinition)
                return this.guiBattlePlayCards[i];
        }
        Gui.LogWarning("Could not find GuiBattlePlayCard named '{0}'", (object[])new object[] { encounterPlayDefinition.Name });
        return null;
    }

    /// <summary>
    /// Compares by name and returns null on a miss without logging, unlike most lookups here.
    /// </summary>
    public GuiHull GetGuiHull(HullDefinition hull)
    {
        Gui.AssertNotNull(hull);
        if (hull == null) return null;
        for (int i = 0; i < this.guiHulls.Count; i++)
        {
            GuiHull item = this.guiHulls[i];
            if (hull.Name == item.Name) return item;
        }
        return null;
    }

    /// <summary>
    /// Only the two teams added by BuildMinigameRelatedGuiWrappers can match; a null or empty name
    /// returns null at once.
    /// </summary>
    public GuiMinigameTeam GetGuiMinigameTeam(StaticString teamName)
    {
        if (string.IsNullOrEmpty((string)teamName))
            return null;
        for (int i = 0; i < this.guiMinigameTeams.Count; i++)
        {
            GuiMinigameTeam item = this.guiMinigameTeams[i];
            if (item.Name == teamName)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Builds a fresh wrapper on each call instead of returning a cached one. Type tests run in
    /// order and the first match wins; ConstructibleElement is tested last, so a type that also
    /// passes an earlier test gets that more specific wrapper. Null or an unmatched type returns
    /// null with no warning.
    /// </summary>
    public IGuiConstructible InstantiateIGuiConstructible(IConstructible constructible)
    {
        if (constructible is Recipe)
            return new GuiRecipe(constructible as Recipe, true);
        else if (constructible is ShipDesign)
            return new GuiShipDesign(constructible as ShipDesign);
        else if (constructible is PlanetTerraformationDefinition)
            return new GuiTerraformationConstructible(constructible as PlanetTerraformationDefinition);
        else if(constructible is AnomalyReductionDefinition)
            return new GuiAnomalyReductionConstructible(constructible as AnomalyReductionDefinition);
        else if (constructible is StarSystemResourceImprovementDefinition)
            return new GuiStarSystemResourceImprovement(constructible as StarSystemResourceImprovementDefinition);
        else if (constructible is StarSystemDecolonizeImprovementDefinition)
            return new GuiStarSystemDecolonizeImprovement(constructible as StarSystemDecolonizeImprovementDefinition);
        else if (constructible is StarSystemPopulationTransformImprovementDefinition)
            return new GuiStarSystemPopulationTransformImprovementDefinition(constructible as StarSystemPopulationTransformImprovementDefinition);
        else if(constructible is ConstructibleElement)
            return new GuiConstructibleElement(constructible as ConstructibleElement);
        else return null;
    }

    /// <summary>
    /// Routes an unlock definition to the lookup that owns its wrapper type, since hulls, modules,
    /// battle cards, laws, play decks, juggernaut specializations and hacking programs live in
    /// their own lists rather than in guiUnlocks. The order of the checks decides which lookup
    /// handles a definition that passes more than one test.
    /// </summary>
    public GuiUnlock GetGuiUnlock(UnlockDatatableElement unlockDefinition)
    {
        if (unlockDefinition != null)
        {
            HullDefinition hullDefinition = unlockDefinition as HullDefinition;
            if (hullDefinition != null)
            {
                return this.GetGuiHull(hullDefinition);
            }
            if (unlockDefinition is ModuleDefinition)
            {
                return this.GetGuiModule(((ModuleDefinition)unlockDefinition).Name);
            }
            EncounterPlayDefinition encounterPlayDefinition = unlockDefinition as EncounterPlayDefinition;
            if (encounterPlayDefinition != null)
            {
                return this.GetGuiBattlePlayCard(encounterPlayDefinition);
            }
            LawDefinition lawDefinition = unlockDefinition as LawDefinition;
            if (lawDefinition != null)
            {
                return this.GetGuiLaw(lawDefinition.Name);
            }
            // Only empire improvements in the battle play deck category have GuiPlayDeck wrappers,
            // which mirrors the filter in BuildBattleRelatedGuiWrappers; other improvements fall
            // through to the guiUnlocks scan.
            if (unlockDefinition is EmpireImprovementDefinition && ((EmpireImprovementDefinition)unlockDefinition).Category == EmpireImprovementDefinition.ReadOnlyCategoryBattlePlayDeck)
            {
                return this.GetGuiPlayDeck(unlockDefinition.Name);
            }
            if (unlockDefinition is SpecializeJuggernautShipActionDefinition)
            {
                return this.GetGuiJuggernautSpecialization(unlockDefinition.Name);
            }
            // Hidden hacking programs are never wrapped, so for them this returns null without a
            // warning.
            if (unlockDefinition is HackingProgramDefinition)
            {
                return this.GetGuiHackingProgram(unlockDefinition.Name);
            }
            // Any other entity action returns null quietly; BuildUnlocksRelatedGuiWrappers puts no
            // entity action into guiUnlocks, so a scan would only log a miss.
            if (unlockDefinition is EntityActionDefinition)
            {
                return null;
            }
            // Fallback for every other unlock type, matched by name against the generic wrappers;
            // technologies and technology stages are not in this list and end at the warning
            // below.
            for (int i = 0; i < this.guiUnlocks.Count; i++)
            {
                GuiUnlock guiUnlock = this.guiUnlocks[i];
                if (guiUnlock.Unlock.Name == unlockDefinition.Name)
                {
                    return guiUnlock;
                }
            }
            
            Gui.LogWarning("[GuiUnlock] Could not find any GuiUnlock instance for {0} ({1})",new object[]{unlockDefinition.Name,unlockDefinition.GetType()});
            
        }
        return null;
    }

    public GuiMod GetGuiMod(string modName)
    {
        if (!string.IsNullOrEmpty(modName))
        {
            for (int i = 0; i < this.guiMods.Count; i++)
            {
                if (this.guiMods[i].Name == modName)
                {
                    return this.guiMods[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Converts the module's name to string and delegates to the string overload, so an empty name
    /// returns null.
    /// </summary>
    public GuiMod GetGuiMod(RuntimeModule runtimeModule)
    {
        return this.GetGuiMod((string)runtimeModule.Name);
    }

    public GuiDLC GetGuiDLC(string dlcName)
    {
        if (!string.IsNullOrEmpty(dlcName))
        {
            for (int i = 0; i < this.guiDLCs.Count; i++)
            {
                if (this.guiDLCs[i].Name == dlcName)
                {
                    return this.guiDLCs[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Dictionary lookup, so it does not scan; on a miss TryGetValue leaves item at null, which is
    /// returned after the warning.
    /// </summary>
    public GuiPopulationDefinition GetGuiPopulationDefinition(StaticString populationName)
    {
        GuiPopulationDefinition item = null;
        if (!this.guiPopulationDefinitions.TryGetValue(populationName, out item))
        {
            Gui.LogWarning("Could not find GuiPopulationDefinition for {0}", new object[] { populationName});
        }
        return item;
    }

    public GuiJuggernautSpecialization GetGuiJuggernautSpecialization(StaticString specializationName)
    {
        if (!StaticString.IsNullOrEmpty(specializationName))
        {
            for (int i = 0; i < this.guiJuggernautSpecializations.Count; i++)
            {
                if (this.guiJuggernautSpecializations[i].Name == specializationName)
                {
                    return guiJuggernautSpecializations[i];
                }
            }
        }
        return null;
    }

    public GuiHackingProgram GetGuiHackingProgram(StaticString programName) 
    {
        if (!StaticString.IsNullOrEmpty(programName))
        {
            for (int i = 0; i < this.guiHackingPrograms.Count; i++) {
                if (this.guiHackingPrograms[i].Name == programName) {
                    return guiHackingPrograms[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Sets Construction for each visible technology from the science department: it is first
    /// cleared, then set to the first matching in-progress research, then replaced by the first
    /// matching pending construction if there is one. Passing null just clears every Construction.
    /// Hidden technologies are left as they are.
    /// </summary>
    public void UpdateGuiTechnologies2(DepartmentOfScience departmentOfScience = null)
    {
        for (int i = 0; i < this.guiTechnologies2.Count; i++)
        {
            GuiTechnology2 guiTechnology2 = this.guiTechnologies2[i];
            guiTechnology2.Construction = null;
            if (null != departmentOfScience)
            {
                for (int j = 0; j < departmentOfScience.ResearchesInProgress.Count; j++)
                {
                    if (departmentOfScience.ResearchesInProgress[j].ConstructibleElement.Name == guiTechnology2.Name)
                    {
                        guiTechnology2.Construction = departmentOfScience.ResearchesInProgress[j];
                        break;
                    }
                }
                // This loop runs after the in-progress loop, so when a technology appears in both
                // lists the pending entry wins.
                for (int jds = 0; jds < departmentOfScience.ResearchQueue.PendingConstructions.Count; jds++)
                {
                    if (departmentOfScience.ResearchQueue.PendingConstructions[jds].ConstructibleElement.Name == guiTechnology2.Name)
                    {
                        guiTechnology2.Construction = departmentOfScience.ResearchQueue.PendingConstructions[jds];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets each law's ActiveLaw to the first senate law with the same definition name, or to null.
    /// Failure flags are reset and recomputed only when a senate is given; with null they keep
    /// their previous values.
    /// </summary>
    public void UpdateGuiLaws(Senate senate = null)
    {
        for (int i = 0; i < this.guiLaws.Count; i++)
        {
            GuiLaw guiLaw = this.guiLaws[i];
            guiLaw.ActiveLaw = null;
            if (null != senate)
            {
                for (int j = 0; j < senate.ActiveLaws.Count; j++)
                {
                    if (senate.ActiveLaws[j].LawDefinition.Name == guiLaw.Name)
                    {
                        guiLaw.ActiveLaw = senate.ActiveLaws[j];
                        break;
                    }
                }
                guiLaw.ActivationFailureFlags.Clear();
                // Passed by ref so CanActivateLaw writes the activation failure flags straight
                // into the wrapper's field.
                Senate.CanActivateLaw(senate, guiLaw.LawDefinition, ref guiLaw.ActivationFailureFlags);
            }
        }
    }

    /// <summary>
    /// Rebuilds only from the major and minor faction databases, so lesser and pirate factions
    /// added by OnGameCreated are absent until the next game creation adds them again.
    /// </summary>
    public void RefreshGuiFactions()
    {
        this.BuildFactionRelatedGuiWrappers();
        if (null != this.OnGuiFactionsRefreshed)
            this.OnGuiFactionsRefreshed();
    }

    /// <summary>
    /// Dictionary.Add throws if two population definitions share a name, which would stop the
    /// refresh partway with the dictionary already cleared.
    /// </summary>
    public void RefreshGuiPopulationDefinitions()
    {
        this.guiPopulationDefinitions.Clear();
        var populationDefinitions = Databases.GetDatabase<PopulationDefinition>(false);
        foreach (var definition in populationDefinitions)
        {
            this.guiPopulationDefinitions.Add(definition.Name, new GuiPopulationDefinition(definition));
        }
    }

    /// <summary>
    /// Syncs the mod wrappers with the RuntimeModule database without rebuilding them: wrappers
    /// whose name is gone are removed, and modules not yet wrapped are appended. For example,
    /// wrappers [A, B, C] and database {A, C, D} become [A, C, D], and A and C keep their existing
    /// objects.
    /// </summary>
    public void UpdateGuiMods()
    {
        // Dropping the cached view makes the next GuiMods read create a new wrapper over the same
        // list.
        this.guiModsReadOnly = null;

        IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>();
        for (int i = 0; i < this.guiMods.Count; i++)
        {
            GuiMod guiMod = this.guiMods[i];
            if (!database.TryGetValue(this.guiMods[i].Name, out var _))
            {
                this.guiMods.Remove(guiMod);
                // Stepping the index back after a removal makes the next pass check the item that
                // moved into this slot, which would otherwise be skipped.
                i--;
            }
        }

        foreach (RuntimeModule runtimeModule in database)
        {
            bool isAlreadyWrapped = false;
            for (int j = 0; j < this.guiMods.Count; j++)
            {
                if (this.guiMods[j].Name == runtimeModule.Name)
                {
                    isAlreadyWrapped = true;
                    break;
                }
            }
            if (!isAlreadyWrapped)
            {
                this.guiMods.Add(new GuiMod(runtimeModule));
            }
        }
    }

    /// <summary>
    /// Before loading finishes, summaries come in through the statistics service handler, so direct
    /// additions are dropped to avoid adding the same entry twice.
    /// </summary>
    public void AddGuiEndGameSummary(EndGameSummary endGameSummary)
    {
        if (!this.HasFinishedLoadingEndGameSummaries)
            return;
        this.guiEndGameSummaries.Add(new GuiEndGameSummary(endGameSummary));
        if (null != this.EndGameSummariesCollectionChange)
            this.EndGameSummariesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, endGameSummary));
    }

    /// <summary>
    /// Removes only the first wrapper whose summary matches by reference and raises Remove for it;
    /// if nothing matches, no event is raised.
    /// </summary>
    public void RemoveGuiEndGameSummary(EndGameSummary endGameSummary)
    {
        for (int i = 0; i < this.guiEndGameSummaries.Count; i++)
        {
            if (this.guiEndGameSummaries[i].EndGameSummary == endGameSummary)
            {
                this.guiEndGameSummaries.RemoveAt(i);
                if (null != this.EndGameSummariesCollectionChange)
                    this.EndGameSummariesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, endGameSummary));
                break;
            }
        }
    }

    /// <summary>
    /// Runs in the coroutine started by RuntimeService_RuntimeChange and yields only at the end, so
    /// all building happens in the first step. Order matters within
    /// BuildTechnologyRelatedGuiWrappers, which needs stages before technologies and technologies
    /// before links.
    /// </summary>
    protected IEnumerator Load()
    {
        // Population definitions are rebuilt first and hacking programs before technologies; the
        // remaining builders read only their own databases.
        this.RefreshGuiPopulationDefinitions();
        this.BuildFactionRelatedGuiWrappers();
        this.BuildFactionTraitRelatedGuiWrappers();
        this.BuildUnlocksRelatedGuiWrappers();
        this.BuildSenateRelatedGuiWrappers();
        this.BuildBattleRelatedGuiWrappers();
        this.BuildHackingRelatedGuiWrappers();
        this.BuildTechnologyRelatedGuiWrappers();
        this.BuildAnomalyRelatedGuiWrappers();
        this.BuildMinigameRelatedGuiWrappers();
        this.BuildModdingRelatedGuiWrappers();
        this.BuildDLCRelatedGuiWrappers();
        this.BuildJuggernautRelatedGuiWrappers();
        // Paired with UninitializeConstructibleReferences in Unload.
        IndustryConstructibleElement.InitializeConstructibleReferences();
        yield break;
    }

    /// <summary>
    /// Clears some wrapper lists, resets the static technology and constructible references set up
    /// during Load, and drops the end-game summary subscription. Lists not cleared here are cleared
    /// by their builder at the start of the next Load.
    /// </summary>
    protected void Unload()
    {
        this.guiFactions.Clear();
        this.guiTechnologyStages.Clear();
        this.guiTechnologyLinks.Clear();
        TechnologyLinkDefinition.UninitializeTechnologyReferences();
        ScienceConstructibleElement.UninitializeUnlocksByTechnology();
        IndustryConstructibleElement.UninitializeConstructibleReferences();
        this.guiLaws.Clear();
        // Unhooking here lets a later GuiEndGameSummaries read subscribe again from scratch;
        // HasFinishedLoadingEndGameSummaries is left as it is.
        if (this.gameStatisticsManagementService != null)
        {
            this.gameStatisticsManagementService.EndGameSummariesCollectionChange -= new EventHandler<CollectionChangeEventArgs>(this.GameStatisticsManagementService_EndGameSummariesCollectionChange);
            this.gameStatisticsManagementService.FinishedLoadingEndGameSummaries -= new EventHandler(this.GameStatisticsManagementService_FinishedLoadingEndGameSummaries);
            this.gameStatisticsManagementService = null;
        }
        // Each Module was built in BuildUnlocksRelatedGuiWrappers and added to
        // guiModulesContainer, so modules are disposed before the container that holds them.
        for (int i = 0; i < this.guiModules.Count; i++)
        {
            this.guiModules[i].Module.Dispose();
        }
        this.guiModules.Clear();
        this.guiModulesContainer.Dispose();
        this.guiModulesContainer = null;
        this.guiJuggernautSpecializations.Clear();
        this.guiHackingPrograms.Clear();
    }

    /// <summary>
    /// Adds wrappers that depend on the created game; lesser and pirate factions are appended to
    /// the database factions built during Load.
    /// </summary>
    protected void OnGameCreated(Game game)
    {
        this.BuildLesserFactionRelatedGuiWrappers(game);
        this.BuildPirateFactionRelatedGuiWrappers(game);
        this.BuildResourceRelatedGuiWrappers(game);
        this.BuildEmpireRelatedGuiWrappers(game);
    }

    /// <summary>
    /// Factions added by OnGameCreated are not removed here, so they stay in guiFactions until the
    /// next faction rebuild.
    /// </summary>
    protected void OnGameReleasing()
    {
        this.guiResources.Clear();
        this.guiIngredients.Clear();
        this.guiEmpires.Clear();
    }

    /// <summary>
    /// Major factions are added before minor ones, and both keep their database enumeration order.
    /// </summary>
    private void BuildFactionRelatedGuiWrappers()
    {
        this.guiFactions.Clear();
        // Resets the cached view so the next GuiFactions read creates a new wrapper over the same
        // list.
        this.guiFactionsReadOnly = null;
        IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>();
        foreach (MajorFaction majorFaction in majorFactionDatabase)
        {
            this.guiFactions.Add(new GuiFaction(majorFaction));
        }
        IDatabase<MinorFaction> minorFactionDatabase = Databases.GetDatabase<MinorFaction>();
        foreach (MinorFaction minorFaction in minorFactionDatabase)
        {
            this.guiFactions.Add(new GuiFaction(minorFaction));
        }
    }

    private void BuildFactionTraitRelatedGuiWrappers()
    {
        this.guiFactionTraits.Clear();
        IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>();
        foreach (FactionTrait factionTrait in database)
        {
            this.guiFactionTraits.Add(new GuiFactionTrait(factionTrait));
        }
    }

    /// <summary>
    /// Builds in three passes over the data: stages, then technologies attached to their stage,
    /// then links between visible technologies. The static reference setup at the start has to run
    /// before the link definitions' source and target lists are read in GetExtremitiesOfLink.
    /// </summary>
    private void BuildTechnologyRelatedGuiWrappers()
    {
        ScienceConstructibleElement.InitializeTechnologyReferences();
        TechnologyLinkDefinition.InitializeTechnologyReferences();
        this.guiTechnologyStages.Clear();
        IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>();
        foreach (ScienceConstructibleElement element in database)
        {
            TechnologyStageDefinition technologyStageDefinition = element as TechnologyStageDefinition;
            if (technologyStageDefinition != null)
            {
                this.guiTechnologyStages.Add(new GuiTechnologyStage(technologyStageDefinition));
            }
        }
        this.guiTechnologies2.Clear();
        this.hiddenGuiTechnologies2.Clear();
        // Second pass over the same database, because every stage must already exist for
        // GetGuiTechnologyStage to resolve the stage reference below.
        foreach (ScienceConstructibleElement element in database)
        {
            TechnologyDefinition technologyDefinition = element as TechnologyDefinition;
            if (technologyDefinition != null)
            {
                GuiTechnology2 guiTechnology2 = new GuiTechnology2(technologyDefinition);
                if (technologyDefinition.Visibility != TechnologyDefinition.VisibilityAccessibility.Hidden)
                {
                    this.guiTechnologies2.Add(guiTechnology2);
                    if (!StaticString.IsNullOrEmpty(technologyDefinition.TechnologyStageReference))
                    {
                        // An unknown stage name logs a warning from GetGuiTechnologyStage and
                        // leaves the technology visible but without a stage.
                        GuiTechnologyStage guiTechnologyStage = this.GetGuiTechnologyStage(technologyDefinition.TechnologyStageReference);
                        if (guiTechnologyStage != null)
                        {
                            guiTechnology2.GuiTechnologyStage = guiTechnologyStage;
                            guiTechnologyStage.GuiTechnologies.Add(guiTechnology2);
                        }
                    }
                    else if (!guiTechnology2.TechnologyDefinition.Hidden)
                    {
                        Gui.LogWarning("Missing TechnologyStageReference in the '{0}' TechnologyGuiElement2", new object[]
						{
							guiTechnology2.Name
						});
                    }
                }
                else
                {
                    this.hiddenGuiTechnologies2.Add(guiTechnology2);
                }
            }
        }
        this.guiTechnologyLinks.Clear();
        IDatabase<TechnologyLinkDefinition> technologyLinkDatabase = Databases.GetDatabase<TechnologyLinkDefinition>();
        foreach (TechnologyLinkDefinition linkDefinition in technologyLinkDatabase)
        {
            GuiTechnology2 guiSourceTechnology2 = null;
            GuiTechnology2 guiTargetTechnology2 = null;
            // Links are resolved against visible technologies only, so a link that touches a
            // hidden technology usually ends here with too few extremities and is not shown.
            this.GetExtremitiesOfLink(linkDefinition, out guiSourceTechnology2, out guiTargetTechnology2);
            if (null != guiSourceTechnology2 && null != guiTargetTechnology2)
            {
                GuiTechnologyLink2 guiLink = new GuiTechnologyLink2(linkDefinition, guiSourceTechnology2, guiTargetTechnology2);
                this.guiTechnologyLinks.Add(guiLink);
                if (guiSourceTechnology2.Name == guiTargetTechnology2.Name)
                {
                    Gui.LogWarning("Link '{0}' connects identical technologies names : {1}", new object[]
					{
						linkDefinition.Name,
						guiSourceTechnology2.Name
					});
                }
            }
            else
            {
                Gui.LogWarning("Not enough extremities to show technology link '{0}'", new object[]
				{
					linkDefinition.Name
				});
            }
        }
    }

    /// <summary>
    /// Rebuilds the politics, law, government and election action wrappers, one database each.
    /// </summary>
    private void BuildSenateRelatedGuiWrappers()
    {
        this.guiPolitics.Clear();
        IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>();
        foreach (PoliticsDefinition politicsDefinition in politicsDatabase)
        {
            this.guiPolitics.Add(new GuiPolitics(politicsDefinition));
        }
        this.guiLaws.Clear();
        IDatabase<LawDefinition> lawDatabase = Databases.GetDatabase<LawDefinition>();
        foreach (LawDefinition lawDefinition in lawDatabase)
        {
            this.guiLaws.Add(new GuiLaw(lawDefinition));
        }
        this.guiGovernments.Clear();
        IDatabase<GovernmentDefinition> governmentDatabase = Databases.GetDatabase<GovernmentDefinition>();
        foreach (GovernmentDefinition governmentDefinition in governmentDatabase)
        {
            this.guiGovernments.Add(new GuiGovernment(governmentDefinition));
        }
        this.guiElectionActions.Clear();
        IDatabase<ElectionActionDefinition> electionActionDatabase = Databases.GetDatabase<ElectionActionDefinition>();
        foreach (ElectionActionDefinition electionActionDefinition in electionActionDatabase)
        {
            this.guiElectionActions.Add(new GuiElectionAction(electionActionDefinition));
        }
    }

    private void BuildAnomalyRelatedGuiWrappers()
    {
        this.guiAnomalies.Clear();
        IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>();
        foreach (AnomalyDefinition anomalyDefinition in database)
        {
            this.guiAnomalies.Add(new GuiAnomaly(anomalyDefinition));
        }
    }

    /// <summary>
    /// Picks up to two visible technologies as the link's ends, taking sources first and then
    /// targets in order, each one filling the first empty slot. For example, sources [A, B, C] give
    /// source A and target B, with C ignored; sources [A] and targets [D] give A and D. A reference
    /// that does not resolve leaves its slot empty for the next one.
    /// </summary>
    private void GetExtremitiesOfLink(TechnologyLinkDefinition linkDefinition, out GuiTechnology2 guiSource, out GuiTechnology2 guiTarget)
    {
        guiSource = null;
        guiTarget = null;
        List<ScienceConstructibleElement> csSources = linkDefinition.SourceTechnologyReferences;
        List<ScienceConstructibleElement> csTargets = linkDefinition.TargetTechnologyReferences;
        // The warning for fewer than two references does not return early; the loops below still
        // run and the caller sees the null ends.
        if (csSources.Count + csTargets.Count < 2)
        {
            if (csSources.Count == 1)
            {
                Gui.LogWarning("The technology link '{0}' only has one source '{1}' and no target", (object[])new object[]
				{
					linkDefinition.Name,
					csSources[0].Name
				});
            }
            else if (csTargets.Count == 1)
            {
                Gui.LogWarning("The technology link '{0}' only has one target '{1}' and no source", (object[])new object[]
				{
					linkDefinition.Name,
					csTargets[0].Name
				});
            }
            else
            {
                Gui.LogWarning("The technology link '{0}' has no source and no target", (object[])new object[]
				{
					linkDefinition.Name
				});
            }
        }
        for (int i = 0; i < csSources.Count; i++)
        {
            if (null == guiSource)
            {
                guiSource = this.GetGuiTechnology2(csSources[i].Name, false);
            }
            else if (null == guiTarget)
            {
                guiTarget = this.GetGuiTechnology2(csSources[i].Name, false);
            }
            else
            {
                Gui.LogWarning("We already have the 2 extremities of link '{0}', so the extra source {1} will be ignored", (object[])new object[]
				{
					linkDefinition.Name,
					csSources[i].Name
				});
            }
        }
        // Targets are consulted only when the sources did not fill both ends.
        if (null == guiSource || null == guiTarget)
        {
            for (int i = 0; i < csTargets.Count; i++)
            {
                if (null == guiSource)
                {
                    guiSource = this.GetGuiTechnology2(csTargets[i].Name, false);
                }
                else if (null == guiTarget)
                {
                    guiTarget = this.GetGuiTechnology2(csTargets[i].Name, false);
                }
                else
                {
                    Gui.LogWarning("We already have the 2 extremities of technology link '{0}', so the extra target {1} will be ignored", (object[])new object[]
					{
						linkDefinition,
						csTargets[i].Name
					});
                }
            }
        }
    }

    /// <summary>
    /// The game parameter is not read; both lists come from the global databases.
    /// </summary>
    private void BuildResourceRelatedGuiWrappers(Game game)
    {
        this.guiResources.Clear();
        IDatabase<ResourceDefinition> resourceDatabase = Databases.GetDatabase<ResourceDefinition>();
        foreach (ResourceDefinition definition in resourceDatabase)
        {
            this.guiResources.Add(new GuiResource(definition));
        }
        this.guiIngredients.Clear();
        IDatabase<RecipeIngredientDefinition> ingredientDatabase = Databases.GetDatabase<RecipeIngredientDefinition>();
        foreach (RecipeIngredientDefinition recipeIngredientDefinition in ingredientDatabase)
        {
            this.guiIngredients.Add(new GuiIngredient(recipeIngredientDefinition));
        }
    }

    private void BuildLesserFactionRelatedGuiWrappers(Game game)
    {
        foreach (LesserEmpire lesserEmpire in game.EnumerableLesserEmpires)
        {
            GuiFaction lesserGuiFaction = new GuiFaction(lesserEmpire.Faction);
            // Each candidate is a new GuiFaction, so this duplicate check depends on how
            // GuiFaction defines equality.
            if (!this.guiFactions.Contains(lesserGuiFaction))
                this.guiFactions.Add(lesserGuiFaction);
        }
    }

    private void BuildPirateFactionRelatedGuiWrappers(Game game)
    {
        foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
        {
            GuiFaction pirateGuiFaction = new GuiFaction(pirateEmpire.Faction);
            if (!this.guiFactions.Contains(pirateGuiFaction))
                this.guiFactions.Add(pirateGuiFaction);
        }
    }

    private void BuildEmpireRelatedGuiWrappers(Game game)
    {
        this.guiEmpires.Clear();
        for (int i = 0; i < game.Empires.Length; i++)
        {
            GuiEmpire item = new GuiEmpire(game.Empires[i]);
            this.guiEmpires.Add(item);
            // Each wrapper is added to the list before its property filtering is refreshed.
            item.RefreshPropertyFiltering();
        }
    }

    private void BuildBattleRelatedGuiWrappers()
    {
        this.guiBattlePlayCards.Clear();
        IDatabase<EncounterPlayDefinition> encounterPlayDatabase = Databases.GetDatabase<EncounterPlayDefinition>();
        foreach (EncounterPlayDefinition encounterPlayDefinition in encounterPlayDatabase)
        {
            this.guiBattlePlayCards.Add(new GuiBattlePlayCard(encounterPlayDefinition));
        }
        this.guiPlayDecks.Clear();
        IDatabase<EmpireImprovementDefinition> empireImprovementDatabase = Databases.GetDatabase<EmpireImprovementDefinition>();
        foreach (EmpireImprovementDefinition empireImprovementDefinition in empireImprovementDatabase)
        {
            // Only improvements in the battle play deck category become decks, matching the check
            // in GetGuiUnlock.
            if (empireImprovementDefinition.Category == EmpireImprovementDefinition.ReadOnlyCategoryBattlePlayDeck)
            {
                this.guiPlayDecks.Add(new GuiPlayDeck(empireImprovementDefinition));
            }
        }
    }

    /// <summary>
    /// Sorts each unlock definition into its wrapper list: hulls, modules (each with a Module under
    /// the shared container) or guiUnlocks. The more specific wrapper types are tested before
    /// ConstructibleElement and EmpireImprovementDefinition, and technologies, technology stages
    /// and entity actions are skipped because other builders wrap them.
    /// </summary>
    private void BuildUnlocksRelatedGuiWrappers()
    {
        this.guiHulls.Clear();
        this.guiModules.Clear();
        this.guiUnlocks.Clear();
        // The container is created when missing and is reused until Unload disposes it.
        if (this.guiModulesContainer == null)
        {
            this.guiModulesContainer = new SimulationObject("GuiModules");
        }
        IDatabase<UnlockDatatableElement> database = Databases.GetDatabase<UnlockDatatableElement>();
        foreach (UnlockDatatableElement unlockDatatableElement in database)
        {
            HullDefinition hullDefinition = unlockDatatableElement as HullDefinition;
            
            if (hullDefinition != null)
            {
				GuiHull newHull = new GuiHull(hullDefinition);

				this.guiHulls.Add(newHull);
			}
            else
            {
				ModuleDefinition moduleDefinition = unlockDatatableElement as ModuleDefinition;
				if (moduleDefinition != null)
				{
					// Each module definition gets its own Module instance, so Unload must dispose
					// it along with the container.
					Module module = new Module(moduleDefinition);
					this.guiModulesContainer.AddChild(module);
					this.guiModules.Add(GuiModule.Create(module));
				}
				else
				{
					StarSystemResourceImprovementDefinition starSystemResourceImprovementDefinition = unlockDatatableElement as StarSystemResourceImprovementDefinition;
					if (starSystemResourceImprovementDefinition != null)
					{
						this.guiUnlocks.Add(new GuiStarSystemResourceImprovement(starSystemResourceImprovementDefinition));
					}
					else
					{
						PlanetTerraformationDefinition planetTerraformationDefinition = unlockDatatableElement as PlanetTerraformationDefinition;
						if (planetTerraformationDefinition != null)
						{
							this.guiUnlocks.Add(new GuiTerraformationConstructible(planetTerraformationDefinition));
						}
						else
						{
							AnomalyReductionDefinition anomalyReductionDefinition = unlockDatatableElement as AnomalyReductionDefinition;
							if (anomalyReductionDefinition != null)
							{
								this.guiUnlocks.Add(new GuiAnomalyReductionConstructible(anomalyReductionDefinition));
							}
							else
							{
								TechnologyStageDefinition technologyStageDefinition = unlockDatatableElement as TechnologyStageDefinition;
								if (technologyStageDefinition == null)
								{
									TechnologyDefinition technologyDefinition = unlockDatatableElement as TechnologyDefinition;
									if (technologyDefinition == null)
									{
										EntityActionDefinition entityActionDefinition = unlockDatatableElement as EntityActionDefinition;
										if (entityActionDefinition == null)
										{
											ConstructibleElement constructibleElement = unlockDatatableElement as ConstructibleElement;
											if (constructibleElement != null)
											{
												this.guiUnlocks.Add(new GuiConstructibleElement(constructibleElement));
											}
											else
											{
												EmpireImprovementDefinition empireImprovementDefinition = unlockDatatableElement as EmpireImprovementDefinition;
												if (empireImprovementDefinition != null)
												{
													this.guiUnlocks.Add(new GuiEmpireImprovement(empireImprovementDefinition));
												}
												else
												{
													// Anything that matches none of the tests above gets
													// the generic GuiUnlock wrapper.
													this.guiUnlocks.Add(new GuiUnlock(unlockDatatableElement));
												}
											}
										}
									}
								}
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The team list is fixed at these two names rather than read from a database.
    /// </summary>
    private void BuildMinigameRelatedGuiWrappers()
    {
        this.guiMinigameTeams.Clear();
        this.guiMinigameTeams.Add(new GuiMinigameTeam("MetaplotTeamA"));
        this.guiMinigameTeams.Add(new GuiMinigameTeam("MetaplotTeamB"));
    }

    /// <summary>
    /// Full rebuild of the mod wrappers; UpdateGuiMods does an in-place sync instead.
    /// </summary>
    private void BuildModdingRelatedGuiWrappers()
    {
        this.guiMods.Clear();
        foreach (RuntimeModule runtimeModule in Databases.GetDatabase<RuntimeModule>())
        {
            this.guiMods.Add(new GuiMod(runtimeModule));
        }
    }

    /// <summary>
    /// Wraps every downloadable content enumerated by the service.
    /// </summary>
    private void BuildDLCRelatedGuiWrappers()
    {
        this.guiDLCs.Clear();
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();

        foreach(DownloadableContent dlc in service.EnumerableDownloadableContents) 
        {
            this.guiDLCs.Add(new GuiDLC(dlc));
        }
    }

    /// <summary>
    /// Keeps only the juggernaut specialization entries from the entity action database.
    /// </summary>
    private void BuildJuggernautRelatedGuiWrappers()
    {
        this.guiJuggernautSpecializations.Clear();
        foreach (EntityActionDefinition definition in Databases.GetDatabase<EntityActionDefinition>(false))
        {
            SpecializeJuggernautShipActionDefinition spec = definition as SpecializeJuggernautShipActionDefinition;
            if (spec != null)
            {
                this.guiJuggernautSpecializations.Add(new GuiJuggernautSpecialization(spec));
            }
        }
    }

	/// <summary>
	/// Hidden programs are skipped, so GetGuiHackingProgram returns null for them.
	/// </summary>
	private void BuildHackingRelatedGuiWrappers() 
	{
		this.guiHackingPrograms.Clear();
		foreach (HackingProgramDefinition hackingProgram in Databases.GetDatabase<HackingProgramDefinition>(false))
		{
			if (hackingProgram.Hidden)
			{
				continue;
			}
			this.guiHackingPrograms.Add(new GuiHackingProgram(hackingProgram));
		}
    }

    /// <summary>
    /// Load runs as a coroutine with exceptions routed to Gui.CoroutineExceptionCb, while Unload
    /// runs synchronously; other actions are ignored.
    /// </summary>
    private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
    {
        if (e.Action == RuntimeChangeAction.Load)
        {
            UnityCoroutine.StartCoroutine(this, this.Load(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
            return;
        }
        if (e.Action == RuntimeChangeAction.Unload)
            this.Unload();
    }

    /// <summary>
    /// Passes the game on as a Game; only the creation and releasing actions are handled.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        if (e.Action == GameChangeAction.GameCreated)
            this.OnGameCreated(e.Game as Game);
        else if (e.Action == GameChangeAction.Releasing)
            this.OnGameReleasing();
    }

    /// <summary>
    /// Only Add notifications are mirrored into guiEndGameSummaries; other actions from the service
    /// are ignored here. The same event args are forwarded with the provider as sender.
    /// </summary>
    private void GameStatisticsManagementService_EndGameSummariesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action != CollectionChangeAction.Add)
            return;
        EndGameSummary element = e.Element as EndGameSummary;
        Gui.AssertNotNull((object)element);
        this.guiEndGameSummaries.Add(new GuiEndGameSummary(element));
        if (this.EndGameSummariesCollectionChange == null)
            return;
        this.EndGameSummariesCollectionChange((object)this, e);
    }

    /// <summary>
    /// Marks loading as done, raises a Refresh with no element so listeners rebuild, then
    /// unsubscribes and drops the service. Removing a newly created delegate works because
    /// delegates compare equal when target and method match. After this point, new summaries must
    /// come through AddGuiEndGameSummary.
    /// </summary>
    private void GameStatisticsManagementService_FinishedLoadingEndGameSummaries(object sender, EventArgs e)
    {
        this.HasFinishedLoadingEndGameSummaries = true;
        if (this.EndGameSummariesCollectionChange != null)
            this.EndGameSummariesCollectionChange((object)this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, (object)null));
        if (this.gameStatisticsManagementService == null)
            return;
        this.gameStatisticsManagementService.EndGameSummariesCollectionChange -= new EventHandler<CollectionChangeEventArgs>(this.GameStatisticsManagementService_EndGameSummariesCollectionChange);
        this.gameStatisticsManagementService.FinishedLoadingEndGameSummaries -= new EventHandler(this.GameStatisticsManagementService_FinishedLoadingEndGameSummaries);
        this.gameStatisticsManagementService = (IGameStatisticsManagementService)null;
    }
}
