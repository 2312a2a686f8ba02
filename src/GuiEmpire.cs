using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiEmpire : GuiWrapper, IPropertyFilterProvider
{
  /// <summary>
  /// Initializes a new instance of the <see cref="GuiEmpire" /> class.
  /// </summary>
  /// <param name="empire">The empire.</param>
  public GuiEmpire(Empire empire) : base(empire.Faction.Name)
    {
      Empire = empire;
      // Pirate empires take the shared pirate faction wrapper instead of their own faction name,
      // so every pirate empire shows the same faction visuals.
      GuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(empire is PirateEmpire ? Faction.PirateFaction : Empire.Faction.Name, false);
      DepartmentOfForeignAffairs = Empire.GetAgency<DepartmentOfForeignAffairs>();
      this.allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
      // The subscription keeps the wrapper's bound name and GuiFaction in step with the empire's
      // faction. The finalizer below removes it.
      Empire.OnFactionChanged += Empire_OnFactionChanged;
    }

  /// <summary>
  /// Unsubscribes from the empire's faction change event.
  /// </summary>
  ~GuiEmpire()
  {
    // Guarded because the finalizer can run on an instance whose constructor threw before Empire
    // was assigned.
    if (this.Empire != null)
    {
      this.Empire.OnFactionChanged -= Empire_OnFactionChanged;
    }
  }

  #region IPropertyFilterProvider Members

  /// <summary>
  /// Gets the array of property filters.
  /// </summary>
  public StaticString[] PropertyFilters { get; private set; }

  /// <summary>
  /// Gets the array of path tag filters. It is used by the resources and selling/buying resources to filter the in and out resource flows.
  /// </summary>
  public StaticString[] PathTagFilters { get; private set; }

  /// <summary>
  /// Refreshes the property filtering, filling up the <see cref="PropertyFilters" /> array and <see cref="PathTagFilters" /> array.
  /// </summary>
  /// <remarks>Mainly used by the ui when a change is made on the simulation.</remarks>
  public void RefreshPropertyFiltering()
  {
    // Both arrays are rebuilt from scratch on every call. A rule is skipped unless it is in the
    // empire category and its prerequisites pass against the empire's simulation object.
    IDatabase<PropertyFilteringRuleDefinition> database = Databases.GetDatabase<PropertyFilteringRuleDefinition>(false);
    Gui.AssertNotNull(database);
    List<StaticString> propertyFilterList = new List<StaticString>();
    List<StaticString> pathTagFilterList = new List<StaticString>();
    foreach (PropertyFilteringRuleDefinition current in database)
    {
      if (current.Category != PropertyFilteringRuleDefinition.CategoryEmpire)
      {
        continue;
      }
      if (!PrerequisiteHelper.CheckPrerequisites(this.Empire.SimulationObject, current, null, null))
      {
        continue;
      }
      Gui.Log("[PropertyFiltering] Empire {0} subscribed to PropertyFilteringRule {1}", new object[]
      {
        this.Empire,
        current.Name
      });
      // A rule may give property names, path tags, both or neither. Duplicates across rules are
      // kept, so a name can appear more than once in the resulting arrays.
      if (current.PropertyNames != null)
      {
        for (int i = 0; i < current.PropertyNames.Length; i++)
        {
          propertyFilterList.Add(current.PropertyNames[i]);
        }
      }
      if (current.PathTags != null)
      {
        for (int i = 0; i < current.PathTags.Length; i++)
        {
          pathTagFilterList.Add(current.PathTags[i]);
        }
      }
    }
    // Until this method has run once, both filter arrays stay null rather than empty.
    this.PropertyFilters = propertyFilterList.ToArray();
    this.PathTagFilters = pathTagFilterList.ToArray();
  }
  #endregion

  /// <summary>
  /// Gets the empire.
  /// </summary>
  /// <value>
  /// The empire.
  /// </value>
  public Empire Empire { get; private set; }

  /// <summary>
  /// Gets the gui faction associated to this empire.
  /// </summary>
  /// <value>
  /// The gui faction.
  /// </value>
  public GuiFaction GuiFaction { get; private set; }

  /// <summary>
  /// Gets or sets the department of foreign affairs.
  /// </summary>
  /// <value>
  /// The department of foreign affairs.
  /// </value>
  public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
  {
    get { return this.privateDepartmentOfForeignAffairs; }
    set { this.privateDepartmentOfForeignAffairs = value; }
  }

  /// <summary>
  /// Gets the index of the empire.
  /// </summary>
  /// <value>
  /// The index.
  /// </value>
  public int Index
  {
    get { return this.Empire.Index; }
  }

  /// <summary>
  /// Gets a value indicating whether this instance is a major empire.
  /// </summary>
  /// <value>
  ///   <c>true</c> if this instance is major; otherwise, <c>false</c>.
  /// </value>
  public bool IsMajor
  {
    get
    {
      return this.Empire is MajorEmpire;
    }
  }

  /// <summary>
  /// Gets the <see cref="Alliance"/> the empire is part of.
  /// </summary>
  /// <value>
  /// The alliance.
  /// </value>
  public Alliance Alliance
  {
    get
    {
      // Looked up on every access, so the result follows alliance changes without any caching. It
      // is null when the empire belongs to no alliance.
      return allianceRepositoryService.FindAllianceOf(this.Empire);
    }
  }

  /// <summary>
  /// Gets the <see cref="AllianceEmpire"/> agency where this empire is a member.
  /// </summary>
  /// <value>
  /// The alliance.
  /// </value>
  public AllianceEmpire AllianceEmpire
  {
    get
    {
      if (this.Alliance != null)
        return this.Alliance.GetAllianceEmpire(this.Empire);
      return null;
    }
  }

  /// <summary>
  /// Gets the title, same as the <see cref="LocalizedName"/>.
  /// </summary>
  /// <value>
  /// The title.
  /// </value>
  public override string Title
  {
    get
    {
      return LocalizedName;
    }
  }

  /// <summary>
  /// Gets the localized name of the empire.
  /// </summary>
  /// <value>
  /// The localized name.
  /// </value>
  public string LocalizedName
  {
    get
    {
      return this.Empire.LocalizedName;
    }
  }

  /// <summary>
  /// Gets the color of the empire.
  /// </summary>
  /// <value>
  /// The color.
  /// </value>
  public override Color Color
  {
    get
    {
      return this.Empire.Color;
    }
  }

  public string FactionNameLocalizationSuffix
  {
    get
    {
      StaticString name = Empire.InitialFactionName;
      // Mezari and Sheredyn share the United Empire localization suffix. The word "Faction" is
      // then stripped from the name, so "UnitedEmpireFaction" gives "UnitedEmpire".
      if (name == Faction.Names.Mezari || name == Faction.Names.Sheredyn)
      {
        name = Faction.Names.UnitedEmpire;
      }
      return name.ToString().Replace("Faction", string.Empty);
    }
  }

  /// <summary>
  /// Gets a value indicating whether this instance, destroyed the Yavarian academy.
  /// </summary>
  /// <value>
  /// 	<c>true</c> if this instance, destroyed the Yavarian academy; otherwise, <c>false</c>.
  /// </value>
  public bool HasDestroyedAcademy
  {
    get
    {
      // The property is stored as a float flag. Only a value equal to 1 counts as true, and any
      // other value, including 2, reads as false.
      return Math.Abs(this.Empire.GetPropertyValue(AcademyDestroyedPropertyName) - 1f) < float.Epsilon;
    }
  }

  /// <summary>
  /// Gets a value indicating whether this instance, broke the serfdom contract and reopen the Yavarian academy.
  /// </summary>
  /// <value>
  /// 	<c>true</c> if this instance, broke the serfdom contract and reopen the Yavarian academy; otherwise, <c>false</c>.
  /// </value>
  public bool HasRestoredAcademy
  {
    get
    {
      // Same float-flag test as HasDestroyedAcademy: only exactly 1 means restored.
      return Math.Abs(this.Empire.GetPropertyValue(AcademyRestoredPropertyName) - 1f) < float.Epsilon;
    }
  }

  public bool HasWonMetaplot
  {
    get
    {
      // True when any descriptor on the empire has the MetaplotWon name. It scans the full
      // descriptor list on each call.
      return this.Empire.GetSimulationDescriptors().Any(simulationDescriptor => simulationDescriptor.Name == MetaplotWonDescriptorName);
    }
  }

  public static readonly StaticString EmpireUnknownKey = "EmpireUnknown";
  public static readonly StaticString EmpirePirateKey = "EmpirePirate";
  public static readonly string DiplomaticAbilityPrefix = "DiplomaticAbility";
  public static readonly StaticString MetaplotWonDescriptorName = new StaticString("MetaplotWon");
  public static readonly StaticString AcademyDestroyedPropertyName = new StaticString("AcademyDestroyed");
  public static readonly StaticString AcademyRestoredPropertyName = new StaticString("AcademyRestored");

  public bool CanUseHonor
  {
    get
    {
      return this.Empire.CanUseHonor;
    }
  }

  #region Static methods

  #region Static Colorize
  /// <summary>
  /// Static method that returns the colorized string for the empire.
  /// </summary>
  /// <param name="empire">The empire.</param>
  /// <param name="name">The name to colorize in the wanted empire color.</param>
  /// <returns>A string.</returns>
  public static string Colorize(Empire empire, string name)
  {
    // The colour key opens the coloured span and "#REVERT#" closes it, so the name must be placed
    // between the two.
    return AgeUtils.ColorToHexaKey(empire.Color) + name + "#REVERT#";
  }
  #endregion

  #region Static IsKnownByLookingPlayer
  /// <summary>
  /// Determines whenever an <see cref="Empire"/> is known by another one.
  /// </summary>
  /// <param name="empire">The empire.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <returns>true if known, false otherwise</returns>
  public static bool IsKnownByLookingPlayer(Empire empire, Empire empireLooking)
  {
    // A null viewer means no point of view, which counts as known. An empire always knows itself.
    if (empireLooking == null)
    {
      return true;
    }
    if (empire.Index == empireLooking.Index)
    {
      return true;
    }
    DepartmentOfForeignAffairs agency = empireLooking.GetAgency<DepartmentOfForeignAffairs>();
    if (agency != null)
    {
      DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(empire);
      if (diplomaticRelation != null)
      {
        DiplomaticAbility diplomaticAbility = null;
        // Known means the relation exists and does not carry the Unknown ability. A missing agency
        // or relation falls through to unknown.
        return !diplomaticRelation.TryFindDiplomaticAbility(DiplomaticAbilityDefinition.Names.Unknown, out diplomaticAbility);
      }
    }
    return false;
  }
  #endregion

  #region Static GetDiplomaticRelationStateFromDatabase
  /// <summary>
  /// Gets the diplomatic relation state from database.
  /// </summary>
  /// <param name="stateName">Name of the state.</param>
  /// <returns></returns>
  public static DiplomaticRelationState GetDiplomaticRelationStateFromDatabase(StaticString stateName)
  {
    IDatabase<DiplomaticRelationState> database = Databases.GetDatabase<DiplomaticRelationState>(true);
    DiplomaticRelationState result = null;
    // Returns null and logs a warning when the name is missing, so callers must handle a null
    // state.
    if (!database.TryGetValue(stateName, out result))
    {
      Gui.LogWarning("Could not find any DiplomaticRelationState named '{0}'", new object[]
      {
        stateName
      });
      return null;
    }
    return result;
  }
  #endregion
  #endregion

  #region Methods

  #region GetLocalizedAttitudeNameWith
  /// <summary>
  /// Gets the localized attitude name with.
  /// </summary>
  /// <param name="otherEmpire">The other empire.</param>
  /// <returns></returns>
  public string GetLocalizedAttitudeNameWith(Empire otherEmpire)
  {
    Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
    DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
    Gui.AssertNotNull(diplomaticRelation);
    string attitudeLocalizationKeySuffix = (string)diplomaticRelation.GetAttitudeLocalizationKeySuffix();
    // An empty suffix maps to the "Unset" key rather than building the incomplete key
    // "%EmpireAttitude".
    if (string.IsNullOrEmpty(attitudeLocalizationKeySuffix))
    {
      return Gui.Localize("%EmpireAttitudeUnset");
    }
    return Gui.Localize("%EmpireAttitude" + attitudeLocalizationKeySuffix);
  }
  #endregion

  #region GetLocalizedAttitudeAnnotationsWith
  /// <summary>
  /// Gets the localized attitude annotations with.
  /// </summary>
  /// <param name="otherEmpire">The other empire.</param>
  /// <returns></returns>
  public string[] GetLocalizedAttitudeAnnotationsWith(Empire otherEmpire)
  {
    Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
    DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
    Gui.AssertNotNull(diplomaticRelation);
    List<string> localizedAnnotations = new List<string>();
    string[] attitudeAnnotations = diplomaticRelation.AttitudeAnnotations;
    if (attitudeAnnotations != null)
    {
      for (int i = 0; i < attitudeAnnotations.Length; i++)
      {
        if (!string.IsNullOrEmpty(attitudeAnnotations[i]))
        {
          // AddOnce drops duplicate localized texts, so two annotations that localize to the same
          // string show once.
          localizedAnnotations.AddOnce(Gui.Localize("%EmpireAttitudeAnnotations" + attitudeAnnotations[i]));
        }
      }
    }
    return localizedAnnotations.ToArray();
  }
  #endregion

  #region GetDiplomaticAbilities
  /// <summary>
  /// Gets the diplomatic abilities with the specified other empire.
  /// </summary>
  /// <param name="otherEmpire">The other empire.</param>
  /// <param name="displayableOnly">If set to <c>true</c>, only diplomatic abilities with an item displayable in the gui are returned; otherwise all are returned.</param>
  /// <returns></returns>
  public ReadOnlyCollection<DiplomaticAbility> GetDiplomaticAbilities(Empire otherEmpire, bool displayableOnly = false)
  {
    Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
    DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
    Gui.AssertNotNull(diplomaticRelation);
    if (displayableOnly)
    {
      List<DiplomaticAbility> abilityList = new List<DiplomaticAbility>();
      for (int i = 0; i < diplomaticRelation.DiplomaticAbilities.Count; i++)
      {
        // An ability counts as displayable only when a gui element named "DiplomaticAbility" plus
        // the ability name exists.
        if (Gui.GetGuiElement(GuiEmpire.DiplomaticAbilityPrefix + diplomaticRelation.DiplomaticAbilities[i].Name) != null)
          abilityList.Add(diplomaticRelation.DiplomaticAbilities[i]);
      }
      return abilityList.AsReadOnly();
    }
    // Without filtering, the relation's own collection is returned directly rather than a copy.
    return diplomaticRelation.DiplomaticAbilities;
  }
  #endregion

  #region GetImage
  /// <summary>
  /// Gets the empire's flag image.
  /// </summary>
  /// <param name="size">The size of the image.</param>
  /// <returns></returns>
  public override Texture2D GetImage(StaticString size)
  {
    return this.GetImageTexture(size, this.Empire);
  }

  /// <summary>
  /// Gets the empire's flag image considering the looking empire's point of view.
  /// </summary>
  /// <param name="size">The size of the image.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <returns></returns>
  public Texture2D GetImageTexture(StaticString size, Empire empireLooking)
  {
    bool hasBeenEliminated = this.Empire.HasBeenEliminated;
    bool areKnown = false;
    // The flag shows only if the empire is known both to the viewer and, unless the viewer is the
    // local player, to the local player too. This stops another empire's view from revealing more
    // than the player has met. A null viewer is treated as known by IsKnownByLookingPlayer, so it
    // then depends on the local player's knowledge.
    if (this.GuiFaction != null && GuiEmpire.IsKnownByLookingPlayer(this.Empire, empireLooking))
    {
      if ((empireLooking != null && empireLooking.Index == Gui.PlayerEmpire.Index) || GuiEmpire.IsKnownByLookingPlayer(this.Empire, Gui.PlayerEmpire))
      {
        areKnown = true;
      }
    }
    // Elimination is checked before knowledge, so an eliminated empire always shows the eliminated
    // texture, met or not.
    if (hasBeenEliminated)
    {
      return AgeManager.Instance.FindDynamicTexture("EmpireEliminated" + size, false, false);
    }
    if (areKnown)
    {
      return this.GuiFaction.GetImage(size);
    }
    return Gui.GetTexture(GuiEndGameSummary.FactionUnknown, size, null);
  }
  #endregion

  #region GetActiveTraits
  /// <summary>
  /// Gets the active traits.
  /// </summary>
  /// <returns></returns>
  public List<GuiFactionTrait> GetActiveTraits()
  {
    List<GuiFactionTrait> guiFactionTraitList = new List<GuiFactionTrait>();
    // The shared working list is cleared before each fill. Descriptors left over from an earlier
    // call would otherwise produce extra traits.
    this.descriptorWorkingList.Clear();
    this.Empire.SimulationObject.FillDescriptorListFromType("FactionTrait", ref this.descriptorWorkingList);
    for (int i = 0; i < this.descriptorWorkingList.Count; i++)
    {
      GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(this.descriptorWorkingList[i].Name);
      // Home-system-type traits are left out of the displayed list.
      if (guiFactionTrait.FactionTrait.SubCategory != FactionTrait.SubCategoryHomeSystemType)
      {
        guiFactionTraitList.Add(guiFactionTrait);
      }
    }
    if (this.Empire is MajorEmpire)
    {
      // For major empires, minor empires sharing traits are grouped by trait name, so each trait
      // appears once with every minor empire that grants it.
      Dictionary<StaticString, List<MinorEmpire>> dictionary = new Dictionary<StaticString, List<MinorEmpire>>();
      DepartmentOfForeignAffairs agency = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
      if (agency != null)
      {
        for (int i = 0; i < agency.DiplomaticRelations.Count; i++)
        {
          DiplomaticRelation diplomaticRelation = agency.DiplomaticRelations[i];
          if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
          {
            MinorEmpire minorEmpire = diplomaticRelation.GetOtherEmpire() as MinorEmpire;
            if (minorEmpire != null)
            {
              StaticString key = minorEmpire.MinorFaction.MinorTrait.Name;
              if (!dictionary.ContainsKey(key))
              {
                dictionary[key] = new List<MinorEmpire>();
              }
              dictionary[key].Add(minorEmpire);
            }
          }
        }
        IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
        Game.AssertNotNull(database);
        foreach (KeyValuePair<StaticString, List<MinorEmpire>> current in dictionary)
        {
          // Each grouped trait name must exist in the FactionTrait database; the assert states
          // this expectation.
          FactionTrait value = database.GetValue(current.Key);
          Game.AssertNotNull(value);
          guiFactionTraitList.Add(new GuiAssimilationTrait(value, current.Value));
        }
      }
    }
    else
    {
      // Non-major empires also get their minor-faction traits, added after the regular ones.
      this.descriptorWorkingList.Clear();
      this.Empire.SimulationObject.FillDescriptorListFromType("FactionTraitMinor", ref this.descriptorWorkingList);
      for (int i = 0; i < this.descriptorWorkingList.Count; i++)
      {
        GuiFactionTrait guiFactionTrait2 = Gui.GuiWrapperProviderService.GetGuiFactionTrait(this.descriptorWorkingList[i].Name);
        guiFactionTraitList.Add(guiFactionTrait2);
      }
    }
    return guiFactionTraitList;
  }
  #endregion

  /// <summary>
  /// Gets the name of the leader.
  /// </summary>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <param name="iconPrefix">if set to <c>true</c> [icon prefix].</param>
  /// <param name="centeredIconPrefix">if set to <c>true</c> [icon will be centered in a square frame].</param>
  /// <param name="useYouKey">The loca key for "You".</param>
  /// <returns></returns>
  public string GetLeaderName(Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, bool centeredIconPrefix = false, string useYouKey = "%EmpireYouTitle")
  {
    string result = string.Empty;
    // Lesser and pirate empires always show a fixed title, whatever the viewer or the useYou
    // setting.
    if (this.Empire is LesserEmpire)
    {
      result = Gui.GetLocalizedTitle(EmpireUnknownKey);
    }
    else if (this.Empire is PirateEmpire)
    {
      result = Gui.GetLocalizedTitle(EmpirePirateKey);
    }
    else if (useYou && this.Empire == empireLooking)
    {
      result = Gui.Localize(useYouKey);
    }
    else if (empireLooking == null || IsKnownByLookingPlayer(this.Empire, empireLooking))
    {
      string displayedName = string.Empty;
      // Major empires show their own localized name, while others show the faction title.
      if (IsMajor)
      {
        displayedName = LocalizedName;
      }
      else
      {
        displayedName = GuiFaction.Title;
      }
      if (iconPrefix)
      {
        result = (centeredIconPrefix ? Gui.GetCenteredSymbolString(GuiFaction.GetSymbolString(false)) : GuiFaction.GetSymbolString(false)) + " " + displayedName;
      }
      else
      {
        result = displayedName;
      }
    }
    else
    {
      result = Gui.GetLocalizedTitle(EmpireUnknownKey);
    }
    // Every branch, including the unknown title, is coloured in the empire's colour when colorized
    // is set.
    return (colorized) ? Colorize(Empire, result) : result;
  }

  /// <summary>
  /// Gets the name of the leader.
  /// </summary>
  /// <param name="contextGUID">Entity context to get the name.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <param name="iconPrefix">if set to <c>true</c> [icon prefix].</param>
  /// <param name="useYouKey">The loca key for "You".</param>
  /// <returns></returns>
  public string GetLeaderName(GameEntityGUID contextGUID, Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, string useYouKey = "%EmpireYouTitle")
  {
    string result = string.Empty;
    LesserEmpire lesserEmpire = this.Empire as LesserEmpire;

    if (lesserEmpire != null)
    {
      // A lesser empire's name depends on the entity context. Without a name for that context it
      // falls back to the unknown title.
      string lesserName = lesserEmpire.GetLesserName(contextGUID);
      if (lesserName != null)
      {
        result = Gui.Localize(lesserName);
      }
      else
      {
        result = Gui.GetLocalizedTitle(EmpireUnknownKey);
      }
      return (colorized) ? Colorize(Empire, result) : result;
    }

    return GetLeaderName(empireLooking, useYou, colorized, iconPrefix, false, useYouKey);
  }
  /// <summary>
  /// Gets the name of the leader.
  /// </summary>
  /// <param name="contextGUIDs">Entities context to get the name.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <param name="iconPrefix">if set to <c>true</c> [icon prefix].</param>
  /// <param name="useYouKey">The loca key for "You".</param>
  /// <returns></returns>
  public string GetLeaderName(GameEntityGUID[] contextGUIDs, Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, string useYouKey = "%EmpireYouTitle")
  {
    string result = string.Empty;
    LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
    if (lesserEmpire != null && contextGUIDs != null)
    {
      string varying = null;
      for (int i = 0; i < contextGUIDs.Length; i++)
      {
        string lesserName = lesserEmpire.GetLesserName(contextGUIDs[i]);
        // All contexts must resolve to the same name. The first difference switches to the
        // "various" key and stops the scan. If every name is null, the unknown title is used.
        if (varying == null)
        {
          varying = lesserName;
        }
        else if (lesserName != varying)
        {
          varying = "%VariousEmpiresTitle";
          break;
        }
      }
      if (varying != null)
      {
        result = Gui.Localize(varying);
      }
      else
      {
        result = Gui.GetLocalizedTitle(EmpireUnknownKey);
      }
      return (colorized) ? Colorize(Empire, result) : result;
    }

    return GetLeaderName(empireLooking, useYou, colorized, iconPrefix, false, useYouKey);
  }

  /// <summary>
  /// Gets the name of the leader and the faction of the leader.
  /// </summary>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <returns></returns>
  public string GetLeaderAndFaction(Empire empireLooking, bool useYou = false, bool colorized = true)
  {
    string result = string.Empty;
    if (this.Empire is LesserEmpire)
    {
      result = Gui.GetLocalizedTitle(EmpireUnknownKey);
    }
    else if (this.Empire is PirateEmpire)
    {
      result = Gui.GetLocalizedTitle(EmpirePirateKey);
    }
    else if (useYou && this.Empire == empireLooking)
    {
      // This branch and the major-empire branch read GuiFaction without a null check, unlike the
      // minor branch below.
      result = Gui.Localize("%EmpireYouTitle") + " (" + GuiFaction.LocalizedName + ")";
    }
    else if (empireLooking == null || IsKnownByLookingPlayer(this.Empire, empireLooking))
    {
      if (IsMajor)
      {
        result = LocalizedName + " (" + GuiFaction.LocalizedName + ")";
      }
      else if (GuiFaction != null)
      {
        result = GuiFaction.LocalizedName;
      }
    }
    else
    {
      result = Gui.GetLocalizedTitle(EmpireUnknownKey);
    }
    return (colorized) ? Colorize(Empire, result) : result;
  }

  /// <summary>
  /// Gets the name of the leader and the faction of the leader.
  /// </summary>
  /// <param name="contextGUID">Entity context to get the name.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <returns></returns>
  public string GetLeaderAndFaction(GameEntityGUID contextGUID, Empire empireLooking, bool useYou = false, bool colorized = true)
  {
    string result = string.Empty;
    LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
    if (lesserEmpire != null)
    {
      string lesserName = lesserEmpire.GetLesserName(contextGUID);
      if (lesserName != null)
      {
        result = Gui.Localize(lesserName);
      }
      else
      {
        result = Gui.GetTitle(EmpireUnknownKey);
      }
      // Result is passed to Localize a second time here, after the lesser name has already been
      // localized once.
      return (colorized) ? GuiEmpire.Colorize(Empire, Gui.Localize(result)) : Gui.Localize(result);
    }

    return GetLeaderAndFaction(empireLooking, useYou, colorized);
  }
  /// <summary>
  /// Gets the name of the leader and the faction of the leader.
  /// </summary>
  /// <param name="contextGUIDs">Entities context to get the name.</param>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="useYou">if set to <c>true</c> [use you].</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <returns></returns>
  public string GetLeaderAndFaction(GameEntityGUID[] contextGUIDs, Empire empireLooking, bool useYou = false, bool colorized = true)
  {
    string result = string.Empty;
    LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
    if (lesserEmpire != null && contextGUIDs != null)
    {
      string varying = null;
      for (int i = 0; i < contextGUIDs.Length; i++)
      {
        string lesserName = lesserEmpire.GetLesserName(contextGUIDs[i]);
        if (varying == null)
        {
          varying = lesserName;
        }
        else if (lesserName != varying)
        {
          varying = "%VariousEmpiresTitle";
          break;
        }
      }
      if (varying != null)
      {
        result = Gui.Localize(varying);
      }
      else
      {
        // Uses the literal key, which has the same text as EmpireUnknownKey.
        result = Gui.GetTitle("EmpireUnknown");
      }
      return (colorized) ? GuiEmpire.Colorize(Empire, Gui.Localize(result)) : Gui.Localize(result);
    }

    return GetLeaderAndFaction(empireLooking, useYou, colorized);
  }

  /// <summary>
  /// Gets a string that represent the symbol of the leader.
  /// </summary>
  /// <param name="empireLooking">The empire looking.</param>
  /// <param name="colorized">if set to <c>true</c> [colorized].</param>
  /// <returns></returns>
  public string GetSymbolString(Empire empireLooking, bool colorized = true)
  {
    if (this.Empire is LesserEmpire)
    {
      return Gui.GetSymbolString(EmpireUnknownKey, colorized);
    }
    if (this.Empire is PirateEmpire)
    {
      return Gui.GetSymbolString(EmpirePirateKey, colorized);
    }
    if (empireLooking == null || IsKnownByLookingPlayer(this.Empire, empireLooking))
    {
      return this.GuiFaction.GetSymbolString(colorized);
    }
    // An unknown empire gets an empty symbol rather than a placeholder.
    return string.Empty;
  }

  /// <summary>
  /// Gets the diplomatic relation state with the specified other gui empire.
  /// </summary>
  /// <param name="otherGuiEmpire">The other gui empire.</param>
  /// <returns></returns>
  public DiplomaticRelationState GetRelationStateWith(GuiEmpire otherGuiEmpire)
  {
    if (DepartmentOfForeignAffairs != null)
    {
      DiplomaticRelation diplomaticRelation = DepartmentOfForeignAffairs.GetDiplomaticRelation(otherGuiEmpire.Index);
      if (diplomaticRelation != null)
      {
        return diplomaticRelation.State;
      }
    }
    // With no relation, it falls back to the database "Unknown" state matching whether the other
    // empire is major or minor. This fallback can itself be null.
    return GuiEmpire.GetDiplomaticRelationStateFromDatabase(otherGuiEmpire.Empire is MajorEmpire ? DiplomaticRelationState.Names.Major.Unknown : DiplomaticRelationState.Names.Minor.Unknown);
  }

  public float GetScore()
  {
    return this.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireGlobalScore);
  }

  public float GetDiplomaticGaugeLevelWith(Empire otherEmpire)
  {
    float pressureLevel = this.GetPressureLevelWith(otherEmpire);
    float exhaustLevel = this.GetExhaustLevelWith(otherEmpire);
    DiplomaticRelation diplomaticRelation = DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
    // At war the gauge shows war exhaustion, otherwise diplomatic pressure. Both values are
    // computed before the state is checked, and the relation and its state are not null-checked
    // here.
    if (diplomaticRelation.State.IsWarState)
    {
      return exhaustLevel;
    }
    return pressureLevel;
  }

  public float GetDiplomaticGaugeTrendWith(Empire otherEmpire)
  {
    DiplomaticRelation diplomaticRelation = DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
    if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.IsWarState)
    {
      return this.GetExhaustTrendWith(otherEmpire);
    }
    return this.GetPressureTrendWith(otherEmpire);
  }

  public float GetPressureLevelWith(Empire otherEmpire)
  {
    SimulationObjectWrapper diplomaticEmpireSimulationObject = DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
    Gui.AssertNotNull(diplomaticEmpireSimulationObject);
    // The simulation stores pressure on a percent scale, and the 0.01 factor turns it into a
    // fraction, for example 45 becomes 0.45.
    return 0.01f * diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
  }

  public float GetPressureTrendWith(Empire otherEmpire)
  {
    SimulationObjectWrapper diplomaticEmpireSimulationObject = DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
    Gui.AssertNotNull(diplomaticEmpireSimulationObject);
    return 0.01f * diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.PressureTrend);
  }

  public float GetPressureTrendCap(Empire otherEmpire, bool isMinimumCap)
  {
    SimulationObjectWrapper diplomaticEmpireSimulationObject = DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
    Gui.AssertNotNull(diplomaticEmpireSimulationObject);
    SimulationProperty property = diplomaticEmpireSimulationObject.SimulationObject.GetProperty(SimulationProperties.Diplomacy.PressureTrend);
    Gui.AssertNotNull(property);
    // Gives the descriptor's bound for the trend rather than its current value, so a gauge can
    // scale against that range.
    return isMinimumCap ? property.PropertyDescriptor.MinValue : property.PropertyDescriptor.MaxValue;
  }

  public float GetExhaustLevelWith(Empire otherEmpire)
  {
    IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
    WarInstance warInstance;
    // Outside a war between the two empires, exhaustion and its trend read as 0.
    if (service.TryGetWarInstanceOpposingEmpires(this.Empire, otherEmpire, out warInstance))
    {
      // Exhaust is scaled from percent to a fraction, for example 30 becomes 0.3.
      return 0.01f * warInstance.GetWarGroup(this.Empire.Index).WarExhaust;
    }
    return 0f;
  }

  public float GetExhaustTrendWith(Empire otherEmpire)
  {
    IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
    WarInstance warInstance;
    if (service.TryGetWarInstanceOpposingEmpires(this.Empire, otherEmpire, out warInstance))
    {
      return 0.01f * warInstance.GetWarPointsTrend(warInstance.GetRole(this.Empire));
    }
    return 0f;
  }

  /// <summary>
  /// Returns a string that represents the current object.
  /// </summary>
  public override string ToString()
  {
    return "Empire#" + Index + "(" + this.GuiFaction.Title + ")";
  }
  #endregion

  #region Events

  /// <summary>
  /// The wrapper is re-bound under the new faction name. The faction wrapper here uses the plain
  /// faction name, without the pirate substitution made in the constructor.
  /// </summary>
  void Empire_OnFactionChanged()
  {
    this.Bind(this.Empire.Faction.Name);
    this.GuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.Empire.Faction.Name, false);
  }

  #endregion

  #region members
  private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;
  private List<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptorWorkingList = new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();
  private IAllianceRepositoryService allianceRepositoryService;
  #endregion
}
