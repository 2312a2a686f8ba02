/*
 * Serves the current value of each game setting and decides which settings are visible, enabled or
 * restricted. Values are read in a fixed order: the active session's lobby data, then the
 * application registry, then the definition's own editable or default value. Load runs on runtime
 * start; it indexes definitions by lobby data name and groups counter incrementers by counter
 * name, while session events set or clear the session that is consulted first. Visibility and
 * enablement evaluate condition lists, recursively through counters. Restriction definitions turn
 * the value of one setting into disabled items of another, and callers can correct a disabled item
 * to the nearest enabled one.
 */
namespace Cyrotor.Unity.Game {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Localization;
    using Cyrotor.Unity.Runtime;
    using Cyrotor.Unity.Session;
    using Cyrotor.Unity.Simulation;

    public class GameSettingManager : Manager, IGameSettingService, IService
    {
        private IRuntimeService runtimeService;
        private ISessionService sessionService;
        private IDatabase<GameSettingDefinition> settingDefinitionsDatabase;
        private IDatabase<GameSettingRestrictionDefinition> settingRestrictionDefinitionDatabase;

        /// <summary>
        /// Filled in Load from every definition; Dictionary.Add throws if two definitions share a
        /// LobbyDataName. UnrandomizedSettings walks this map to find lobby entries.
        /// </summary>
        private Dictionary<StaticString, GameSettingDefinition> gameSettingByLobbyDataName = new Dictionary<StaticString, GameSettingDefinition>();
        /// <summary>
        /// Maps a counter name to every incrementer, across all definitions, that adds to it, and
        /// counter conditions read their counts from here. Load fills it and only ClearCachedData
        /// empties it; while it is empty, counter conditions find no entry and are skipped.
        /// </summary>
        private Dictionary<StaticString, List<GameSettingDefinition.CounterIncrementer>> gameSettingsCounterIncrementersByName = new Dictionary<StaticString, List<GameSettingDefinition.CounterIncrementer>>();
        /// <summary>
        /// Remembers the item index chosen for a Random value, keyed by setting Name, so repeated
        /// unrandomized reads agree. ClearUnrandomizedSettings empties it.
        /// </summary>
        private Dictionary<StaticString, int> unrandomizedValues = new Dictionary<StaticString, int>();

        /// <summary>
        /// Scratch list reused by GetCorrectedSettingItemIfConstrainedByOthers; each call clears it
        /// first, so it only ever holds the latest call's disabled items.
        /// </summary>
        private List<GameSettingDefinition.ItemDefinition> cachedAggregatedDisabledSettingItems = new List<GameSettingDefinition.ItemDefinition>();

        /// <summary>
        /// Registry keys for competitor slots are built from this prefix, the slot index and a
        /// suffix such as "/Faction".
        /// </summary>
        public static readonly StaticString CompetitorSlotRegistryPathPrefix = new StaticString("GameSettings/Competitors/Slot");

        public GameSettingManager()
        { }

        #region Private Properties

        /// <summary>
        /// Set when a session is created and cleared when it is left. While it is null, setting
        /// values and competitor data come from the registries.
        /// </summary>
        private Session Session { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Coroutine: each yield waits for a dependency to bind, and a handler is attached only
        /// after its service reference has been assigned. The manager registers itself as
        /// IGameSettingService last, so it is exposed only once both services are bound.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            yield return base.BindService<IRuntimeService>();

            yield return base.BindService<IRuntimeService>(service =>
            {
                this.runtimeService = service;
            });

            this.runtimeService.RuntimeChange += this.RuntimeService_RuntimeChange;

            yield return base.BindService<ISessionService>(service =>
            {
                this.sessionService = service;
            });

            this.sessionService.SessionChange += this.SessionService_SessionChange;

            Services.AddService<IGameSettingService>(this);
        }

        /// <summary>
        /// Restriction definitions are loaded first, and they resolve their own setting references
        /// from the database. The lookup by lobby data name is then rebuilt from scratch, while
        /// counter incrementers are appended to the existing groups.
        /// </summary>
        public void Load()
        {
            this.settingDefinitionsDatabase = Databases.GetDatabase<GameSettingDefinition>(true);
            this.settingRestrictionDefinitionDatabase = Databases.GetDatabase<GameSettingRestrictionDefinition>(true);

            foreach (GameSettingRestrictionDefinition gsrd in this.settingRestrictionDefinitionDatabase)
            {
                gsrd.Load();
            }

            this.gameSettingByLobbyDataName.Clear();
            foreach (GameSettingDefinition gs in this.settingDefinitionsDatabase)
            {
                this.gameSettingByLobbyDataName.Add(gs.LobbyDataName, gs);

                // Incrementers from different definitions that name the same counter land in one
                // list, so one counter counts across several settings.
                if (gs.CounterIncrementers != null)
                {
                    for (int i = 0; i < gs.CounterIncrementers.Length; i++)
                    {
                        StaticString counterName = gs.CounterIncrementers[i].CounterName;
                        if (!this.gameSettingsCounterIncrementersByName.ContainsKey(counterName))
                        {
                            this.gameSettingsCounterIncrementersByName.Add(counterName, new List<GameSettingDefinition.CounterIncrementer>());
                        }

                        this.gameSettingsCounterIncrementersByName[counterName].Add(gs.CounterIncrementers[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Expects Load to have run, since it walks the restriction database that Load fetched.
        /// </summary>
        public void Unload()
        {
            foreach (GameSettingRestrictionDefinition gsrd in this.settingRestrictionDefinitionDatabase)
            {
                gsrd.Unload();
            }

            this.gameSettingByLobbyDataName.Clear();

            this.settingDefinitionsDatabase = null;
            this.settingRestrictionDefinitionDatabase = null;
        }

        public bool IsLobbyDataASetting(StaticString lobbyDataName)
        {
            return this.gameSettingByLobbyDataName.ContainsKey(lobbyDataName);
        }

        /// <summary>
        /// Returns null and logs a warning when no definition uses that lobby data name.
        /// </summary>
        public GameSettingDefinition GetSettingByLobbyDataName(StaticString lobbyDataName)
        {
            GameSettingDefinition gsd;
            if (this.gameSettingByLobbyDataName.TryGetValue(lobbyDataName, out gsd))
            {
                return gsd;
            }

            Data.LogWarning("Could not find any SettingDefinition for LobbyData '{0}'", lobbyDataName);
            return null;
        }


        /// <summary>
        /// Example: a non-editable setting with no lobby data and no registry entry returns its
        /// DefaultName.
        /// </summary>
        public string GetSettingValue(GameSettingDefinition setting, bool unRandomized = false)
        {
            string settingValue = string.Empty;

            if (this.Session != null && this.Session.HasLobbyData(setting.LobbyDataName))
            {
                settingValue = this.Session.GetLobbyData(setting.LobbyDataName);
            }
            else
            {
                string regValue;
                if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(setting.RegistryPath, out regValue))
                {
                    settingValue = regValue;
                }
                else
                {
                    if (setting.IsEditable)
                    {
                        settingValue = setting.EditableValue;
                    }
                    else
                    {
                        settingValue = setting.DefaultName;
                    }
                }
            }

            // When unRandomized is false, a Random value is returned unchanged. When it is true,
            // the value is replaced by a concrete item name.
            bool isRandom = (settingValue == GameSettingDefinition.RandomItem);
            if (isRandom && unRandomized)
            {
                int valueIndex = -1;

                // Example: the first unrandomized read of a Random setting might pick index 2 and
                // store it, so every later read returns ItemDefinitions[2].Name until
                // ClearUnrandomizedSettings. A negative pick is not stored; it, or any index
                // outside the item array, gives an empty string.
                if (!this.unrandomizedValues.TryGetValue(setting.Name, out valueIndex))
                {
                    valueIndex = setting.PickRandomItemIndex(setting);
                    if (valueIndex >= 0)
                    {
                        this.unrandomizedValues.Add(setting.Name, valueIndex);
                    }
                }

                if (0 <= valueIndex && valueIndex < setting.ItemDefinitions.Length)
                {
                    settingValue = setting.ItemDefinitions[valueIndex].Name;
                }
                else
                {
                    settingValue = string.Empty;
                }
            }

            return settingValue;
        }

        public bool IsSettingVisible(GameSettingDefinition settingDefinition)
        {
            return this.GetSettingAccessibility(settingDefinition.VisibleSetter, settingDefinition);
        }

        public bool IsSettingEnabled(GameSettingDefinition settingDefinition)
        {
            return this.GetSettingAccessibility(settingDefinition.EnableSetter, settingDefinition);
        }

        /// <summary>
        /// Returns Value when the conditions hold and its negation otherwise; with no setter the
        /// setting counts as accessible. Example: with Value false and AND, the setting is hidden
        /// or disabled while every condition holds, and shown or enabled once any condition fails.
        /// </summary>
        public bool GetSettingAccessibility(GameSettingDefinition.AccessibilitySetter accessibilitySetter, GameSettingDefinition settingDefinition)
        {
            if (accessibilitySetter == null)
            {
                return true;
            }

            // An empty or unknown operator is rewritten to AND on the setter object itself, so the
            // change stays on the shared definition.
            if (string.IsNullOrEmpty(accessibilitySetter.Operator) || (accessibilitySetter.Operator.ToUpper() != "AND" && accessibilitySetter.Operator.ToUpper() != "OR"))
            {
                accessibilitySetter.Operator = "AND";
            }

            // With no condition list, the flag Value is returned directly.
            if (accessibilitySetter.GameSettingConditions == null)
            {
                return accessibilitySetter.Value;
            }

            // With an empty condition array, AND finds nothing invalid and returns Value, while OR
            // finds nothing valid and returns the negation.
            if ((accessibilitySetter.Operator.ToUpper() == "AND" && !this.AnyConditionsInvalid(accessibilitySetter.GameSettingConditions)) ||
                (accessibilitySetter.Operator.ToUpper() == "OR" && this.AnyConditionValid(accessibilitySetter.GameSettingConditions)))
            {
                return accessibilitySetter.Value;
            }

            return !accessibilitySetter.Value;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it, so the caller must clear it
        /// first. Only restrictions whose RestrictedSetting is this same definition object count.
        /// Each one reads the current value of its restricting setting, and a value that names no
        /// item adds nothing.
        /// </summary>
        public void GetDisabledSettingItemsForSetting(GameSettingDefinition settingToCheck, ref List<GameSettingDefinition.ItemDefinition> disabledSettingItems)
        {
            foreach (GameSettingRestrictionDefinition gsrd in this.settingRestrictionDefinitionDatabase)
            {
                if (gsrd.RestrictedSetting == settingToCheck)
                {
                    string restrictingValue = this.GetSettingValue(gsrd.RestrictingSetting);
                    GameSettingDefinition.ItemDefinition restrictingItem = gsrd.RestrictingSetting.GetItemDefinitionByName(restrictingValue);
                    if (restrictingItem != null)
                    {
                        gsrd.GetDisabledItemsIfRestrictingItemSet(restrictingItem, ref disabledSettingItems);
                    }
                }
            }
        }

        /// <summary>
        /// If any restriction disables the item, the definition's GetNearestValidSettingItem is
        /// given the disabled list and asked for a replacement. The change is logged, and an item
        /// that is not disabled is returned unchanged.
        /// </summary>
        public GameSettingDefinition.ItemDefinition GetCorrectedSettingItemIfConstrainedByOthers(GameSettingDefinition settingToCheck, GameSettingDefinition.ItemDefinition settingItemToCheck)
        {
            this.cachedAggregatedDisabledSettingItems.Clear();
            this.GetDisabledSettingItemsForSetting(settingToCheck, ref this.cachedAggregatedDisabledSettingItems);

            if (this.cachedAggregatedDisabledSettingItems.Contains(settingItemToCheck))
            {
                GameSettingDefinition.ItemDefinition itemDefinition = settingToCheck.GetNearestValidSettingItem(settingItemToCheck, this.cachedAggregatedDisabledSettingItems);
                Data.Log("In the SettingDefinition '{0}', the SettingItem '{1}' does not fit restrictions, changing it to the nearest enabled value '{2}'.", settingToCheck.Name, settingItemToCheck.Name, itemDefinition.Name);
                return itemDefinition;
            }

            return settingItemToCheck;
        }

        /// <summary>
        /// Iterator: nothing is read until the caller enumerates, and each value is read at that
        /// moment. For each restriction driven by the modified setting, it yields the restricted
        /// setting and its corrected item, but only when the correction differs from the current
        /// value. An unknown current value corrects to DefaultName and is therefore yielded too.
        /// </summary>
        public IEnumerable<KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>> GetCorrectedSettingsItemsIfConstrainedBySetting(GameSettingDefinition modifiedSetting)
        {
            foreach (GameSettingRestrictionDefinition settingRestriction in this.settingRestrictionDefinitionDatabase)
            {
                if (settingRestriction.RestrictingSetting == modifiedSetting)
                {
                    string valueToCheck = this.GetSettingValue(settingRestriction.RestrictedSetting);
                    string correctValue = this.GetCorrectedSettingValueIfConstrainedByOthers(settingRestriction.RestrictedSetting, valueToCheck);
                    if (correctValue != valueToCheck)
                    {
                        yield return new KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>(settingRestriction.RestrictedSetting, settingRestriction.RestrictedSetting.GetItemDefinitionByName(correctValue));
                    }
                }
            }
        }

        /// <summary>
        /// Lookup order: the session's lobby slot when the index is below its slot count, then the
        /// application registry entry if it names a known MajorFaction, then the runtime's default
        /// for that slot. An application registry entry naming no known faction returns
        /// FactionSophons without consulting the runtime default; FactionSophons is also the final
        /// fallback.
        /// </summary>
        public StaticString GetCompetitorFactionName(int slotIndex)
        {
            if (this.Session != null)
            {
                ILobbySlotProvider slotProvider = this.Session as ILobbySlotProvider;
                if (slotProvider != null && (slotProvider.Count > slotIndex))
                {
                    return slotProvider[slotIndex].FactionName;
                }
            }

            string faction;

            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(CompetitorSlotRegistryPathPrefix + slotIndex + "/Faction", out faction))
            {
                MajorFaction majorFaction = null;

                if (Databases.GetDatabase<MajorFaction>(false).TryGetValue(faction, out majorFaction))
                {
                    return faction;
                }
                else
                {
                    return "FactionSophons";
                }
            }


            if (Cyrotor.Unity.Runtime.Runtime.Registry.TryGetValue(string.Format("DefaultGameSettings/Slot{0}/Faction", slotIndex), out faction))
            {
                return faction;
            }

            return "FactionSophons";
        }

        /// <summary>
        /// Uses the same session-then-application-registry order as the faction lookup, with no
        /// runtime default; a missing entry gives 0.
        /// </summary>
        public int GetCompetitorColorIndex(int slotIndex)
        {
            if (this.Session != null)
            {
                ILobbySlotProvider slotProvider = this.Session as ILobbySlotProvider;
                if (slotProvider != null && (slotProvider.Count > slotIndex))
                {
                    return slotProvider[slotIndex].ColorIndex;
                }
            }

            int colorIndex;

            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(CompetitorSlotRegistryPathPrefix + slotIndex + "/Color", out colorIndex))
            {
                return colorIndex;
            }

            return 0;
        }

        /// <summary>
        /// Only the host rewrites lobby data. Each lobby entry holding the Random item is replaced
        /// with a concrete item name from GetSettingValue, so the picks cached in
        /// unrandomizedValues are what gets published to the session.
        /// </summary>
        public void UnrandomizedSettings()
        {
            if (this.Session == null || !this.Session.IsHosting)
            {
                return;
            }

            foreach (var pair in this.gameSettingByLobbyDataName)
            {
                var lobbyDataName = pair.Key;
                var setting = pair.Value;

                if (this.Session.HasLobbyData(lobbyDataName))
                {
                    var lobbyValue = this.Session.GetLobbyData(lobbyDataName);
                    if (lobbyValue == GameSettingDefinition.RandomItem)
                    {
                        var unrandomizedValue = this.GetSettingValue(pair.Value, true);
                        this.Session.SetLobbyData(lobbyDataName, unrandomizedValue);
                    }
                }
            }
        }

        public void ClearUnrandomizedSettings()
        {
            this.unrandomizedValues.Clear();
        }

        /// <summary>
        /// After this, counter conditions skip every counter until Load runs again and refills the
        /// groups.
        /// </summary>
        public void ClearCachedData()
        {
            this.cachedAggregatedDisabledSettingItems.Clear();
            this.gameSettingsCounterIncrementersByName.Clear();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true as soon as one condition fails. A condition with both a setting name and a
        /// value fails when the current value differs, ignoring case; otherwise it is a counter
        /// condition, which fails when more incrementers hold than CounterLowerEqual allows.
        /// Example: CounterLowerEqual 2 with three satisfied incrementers gives 3 &gt; 2, so the
        /// condition fails. A counter that is unnamed or unknown never fails.
        /// </summary>
        private bool AnyConditionsInvalid(GameSettingDefinition.GameSettingCondition[] conditions)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!string.IsNullOrEmpty(conditions[i].GameSettingName) && !string.IsNullOrEmpty(conditions[i].GameSettingValue))
                {
                    if (this.GetSettingValueByName(conditions[i].GameSettingName).ToLower() != conditions[i].GameSettingValue.ToLower())
                    {
                        return true;
                    }
                }
                else
                {
                    List<GameSettingDefinition.CounterIncrementer> counterIncrementers;
                    if (!string.IsNullOrEmpty(conditions[i].CounterName) && this.gameSettingsCounterIncrementersByName.TryGetValue(conditions[i].CounterName, out counterIncrementers) && this.CountValidConditions(counterIncrementers) > conditions[i].CounterLowerEqual)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of AnyConditionsInvalid: returns true as soon as one condition holds. A counter
        /// condition holds when its count is at most CounterLowerEqual; unnamed or unknown counters
        /// never hold.
        /// </summary>
        private bool AnyConditionValid(GameSettingDefinition.GameSettingCondition[] conditions)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!string.IsNullOrEmpty(conditions[i].GameSettingName) && !string.IsNullOrEmpty(conditions[i].GameSettingValue))
                {
                    if (this.GetSettingValueByName(conditions[i].GameSettingName).ToLower() == conditions[i].GameSettingValue.ToLower())
                    {
                        return true;
                    }
                }
                else
                {
                    List<GameSettingDefinition.CounterIncrementer> counterIncrementers;
                    if (!string.IsNullOrEmpty(conditions[i].CounterName) && this.gameSettingsCounterIncrementersByName.TryGetValue(conditions[i].CounterName, out counterIncrementers) && this.CountValidConditions(counterIncrementers) <= conditions[i].CounterLowerEqual)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the setting up by definition name, not by lobby data name. A missing definition
        /// logs an error and yields an empty string, which matches no non-empty expected value.
        /// </summary>
        private string GetSettingValueByName(string gameSettingName)
        {
            GameSettingDefinition def;
            if (this.settingDefinitionsDatabase.TryGetValue(gameSettingName, out def))
            {
                return this.GetSettingValue(def);
            }
            else
            {
                Data.LogError("Could not find the SettingDefinition '{0}'", gameSettingName);
                return string.Empty;
            }
        }

        /// <summary>
        /// A value that names no item of the setting falls back to the setting's DefaultName, with
        /// no further correction.
        /// </summary>
        private string GetCorrectedSettingValueIfConstrainedByOthers(GameSettingDefinition settingToCheck, string valueToCheck)
        {
            GameSettingDefinition.ItemDefinition settingItemToCheck = settingToCheck.GetItemDefinitionByName(valueToCheck);
            if (settingItemToCheck == null)
            {
                Data.LogError("In the GameSettingDefinition '{0}', could not find the ItemDefinition '{1}'", settingToCheck.Name, valueToCheck);
                return settingToCheck.DefaultName;
            }
            else
            {
                GameSettingDefinition.ItemDefinition correctedSettingItem = this.GetCorrectedSettingItemIfConstrainedByOthers(settingToCheck, settingItemToCheck);
                return correctedSettingItem.Name;
            }
        }

        /// <summary>
        /// Counts the incrementers whose own condition lists hold under their operator; an empty or
        /// unknown operator is rewritten to AND in place. This recurses through
        /// AnyConditionsInvalid and AnyConditionValid when those conditions are counters
        /// themselves.
        /// </summary>
        private int CountValidConditions(List<GameSettingDefinition.CounterIncrementer> counterIncrementers)
        {
            int count = 0;
            for (int i = 0; i < counterIncrementers.Count; i++)
            {
                if (string.IsNullOrEmpty(counterIncrementers[i].Operator) || (counterIncrementers[i].Operator.ToUpper() != "AND" && counterIncrementers[i].Operator.ToUpper() != "OR"))
                {
                    counterIncrementers[i].Operator = "AND";
                }

                if ((counterIncrementers[i].Operator.ToUpper() == "AND" && !this.AnyConditionsInvalid(counterIncrementers[i].GameSettingConditions)) ||
                    (counterIncrementers[i].Operator.ToUpper() == "OR" && this.AnyConditionValid(counterIncrementers[i].GameSettingConditions)))
                {
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Runtime start loads the definitions and runtime stop unloads them; other actions are
        /// ignored.
        /// </summary>
        private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
        {
            if (e.Action == RuntimeChangeAction.Start)
            {
                this.Load();
            }
            else if (e.Action == RuntimeChangeAction.Stop)
            {
                this.Unload();
            }
        }

        /// <summary>
        /// Only a successful creation sets the session, and leaving clears it; other session
        /// actions leave it unchanged.
        /// </summary>
        private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
        {
            if (e.Action == SessionChangeAction.CreateSucceeded)
            {
                this.Session = e.Session;
            }
            else if (e.Action == SessionChangeAction.Leaved)
            {
                this.Session = null;
            }
        }

        #endregion
    }
}
