/*
 * Provides GUI wrapper objects for game data. It has read-only collections for factions,
 * technologies, laws, politics, hulls, modules and more, plus lookups that map a definition, name,
 * index or runtime object to its wrapper. Refresh and Update methods cover factions, population
 * definitions, technologies, laws and mods. End-game summaries have their own add/remove pair,
 * change event and loading flag.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using System.Collections.ObjectModel;
using System.ComponentModel;

public interface IGuiWrapperProviderService : IService
{
	event Action OnGuiFactionsRefreshed;

	event EventHandler<CollectionChangeEventArgs> EndGameSummariesCollectionChange;

	bool HasFinishedLoadingEndGameSummaries
	{
		get;
	}

	ReadOnlyCollection<GuiFaction> GuiFactions
	{
		get;
	}

	ReadOnlyCollection<GuiFactionTrait> GuiFactionTraits
	{
		get;
	}

	ReadOnlyCollection<GuiElectionAction> GuiElectionActions
	{
		get;
	}

	ReadOnlyCollection<GuiTechnologyStage> GuiTechnologyStages
	{
		get;
	}

	/// <summary>
	/// Technologies and their links use the types with the 2 suffix, and GetGuiTechnology2 is the
	/// matching lookup.
	/// </summary>
	ReadOnlyCollection<GuiTechnology2> GuiTechnologies2
	{
		get;
	}

	ReadOnlyCollection<GuiTechnologyLink2> GuiTechnologyLinks
	{
		get;
	}

	ReadOnlyCollection<GuiLaw> GuiLaws
	{
		get;
	}

	ReadOnlyCollection<GuiPolitics> GuiPolitics
	{
		get;
	}

	ReadOnlyCollection<GuiGovernment> GuiGovernments
	{
		get;
	}

	ReadOnlyCollection<GuiHull> GuiHulls
	{
		get;
	}

	ReadOnlyCollection<GuiModule> GuiModules
	{
		get;
	}

	ReadOnlyCollection<GuiAnomaly> GuiAnomalies
	{
		get;
	}

	ReadOnlyCollection<GuiResource> GuiResources
	{
		get;
	}

	ReadOnlyCollection<GuiEmpire> GuiEmpires
	{
		get;
	}

	ReadOnlyCollection<GuiBattlePlayCard> GuiBattlePlayCards
	{
		get;
	}

	ReadOnlyCollection<GuiUnlock> GuiUnlocks
	{
		get;
	}

	ReadOnlyCollection<GuiMod> GuiMods
	{
		get;
	}

	ReadOnlyCollection<GuiDLC> GuiDLCs
	{
		get;
	}

	ReadOnlyCollection<GuiEndGameSummary> GuiEndGameSummaries
	{
		get;
	}

	ReadOnlyCollection<GuiHackingProgram> GuiHackingPrograms
	{
		get;
	}

	/// <summary>
	/// Most lookups here take a StaticString definition name. The exceptions take an Empire or an
	/// index, a HullDefinition, an EncounterPlayDefinition, an UnlockDatatableElement, a
	/// RuntimeModule, or a plain String for mods and DLCs.
	/// </summary>
	GuiElectionAction GetGuiElectionAction(StaticString electionActionDefinitionName);

	GuiEmpire GetGuiEmpire(Empire empire);

	GuiEmpire GetGuiEmpire(Int32 empireIndex);

	GuiTechnologyStage GetGuiTechnologyStage(StaticString technologyStageDefinitionName);

	GuiFaction GetGuiFaction(StaticString factionName, Boolean allowUnknown = false);

	GuiFactionTrait GetGuiFactionTrait(StaticString traitName);

	GuiLaw GetGuiLaw(StaticString lawDefinitionName);

	GuiPolitics GetGuiPolitics(StaticString politicsDefinitionName);

	GuiGovernment GetGuiGovernment(StaticString governmentDefinitionName);

	GuiHull GetGuiHull(HullDefinition hull);

	GuiModule GetGuiModule(StaticString moduleDefinitionName);

	GuiAnomaly GetGuiAnomaly(StaticString anomalyDefinitionName);

	GuiResource GetGuiResource(StaticString resourceName);

	GuiTechnology2 GetGuiTechnology2(StaticString technologyDefinitionName, Boolean includeHiddenTechnologies = false);

	/// <summary>
	/// Ingredients, minigame teams, population definitions and Juggernaut specializations are
	/// reached only through lookups; no collection property here lists them.
	/// </summary>
	GuiIngredient GetGuiIngredient(StaticString ingredientName);

	GuiBattlePlayCard GetGuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition);

	GuiBattlePlayCard GetGuiBattlePlayCard(StaticString encounterPlayDefinitionName);

	IGuiConstructible InstantiateIGuiConstructible(IConstructible constructible);

	GuiUnlock GetGuiUnlock(UnlockDatatableElement unlockDefinition);

	GuiMinigameTeam GetGuiMinigameTeam(StaticString teamName);

	GuiMod GetGuiMod(RuntimeModule runtimeModule);

	GuiMod GetGuiMod(String modName);

	GuiDLC GetGuiDLC(String dlcName);

	GuiPopulationDefinition GetGuiPopulationDefinition(StaticString populationName);

	GuiJuggernautSpecialization GetGuiJuggernautSpecialization(StaticString specializationName);

	GuiHackingProgram GetGuiHackingProgram(StaticString programName);

	/// <summary>
	/// Takes a DepartmentOfScience argument, while UpdateGuiLaws makes its Senate argument optional
	/// with a null default.
	/// </summary>
	void UpdateGuiTechnologies2(DepartmentOfScience departmentOfScience);

	void UpdateGuiLaws(Senate senate = null);

	void RefreshGuiFactions();

	void RefreshGuiPopulationDefinitions();

	void UpdateGuiMods();

	/// <summary>
	/// Add and remove take raw EndGameSummary objects, while GuiEndGameSummaries exposes
	/// GuiEndGameSummary wrappers.
	/// </summary>
	void AddGuiEndGameSummary(EndGameSummary endGameSummary);

	void RemoveGuiEndGameSummary(EndGameSummary endGameSummary);
}
