/*
 * XML-loaded datatable entry for a diplomatic ability, read from elements named DiplomaticAbility.
 * It lists descriptor references for two kinds of simulation objects, a flag, and an optional
 * reference to a diplomatic pressure effect. Each reference list is kept as written in XML and
 * turned into resolved objects only on first access through a matching XmlIgnore property, which
 * keeps the result in a private field.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Both names are set, so data files use DiplomaticAbility as the element name rather than the
/// class name.
/// </summary>
[XmlRoot("DiplomaticAbility")]
[XmlType("DiplomaticAbility")]
public class DiplomaticAbilityDefinition : DatatableElement, IDiplomaticPressureEffectProvider
{
	/// <summary>
	/// Kept at class level rather than inside Names; like those constants, its value equals its
	/// field name.
	/// </summary>
	public static readonly StaticString AttackArmies = "AttackArmies";

	/// <summary>
	/// Ability names as StaticString constants, each equal to its field name, so code can refer to
	/// a definition's name without repeating literals.
	/// </summary>
	public static class Names
	{
		/// <summary>
		/// Unknown through Alliance plus IsKnown are relation-level names; the constants after them
		/// name individual abilities.
		/// </summary>
		public static readonly StaticString Unknown = "Unknown";

		public static readonly StaticString Truce = "Truce";

		public static readonly StaticString ColdWar = "ColdWar";

		public static readonly StaticString War = "War";

		public static readonly StaticString Peace = "Peace";

		public static readonly StaticString Alliance = "Alliance";

		public static readonly StaticString IsKnown = "IsKnown";

		public static readonly StaticString FriendlyInfluence = "FriendlyInfluence";

		public static readonly StaticString HostileInfluence = "HostileInfluence";

		public static readonly StaticString NeutralInfluence = "NeutralInfluence";

		public static readonly StaticString UnitRecovery = "UnitRecovery";

		public static readonly StaticString SharedEmpireTraits = "SharedEmpireTraits";

		public static readonly StaticString Migration = "Migration";

		public static readonly StaticString OpenBorders = "OpenBorders";

		public static readonly StaticString AttackOwnedFleets = "AttackOwnedFleets";

		public static readonly StaticString AttackInfluencedFleets = "AttackInfluencedFleets";

		public static readonly StaticString ProtectFleetsUnderInfluence = "ProtectFleetsUnderInfluence";

		public static readonly StaticString AttackOwnedSystems = "AttackOwnedSystems";

		public static readonly StaticString AttackInfluencedSystems = "AttackInfluencedSystems";

		public static readonly StaticString SiegeOwnedSystems = "SiegeOwnedSystems";

		public static readonly StaticString SiegeInfluencedSystems = "SiegeInfluencedSystems";

		public static readonly StaticString GuardProtect = "GuardProtect";

		public static readonly StaticString GuardBlockade = "GuardBlockade";

		public static readonly StaticString CanIntercept = "CanIntercept";

		public static readonly StaticString CitadelsBlockFreeMove = "CitadelsBlockFreeMove";

		public static readonly StaticString RaidSystem = "RaidSystem";

		public static readonly StaticString DropLootOnSystem = "DropLootOnSystem";

		public static readonly StaticString MapSharing = "MapSharing";

		public static readonly StaticString VisionSharing = "VisionSharing";

		public static readonly StaticString ScienceAgreement = "ScienceAgreement";

		public static readonly StaticString WarExhaustCompensation = "WarExhaustCompensation";

		public static readonly StaticString BreakDiplomaticTributes = "BreakDiplomaticTributes";

		public static readonly StaticString ShareScience = "ShareScience";

		public static readonly StaticString ShareTradingRouteBranches = "ShareTradingRouteBranches";

		public static readonly StaticString RelayTradingRoutes = "RelayTradingRoutes";

		public static readonly StaticString BlockTradingRoutes = "BlockTradingRoutes";

		public static readonly StaticString NullifyRelationPointTrend = "NullifyRelationPointTrend";

		public static readonly StaticString WelcomeFleetsAfterRetreat = "WelcomeFleetsAfterRetreat";

		public static readonly StaticString BlockOutpostBuyout = "BlockOutpostBuyout";

		public static readonly StaticString CaptureSystemsWithInfluence = "CaptureSystemsWithInfluence";

		public static readonly StaticString CanDestroyOwnedPlanets = "CanDestroyOwnedPlanets";

		public static readonly StaticString CanDestroyInfluencedPlanets = "CanDestroyInfluencedPlanets";

		public static readonly StaticString CanRootStarSystems = "CanRootStarSystems";

		public static readonly StaticString AllowFactionPacts = "AllowFactionPacts";

		public static readonly StaticString FactionPact = "FactionPact";

		public static readonly StaticString CanRenounceAlliance = "CanRenounceAlliance";

		public static readonly StaticString SharePortals = "SharePortals";

		public static readonly StaticString SharePortalsEvenWithoutTrait = "SharePortalsEvenWithoutTrait";

		public static readonly StaticString PirateMarksProtection = "PirateMarksProtection";

		public static readonly StaticString ColonizeHuntingGrounds = "ColonizeHuntingGrounds";

		public static readonly StaticString ProvideBonusDeploymentLimit = "ProvideBonusDeploymentLimit";

		public static readonly StaticString MinorToMajorHackInitiate = "MinorToMajorHackInitiate";
	}

	/// <summary>
	/// Cache for Descriptors, filled from SimulationDescriptorReferences.
	/// </summary>
	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// Cache for DiplomaticEmpireDescriptors, filled from the references read from
	/// DiplomaticEmpireSimulationDescriptorReference elements.
	/// </summary>
	private SimulationDescriptor[] diplomaticEmpireDescriptors;

	/// <summary>
	/// Cache for the pressure effect resolved from
	/// XmlSerializableDiplomaticPressureEffectDefinition.
	/// </summary>
	private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

	/// <summary>
	/// Raw references as read from XML; the resolved descriptors are reached through Descriptors.
	/// </summary>
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Passes the cache field by ref so the helper can store the resolved descriptors there
			// for later reads.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReferences, ref descriptors);
		}
	}

	/// <summary>
	/// Read from a differently named element than SimulationDescriptorReferences, which keeps the
	/// two lists apart in the same XML entry.
	/// </summary>
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "DiplomaticEmpireSimulationDescriptorReference")]
	public SimulationDescriptorReference[] DiplomaticEmpireSimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] DiplomaticEmpireDescriptors
	{
		get
		{
			// Same lazy resolution as Descriptors, cached separately in
			// diplomaticEmpireDescriptors.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(DiplomaticEmpireSimulationDescriptorReferences, ref diplomaticEmpireDescriptors);
		}
	}

	/// <summary>
	/// Omitted from the XML unless set; it then stays at the declared default, false.
	/// </summary>
	[XmlAttribute("NotifyVisibilityHasChanged")]
	[DefaultValue(false)]
	public bool NotifyVisibilityHasChanged { get; private set; }

	/// <summary>
	/// Only the name of the pressure effect is stored in XML; the instance is looked up on access.
	/// </summary>
	[XmlElement("DiplomaticPressureEffectReference")]
	public XmlNamedReference XmlSerializableDiplomaticPressureEffectDefinition { get; private set; }

	[XmlIgnore]
	public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
	{
		get
		{
			// Resolves the named reference into a DiplomaticPressureEffectDefinition and stores it
			// in the cache field passed by ref.
			return XmlNamedReference.GetInstanceFromXmlReference<DiplomaticPressureEffectDefinition>(XmlSerializableDiplomaticPressureEffectDefinition, ref diplomaticPressureEffectDefinition);
		}
	}
}
