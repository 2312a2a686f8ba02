/*
 * Describes a rule linking two game settings: while the restricting setting holds one of the items
 * listed under If, the items listed under Disable in the restricted setting are unavailable. Load
 * resolves both setting names through the GameSettingDefinition database, lets each RestrictionSet
 * resolve its item names, and merges the sets into one map from restricting item to disabled
 * items. GetDisabledItemsIfRestrictingItemSet answers queries from that map, so Load must run
 * before any query. Unload releases the resolved references.
 */
namespace Cyrotor.Unity.Game
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    public class GameSettingRestrictionDefinition : DatatableElement
    {
        /// <summary>
        /// Resolved from the serialized names in Load and set back to null by Unload; the manager
        /// compares these by reference.
        /// </summary>
        public GameSettingDefinition RestrictingSetting;
        public GameSettingDefinition RestrictedSetting;

        /// <summary>
        /// Built in Load by merging every set. A restricting item named by several sets gets all of
        /// their disabled items, possibly with repeats.
        /// </summary>
        private Dictionary<GameSettingDefinition.ItemDefinition, List<GameSettingDefinition.ItemDefinition>> disabledItemsByRestrictingItem = new Dictionary<GameSettingDefinition.ItemDefinition, List<GameSettingDefinition.ItemDefinition>>();

        #region XML serialized fields

        [XmlAttribute("RestrictingSetting")]
        public string RestrictingSettingName { get; set; }

        [XmlAttribute("RestrictedSetting")]
        public string RestrictedSettingName { get; set; }

        [XmlElement(ElementName = "RestrictionSet", Type = typeof(RestrictionSet))]
        public RestrictionSet[] RestrictionSets { get; set; }

        #endregion

        #region persistence related methods

        /// <summary>
        /// Stops with a log message when there are no sets or when either name fails to resolve,
        /// and stops silently when either setting defines no items. In each of these cases the map
        /// gains nothing.
        /// </summary>
        public void Load()
        {
            if (this.RestrictionSets == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.DefaultWarning, "In GameSettingRestrictionDefinition '{0}', no RestrictionSet has been found", this.Name);
                return;
            }

            IDatabase<GameSettingDefinition> settingDefinitionsDatabase = Databases.GetDatabase<GameSettingDefinition>(true);

            if (!settingDefinitionsDatabase.TryGetValue(this.RestrictingSettingName, out this.RestrictingSetting))
            {
                Data.LogError("In GameSettingRestrictionDefinition '{0}', could not resolve the restricting GameSettingDefinition '{1}'", this.Name, this.RestrictingSettingName);
                return;
            }

            if (!settingDefinitionsDatabase.TryGetValue(this.RestrictedSettingName, out this.RestrictedSetting))
            {
                Data.LogError("In GameSettingRestrictionDefinition '{0}', could not resolve the restricted GameSettingDefinition '{1}'", this.Name, this.RestrictedSettingName);
                return;
            }

            if (this.RestrictingSetting.ItemDefinitions == null || this.RestrictedSetting.ItemDefinitions == null)
            {
                return;
            }

            for (int i = 0; i < this.RestrictionSets.Length; ++i)
            {
                this.RestrictionSets[i].Load(this, this.RestrictingSetting, this.RestrictedSetting);

                // Example: a set with If A and B that disables X, followed by a set with If A that
                // disables Y, maps A to X and Y and maps B to X. Each new entry copies the set's
                // list, so later AddRange calls never change the set itself.
                for (int j = 0; j < this.RestrictionSets[i].RestrictingSettingItems.Count; j++)
                {
                    GameSettingDefinition.ItemDefinition currentItemDefinition = this.RestrictionSets[i].RestrictingSettingItems[j];
                    if (!this.disabledItemsByRestrictingItem.ContainsKey(currentItemDefinition))
                    {
                        this.disabledItemsByRestrictingItem.Add(currentItemDefinition, new List<GameSettingDefinition.ItemDefinition>(this.RestrictionSets[i].DisabledSettingItems));
                    }
                    else
                    {
                        this.disabledItemsByRestrictingItem[currentItemDefinition].AddRange(this.RestrictionSets[i].DisabledSettingItems);
                    }
                }
            }
        }

        /// <summary>
        /// Each set drops its resolved lists, then the two setting references are cleared.
        /// </summary>
        public void Unload()
        {
            if (this.RestrictionSets != null)
            {
                for (int i = 0; i < this.RestrictionSets.Length; ++i)
                {
                    this.RestrictionSets[i].Unload();
                }
            }

            this.RestrictingSetting = null;
            this.RestrictedSetting = null;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Aggregates disabled setting items with the items disabled by the given restricting setting item.
        /// </summary>
        public void GetDisabledItemsIfRestrictingItemSet(GameSettingDefinition.ItemDefinition restrictingItem, ref List<GameSettingDefinition.ItemDefinition> aggregatedDisabledItems)
        {
            Data.AssertNotNull(aggregatedDisabledItems);
            List<GameSettingDefinition.ItemDefinition> disabledItemsInRestrictionSet;
            // Adds only items not already present, so one list can gather results from several
            // restrictions without duplicates. A restricting item with no entry leaves the list
            // unchanged.
            if (this.disabledItemsByRestrictingItem.TryGetValue(restrictingItem, out disabledItemsInRestrictionSet))
            {
                for (int i = 0; i < disabledItemsInRestrictionSet.Count; i++)
                {
                    if (!aggregatedDisabledItems.Contains(disabledItemsInRestrictionSet[i]))
                    {
                        aggregatedDisabledItems.Add(disabledItemsInRestrictionSet[i]);
                    }
                }
            }
        }
        #endregion

        #region internal types

        /// <summary>
        /// One If/Disable group read from XML; Load resolves its item names against the two
        /// settings.
        /// </summary>
        public class RestrictionSet
        {
            #region XML serialized fields

            [XmlElement(ElementName = "If", Type = typeof(RestrictionValue))]
            public RestrictionValue[] RestrictingValues { get; set; }

            [XmlElement(ElementName = "Disable", Type = typeof(RestrictionValue))]
            public RestrictionValue[] DisabledValues { get; set; }

            #endregion

            #region public or otherwise assigned fields

            [XmlIgnore]
            public GameSettingRestrictionDefinition GameSettingRestriction;

            [XmlIgnore]
            public List<GameSettingDefinition.ItemDefinition> RestrictingSettingItems { get; private set; }

            [XmlIgnore]
            public List<GameSettingDefinition.ItemDefinition> DisabledSettingItems { get; private set; }

            #endregion

            #region Persistence

            /// <summary>
            /// Both lists are recreated empty first, so a set missing either its If or its Disable
            /// values contributes nothing. Names that match no item of their setting are logged and
            /// skipped, and the rest are kept.
            /// </summary>
            public void Load(GameSettingRestrictionDefinition gameSettingRestriction, GameSettingDefinition restrictingSetting, GameSettingDefinition restrictedSetting)
            {
                this.GameSettingRestriction = gameSettingRestriction;

                this.RestrictingSettingItems = new List<GameSettingDefinition.ItemDefinition>();
                this.DisabledSettingItems = new List<GameSettingDefinition.ItemDefinition>();

                if (this.RestrictingValues == null || this.DisabledValues == null)
                {
                    return;
                }

                for (int i = 0; i < this.RestrictingValues.Length; ++i)
                {
                    GameSettingDefinition.ItemDefinition itemDef = restrictingSetting.GetItemDefinitionByName(this.RestrictingValues[i].Value);
                    if (itemDef != null)
                    {
                        this.RestrictingSettingItems.Add(itemDef);
                    }
                    else
                    {
                        Data.LogError("In GameSettingRestrictionDefinition '{0}', could not find condition value '{1}' for restricting setting '{2}'", this.GameSettingRestriction.Name, this.RestrictingValues[i].Value, restrictingSetting.Name);
                    }
                }

                for (int i = 0; i < this.DisabledValues.Length; ++i)
                {
                    GameSettingDefinition.ItemDefinition itemDef = restrictedSetting.GetItemDefinitionByName(this.DisabledValues[i].Value);
                    if (itemDef != null)
                    {
                        this.DisabledSettingItems.Add(itemDef);
                    }
                    else
                    {
                        Data.LogError("In GameSettingRestrictionDefinition '{0}', could not find disabled value '{1}' for restricted setting '{2}'", this.GameSettingRestriction.Name, this.DisabledValues[i].Value, restrictedSetting.Name);
                    }
                }
            }

            /// <summary>
            /// After this the item lists are null until the owning definition's Load runs again and
            /// recreates them.
            /// </summary>
            public void Unload()
            {
                this.GameSettingRestriction = null;
                this.RestrictingSettingItems = null;
                this.DisabledSettingItems = null;
            }

            #endregion
        }

        #region XML serialized internal types

        /// <summary>
        /// Carries one item name from an If or Disable element in its Value attribute.
        /// </summary>
        public class RestrictionValue
        {
            [XmlAttribute("Value")]
            public string Value { get; set; }
        }

        #endregion

        #endregion
    }
}
