/*
 * Declares downloadable content package number 16 by subclassing DownloadableContent. A fixed
 * name, a display description and an app id go to the base constructor. The constructor body then
 * fills the inherited Restrictions collection with data and nothing else. Entries take two shapes:
 * content entries name a setting, faction, affinity, trait, population or hero key with Shared
 * accessibility, and mapping entries pair a prefab path with a second path that differs only by a
 * _NoDLC segment. Nothing is computed at run time; each instance rebuilds the same table, and
 * every entry passes false as its last argument.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The class adds no behaviour beyond a static name, a description, an id constant and the
/// restriction table built in its constructor. Extending this package therefore means adding
/// another Restrictions.Add call in the constructor, in the block whose heading matches the entry's
/// category.
/// </summary>
public class DownloadableContent16 : DownloadableContent
{
    /// <summary>
    /// Built once, when the type is first used, and passed to the base constructor as the package
    /// name. Because it is static readonly, every instance hands the base the same StaticString
    /// object rather than a new one. Being internal, it can also be read elsewhere in the assembly
    /// without constructing the class.
    /// </summary>
    internal static readonly Cyrotor.StaticString ReadOnlyName = new Cyrotor.StaticString("DLCHisshos");

    /// <summary>
    /// Overrides the base description with a fixed literal. Since C# interns string literals, each
    /// call returns the same string instance and allocates nothing.
    /// </summary>
    public override string Description
    {
        // Has no setter, so the description cannot be changed per instance; a different text needs
        // a change to this literal.
        get
        {
            return "DLC Hisshos";
        }
    }

    /// <summary>
    /// Holds the same value as the third argument to the base constructor. The constructor repeats
    /// the literal instead of naming this constant, so the two must be edited together or they will
    /// disagree.
    /// </summary>
    internal const uint SteamAppId = 806780u;

    /// <summary>
    /// Passes to the base class, in order: the package number 16, the static name, the id, the
    /// Exclusive content type, true, and the SharedByServer sharing mode. In C# the base
    /// constructor finishes before this body starts, so any set-up the base does for Restrictions
    /// is complete before the first Add. The first entry, directly under the region marker, is a
    /// Setting keyed JuggernautQuestEnabled. It sits under the Faction heading even though its
    /// category is Setting.
    /// </summary>
    public DownloadableContent16() : base(16, ReadOnlyName, 806780u, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer)
    {
        #region Data 
		//Faction
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Setting, "JuggernautQuestEnabled", DownloadableContentAccessibility.Shared, false)); 
		// The major faction is registered here under the Faction category. Its gameplay affinity
		// and affinity mapping follow, each under its own category. With the Setting entry above,
		// the block under the Faction heading holds eleven entries.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionMajorHisshos", DownloadableContentAccessibility.Shared, false));
		// The affinity and the affinity mapping below are separate keys with separate categories,
		// so listing one does not bring in the other; each must be present.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplayMajorHisshos", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingMajorHisshos", DownloadableContentAccessibility.Shared, false));
		// Seven FactionTrait keys run from here through FactionTraitPirateHaters. Each is its own
		// entry, so a trait can be added or removed by one line without touching the rest.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitSacredTradition", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitHisshosFestivals", DownloadableContentAccessibility.Shared, false));
		// The two Juggernaut traits here are plain string keys like the rest. Nothing in this
		// class links them to the Juggernaut quest setting above or to the Juggernaut prefab
		// mappings further down.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitStartWithJuggernaut", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitJuggernautSpecialists", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitNativeObliteratorProtection", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMiningExperts", DownloadableContentAccessibility.Shared, false));
		// Last FactionTrait key of the major faction. Every entry up to the Mapping heading uses
		// the four-argument form and Shared accessibility alone.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitPirateHaters", DownloadableContentAccessibility.Shared, false));
		// Population
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityMajorHisshos", DownloadableContentAccessibility.Shared, false));
		// The Population entry just above belongs to the major faction. From here the minor
		// faction Illo gets the same chain as the major one: Faction, FactionAffinity,
		// FactionAffinityMapping, then FactionTrait, with a single trait key.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "MinorFactionIllo", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplayIllo", DownloadableContentAccessibility.Shared, false));
		// The affinity mapping key uses the same AffinityMapping prefix pattern as the major
		// faction's entry. The strings are literal, though, so nothing derives one from the other.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingIllo", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMinorIllo", DownloadableContentAccessibility.Shared, false));
		// Closes the Illo group with its own Population entry. The block under the Population
		// heading therefore holds six entries, two of them in the Population category.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityIllo", DownloadableContentAccessibility.Shared, false)); 
		// PopulationTrait
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitMajorHisshos", DownloadableContentAccessibility.Shared, false));
		// The PopulationTrait block has thirteen keys, counting the one just above. Three are
		// PopulationCollectionBonusTrait keys and ten are PopulationModifiersTrait keys. The
		// collection-bonus keys cover the major faction, Illo and a custom-faction manpower
		// production cost entry.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitIllo", DownloadableContentAccessibility.Shared, false));
		// This key names no faction, unlike its two neighbours, but it is restricted with the same
		// Shared accessibility and false flag as they are.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitCustomFactionManpowerProductionCost", DownloadableContentAccessibility.Shared, false));
		// Modifier trait keys start here. Keys with a Count suffix are separate strings from their
		// base names, so each must be listed in full rather than implied by the other.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitMajorHisshos", DownloadableContentAccessibility.Shared, false));
		// These two keys carry numbered or role-based suffixes in place of a faction name.
		// Matching is by the whole string, so the numeric suffix is part of the key.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryIndustry01", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSecondaryManpower", DownloadableContentAccessibility.Shared, false));
		// The Count variant of the major faction modifier key, kept next to its base key so the
		// pair is easy to keep in step.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitMajorHisshosCount", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitIllo", DownloadableContentAccessibility.Shared, false));
		// Illo's Count variant, mirroring the major faction pair above it in the same
		// base-then-Count order.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitIlloCount", DownloadableContentAccessibility.Shared, false));
		// The remaining keys are long compound names that each describe combined effects. They are
		// passed as literals and nothing in this class checks them, so their spelling must match
		// the keys they refer to exactly.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryInfluenceOnHot01", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryHappinessAndHisshoAlternateMilitaryPower", DownloadableContentAccessibility.Shared, false));
		// The Sterile and Fertile variants below differ only in that one word, so a copy-and-edit
		// mistake between them would not stand out when reading.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSecondaryHappinessSterileAndHisshoAlternateMilitaryPower", DownloadableContentAccessibility.Shared, false));
		// Last PopulationTrait entry, closing the thirteen-key block.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSecondaryHappinessFertileAndHisshoAlternateMilitaryPower", DownloadableContentAccessibility.Shared, false)); 
		// Hero
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroMajorHisshos01", DownloadableContentAccessibility.Shared, false));
		// The Hero block holds four numbered MajorHisshos heroes, 01 to 04, and one Illo hero,
		// five entries in all, all in the Hero category.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroMajorHisshos02", DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroMajorHisshos03", DownloadableContentAccessibility.Shared, false));
		// The numbering is two-digit and zero-padded, so the keys must be written with the leading
		// zero to match.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroMajorHisshos04", DownloadableContentAccessibility.Shared, false));
		// The only Illo hero. It ends the content keys; every entry after this is a path mapping.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroIllo01", DownloadableContentAccessibility.Shared, false));
		
		// Mapping
		#region ToolMeshs
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_01", "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Mapping entries use the five-argument form: category, prefab path, replacement path,
		// accessibility, and the final flag. Each replacement path is the original with _NoDLC
		// inserted before the numeric suffix, e.g. SS_Juggernauts_Juggernaut_02 becomes
		// SS_Juggernauts_Juggernaut_NoDLC_02. Accessibility combines Activated and Shared with a
		// bitwise OR, which relies on the enum values being usable as flags.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_02", "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The third Juggernaut hull closes the Juggernaut ship group, numbered 01 to 03 like the
		// weapon groups below.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_03", "Prefabs/Game/SpaceShips/SS_Juggernauts_Juggernaut_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The major faction's hulls follow the three Juggernaut hulls: one Large, two Medium and
		// three Small. With the Juggernauts, that makes nine ship mappings under
		// Prefabs/Game/SpaceShips.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Large_01", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Large_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Medium_01", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Size and number stay in the same position in both paths, e.g. SS_MajorHisshos_Medium_02
		// maps to SS_MajorHisshos_Medium_NoDLC_02. The _NoDLC segment always goes after the size
		// and before the number.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Medium_02", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_01", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// The Small hulls run to 03 while Medium stops at 02 and Large at 01, so the sizes do not
		// have equal counts.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_02", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Last ship mapping. All nine use forward slashes and no file extension, and the weapon
		// paths below follow the same form.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_03", "Prefabs/Game/SpaceShips/SS_MajorHisshos_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Weapon models start here under Prefabs/Game/Weapons with an MDL_Wpn_ prefix. Each family
		// is laid out as weapon type by size (Medium, Small, SmallSide), with each size numbered
		// 01 to 03, so one weapon type takes nine entries.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Medium ends at 03 here, just as Small and SmallSide do below; every weapon size in this
		// region has exactly three numbered variants.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Small and SmallSide are distinct sizes with their own paths, and in every group Small
		// comes before SmallSide.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Worked example: MDL_Wpn_Juggernauts_Beam_SmallSide_01 maps to
		// MDL_Wpn_Juggernauts_Beam_SmallSide_NoDLC_01. The folder, prefix, family, type and size
		// stay the same; only _NoDLC is added before 01.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Ends the Juggernauts Beam group at nine entries: three Medium, three Small and three
		// SmallSide.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Beam_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic weapons for Juggernauts repeat the nine-entry Medium, Small, SmallSide layout of
		// the Beam group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic Small variants, in the same 01 to 03 order as the Beam Small variants above
		// them.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic SmallSide variants. Each replacement path ends in _SmallSide_NoDLC_ followed by
		// the same two-digit number.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Kinetic_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Plasma appears only in the Juggernauts family. The major faction family uses Laser in
		// its place, so the two families share Beam, Kinetic and Missile but not their fourth
		// type.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Plasma Small entries. A new variant such as 04 would need its own line with a matching
		// _NoDLC_04 path, since nothing generates these pairs.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Plasma SmallSide entries close the third Juggernauts weapon group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Plasma_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile is the fourth and last Juggernauts weapon type. Together the four types make 36
		// Juggernauts weapon mappings.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile Small entries, using the same size-then-number order as every other group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile SmallSide entries. With these, the Juggernauts weapon groups end.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Last Juggernauts mapping. Every Juggernauts path, ship or weapon, contains the word
		// Juggernauts or Juggernaut, which keeps that family easy to search.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_Juggernauts_Missile_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Major faction weapons come in four types, Beam, Kinetic, Laser and Missile, again nine
		// entries per type and 36 in total. With the nine hulls and the Juggernauts weapons, the
		// Mapping region holds 81 entries.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Beam Small entries for the major faction, mirroring the Juggernauts Beam Small paths
		// with MajorHisshos in place of Juggernauts.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Beam SmallSide entries end the major faction Beam group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Beam_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic weapons for the major faction, same nine-entry layout. Only the family segment
		// of the path differs from the Juggernauts Kinetic group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic Small entries, 01 to 03.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Kinetic SmallSide entries close the second major faction weapon group.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Kinetic_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Laser takes the place Plasma has in the Juggernauts family. Worked example:
		// MDL_Wpn_MajorHisshos_Laser_Medium_01 maps to MDL_Wpn_MajorHisshos_Laser_Medium_NoDLC_01.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Laser Small entries, following the Medium ones in the usual order.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Laser SmallSide entries end the Laser group at nine mappings.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Laser_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile is the last major faction weapon type, again three sizes by three variants.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Medium_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile Small entries. Like every mapping, each passes Activated combined with Shared
		// and ends with false.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_Small_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Missile SmallSide entries. These are the last three mappings of the region.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_NoDLC_01", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_NoDLC_02", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));
		// Final mapping. With it, the constructor has added 116 restrictions: 35 content keys and
		// 81 path mappings, made up of 9 ship hulls and 72 weapon models.
		Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_MajorHisshos_Missile_SmallSide_NoDLC_03", DownloadableContentAccessibility.Activated | DownloadableContentAccessibility.Shared, false));

		#endregion

        #endregion
    }
}
