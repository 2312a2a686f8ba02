/*
 * Hosts the game's AI. It keeps a per-configuration list of validated plugin assemblies, and when
 * a game is allocated on the game server it creates an AI object. It forwards state queries, turn
 * requests, saves and player-repository changes to that AI, and tears it down on a background
 * thread. A releasing flag makes every forwarding member behave as if no AI exists from the moment
 * unloading starts until the release thread clears currentAI, and Releasing and ReloadAIAsync poll
 * for that null. Alongside this, ComputeGains, ComputeLawUpkeep and ComputeQuestGains turn game
 * definitions into tagged gain names by walking simulation descriptors and their modifiers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Text.RegularExpressions;
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Path;
using Cyrotor.Threading;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

/// <summary>
/// Registered under four service interfaces: IAILoaderService is published early in BindServices,
/// and IAIService and IAIClientService at its end.
/// </summary>
public class AIManager : global::Cyrotor.Unity.Framework.Manager, IAIService, IAIClientService, IAILoaderService, IService
{
	/// <summary>
	/// Thirty seconds, the same span written as literals in Releasing and Update for the release
	/// wait and the slow-release error.
	/// </summary>
	private const float NumberOfSecondsToWaitForAIReleasing = 30f;

	/// <summary>
	/// The loaded AI, or null. It stays set while the release thread runs and is cleared only when
	/// Release returns, so checks pair it with releasing.
	/// </summary>
	private AI currentAI;

	/// <summary>
	/// Grows by one for each created AI and names it, giving AI0, AI1 and so on across reloads
	/// within one run.
	/// </summary>
	private int aiCount;

	/// <summary>
	/// One list of plugin paths per Configuration value, indexed by the enum's int value. It is
	/// built in BindServices and emptied when the runtime is destroyed.
	/// </summary>
	private List<string>[] assembliesPathsByConfiguration;

	private IGameService gameService;

	private ISessionService sessionService;

	private IRuntimeService runtimeService;

	private AIClientState currentClientState;

	/// <summary>
	/// True from UnloadCurrentAI until the next LoadAI. While it is set, members treat the AI as
	/// absent even though currentAI is still non-null.
	/// </summary>
	private bool releasing;

	/// <summary>
	/// Set by the release thread at the start of ReleaseAIAsync; Update measures elapsed time
	/// against it.
	/// </summary>
	private DateTime releasingStartTime;

	/// <summary>
	/// Limits the slow-release error in Update to one log per loaded AI; LoadAI resets it.
	/// </summary>
	private bool errorAlreadyThrown;

	/// <summary>
	/// Matches one entry of a list: optional leading whitespace, then a type group that starts with
	/// a letter or asterisk and continues with letters, dots, asterisks, commas and spaces, then an
	/// optional semicolon. For "  Foo.Bar*;" the type group is "Foo.Bar*".
	/// </summary>
	public static readonly Regex GeneratorDeactivationRegex = new Regex("\\s*(?<type>[A-Za-z*][A-Za-z\\.*, ]*)(?:;|)");

	/// <summary>
	/// Property name that ComputeLawUpkeep looks for in law upkeep modifiers.
	/// </summary>
	private static StaticString lawUpkeep = new StaticString("LawUpkeep");

	private static readonly StaticString RegistryPathPrefix = new StaticString("AI/");

	public static class Registers
	{
		/// <summary>
		/// Registry key built under the AI/ prefix.
		/// </summary>
		public static StaticString DeactivatedGenerators = new StaticString(RegistryPathPrefix + "DeactivatedGenerators");
	}

	/// <summary>
	/// Only empire improvements named here add a Capability gain in FillGains; other improvements
	/// contribute through their AI gains or descriptors alone.
	/// </summary>
	private StaticString[] empireImprovements = new StaticString[14]
	{
		"EmpireImprovementDiplomacyBonus1",
		"EmpireImprovementDiplomacyBonus2",
		"EmpireImprovementDiplomacyBonus3",
		"EmpireImprovementBuyout",
		"EmpireImprovementCuriosityLevel1",
		"EmpireImprovementWormhole",
		"EmpireImprovementMarketplace1",
		"EmpireImprovementMarketplace2",
		"EmpireImprovementTroopTanks",
		"EmpireImprovementTroopPlanes",
		"EmpireImprovementInfluenceConversion",
		"EmpireImprovementObliteratorFasterShotJuggernaut",
		"EmpireImprovementObliteratorFasterChargeJuggernaut",
		"EmpireImprovementBattleshipImprovedAbilityJuggernaut"
	};

	/// <summary>
	/// Searched in order by FillModuleGain, and the first hit wins. Names that contain a shorter
	/// entry must stay ahead of it: ShieldReload must come before Shield, and FleetEngine must come
	/// before Engine, since "Engine" sits at index 5 of "FleetEngine".
	/// </summary>
	private StaticString[] moduleFamilies = new StaticString[55]
	{
		"HullPlating",
		"Analyzer",
		"AntiCarrier",
		"AntiCrew",
		"Bait",
		"Colonization",
		"Crew",
		"DefenseMatrix",
		"EnergyEnhancer",
		"FleetEngine",
		"Engine",
		"Exploration",
		"FlotillaRepair",
		"FlotillaShield",
		"Jammer",
		"Journalist",
		"ProjectileEnhancer",
		"Recycling",
		"Repair",
		"RootCreation",
		"ShieldReload",
		"Shield",
		"Siege",
		"GrowthLogistics",
		"MothershipDust",
		"MothershipIndustry",
		"MothershipInfluence",
		"MothershipLifeforce",
		"MothershipScience",
		"MothershipAnchoredDefense",
		"Fighter",
		"Bomber",
		"SquadronDefenseEnhancer",
		"SquadronOffenseEnhancer",
		"FlakEnhancer",
		"FlakScrambler",
		"EMPShieldDefense",
		"EMPWeaponDefense",
		"BoardingDefense",
		"MiningProbe",
		"Terraformation",
		"JuggernautResearch",
		"JuggernautAnalyzer",
		"SystemSupportFIDS",
		"Rejuvenator",
		"AnomalyReduction",
		"TractorBeam",
		"FleetEnhancer",
		"DestructionChargeRate",
		"TradeEnhancer",
		"Teleporter",
		"Honor",
		"Salvager",
		"Invisibility",
		"Detection"
	};

	public AIState CurrentState
	{
		// Reports None both when nothing is loaded and while an unload is in progress.
		get
		{
			if (currentAI == null || releasing)
			{
				return AIState.None;
			}
			return currentAI.CurrentState;
		}
	}

	public AIState[] OldStates
	{
		// Returns a fresh empty array in the same two cases, so callers never get null.
		get
		{
			if (currentAI == null || releasing)
			{
				return new AIState[0];
			}
			return currentAI.OldStates;
		}
	}

	public AIClientState CurrentClientState => currentClientState;

	public Configuration Configuration
	{
		// Release is forced by the preference or by any build accessibility above Release; only
		// otherwise is Debug used. The result picks which registered path list LoadAI uses.
		get
		{
			if (global::Cyrotor.Unity.Framework.Application.Preferences.ForceAIReleaseMode)
			{
				return Configuration.Release;
			}
			if (global::Cyrotor.Unity.Framework.Application.Version.Accessibility > global::Cyrotor.Unity.Framework.AccessibilityLevel.Release)
			{
				return Configuration.Release;
			}
			return Configuration.Debug;
		}
	}

	public bool IsAISynchronizationFinished
	{
		// Reports finished when there is no usable AI, so waiters don't block on one that is
		// unloading.
		get
		{
			if (currentAI == null || releasing)
			{
				return true;
			}
			return currentAI.IsAISynchronizationFinished;
		}
	}

	/// <summary>
	/// Set by Reload before its thread starts and cleared by ReloadAIAsync on each of its exit
	/// paths; while it is set, Reload starts no second thread.
	/// </summary>
	public bool IsAICurrentlyReloading { get; private set; }

	public event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

	public event EventHandler<AIClientStateChangedEventArgs> CurrentClientStateChanged;

	/// <summary>
	/// Adds to the given snapshot when one is passed, so gains from several elements can be merged;
	/// otherwise it starts a new one. FillGains runs for every element. Science elements then add
	/// their unlocks, laws add the descriptors of each law effect, and hero skills add the
	/// descriptors of every skill level.
	/// </summary>
	public GainsSnapshot ComputeGains(object elementToEvaluate, GainsSnapshot gains = null)
	{
		if ((object)gains == null)
		{
			gains = new GainsSnapshot();
		}
		FillGains(elementToEvaluate, ref gains);
		ScienceConstructibleElement scienceElement = elementToEvaluate as ScienceConstructibleElement;
		if (scienceElement != null)
		{
			FillScienceUnlocksGains(scienceElement, ref gains);
		}
		LawDefinition lawDefinition = elementToEvaluate as LawDefinition;
		if (lawDefinition != null)
		{
			foreach (LawEffectSimulation lawEffect in lawDefinition.LawEffects)
			{
				FillGainsFromDescriptors(lawEffect, ref gains);
			}
		}
		HeroSkillDefinition heroSkillDefinition = elementToEvaluate as HeroSkillDefinition;
		if (heroSkillDefinition != null)
		{
			for (int i = 0; i < heroSkillDefinition.SkillLevels.Length; i++)
			{
				HeroSkillDefinition.HeroSkillLevelDefinition skillLevel = heroSkillDefinition.SkillLevels[i];
				FillGainsFromDescriptors(skillLevel, ref gains);
			}
		}
		return gains;
	}

	public float ComputeLawUpkeep(LawDefinition lawDefinition)
	{
		// Returns 0 when no law upkeep descriptor carries a float LawUpkeep value. The break
		// leaves only the inner loop, so when several upkeep descriptors qualify, the last one's
		// value is returned.
		float upkeep = 0f;
		for (int i = 0; i < lawDefinition.Descriptors.Length; i++)
		{
			SimulationDescriptor descriptor = lawDefinition.Descriptors[i];
			if (descriptor.Type != LawDefinition.LawUpkeepDescriptorType || descriptor.SimulationModifierDescriptors == null)
			{
				continue;
			}
			for (int j = 0; j < descriptor.SimulationModifierDescriptors.Length; j++)
			{
				SimulationModifierDescriptor modifier = descriptor.SimulationModifierDescriptors[j];
				if (modifier.TargetPropertyName != lawUpkeep)
				{
					continue;
				}
				BinarySimulationModifierDescriptor binaryModifier = modifier as BinarySimulationModifierDescriptor;
				if (binaryModifier != null && binaryModifier.IsLeftValueFloat)
				{
					upkeep = binaryModifier.LeftValueAsFloat;
					break;
				}
			}
		}
		return upkeep;
	}

	public GainsSnapshot ComputeQuestGains(QuestActionDescription questAction)
	{
		GainsSnapshot gains = new GainsSnapshot();
		// ApplyDescriptor actions are resolved by name through the SimulationDescriptor database.
		// ApplyQuestEffect actions count only when their effect adds descriptors.
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		QuestActionDescription_ApplyDescriptor applyDescriptor = questAction as QuestActionDescription_ApplyDescriptor;
		if (applyDescriptor != null)
		{
			SimulationDescriptor descriptor = descriptorDatabase.GetValue(applyDescriptor.DescriptorName);
			ExtractGainsFromDescriptor(gains, descriptor);
		}
		QuestActionDescription_ApplyQuestEffect applyQuestEffect = questAction as QuestActionDescription_ApplyQuestEffect;
		if (applyQuestEffect != null)
		{
			QuestEffectAddDescriptorsDefinition addDescriptorsDefinition = applyQuestEffect.EffectDefinition as QuestEffectAddDescriptorsDefinition;
			if (addDescriptorsDefinition != null)
			{
				TryExtractGainsFromDescriptor(gains, addDescriptorsDefinition.Descriptors);
			}
		}
		// Fleet experience and fleet healing both count as ShipPowerGain. An action that is
		// neither of these nor a descriptor action gives an empty snapshot.
		if (questAction is QuestActionDescription_AddExperienceToFleets)
		{
			gains.Add("ShipPowerGain", false, (string[])null, true);
		}
		if (questAction is QuestActionDescription_HealFleets)
		{
			gains.Add("ShipPowerGain", false, (string[])null, true);
		}
		return gains;
	}

	/// <summary>
	/// Gives a module one ModuleGain tagged with its level, a type and, when present, a resource.
	/// Weapons take their type from the weapon enum. Other modules take the first moduleFamilies
	/// entry that their family starts with, or that sits right after a five-character prefix, the
	/// length of "Quest". For a family such as "QuestShieldX", "Shield" is at index 5 and matches.
	/// </summary>
	private void FillModuleGain(ModuleDefinition moduleDefinition, ref GainsSnapshot gains)
	{
		string moduleType = string.Empty;
		WeaponModuleDefinition weaponModuleDefinition = moduleDefinition as WeaponModuleDefinition;
		if (weaponModuleDefinition != null)
		{
			moduleType = weaponModuleDefinition.Type.ToString();
		}
		else
		{
			string family = (string)moduleDefinition.Family;
			for (int i = 0; i < moduleFamilies.Length; i++)
			{
				string moduleFamily = (string)moduleFamilies[i];
				if (family.StartsWith(moduleFamily) || family.IndexOf(moduleFamily) == "Quest".Length)
				{
					moduleType = moduleFamily;
					break;
				}
			}
		}
		// A module whose family matches nothing is logged and adds no gain.
		if (string.IsNullOrEmpty(moduleType))
		{
			global::Cyrotor.Diagnostics.LogError("Can't find module type for {0} please contact AI guy", moduleDefinition.Name);
			return;
		}
		// When the snapshot already reports a ModuleGain for this type, nothing more is added, so
		// each type is recorded once per snapshot.
		if (gains.HasGain("ModuleGain", moduleType))
		{
			return;
		}
		// Takes the first cost paid in something other than SystemProduction. If every cost is
		// SystemProduction, or there are no costs, the tags hold only level and type.
		string resourceName = string.Empty;
		for (int j = 0; j < moduleDefinition.Costs.Length; j++)
		{
			if (moduleDefinition.Costs[j].ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
			{
				resourceName = (string)moduleDefinition.Costs[j].ResourceName;
				break;
			}
		}
		string level = moduleDefinition.Level.ToString();
		if (!string.IsNullOrEmpty(resourceName))
		{
			gains.Add("ModuleGain", false, new string[] { level, moduleType, resourceName }, true);
		}
		else
		{
			gains.Add("ModuleGain", false, new string[] { level, moduleType }, true);
		}
	}

	private void FillGains(object element, ref GainsSnapshot gains)
	{
		// An element can match several branches; each matching branch adds its gains
		// independently.
		EmpireImprovementDefinition empireImprovementDefinition = element as EmpireImprovementDefinition;
		if (empireImprovementDefinition != null && Array.IndexOf(empireImprovements, empireImprovementDefinition.Name) >= 0)
		{
			gains.Add("Capability", false, new string[] { (string)empireImprovementDefinition.Name }, true);
		}
		IAIGainProvider aiGainProvider = element as IAIGainProvider;
		if (aiGainProvider != null)
		{
			FillGainsFromProvider(aiGainProvider, ref gains);
		}
		IDescriptorEffectProvider descriptorEffectProvider = element as IDescriptorEffectProvider;
		if (descriptorEffectProvider != null)
		{
			FillGainsFromDescriptors(descriptorEffectProvider, ref gains);
		}
	}

	private void FillGainsFromProvider(IAIGainProvider aiGainProvider, ref GainsSnapshot gains)
	{
		if (aiGainProvider == null)
		{
			throw new ArgumentNullException("aiGainProvider");
		}
		if (aiGainProvider.AIGains != null)
		{
			foreach (AIGain aiGain in aiGainProvider.AIGains)
			{
				// A null tag array becomes an empty one. Unlike the other Add calls in this class,
				// the last argument here is false.
				gains.Add(aiGain.RessourceName, aiGain.Inverted, aiGain.Tags ?? new string[0], false);
			}
		}
	}

	private void FillGainsFromDescriptors(IDescriptorEffectProvider descriptorEffectProvider, ref GainsSnapshot gains)
	{
		// A provider that returns null descriptors adds nothing.
		IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
		if (descriptors != null)
		{
			TryExtractGainsFromDescriptor(gains, descriptors);
		}
	}

	private void FillScienceUnlocksGains(ScienceConstructibleElement scienceElement, ref GainsSnapshot gains)
	{
		// Collects distinct planet types from colonization unlocks so they end up in a single
		// ColonizationGain. For example, two unlocks for the same type and one for another give a
		// gain with two tags.
		List<string> planetTypes = new List<string>();
		List<ScienceConstructibleElement.Unlockable> unlocks = scienceElement.GetUnlocksByTechnology();
		if (unlocks != null)
		{
			for (int i = 0; i < unlocks.Count; i++)
			{
				UnlockDatatableElement element = unlocks[i].Element;
				// Hull unlocks are skipped here; hull capabilities come from the technology
				// descriptors handled after the loop.
				if (element is HullDefinition)
				{
					continue;
				}
				// Laws, terraformation, recipe slots and plays each add at most one untagged gain,
				// however many such unlocks the technology has.
				if (element is LawDefinition)
				{
					if (!gains.HasGain("LawGain"))
					{
						gains.Add("LawGain", false, (string[])null, true);
					}
					continue;
				}
				if (element is PlanetTerraformationDefinition)
				{
					if (!gains.HasGain("TerraformationGain"))
					{
						gains.Add("TerraformationGain", false, (string[])null, true);
					}
					continue;
				}
				PlanetColonizationConstructibleElement colonizationElement = element as PlanetColonizationConstructibleElement;
				if (colonizationElement != null)
				{
					if (!planetTypes.Contains((string)colonizationElement.PlanetType))
					{
						planetTypes.Add((string)colonizationElement.PlanetType);
					}
				}
				else if (element is RecipeSlotDefinition)
				{
					if (!gains.HasGain("RecipeSlotGain"))
					{
						gains.Add("RecipeSlotGain", false, (string[])null, true);
					}
				}
				else if (element is EncounterPlayDefinition)
				{
					if (!gains.HasGain("PlayGain"))
					{
						gains.Add("PlayGain", false, (string[])null, true);
					}
				}
				else if (element is ModuleDefinition)
				{
					FillModuleGain(element as ModuleDefinition, ref gains);
				}
				else
				{
					// Any other unlock goes through the general path, which adds capabilities, AI
					// gains and descriptor gains.
					FillGains(element, ref gains);
				}
			}
		}
		// Added only if some colonization unlock was found and no ColonizationGain exists yet.
		if (planetTypes.Count > 0 && !gains.HasGain("ColonizationGain"))
		{
			gains.Add("ColonizationGain", false, planetTypes.ToArray(), true);
		}
		if (scienceElement.Descriptors == null)
		{
			return;
		}
		foreach (SimulationDescriptor descriptor in scienceElement.Descriptors)
		{
			string descriptorName = (string)descriptor.Name;
			// TechnologyHull is 14 characters, so the name is cut to 15: the prefix plus one more
			// character. For example, "TechnologyHullCarrier" becomes "TechnologyHullC". Each
			// distinct cut name becomes one capability.
			if (descriptorName.StartsWith("TechnologyHull"))
			{
				descriptorName = descriptorName.Substring(0, "TechnologyHull".Length + 1);
				if (!gains.HasCapability(descriptorName))
				{
					gains.Add("Capability", false, new string[] { descriptorName }, true);
				}
			}
			else if (descriptorName.StartsWith("TechnologyImproveHull"))
			{
				// Same cut for the 21-character prefix, keeping 22 characters.
				descriptorName = descriptorName.Substring(0, "TechnologyImproveHull".Length + 1);
				if (!gains.HasCapability(descriptorName))
				{
					gains.Add("Capability", false, new string[] { descriptorName }, true);
				}
			}
			// None of these names begins with either hull prefix, so they are compared uncut. They
			// map juggernaut technologies to capability names without the duplicate check used
			// above.
			if (descriptorName == "TechnologyJuggernautUnlock")
			{
				gains.Add("Capability", false, new string[] { "TechnologyHullJuggernaut" }, true);
			}
			if (descriptorName == "TechnologyJuggernautMilitarySlots1")
			{
				gains.Add("Capability", false, new string[] { "TechnologyImproveHullJuggernaut" }, true);
			}
			if (descriptorName == "TechnologyJuggernautBattleshipSpecialization")
			{
				gains.Add("Capability", false, new string[] { "TechnologyHullBattleship" }, true);
			}
			if (descriptorName == "TechnologyJuggernautBattleshipMilitarySlots1")
			{
				gains.Add("Capability", false, new string[] { "TechnologyImproveHullBattleship" }, true);
			}
			if (descriptorName == "TechnologyJuggernautObliteratorSpecialization")
			{
				gains.Add("Capability", false, new string[] { "TechnologyHullObliterator" }, true);
			}
			if (descriptorName == "TechnologyJuggernautCitadelSpecialization")
			{
				gains.Add("Capability", false, new string[] { "CitadelSpecialization" }, true);
			}
		}
	}

	/// <summary>
	/// Returns whether the snapshot holds any gain at all, including gains added before this call.
	/// </summary>
	private bool TryExtractGainsFromDescriptor(GainsSnapshot gains, IEnumerable<SimulationDescriptor> descriptors)
	{
		foreach (SimulationDescriptor descriptor in descriptors)
		{
			ExtractGainsFromDescriptor(gains, descriptor);
		}
		return gains.Gains.Count != 0;
	}

	private void ExtractGainsFromDescriptor(GainsSnapshot gains, SimulationDescriptor descriptor)
	{
		// Strategic unlocks become a StrategicUnlockGain tagged with the name minus its first 17
		// characters, the length of "EmpireImprovement". So "EmpireImprovementStrategic" followed
		// by a name yields "Strategic" plus that name. Both special prefixes return before any
		// modifier is read.
		if (descriptor.XmlSerializableName.StartsWith("EmpireImprovementStrategic"))
		{
			string strategicName = descriptor.XmlSerializableName.Substring(17);
			gains.Add("StrategicUnlockGain", false, new string[] { strategicName }, true);
			return;
		}
		if (descriptor.XmlSerializableName.StartsWith("EmpireImprovementFreeMovement"))
		{
			gains.Add("FreeMovementGain", false, (string[])null, true);
			return;
		}
		if (descriptor.SimulationModifierDescriptors == null)
		{
			return;
		}
		for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
		{
			SimulationModifierDescriptor modifier = descriptor.SimulationModifierDescriptors[i];
			string[] targetGains;
			// Force modifiers use their own small mapping, and every other operation uses the
			// general property table. A null result means the modifier carries no tracked gain,
			// and it is skipped.
			if (modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Force)
			{
				targetGains = GetTargetGainFromForceProperty(modifier.TargetPropertyName);
			}
			else
			{
				targetGains = GetTargetGainFromProperty(modifier.TargetPropertyName);
			}
			if (targetGains == null)
			{
				continue;
			}
			bool inverted = false;
			List<string> tags = new List<string>();
			// Count modifiers take tags from their count path, plus PerPopType for the
			// colonized-system population path. Other modifiers take tags from their own path.
			CountSimulationModifierDescriptor countModifier = modifier as CountSimulationModifierDescriptor;
			if (countModifier != null)
			{
				CheckPath(countModifier.CountPath, tags);
				if (countModifier.XmlSerializableCountPath == "ClassColonizedStarSystem/ClassPopulationStarSystem")
				{
					tags.Add("PerPopType");
				}
			}
			else
			{
				CheckPath(modifier.Path, tags);
			}
			// PlanetRaw properties and the overpopulation reduction scale per population; the ship
			// cost reduction applies to ships only.
			if (modifier.TargetPropertyName.ToString().Contains("PlanetRaw"))
			{
				tags.Add("PerPop");
			}
			else if (modifier.TargetPropertyName == SimulationProperties.StarSystem.OverPopulationPenaltiesReduction)
			{
				tags.Add("PerPop");
			}
			else if (modifier.TargetPropertyName == (StaticString)"ShipProductionCostReduction")
			{
				tags.Add("ShipOnly");
			}
			// Percent and multiplication get a Percent tag and are inverted when the value is
			// negative. Subtraction is always inverted, addition follows the sign, and Force
			// leaves inverted false.
			if (modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Percent || modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Multiplication)
			{
				tags.Add("Percent");
				inverted = IsValueNegative(modifier);
			}
			else if (modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Subtraction)
			{
				inverted = true;
			}
			else if (modifier.Operation == SimulationModifierDescriptor.ModifierOperation.Addition)
			{
				inverted = IsValueNegative(modifier);
			}
			// For these properties the sense is flipped. For example, an Addition of 5 to
			// SystemMoneyUpkeep is not negative, so inverted starts false and ends true; a
			// Subtraction on it ends false.
			if (modifier.TargetPropertyName == SimulationProperties.StarSystem.SystemMoneyUpkeep || modifier.TargetPropertyName == (StaticString)"ShipProductionCostReduction" || modifier.TargetPropertyName == SimulationProperties.StarSystem.OverColonizationPenalties || modifier.TargetPropertyName == (StaticString)"ProcessingPowerAllocationMultiplier")
			{
				inverted = !inverted;
			}
			if (modifier.TargetPropertyName == (StaticString)"HasObliteratorDefense")
			{
				tags.Add("Obliterator");
			}
			// The right operand of a binary modifier, read as a name, adds a per-something tag.
			// Unknown or empty names add nothing.
			BinarySimulationModifierDescriptor binaryModifier = modifier as BinarySimulationModifierDescriptor;
			if (binaryModifier != null)
			{
				StaticString rightValue = (StaticString)StaticString.GetStringFromHandle(binaryModifier.RightValueAsStaticStringHandle);
				if (!StaticString.IsNullOrEmpty(rightValue))
				{
					if (rightValue == SimulationProperties.StarSystem.SystemLevel)
					{
						tags.Add("PerSystemLevel");
					}
					else if (rightValue == (StaticString)"PeaceCount")
					{
						tags.Add("PerPeace");
					}
					else if (rightValue == (StaticString)"AllianceCount")
					{
						tags.Add("PerAlliance");
					}
					else if (rightValue == (StaticString)"PeacefulRelationshipCount")
					{
						tags.Add("PerPeacefulRelationship");
					}
					else if (rightValue == (StaticString)"WarCount")
					{
						tags.Add("PerWar");
					}
					else if (rightValue == (StaticString)"PlanetHasAnomaly")
					{
						tags.Add("PlanetHasAnomaly");
					}
					else if (rightValue == (StaticString)"PlanetHasLuxury")
					{
						tags.Add("PlanetHasLuxury");
					}
					else if (rightValue == (StaticString)"PlanetHasStrategic")
					{
						tags.Add("PlanetHasStrategic");
					}
					else if (rightValue == (StaticString)"PopulationCount" || rightValue == (StaticString)"Population")
					{
						tags.Add("PerPop");
					}
					else if (rightValue == (StaticString)"TechnologyQuadrantScienceAndExplorationActualStageNumber")
					{
						tags.Add("PerScienceStage");
					}
					else if (rightValue == (StaticString)"TechnologyQuadrantEconomyAndTradeActualStageNumber")
					{
						tags.Add("PerEconomyStage");
					}
					else if (rightValue == (StaticString)"TechnologyQuadrantMilitaryActualStageNumber")
					{
						tags.Add("PerMilitaryStage");
					}
					else if (rightValue == (StaticString)"HullTypes")
					{
						tags.Add("PerHullType");
					}
					else if (rightValue == (StaticString)"TotalPopulationCollectionBonus")
					{
						tags.Add("PerPopulationCollection");
					}
				}
			}
			// Every mapped gain receives the same inverted flag and its own array of the same
			// tags, so a FIDSI percentage adds five gains.
			for (int j = 0; j < targetGains.Length; j++)
			{
				gains.Add(targetGains[j], inverted, tags.ToArray(), true);
			}
		}
	}

	/// <summary>
	/// Only SpaceBattleCanFire counts as a gain when forced; every other property returns null.
	/// </summary>
	private string[] GetTargetGainFromForceProperty(StaticString property)
	{
		if (property == (StaticString)"SpaceBattleCanFire")
		{
			return new string[] { "DefenseGain" };
		}
		return null;
	}

	private string[] GetTargetGainFromProperty(StaticString property)
	{
		// Checks run top to bottom, and the first match wins. Null means the property is not a
		// gain this table tracks. Some properties are compared by literal name rather than through
		// SimulationProperties.
		if (property == SimulationProperties.StarSystem.SystemFood || property == SimulationProperties.Planet.PlanetRawFood || property == SimulationProperties.StarSystem.SystemGrowth || property == SimulationProperties.Population.BonusPopulationFood || property == (StaticString)"BonusPopulationFood")
		{
			return new string[] { "FoodGain" };
		}
		// ShipProductionCostReduction counts as industry. ExtractGainsFromDescriptor also tags it
		// ShipOnly and flips its sign.
		if (property == SimulationProperties.StarSystem.SystemProduction || property == SimulationProperties.Planet.PlanetRawIndustry || property == SimulationProperties.Population.BonusPopulationIndustry || property == (StaticString)"SystemProductionFromGrowth" || property == (StaticString)"ShipProductionCostReduction")
		{
			return new string[] { "IndustryGain" };
		}
		if (property == SimulationProperties.Empire.EmpireMoney || property == SimulationProperties.StarSystem.SystemMoney || property == SimulationProperties.Population.BonusPopulationDust || property == SimulationProperties.Planet.PlanetRawDust)
		{
			return new string[] { "DustGain" };
		}
		// Upkeep maps to dust as well; the caller flips its sign.
		if (property == SimulationProperties.StarSystem.SystemMoneyUpkeep)
		{
			return new string[] { "DustGain" };
		}
		if (property == SimulationProperties.StarSystem.SystemResearch || property == SimulationProperties.Population.BonusPopulationScience || property == SimulationProperties.Planet.PlanetRawScience)
		{
			return new string[] { "ScienceGain" };
		}
		if (property == SimulationProperties.Empire.EmpireEmpirePoint || property == SimulationProperties.StarSystem.SystemEmpirePoint || property == SimulationProperties.Population.BonusPopulationPrestige || property == SimulationProperties.Planet.PlanetRawPrestige || property == SimulationProperties.StarSystem.NetSystemEmpirePoint)
		{
			return new string[] { "PrestigeGain" };
		}
		// Combined yields fan out into one gain per resource: FIDSI includes prestige, while FIDS
		// stops at science.
		if (property == (StaticString)"SystemFIDSIPercent" || property == (StaticString)"PlanetRawFIDSI")
		{
			return new string[] { "FoodGain", "IndustryGain", "DustGain", "ScienceGain", "PrestigeGain" };
		}
		if (property == (StaticString)"SystemFIDSPercent" || property == (StaticString)"PlanetRawFIDS")
		{
			return new string[] { "FoodGain", "IndustryGain", "DustGain", "ScienceGain" };
		}
		if (property == SimulationProperties.Empire.Happiness || property == SimulationProperties.StarSystem.OverPopulationPenaltiesReduction || property == (StaticString)"HappinessBonusFromFleetPresence" || property == (StaticString)"BoostHappinessOnColonies" || property == (StaticString)"HappinessPerPeace" || property == (StaticString)"HappinessPerAlliance" || property == (StaticString)"HappinessPerWar")
		{
			return new string[] { "ApprovalGain" };
		}
		if (property == SimulationProperties.StarSystem.OverColonizationPenalties || property == SimulationProperties.Empire.OverColonizationThreshold || property == SimulationProperties.Empire.OverColonizationThresholdHissho)
		{
			return new string[] { "OvercolonizationGain" };
		}
		if (property == SimulationProperties.Empire.MaximumEmpireManpowerStock)
		{
			return new string[] { "EmpireMaximumManpowerGain" };
		}
		if (property == SimulationProperties.StarSystem.MaximumSystemManpower)
		{
			return new string[] { "MaximumManpowerGain" };
		}
		if (property == (StaticString)"GroundBattleBombardmentDefenderDamagesMin" || property == (StaticString)"GroundBattleBombardmentDefenderDamagesMax" || property == (StaticString)"GroundBattleDefenderTroopsMaxHealthMultiplier" || property == (StaticString)"GroundBattleBombardmentAttackerDamages" || property == (StaticString)"HasObliteratorDefense")
		{
			return new string[] { "DefenseGain" };
		}
		if (property == (StaticString)"NetEmpireManpower" || property == (StaticString)"PassiveProcessingPowerEnrollmentRate" || property == (StaticString)"ProcessingPowerForManpower")
		{
			return new string[] { "ManpowerGain" };
		}
		if (property == SimulationProperties.Fleet.MaximumMovement)
		{
			return new string[] { "MovementGain" };
		}
		if (property == SimulationProperties.Fleet.FreeMovementSpeed)
		{
			return new string[] { "FreeMovementGain" };
		}
		if (property == SimulationProperties.Fleet.MaximumCommandPoints)
		{
			return new string[] { "CommandPointsGain" };
		}
		if (property == SimulationProperties.Garrison.ExperienceAtShipCreation || property == SimulationProperties.Ship.Level || property == (StaticString)"Damage" || property == SimulationProperties.Ship.ShipHealth)
		{
			return new string[] { "ShipPowerGain" };
		}
		if (property == (StaticString)"VictoryTechnologyResearchedCount")
		{
			return new string[] { "ScienceVictoryGain" };
		}
		if (property == SimulationProperties.Empire.LuxuryUnlockLevel)
		{
			return new string[] { "LuxuryUnlockGain" };
		}
		if (property == SimulationProperties.StarSystem.MaximumPopulation || property == SimulationProperties.StarSystem.MaximumPlanetPopulation || property == (StaticString)"RawMaximumPopulation")
		{
			return new string[] { "MaximumPopulationGain" };
		}
		if (property == (StaticString)"TradingRouteIncomeModifier")
		{
			return new string[] { "TradeIncomeGain" };
		}
		if (property == (StaticString)"BuildingBuyoutReduction" || property == (StaticString)"ShipBuyoutReduction")
		{
			return new string[] { "BuyoutGain" };
		}
		if (property == (StaticString)"NumberOfActiveLawSlots")
		{
			return new string[] { "LawSlotGain" };
		}
		if (property == (StaticString)"HeroUnlockThresholdModifier")
		{
			return new string[] { "HeroThresholdGain" };
		}
		if (property == (StaticString)"PlayDeckUnlockedSlotsCount")
		{
			return new string[] { "PlayDeckSlotGain" };
		}
		if (property == (StaticString)"HealthPerTurn")
		{
			return new string[] { "HeroRecoveryGain" };
		}
		if (property == (StaticString)"WonderBuiltCount")
		{
			return new string[] { "WonderGain" };
		}
		if (property == SimulationProperties.Planet.ResourceBonus)
		{
			return new string[] { "ResourceBonus" };
		}
		if (property == (StaticString)"VictoryWonderBuiltCount")
		{
			return new string[] { "WonderVictoryGain" };
		}
		if (property == (StaticString)"HasPortal" || property == (StaticString)"PortalMaximumCost")
		{
			return new string[] { "MovementGain" };
		}
		// A substring test: any property whose name contains UnlockedTechnologyCount matches.
		if (property.ToString().Contains("UnlockedTechnologyCount"))
		{
			return new string[] { "ScienceUnlockGain" };
		}
		if (property == (StaticString)"BonusHonorOnInfluencedFleets" || property == (StaticString)"BoostToHonorInGroundBattle" || property == (StaticString)"BoostToHonorInQuestAndDeeds" || property == (StaticString)"BoostToHonorInShipBattle" || property == (StaticString)"HonorBoostShipBattlePerHomeSystem" || property == (StaticString)"HonorBoostGroundBattlePerHomeSystem" || property == (StaticString)"EmpireHonor")
		{
			return new string[] { "EmpireHonorGain" };
		}
		if (property == (StaticString)"EmpireProcessingPowerStock" || property == (StaticString)"MaximumEmpireProcessingPowerStock" || property == (StaticString)"ProcessingPowerStockHackingSpeedMultiplier" || property == (StaticString)"ProcessingPowerAllocationMultiplier" || property == (StaticString)"BonusPopulationProcessingPower" || property == (StaticString)"BonusPopulationMaximumEmpireProcessingPowerStock")
		{
			return new string[] { "ProcessingPowerGain" };
		}
		if (property == (StaticString)"NetEmpireHonor" || property == (StaticString)"UnclampedNetEmpireHonor")
		{
			return new string[] { "NetEmpireHonorGain" };
		}
		if (property == (StaticString)"AntiVisionStrengthForModule")
		{
			return new string[] { "InvisibilityGain" };
		}
		if (property == (StaticString)"VisionStrength")
		{
			return new string[] { "DetectionGain" };
		}
		if (property == (StaticString)"MaximumHackingOperationsCount" || property == (StaticString)"HackingWarpSpeed" || property == (StaticString)"HackingNonWarpSpeed" || property == (StaticString)"HackingNodeSpeed")
		{
			return new string[] { "HackGain" };
		}
		return null;
	}

	/// <summary>
	/// Tags a modifier with names from its path, and an empty path adds nothing. The last token of
	/// the last segment is added unless it starts with Class. Then, walking back from the
	/// second-last segment, each segment with two or more tokens adds its last token unless that
	/// token's class bit is set. The bit is read as bit tokenIndex &amp; 7 of byte tokenIndex
	/// &gt;&gt; 3, so index 10 reads bit 2 of byte 1.
	/// </summary>
	private void CheckPath(SimulationPath path, List<string> tags)
	{
		if (path.Length == 0)
		{
			return;
		}
		PathTokens lastTokens = path[path.Length - 1];
		if (lastTokens.Length > 0)
		{
			string lastName = StaticString.GetStringFromHandle(lastTokens[lastTokens.Length - 1]);
			if (!lastName.StartsWith("Class"))
			{
				tags.Add(lastName);
			}
		}
		for (int i = path.Length - 2; i >= 0; i--)
		{
			PathTokens tokens = path[i];
			if (tokens.Length <= 1)
			{
				continue;
			}
			int tokenIndex = tokens.Length - 1;
			if (!tokens.GetClassBit(tokenIndex & 7, tokenIndex >> 3))
			{
				tags.Add(StaticString.GetStringFromHandle(tokens[tokenIndex]));
			}
		}
	}

	/// <summary>
	/// Non-float values count as not negative. A single value of exactly 0 counts as negative,
	/// while a count value must be below 0.
	/// </summary>
	private bool IsValueNegative(SimulationModifierDescriptor modifier)
	{
		SingleSimulationModifierDescriptor singleModifier = modifier as SingleSimulationModifierDescriptor;
		if (singleModifier != null)
		{
			if (!singleModifier.IsValueFloat)
			{
				return false;
			}
			return singleModifier.ValueAsFloat <= 0f;
		}
		CountSimulationModifierDescriptor countModifier = modifier as CountSimulationModifierDescriptor;
		if (countModifier != null)
		{
			if (!countModifier.IsValueFloat)
			{
				return false;
			}
			return countModifier.ValueAsFloat < 0f;
		}
		BinarySimulationModifierDescriptor binaryModifier = modifier as BinarySimulationModifierDescriptor;
		// For binary modifiers the result is the sign of the product: -2 and 3 give true, 2 and -1
		// give true, and -2 and -3 give false. When the right value isn't a float, only the left
		// sign counts; a non-float left value is treated as not negative.
		if (binaryModifier != null)
		{
			bool leftNegative = false;
			if (binaryModifier.IsLeftValueFloat)
			{
				leftNegative = binaryModifier.LeftValueAsFloat < 0f;
			}
			if (!binaryModifier.IsRightValueFloat)
			{
				return leftNegative;
			}
			if (leftNegative)
			{
				return binaryModifier.RightValueAsFloat > 0f;
			}
			return binaryModifier.RightValueAsFloat < 0f;
		}
		return false;
	}

	/// <summary>
	/// Runs as a coroutine in which each yield waits for a dependency. It sets process-wide
	/// low-latency GC, builds one empty path list per Configuration name, binds the runtime service
	/// and subscribes to it, and publishes IAILoaderService before the base binding so paths can be
	/// registered early. The game and session services are bound before GameChange is subscribed,
	/// and the AI and client services are published last.
	/// </summary>
	public override IEnumerator BindServices()
	{
		GCSettings.LatencyMode = GCLatencyMode.LowLatency;
		// Later indexing by (int)configuration relies on the enum values running from 0 to count -
		// 1.
		assembliesPathsByConfiguration = new List<string>[Enum.GetNames(typeof(Configuration)).Length];
		for (int i = 0; i < assembliesPathsByConfiguration.Length; i++)
		{
			assembliesPathsByConfiguration[i] = new List<string>();
		}
		yield return BindService(delegate(IRuntimeService service)
		{
			runtimeService = service;
		});
		runtimeService.RuntimeChange += RuntimeService_RuntimeChange;
		Services.AddService((IAILoaderService)this);
		yield return base.BindServices();
		AppDomain currentDomain = AppDomain.CurrentDomain;
		Assembly[] assemblies = currentDomain.GetAssemblies();
		Assembly[] array = assemblies;
		foreach (Assembly assembly in array)
		{
			// Logs file version information for each loaded assembly whose full name contains
			// "Cyrotor.AI". This only logs and does not affect which plugins are registered.
			if (!(assembly == null) && assembly.FullName.Contains("Cyrotor.AI"))
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
				global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "AI assembly {0} v{1} loaded", versionInfo.FileDescription, versionInfo.ProductVersion);
			}
		}
		yield return BindService(delegate(IGameService service)
		{
			gameService = service;
		});
		yield return BindService(delegate(ISessionService service)
		{
			sessionService = service;
		});
		// Waits for IUriService without keeping a reference to it.
		yield return BindService<IUriService>();
		gameService.GameChange += GameService_GameChange;
		Services.AddService((IAIService)this);
		Services.AddService((IAIClientService)this);
	}

	/// <summary>
	/// Throws when no AI is loaded or it is being released.
	/// </summary>
	public global::Cyrotor.AI.Common.AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex)
	{
		if (currentAI == null || releasing)
		{
			throw new Exception("There is no active AI, you are problably not on the server instance.");
		}
		return currentAI.GetAIPlayerExecutionMode(empireIndex);
	}

	/// <summary>
	/// This method and the next two forward to the AI and do nothing when it is absent or
	/// unloading.
	/// </summary>
	public void LockAICurrentState()
	{
		if (currentAI != null && !releasing)
		{
			currentAI.LockCurrentState();
		}
	}

	public void UnlockAICurrentState()
	{
		if (currentAI != null && !releasing)
		{
			currentAI.UnlockCurrentState();
		}
	}

	public void AskToFinishTheTurn()
	{
		if (currentAI != null && !releasing)
		{
			currentAI.AskToFinishTheTurn();
		}
	}

	/// <summary>
	/// The new state is stored before handlers run, so they see it through CurrentClientState. The
	/// event fires only on a real change, and an exception from a handler is logged instead of
	/// reaching the caller.
	/// </summary>
	public void ChangeAIClientState(AIClientState newState)
	{
		AIClientState aIClientState = currentClientState;
		currentClientState = newState;
		if (aIClientState != currentClientState)
		{
			global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "Change AI client state from {0} to {1}.", aIClientState, currentClientState);
			try
			{
				if (this.CurrentClientStateChanged != null)
				{
					this.CurrentClientStateChanged(this, new AIClientStateChangedEventArgs(aIClientState, currentClientState));
				}
			}
			catch (Exception value)
			{
				global::Cyrotor.Diagnostics.LogException(value);
			}
		}
	}

	/// <summary>
	/// Posts to the AI's module when one is loaded; otherwise only a warning is logged.
	/// </summary>
	public void TestOnly_PostToAI(global::Cyrotor.AI.Common.IO.Message message)
	{
		if (currentAI == null || releasing)
		{
			global::Cyrotor.Diagnostics.LogWarning("There is no AI loaded.");
		}
		else
		{
			currentAI.PostToENFERModule(message);
		}
	}

	/// <summary>
	/// Without a usable AI, the AI provider is marked processed so the archive job doesn't wait on
	/// it.
	/// </summary>
	public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
	{
		if (currentAI == null || releasing)
		{
			archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
		}
		else
		{
			currentAI.SaveInArchiveAsync(archiveJobData);
		}
	}

	/// <summary>
	/// Only warns when the AI is turned off by preference or command line, and logs an error if an
	/// AI is still set, including one still being released. Otherwise it clears the release flags.
	/// Only when the session hosts a game server does it create an AI from the paths of the current
	/// Configuration. The player-repository subscription happens on server and client alike.
	/// </summary>
	public void LoadAI(Game game)
	{
		if (global::Cyrotor.Unity.Framework.Application.Preferences.DeactivateAI)
		{
			global::Cyrotor.Diagnostics.LogWarning(global::Cyrotor.Diagnostics.Flags.Warning | global::Cyrotor.Diagnostics.Flags.AI | global::Cyrotor.Diagnostics.Flags.DebugOnly, "The AI is deactivated. Go to the Cyrotor -> Preferences menu to activate it.");
		}
		else if (global::GameApplication.CommandLineArguments.DisableAI)
		{
			global::Cyrotor.Diagnostics.LogWarning(global::Cyrotor.Diagnostics.Flags.Warning | global::Cyrotor.Diagnostics.Flags.AI | global::Cyrotor.Diagnostics.Flags.DebugOnly, "The AI is deactivated. Remove the --disable-ai argument in steam to activate it.");
		}
		else
		{
			if (currentAI != null)
			{
				global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "This is already an AI loaded ({0}).", currentAI.Name);
				return;
			}
			releasing = false;
			errorAlreadyThrown = false;
			// Assumes the session service holds a Session.
			Session session = sessionService.Session as Session;
			if (session.GameServer != null)
			{
				Configuration aiConfiguration = Configuration;
				global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "Load AI{1} in {0} configuration.", aiConfiguration, aiCount);
				List<string> assemblyPaths = assembliesPathsByConfiguration[(int)aiConfiguration];
				// Named from aiCount before the increment, so the first AI is AI0.
				AI aI = new AI(string.Format("AI{0}", aiCount));
				aI.Load(assemblyPaths.ToArray(), session.GameServer, game);
				currentAI = aI;
				// Subscribed only after Load has returned.
				currentAI.AIPlayerExecutionModeChanged += CurrentAI_AIPlayerExecutionModeChanged;
				aiCount++;
			}
			IPlayerRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>();
			service.OnChange += PlayerRepositoryService_OnChange;
		}
	}

	/// <summary>
	/// Starts unloading and returns at once. It unsubscribes from player changes and resets the
	/// client state directly, without raising CurrentClientStateChanged. It then sets releasing so
	/// every member treats the AI as gone, detaches the mode event, and starts a thread that runs
	/// ReleaseAIAsync and clears currentAI when done.
	/// </summary>
	public void UnloadCurrentAI()
	{
		if (currentAI == null)
		{
			return;
		}
		global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "Start {0} releasing", currentAI.Name);
		IPlayerRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>();
		if (service != null)
		{
			service.OnChange -= PlayerRepositoryService_OnChange;
		}
		currentClientState = AIClientState.None;
		releasing = true;
		currentAI.AIPlayerExecutionModeChanged -= CurrentAI_AIPlayerExecutionModeChanged;
		Thread thread = new Thread(string.Format("{0} Releasing", currentAI.Name), ReleaseAIAsync);
		thread.Start();
	}

	/// <summary>
	/// Returns false for empty, missing, non-.dll or already registered paths. Otherwise the
	/// assembly is checked against a list of allowed type names, some ending in a wildcard. It
	/// returns true even when validation fails and the path is not added.
	/// </summary>
	public bool RegisterAIAssemblyPath(Configuration configuration, string assemblyPath)
	{
		if (string.IsNullOrEmpty(assemblyPath))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "Invalid empty assembly path {0}.", assemblyPath);
			return false;
		}
		if (!File.Exists(assemblyPath))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "Invalid assembly path {0}. The assembly does not exists.", assemblyPath);
			return false;
		}
		// The extension comparison is case-sensitive, so ".DLL" is rejected.
		if (System.IO.Path.GetExtension(assemblyPath) != ".dll")
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "Invalid assembly path extension {0}.", assemblyPath);
			return false;
		}
		List<string> registeredAssemblyPaths = assembliesPathsByConfiguration[(int)configuration];
		if (registeredAssemblyPaths.Contains(assemblyPath))
		{
			global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "Assembly {0} is already registered.", assemblyPath);
			return false;
		}
		AssemblyValidator assemblyValidator = new AssemblyValidator();
		assemblyValidator.LoadAssembliesFromFolder(assemblyPath);
		List<string> allowedTypes = new List<string>
		{
			"System.String",
			"System.Type",
			"System.Collections.*",
			"System.Math.*",
			"System.Random",
			"System.Reflection.AssemblyTitleAttribute",
			"System.Reflection.AssemblyDescriptionAttribute",
			"System.Reflection.AssemblyConfigurationAttribute",
			"System.Reflection.AssemblyCompanyAttribute",
			"System.Reflection.AssemblyProductAttribute",
			"System.Reflection.AssemblyCopyrightAttribute",
			"System.Reflection.AssemblyTrademarkAttribute",
			"System.Reflection.AssemblyCultureAttribute",
			"System.Reflection.AssemblyVersionAttribute",
			"System.Reflection.AssemblyFileVersionAttribute",
			"System.Runtime.CompilerServices.CompilationRelaxationsAttribute",
			"System.Runtime.CompilerServices.RuntimeCompatibilityAttribute",
			"System.Runtime.InteropServices.ComVisibleAttribute",
			"System.Runtime.InteropServices.GuidAttribute",
			"System.RuntimeTypeHandle",
			"System.Diagnostics.DebuggableAttribute",
			"System.IDisposable",
			"Cyrotor.AI.Common.DataStructure.*",
			"Cyrotor.AI.Common.IO.Messages.*",
			"Cyrotor.AI.Core.*"
		};
		List<AssemblyValidator.ValidationResult> validationResults = assemblyValidator.ValidateAssemblies(allowedTypes, null);
		bool allAssembliesValid = true;
		for (int i = 0; i < validationResults.Count; i++)
		{
			AssemblyValidator.ValidationResult validationResult = validationResults[i];
			// Failures are ignored for assemblies whose path starts with the framework's full
			// path. Only the others are logged and block registration.
			if (!validationResult.IsValid && !assemblyPath.StartsWith(Cyrotor.Unity.Framework.Path.FullPath))
			{
				global::Cyrotor.Diagnostics.LogError("INVALID assembly: " + validationResult.AssemblyName + "(" + validationResult.InvalidTypes.Count + ")" + assemblyPath);
				for (int j = 0; j < validationResult.InvalidTypes.Count; j++)
				{
					string invalidType = validationResult.InvalidTypes[j];
					global::Cyrotor.Diagnostics.LogError("Type not allowed: " + invalidType);
				}
				allAssembliesValid = false;
			}
		}
		if (allAssembliesValid)
		{
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assemblyPath);
			global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "Register AI plugin {0} v{1} in {2} configuration from file {3}", versionInfo.FileDescription, versionInfo.ProductVersion, configuration, versionInfo.FileName);
			registeredAssemblyPaths.Add(assemblyPath);
		}
		return true;
	}

	/// <summary>
	/// Unloads any AI, then polls every 10 ms for up to 30 seconds until the release thread clears
	/// currentAI, logging an error on timeout. Only then does it remove the event subscriptions and
	/// hand over to the base class.
	/// </summary>
	protected override void Releasing()
	{
		if (currentAI != null)
		{
			UnloadCurrentAI();
		}
		DateTime t = DateTime.Now.AddSeconds(30.0);
		while (currentAI != null)
		{
			if (DateTime.Now > t)
			{
				global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, "Can't release AI manager correctly. The AI is not released.");
				break;
			}
			System.Threading.Thread.Sleep(10);
		}
		gameService.GameChange -= GameService_GameChange;
		runtimeService.RuntimeChange -= RuntimeService_RuntimeChange;
		base.Releasing();
	}

	/// <summary>
	/// On runtime destruction every registration is dropped; the lists themselves remain, so later
	/// registration still works.
	/// </summary>
	private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
	{
		if (e.Action == RuntimeChangeAction.Destroy)
		{
			global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, "Unregister all AI assemblies.");
			for (int i = 0; i < assembliesPathsByConfiguration.Length; i++)
			{
				assembliesPathsByConfiguration[i].Clear();
			}
		}
	}

	/// <summary>
	/// Only GameAllocated loads an AI; GameCreated and GameDestroyed do nothing here.
	/// </summary>
	private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
	{
		switch (eventArgs.Action)
		{
		case GameChangeAction.GameAllocated:
			LoadAI(eventArgs.Game as Game);
			break;
		case GameChangeAction.GameCreated:
		case GameChangeAction.GameDestroyed:
			break;
		}
	}

	/// <summary>
	/// Re-raises the AI's execution mode events with this manager as sender.
	/// </summary>
	private void CurrentAI_AIPlayerExecutionModeChanged(object sender, AIPlayerExecutionModeChangedEventArgs e)
	{
		if (this.AIPlayerExecutionModeChanged != null)
		{
			this.AIPlayerExecutionModeChanged(this, e);
		}
	}

	/// <summary>
	/// Forwards player repository changes only to a usable AI.
	/// </summary>
	private void PlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs eventArgs)
	{
		if (currentAI != null && !releasing)
		{
			currentAI.PlayerRepositoryService_OnChange(eventArgs);
		}
	}

	/// <summary>
	/// Drives the AI on each call while it is usable. The slow-release error compares against
	/// releasingStartTime, which only ReleaseAIAsync sets, and fires at most once per loaded AI.
	/// </summary>
	private void Update()
	{
		if (currentAI != null && !releasing)
		{
			currentAI.Update();
			if (currentAI.CurrentState == AIState.Releasing && DateTime.Now - releasingStartTime >= TimeSpan.FromSeconds(30.0) && !errorAlreadyThrown)
			{
				errorAlreadyThrown = true;
				global::Cyrotor.Diagnostics.LogError(global::Cyrotor.Diagnostics.Flags.AI, string.Format("{0} take to long to be released", currentAI.Name));
			}
		}
	}

	/// <summary>
	/// Runs on the Reload thread. With no game it only clears the flag. Otherwise it unloads, polls
	/// every 100 ms until the release thread clears currentAI, and loads for the same game. It then
	/// polls until the new AI reports Running before clearing IsAICurrentlyReloading.
	/// </summary>
	private void ReloadAIAsync()
	{
		if (gameService == null || gameService.Game == null)
		{
			IsAICurrentlyReloading = false;
			return;
		}
		UnloadCurrentAI();
		while (currentAI != null)
		{
			System.Threading.Thread.Sleep(100);
		}
		LoadAI(gameService.Game as Game);
		// LoadAI only creates an AI when the session has a game server. In every other case
		// currentAI stays null, so the reload ends here.
		if (currentAI == null)
		{
			IsAICurrentlyReloading = false;
			return;
		}
		while (currentAI.CurrentState != AIState.Running)
		{
			System.Threading.Thread.Sleep(100);
		}
		IsAICurrentlyReloading = false;
	}

	/// <summary>
	/// Runs on the thread started by UnloadCurrentAI. Release blocks until it is done, and the
	/// elapsed time is logged. Setting currentAI to null comes last, because Releasing and
	/// ReloadAIAsync poll for it and LoadAI checks it.
	/// </summary>
	private void ReleaseAIAsync(object parameter)
	{
		releasingStartTime = DateTime.Now;
		currentAI.Release();
		double totalMilliseconds = (DateTime.Now - releasingStartTime).TotalMilliseconds;
		global::Cyrotor.Diagnostics.Log(global::Cyrotor.Diagnostics.Flags.AI, string.Format("{0} has been released in {1}ms", currentAI.Name, totalMilliseconds));
		currentAI = null;
	}

	/// <summary>
	/// Starts at most one reload at a time; while one is running, further calls do nothing.
	/// </summary>
	public void Reload()
	{
		if (!IsAICurrentlyReloading)
		{
			IsAICurrentlyReloading = true;
			Thread thread = new Thread("Reload AI", ReloadAIAsync);
			thread.Start();
		}
	}
}
