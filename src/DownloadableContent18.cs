/*
 * Describes one downloadable content entry by handing the base class the id 18, the name held in
 * ReadOnlyName, a number equal to SteamAppId, the Exclusive type, a true flag and SharedByServer
 * sharing. It then appends 78 entries to the inherited Restrictions collection. The first 36
 * entries name game content by category and string key, with Shared accessibility. The other 42
 * are Mapping entries that pair a prefab path with a second path and combine Shared with
 * Activated. Description supplies fixed display text, and nothing here holds state of its own
 * beyond two static members.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

/// <summary>
/// Has no instance fields of its own, and its constructor takes no input. Every instance built here
/// therefore ends up with the same Restrictions contents, set up once per construction.
/// </summary>
public class DownloadableContent18 : DownloadableContent
{
    /// <summary>
    /// The base call runs before any line of the body. The body calls Add on Restrictions without
    /// creating it, so the base has to have set it up or the first Add would throw. The third
    /// argument is the literal 988440u, equal to SteamAppId but not a reference to it, so editing
    /// one leaves the other unchanged. ReadOnlyName is static readonly, and C# finishes type
    /// initialization before that field is read, so the base gets the initialized name.
    /// </summary>
    public DownloadableContent18() : base(18u, DownloadableContent18.ReadOnlyName, 988440u, DownloadableContentType.Exclusive, true, DownloadableContentSharing.SharedByServer)
    {
        // This and the next thirteen Add calls form one block: a Faction key, its FactionAffinity
        // and FactionAffinityMapping keys, ten FactionTrait keys and a Population key. Every
        // non-Mapping entry in this constructor uses the four-argument overload with Shared
        // accessibility alone and false as its last argument.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "FactionUmbralChoir", DownloadableContentAccessibility.Shared, false));
        // These keys share the UmbralChoir suffix with the Faction key above. The strings are
        // independent literals, so renaming that suffix has to be repeated in each one, including
        // the Population key further down.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplayUmbralChoir", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingUmbralChoir", DownloadableContentAccessibility.Shared, false));
        // Only the first of these ten FactionTrait keys contains UmbralChoir; the other nine are
        // plain trait names. Each key gets its own Add call, so adding or removing a trait is a
        // single line here.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitTechnologyDefinitionEconomyAndTrade1UmbralChoir", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitReducedManpowerFromFood", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitManpowerFromProcessingPower", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitBonusHackingRoutes", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitTradePenalty", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitBonusHackingSpeed", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitNativelyInvisibleShips", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitProcessingPowerFromTraitors", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitHomePlanetPlanetTypeFake", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitLuxuryCostModifier", DownloadableContentAccessibility.Shared, false));
        // Closes the first block. Its key is AffinityUmbralChoir, which differs from the
        // FactionAffinity key AffinityGameplayUmbralChoir even though both end with the same
        // suffix.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityUmbralChoir", DownloadableContentAccessibility.Shared, false));
        // Second block of six entries for the MinorHacking keys. It follows the first block's
        // category order: Faction, FactionAffinity, FactionAffinityMapping, two FactionTrait keys,
        // then a Population key.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Faction, "MinorFactionMinorHacking", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinity, "AffinityGameplayMinorHacking", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionAffinityMapping, "AffinityMappingMinorHacking", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMinorMinorHacking", DownloadableContentAccessibility.Shared, false));
        // The trailing 01 is part of the literal key, so it appears exactly as written with no
        // number built in code.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.FactionTrait, "FactionTraitMinorProcessingPowerCostReduction01", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Population, "AffinityMinorHacking", DownloadableContentAccessibility.Shared, false));
        // Eleven PopulationTrait entries follow. Three keys begin with
        // PopulationCollectionBonusTrait and eight with PopulationModifiersTrait, covering the
        // UmbralChoir, MinorHacking and SuperPopulation keys. They come after both faction blocks
        // rather than inside either one.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitUmbralChoir", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitMinorHacking", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationCollectionBonusTraitSuperPopulation", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitUmbralChoir", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryProcessingPower01", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSecondaryScienceFakePlanet", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitPrimaryProcessingPowerOnSmall01", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitSuperPopulation", DownloadableContentAccessibility.Shared, false));
        // The Count keys are separate strings from PopulationModifiersTraitUmbralChoir and
        // PopulationModifiersTraitMinorHacking, and each has its own entry.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitUmbralChoirCount", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitMinorHacking", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.PopulationTrait, "PopulationModifiersTraitMinorHackingCount", DownloadableContentAccessibility.Shared, false));
        // Five Hero entries, HeroUmbralChoir01 through HeroUmbralChoir05, with one Add per key.
        // The number is part of each string, so another hero would be one more line.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroUmbralChoir01", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroUmbralChoir02", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroUmbralChoir03", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroUmbralChoir04", DownloadableContentAccessibility.Shared, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroUmbralChoir05", DownloadableContentAccessibility.Shared, false));
        // From here on every entry is a Mapping restriction using the five-argument overload. It
        // takes a prefab path, a second path formed by inserting NoDLC before the trailing number,
        // and Shared combined with Activated by bitwise OR. For example, SS_UmbralChoir_Large_01
        // pairs with SS_UmbralChoir_Large_NoDLC_01 in the same folder. The 42 Mapping entries
        // cover six ship prefabs under Prefabs/Game/SpaceShips and 36 weapon prefabs.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Large_01", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Large_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // The ship prefabs come in one Large, two Medium and three Small variants, six in all,
        // each with a NoDLC counterpart numbered the same.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Medium_01", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Medium_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Medium_02", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Medium_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_01", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_02", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_03", "Prefabs/Game/SpaceShips/SS_UmbralChoir_Small_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // Weapon prefabs start here. There are four weapon kinds, Beam, Kinetic, Laser and
        // Missile, each in Medium, Small and SmallSide sizes with variants 01 to 03. That gives 4
        // × 3 × 3 = 36 entries, all under Prefabs/Game/Weapons, each paired with a NoDLC path in
        // the same folder.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Medium_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_Small_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Beam_SmallSide_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // Kinetic block, laid out the same way as Beam: Medium, Small, then SmallSide, each
        // numbered 01 to 03.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Medium_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_Small_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Kinetic_SmallSide_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // Laser block, with the same nine-entry size and number layout as the blocks above.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Medium_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_Small_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Laser_SmallSide_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // Missile block, the last nine entries, again Medium, Small and SmallSide numbered 01 to
        // 03.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Medium_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_Small_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_01", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_NoDLC_01", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_02", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_NoDLC_02", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
        // Last weapon mapping, which brings the count added by this constructor to 78.
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_03", "Prefabs/Game/Weapons/MDL_Wpn_UmbralChoir_Missile_SmallSide_NoDLC_03", DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, false));
    }

    /// <summary>
    /// Overrides the base Description with fixed text. That text differs from ReadOnlyName's string
    /// by a space, so the two cannot stand in for each other.
    /// </summary>
    public override string Description
    {
        get
        {
            // A string literal, so every call returns the same interned instance and allocates
            // nothing.
            return "DLC UC";
        }
    }

    /// <summary>
    /// Holds the same value passed as the third base argument. Because it is a const, C# copies its
    /// value into each use at compile time. It is internal and is not read anywhere in this class.
    /// </summary>
    internal const uint SteamAppId = 988440u;

    /// <summary>
    /// Passed as the second base argument. It is created once per type, so every instance shares
    /// the same StaticString object.
    /// </summary>
    internal static readonly StaticString ReadOnlyName = new StaticString("DLCUC");
}
