/*
 * Manages contextual diplomatic exchanges between major empires. For each ordered pair of empires
 * it keeps the contextual terms currently on offer, the running exchanges built from those terms,
 * per-term cooldowns and records of which offered terms have already been seen. Game services
 * report attacks, colonization, influence, time bubbles, wars and fleet actions through event
 * handlers and Notify methods. These stamp turns in an interaction history, cancel exchanges whose
 * conditions no longer hold, and OR bits into each relation's DirtyFlag; Update and
 * ClientBeginTurn then rebuild the term lists of flagged pairs, or of every pair at turn start.
 * ClientEndTurn releases finished exchanges, ticks cooldowns down and prunes stale availability
 * records, while LoadGame builds the relation matrix every per-pair method indexes and needs the
 * services bound by BindServices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Version 3 of the saved data: SerializeElements reads the interaction history from version 1,
/// cooldowns from 2 and availability records from 3.
/// </summary>
[SerializationVersion(3)]
public class ContextualDiplomacyManager : GameAncillary, IContextualDiplomacyService
{
    #region Nested types

	/// <summary>
	/// Turn stamps of what has passed between one empire and another, where -1 means the event
	/// never happened or was reset; its own version 1 adds the trace stamp.
	/// </summary>
	[SerializationVersion(1)]
    private class EmpireInteractionHistory : ISerializable
    {
        /// <summary>
        /// All three stamps start at -1, the sentinel that the GetTurnsSince methods turn into
        /// int.MaxValue.
        /// </summary>
        public EmpireInteractionHistory()
        {
            this.TurnOfLastFleetAttack = -1;
            this.TurnOfLastNeighbourColonization = -1;
            this.TurnOfLastSuccessfulTrace = -1;
        }

        public int TurnOfLastFleetAttack { get; set; }
        public int TurnOfLastNeighbourColonization { get; set; }
        public int TurnOfLastSuccessfulTrace { get; set; }

        #region ISerializable Members

        /// <summary>
        /// Each stamp is written as an attribute, and the returned value is assigned back to the
        /// property.
        /// </summary>
        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.TurnOfLastFleetAttack = serializer.SerializeAttribute("TurnOfLastFleetAttack", this.TurnOfLastFleetAttack);
            this.TurnOfLastNeighbourColonization = serializer.SerializeAttribute("TurnOfLastNeighbourColonization", this.TurnOfLastNeighbourColonization);
			
			// Data below version 1 has no trace stamp, so on such loads TurnOfLastSuccessfulTrace
			// keeps the -1 set by the constructor.
			uint versionNumber = versionProvider.GetVersionNumber();
			if (versionNumber >= 1)
			{
				this.TurnOfLastSuccessfulTrace = serializer.SerializeAttribute("TurnOfLastSuccessfulTrace", this.TurnOfLastSuccessfulTrace);
			}
        }

        /// <summary>
        /// No child elements: all state lives in the three attributes.
        /// </summary>
        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }

        #endregion
    }

    #endregion

    #region Fields

    /// <summary>
    /// The outer key is the index of the empire the history belongs to and the inner key is the
    /// other empire. LoadGame fills every ordered pair of distinct major empires, so a self pair
    /// has no entry. This is saved from version 1 and built empty when a save lacks it.
    /// </summary>
    private Dictionary<int, Dictionary<int, EmpireInteractionHistory>> empireInteractionHistory;
    /// <summary>
    /// Every term definition from the database, cached by LoadGame and walked by
    /// UpdateContextualTerms.
    /// </summary>
    private ContextualDiplomaticTermDefinition[] contextualTermDefinitions;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IEventService eventService;
    private IColonizedStarSystemRepositoryService systemRepositoryService;
    private IInfluenceService influenceService;
    private ITimeBubbleRepositoryService timeBubblesService;
    private IDiplomaticWarRepositoryService warService;
    /// <summary>
    /// Square matrix sized by the major empire count. Entry [first][second] is the relation kept by
    /// first's foreign affairs department towards second, carrying its DirtyFlag bits and
    /// AvailableContextualTerms list. It is null before LoadGame and after Releasing.
    /// </summary>
    private MajorDiplomaticRelation[][] diplomaticRelations;
    /// <summary>
    /// Scratch lists reused by UpdateContextualTerms; both are cleared before each term, so results
    /// never carry over between terms or pairs.
    /// </summary>
    private List<GameEntityGUID> contextCache = new List<GameEntityGUID>();
    private List<FailureInfo> failureInfosCache = new List<FailureInfo>();
    /// <summary>
    /// Exchanges in progress, each registered in the game entity repository while it is in this
    /// list.
    /// </summary>
    private List<ContextualDiplomaticExchange> activeExchanges = new List<ContextualDiplomaticExchange>();
    /// <summary>
    /// Cooldowns keyed by term name, ordered empire pair and context GUID, decremented once per
    /// ClientEndTurn.
    /// </summary>
    private List<ContextualDiplomaticTermCooldown> activeCooldowns = new List<ContextualDiplomaticTermCooldown>();
    /// <summary>
    /// Records of terms already acknowledged for a pair and context; a term with a record is not
    /// newly available.
    /// </summary>
    private List<ContextualDiplomaticTermAvailability> termsAvailability = new List<ContextualDiplomaticTermAvailability>();
    /// <summary>
    /// Shared by every pair evaluation: UpdateContextualTerms fills it with both empires and clears
    /// it when done.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
    /// <summary>
    /// Gates Update and is set through EnableContextUpdate.
    /// </summary>
    private bool contextualUpdateEnabled;

    #endregion

    #region Events

    /// <summary>
    /// Raised with Add, Refresh or Remove when an exchange starts, advances or is released.
    /// </summary>
    public event EventHandler<CollectionChangeEventArgs> DiplomaticExchangeCollectionChange;
    /// <summary>
    /// Raised after available terms are recomputed or removed, and when an availability record is
    /// added.
    /// </summary>
    public event EventHandler<EventArgs> TermAvailabilityChange;

    #endregion

    #region Methods

    /// <summary>
    /// Recomputes every pair in both directions with byte.MaxValue, the full-update value that
    /// evaluates every term whatever its condition flag, then clears the DirtyFlags. The inner
    /// index starts at the outer one and the outer loop stops one short of the end, so each
    /// unordered pair is visited once. With three empires it visits (0,0), (0,1), (0,2), (1,1) and
    /// (1,2), and UpdateContextualTerms ignores the self pairs.
    /// </summary>
    void IContextualDiplomacyService.ClientBeginTurn()
    {
        for (int empireIndex1 = 0; empireIndex1 < this.diplomaticRelations.Length - 1; empireIndex1++)
        {
            for (int empireIndex2 = empireIndex1; empireIndex2 < this.diplomaticRelations[empireIndex1].Length; empireIndex2++)
            {
                this.UpdateContextualTerms(empireIndex1, empireIndex2, byte.MaxValue);
                this.UpdateContextualTerms(empireIndex2, empireIndex1, byte.MaxValue);

                this.diplomaticRelations[empireIndex1][empireIndex2].DirtyFlag = 0;
                this.diplomaticRelations[empireIndex2][empireIndex1].DirtyFlag = 0;
            }
        }
    }

    void IContextualDiplomacyService.ClientEndTurn()
    {
        // Walks backwards because ReleaseExchange removes the exchange from this list. An exchange
        // that still has a CurrentTermDefinition is waiting for a reply and is kept. One without a
        // current term is released here with no cancel events, and its cooldown is left in place.
        for (int exchangeIndex = this.activeExchanges.Count - 1; exchangeIndex >= 0; exchangeIndex--)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.CurrentTermDefinition != null)
            {
                continue;
            }

            // Release exchange if nothing is done after one game turn
            this.ReleaseExchange(exchange);
        }

        // Update cooldowns
        for (int cooldownIndex = this.activeCooldowns.Count - 1; cooldownIndex >= 0; cooldownIndex--)
        {
            // A cooldown of 3 survives two end turns (3 to 2 to 1) and is removed on the third,
            // when it reaches 0.
            this.activeCooldowns[cooldownIndex].RemainingTurns--;
            if (this.activeCooldowns[cooldownIndex].RemainingTurns <= 0)
            {
                this.activeCooldowns.RemoveAt(cooldownIndex);
            }
        }

        // Check that the terms are still available
        IDatabase<ContextualDiplomaticTermDefinition> termsDatabase = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
        global::Game.AssertNotNull(termsDatabase);
        // Walks backwards because records are removed in place. A record is dropped when its term
        // has left the database, when its valid context GUID no longer resolves to an entity, or
        // when CheckContext no longer holds for the pair. Once dropped, the term counts as newly
        // available again if it returns. A record with an invalid GUID is checked with a null
        // context.
        for (int termAvailabilityIndex = this.termsAvailability.Count - 1; termAvailabilityIndex >= 0; termAvailabilityIndex--)
        {
            ContextualDiplomaticTermAvailability termAvailability = this.termsAvailability[termAvailabilityIndex];

            ContextualDiplomaticTermDefinition termDefinition;
            if (!termsDatabase.TryGetValue(termAvailability.TermName, out termDefinition))
            {
                this.termsAvailability.RemoveAt(termAvailabilityIndex);
                continue;
            }

            Empire firstEmpire = this.Game.Empires[termAvailability.FirstEmpireIndex];
            Empire secondEmpire = this.Game.Empires[termAvailability.SecondEmpireIndex];

            IGameEntity context = null;
            if (termAvailability.ContextGUID.IsValid && !this.gameEntityRepositoryService.TryGetValue(termAvailability.ContextGUID, out context))
            {
                this.termsAvailability.RemoveAt(termAvailabilityIndex);
                continue;
            }
            if (termDefinition.CheckContext(firstEmpire, secondEmpire, false, context, null))
            {
                continue;
            }

            this.termsAvailability.RemoveAt(termAvailabilityIndex);
        }
    }

    /// <summary>
    /// Opens an exchange from firstEmpire to secondEmpire. The exchange is listed and registered
    /// first, and its cooldown starts if the definition has one. Listeners and the second empire,
    /// which receives the opening term, are then notified. Finally this term and context are taken
    /// off the first empire's list towards the second. From then on FilterActiveContexts, and the
    /// cooldown where there is one, keep UpdateContextualTerms from offering it again.
    /// </summary>
    void IContextualDiplomacyService.StartExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, ContextualDiplomaticTermDefinition definition, IGameEntity context, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts)
    {
        // Create it
        ContextualDiplomaticExchange exchange = new ContextualDiplomaticExchange(guid, firstEmpire, secondEmpire, context, definition, moodMessageOverride, dynamicEffectContexts);
        this.activeExchanges.Add(exchange);
        // Registered so it can be found as a game entity; ReleaseExchange unregisters it.
        this.gameEntityRepositoryService.Register(exchange);
        // A missing context is keyed as GameEntityGUID.Zero, so the cooldown and the removal below
        // use the same key for context-free terms.
        GameEntityGUID contextGUID = context?.GUID ?? GameEntityGUID.Zero;

        // Send to cooldown
        if (definition.Cooldown > 0)
        {
            // Uses the definition's Cooldown as a turn count. CancelExchange removes this entry
            // again, so a cancelled exchange does not leave the term cooling down.
            ContextualDiplomaticTermCooldown cooldown = new ContextualDiplomaticTermCooldown(definition.Name, firstEmpire.Index, secondEmpire.Index, contextGUID, definition.Cooldown);
            this.activeCooldowns.Add(cooldown);
        }

        // Notify
        this.NotifyExchangeCollectionChanged(CollectionChangeAction.Add, exchange);

        IEventService eventService = Services.GetService<IEventService>();
        global::Game.AssertNotNull(eventService);
        eventService.Notify(new EventContextualDiplomaticExchangeStarted(secondEmpire, exchange));

        // Remove this term from the available diplo actions
        this.RemoveActiveTermsFromAvailableList(firstEmpire.Index, secondEmpire.Index, definition, contextGUID);
    }

    /// <summary>
    /// Applies the active side's choice and hands the exchange to the other side. The choice is
    /// looked up on the current term, and its population events and effects are applied for the
    /// empire that chose. FirstEmpireIsActive then flips and the choice's resulting term becomes
    /// current, so the other empire now sees the exchange in GetExchanges.
    /// </summary>
    void IContextualDiplomacyService.RespondToExchange(GameEntityGUID guid, StaticString choiceName)
    {
        IEventService eventService = Services.GetService<IEventService>();
        global::Game.AssertNotNull(eventService);

        ContextualDiplomaticExchange exchange = (this as IContextualDiplomacyService).GetExchangeByGUID(guid);
        global::Game.AssertNotNull(exchange);
        global::Game.AssertNotNull(exchange.CurrentTermDefinition);

        // Get choice
        ContextualDiplomaticTermChoice choice = exchange.CurrentTermDefinition.GetChoice(choiceName);
        global::Game.AssertNotNull(choice);

        // Apply population event definitions
        if (choice.PopulationEventDefinitions != null)
        {
            // The population events target the empire that made the choice, as both source and
            // target.
            Empire empire = exchange.FirstEmpireIsActive ? exchange.FirstEmpire : exchange.SecondEmpire;
            eventService.Notify(new EventTriggerPopulationEvent(empire, empire, choice.PopulationEventDefinitions));
        }

        // Apply effects
        exchange.IsApplyingEffects = true;
        choice.ApplyEffects(exchange);
        exchange.IsApplyingEffects = false;

        // Change the turn
        exchange.FirstEmpireIsActive = !exchange.FirstEmpireIsActive;
        exchange.SetCurrentTermDefinition(choice.ResultingTermDefinition, choice.IsPositive);

        this.NotifyExchangeCollectionChanged(CollectionChangeAction.Refresh, exchange);
        eventService.Notify(new EventContextualDiplomaticExchangeUpdated(exchange.FirstEmpireIsActive ? exchange.FirstEmpire : exchange.SecondEmpire, exchange));
    }

    /// <summary>
    /// Cancels, with cancel events and cooldown removal, every exchange that has the empire on
    /// either side. Walks backwards because CancelExchange removes entries.
    /// </summary>
    void IContextualDiplomacyService.CancelExchangesInvolvingEmpire(int empireIndex)
    {
        for (int exchangeIndex = this.activeExchanges.Count - 1; exchangeIndex >= 0; exchangeIndex--)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.FirstEmpireIndex != empireIndex && exchange.SecondEmpireIndex != empireIndex)
            {
                continue;
            }

            this.CancelExchange(exchange);
        }
    }

    /// <summary>
    /// Linear search by GUID. Returns null when no live exchange has it, which RespondToExchange
    /// asserts against.
    /// </summary>
    ContextualDiplomaticExchange IContextualDiplomacyService.GetExchangeByGUID(GameEntityGUID guid)
    {
        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            if (this.activeExchanges[exchangeIndex].GUID == guid)
            {
                return this.activeExchanges[exchangeIndex];
            }
        }

        return null;
    }

    /// <summary>
    /// Yields only exchanges waiting on this empire: it is the first empire and the first side is
    /// active, or it is the second empire and the second side is active. An exchange the empire
    /// takes part in that is waiting on the other side is not yielded.
    /// </summary>
    IEnumerable<ContextualDiplomaticExchange> IContextualDiplomacyService.GetExchanges(Empire empire)
    {
        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.FirstEmpire == empire && exchange.FirstEmpireIsActive)
            {
                yield return exchange;
            }
            else if (exchange.SecondEmpire == empire && !exchange.FirstEmpireIsActive)
            {
                yield return exchange;
            }
        }
    }

    /// <summary>
    /// Uses the same turn-owner test as GetExchanges and stops at the first match.
    /// </summary>
    bool IContextualDiplomacyService.EmpireHasActiveExchange(Empire empire)
    {
        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.FirstEmpire == empire && exchange.FirstEmpireIsActive)
            {
                return true;
            }

            if (exchange.SecondEmpire == empire && !exchange.FirstEmpireIsActive)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches on term name, the ordered empire pair and context. A cooldown started from A towards
    /// B therefore does not block B offering the same term to A.
    /// </summary>
    bool IContextualDiplomacyService.IsTermCoolingDown(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
    {
        for (int cooldownIndex = 0; cooldownIndex < this.activeCooldowns.Count; cooldownIndex++)
        {
            ContextualDiplomaticTermCooldown cooldown = this.activeCooldowns[cooldownIndex];
            if (cooldown.TermName != termName)
            {
                continue;
            }

            if (cooldown.FirstEmpireIndex != firstEmpire.Index)
            {
                continue;
            }

            if (cooldown.SecondEmpireIndex != secondEmpire.Index)
            {
                continue;
            }

            if (cooldown.ContextGUID != context)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the remaining turns of the first matching cooldown, or -1 when the term is not
    /// cooling down for that pair and context.
    /// </summary>
    int IContextualDiplomacyService.GetTermCooldown(ContextualDiplomaticTermDefinition termDefition, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
    {
        for (int cooldownIndex = 0; cooldownIndex < this.activeCooldowns.Count; cooldownIndex++)
        {
            ContextualDiplomaticTermCooldown cooldown = this.activeCooldowns[cooldownIndex];
            if (cooldown.TermName != termDefition.Name)
            {
                continue;
            }

            if (cooldown.FirstEmpireIndex != firstEmpire.Index)
            {
                continue;
            }

            if (cooldown.SecondEmpireIndex != secondEmpire.Index)
            {
                continue;
            }

            if (cooldown.ContextGUID != context)
            {
                continue;
            }

            return cooldown.RemainingTurns;
        }

        return -1;
    }

    /// <summary>
    /// True when an exchange opened with this term already exists for the same ordered pair and
    /// context. The match is on FirstTermName, not on the current step.
    /// </summary>
    bool IContextualDiplomacyService.IsContextActive(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
    {
        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.FirstTermName != term.Name)
            {
                continue;
            }

            if (exchange.FirstEmpire != firstEmpire || exchange.SecondEmpire != secondEmpire)
            {
                continue;
            }

            if (context == exchange.ContextGUID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes in place every GUID already used by an exchange opened with this term for the same
    /// ordered pair. UpdateContextualTerms uses this so a context in use is not offered twice.
    /// Removal runs backwards so RemoveAt does not skip the entry after a match.
    /// </summary>
    void IContextualDiplomacyService.FilterActiveContexts(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> contexts)
    {
        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];
            if (exchange.FirstTermName != term.Name)
            {
                continue;
            }

            if (exchange.FirstEmpire != firstEmpire || exchange.SecondEmpire != secondEmpire)
            {
                continue;
            }

            // Erase all contexts from the list if they're already active in an exchange
            for (int j = contexts.Count - 1; j >= 0; j--)
            {
                if (contexts[j] == exchange.ContextGUID)
                {
                    contexts.RemoveAt(j);
                }
            }
        }
    }

    void IContextualDiplomacyService.NotifyDiplomaticAbilityChange(StaticString abilityName, CollectionChangeAction action, Empire initiator, Empire otherEmpire)
    {
    }

    /// <summary>
    /// Stamps the colonization turn for each major empire owning a neighbouring or close system,
    /// under [that owner][colonizer]. Colonizations by non-major empires, the colonizer's own
    /// systems and systems of non-major empires are ignored. No dirty flag is set here.
    /// </summary>
    void IContextualDiplomacyService.NotifySystemColonized(ColonizedStarSystem colonizedStarSystem)
    {
        // Register colonization event
        if (!(colonizedStarSystem.Empire is MajorEmpire))
        {
            return;
        }

        IEnumerable<ColonizedStarSystem> impactedSystems = this.systemRepositoryService.GetNeighboursAndCloseSystems(colonizedStarSystem.Node);
        foreach (ColonizedStarSystem impactedSystem in impactedSystems)
        {
            if (impactedSystem.Empire == colonizedStarSystem.Empire || !(impactedSystem.Empire is MajorEmpire))
            {
                continue;
            }

            // Indexed directly, relying on LoadGame having built an entry for every pair of
            // distinct major empires.
            EmpireInteractionHistory history = this.empireInteractionHistory[impactedSystem.Empire.Index][colonizedStarSystem.Empire.Index];
            history.TurnOfLastNeighbourColonization = this.Game.Turn;
        }
    }

    /// <summary>
    /// Stamps the trace turn under [tracing empire][target system's owner] and flags HackTraced for
    /// that ordered pair. Traces started by or aimed at non-major empires, or with no target
    /// system, are ignored.
    /// </summary>
    void IContextualDiplomacyService.NotifyTraceSuccessful(HackingOperation hackingOperation)
    {
        if ((!(hackingOperation.Start.Empire is MajorEmpire)) || (hackingOperation.TargetSystem == null))
        {
            return;
        }
        if (!(hackingOperation.TargetSystem.Empire is MajorEmpire))
        {
            return;
        }

        EmpireInteractionHistory history = this.empireInteractionHistory[hackingOperation.Start.Empire.Index][hackingOperation.TargetSystem.Empire.Index];
		history.TurnOfLastSuccessfulTrace = this.Game.Turn;
        (this as IContextualDiplomacyService).NotifyContextUpdated(hackingOperation.Start.Empire.Index, hackingOperation.TargetSystem.Empire.Index, ContextualDiplomacyFlag.HackTraced);
    }

    /// <summary>
    /// Setting the stamp back to -1 makes GetTurnsSinceLastNeighbourColonization report
    /// int.MaxValue, as if the colonization never happened. Unknown empire indices are logged and
    /// change nothing.
    /// </summary>
    void IContextualDiplomacyService.ResetTurnOfLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", firstEmpire);
            return;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", secondEmpire);
            return;
        }

        interactionWithSecondEmpire.TurnOfLastNeighbourColonization = -1;
    }

    /// <summary>
    /// Same as the colonization reset, for the fleet attack stamp read by
    /// GetTurnsSinceLastFleetAttack.
    /// </summary>
    void IContextualDiplomacyService.ResetTurnOfLastFleetAttack(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", firstEmpire);
            return;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", secondEmpire);
            return;
        }

        interactionWithSecondEmpire.TurnOfLastFleetAttack = -1;
    }

    /// <summary>
    /// Same as the colonization reset, for the trace stamp read by
    /// GetTurnsSinceLastSuccessfulTrace.
    /// </summary>
    void IContextualDiplomacyService.ResetTurnOfLastSuccessfulTrace(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", firstEmpire);
            return;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            global::Game.LogError("{0} is not a valid empire for empire history reset.", secondEmpire);
            return;
        }

        interactionWithSecondEmpire.TurnOfLastSuccessfulTrace = -1;
    }

    /// <summary>
    /// Only rooting, resource transfer, move and invisibility fleet actions pass the filter. Each
    /// of them first rechecks, through MustBeCancelled, the exchanges involving the initiator's
    /// empire. Rooting and transfers then flag the pair (system owner, fleet owner) for each
    /// colonized system at the fleet's next valid node. Invisibility flags the influencing system's
    /// owner towards the fleet owner. Move actions only trigger the recheck.
    /// </summary>
    void IContextualDiplomacyService.NotifyEntityActionChange(EntityAction entityAction)
    {
        if (!(entityAction is RootNodeFleetAction) && !(entityAction is TransferResourcesFleetAction) && !(entityAction is MoveToFleetAction) && !(entityAction is InvisibilityFleetAction))
        {
            return;
        }

        this.ClientCancelInvalidExchanges(entityAction.Initiator.EmpireIndex);

        // Notify
        Fleet fleet = entityAction.Initiator as Fleet;
        global::Game.AssertNotNull(fleet);

        if (entityAction is RootNodeFleetAction)
        {
            // Pairs where the system belongs to the fleet's own empire are dropped by
            // NotifyContextUpdated.
            IEnumerable<ColonizedStarSystem> impactedSystems = this.systemRepositoryService.GetValues(fleet.Position.NextValidNodePosition);
            foreach (ColonizedStarSystem impactedSystem in impactedSystems)
            {
                (this as IContextualDiplomacyService).NotifyContextUpdated(impactedSystem.Empire.Index, fleet.Empire.Index, ContextualDiplomacyFlag.NodeRooted);
            }
        }
        else if (entityAction is TransferResourcesFleetAction)
        {
            IEnumerable<ColonizedStarSystem> impactedSystems = this.systemRepositoryService.GetValues(fleet.Position.NextValidNodePosition);
            foreach (ColonizedStarSystem impactedSystem in impactedSystems)
            {
                (this as IContextualDiplomacyService).NotifyContextUpdated(impactedSystem.Empire.Index, fleet.Empire.Index, ContextualDiplomacyFlag.SystemLeeched);
            }
        }
        else if (entityAction is InvisibilityFleetAction && fleet.SystemWhichInfluences != null && fleet.SystemWhichInfluences.Empire != fleet.Empire)
        {
            (this as IContextualDiplomacyService).NotifyContextUpdated(fleet.SystemWhichInfluences.Empire.Index, fleet.Empire.Index, ContextualDiplomacyFlag.FleetInfluenceChanged);
        }
    }

    /// <summary>
    /// Acts only when the fleet is influenced by another empire's system. The fleet owner's
    /// exchanges are rechecked, and the influencing owner's relation towards the fleet owner is
    /// flagged FleetInfluenceChanged.
    /// </summary>
    void IContextualDiplomacyService.NotifyInvisibleFleetVisibilityChange(Fleet fleet)
    {
        if (fleet.SystemWhichInfluences != null && fleet.SystemWhichInfluences.Empire != fleet.Empire)
        {
            this.ClientCancelInvalidExchanges(fleet.EmpireIndex);
            (this as IContextualDiplomacyService).NotifyContextUpdated(fleet.SystemWhichInfluences.Empire.Index, fleet.Empire.Index, ContextualDiplomacyFlag.FleetInfluenceChanged);
        }
    }

    /// <summary>
    /// Returns Game.Turn minus the stamp: on turn 12 with a colonization stamped on turn 9 it
    /// returns 3, and on the same turn 0. Missing pairs and the -1 sentinel give int.MaxValue,
    /// which compares as longer ago than any real gap.
    /// </summary>
    int IContextualDiplomacyService.GetTurnsSinceLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            return int.MaxValue;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            return int.MaxValue;
        }

        int colonizationTurn = interactionWithSecondEmpire.TurnOfLastNeighbourColonization;

        if (colonizationTurn < 0)
        {
            return int.MaxValue;
        }

        return this.Game.Turn - colonizationTurn;
    }

    /// <summary>
    /// Same computation for the fleet attack stamp set by EventService_EventRaised.
    /// </summary>
    int IContextualDiplomacyService.GetTurnsSinceLastFleetAttack(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            return int.MaxValue;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            return int.MaxValue;
        }

        int attackTurn = interactionWithSecondEmpire.TurnOfLastFleetAttack;

        if (attackTurn < 0)
        {
            return int.MaxValue;
        }

        return this.Game.Turn - attackTurn;
    }

    /// <summary>
    /// Same computation for the trace stamp set by NotifyTraceSuccessful.
    /// </summary>
    int IContextualDiplomacyService.GetTurnsSinceLastSuccessfulTrace(Empire firstEmpire, Empire secondEmpire)
    {
        Dictionary<int, EmpireInteractionHistory> interactionsForFirstEmpire;

        if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out interactionsForFirstEmpire))
        {
            return int.MaxValue;
        }

        EmpireInteractionHistory interactionWithSecondEmpire;

        if (!interactionsForFirstEmpire.TryGetValue(secondEmpire.Index, out interactionWithSecondEmpire))
        {
            return int.MaxValue;
        }

        int traceTurn = interactionWithSecondEmpire.TurnOfLastSuccessfulTrace;

        if (traceTurn < 0)
        {
            return int.MaxValue;
        }

        return this.Game.Turn - traceTurn;
    }

    /// <summary>
    /// Returns true unless a record exists for this exact term name, ordered pair and context.
    /// NotifyTermNoLongerNewlyAvailable adds such records, and ClientEndTurn drops them once the
    /// term stops applying.
    /// </summary>
    bool IContextualDiplomacyService.IsTermNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID)
    {
        for (int termAvailabilityIndex = 0; termAvailabilityIndex < this.termsAvailability.Count; termAvailabilityIndex++)
        {
            ContextualDiplomaticTermAvailability termAvailability = this.termsAvailability[termAvailabilityIndex];

            if (termAvailability.TermName != termName)
            {
                continue;
            }

            if (termAvailability.FirstEmpireIndex != firstEmpire.Index)
            {
                continue;
            }

            if (termAvailability.SecondEmpireIndex != secondEmpire.Index)
            {
                continue;
            }

            if (termAvailability.ContextGUID != contextGUID)
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// True as soon as one term in watchingEmpire's row of the matrix has no availability record.
    /// An index beyond the matrix returns false.
    /// </summary>
    bool IContextualDiplomacyService.HasNewlyAvailableTerms(Empire watchingEmpire)
    {
        if (watchingEmpire.Index >= this.diplomaticRelations.Length)
        {
            return false;
        }

        for (int empireIndex = 0; empireIndex < this.diplomaticRelations[watchingEmpire.Index].Length; empireIndex++)
        {
            Empire empire = this.Game.Empires[empireIndex];
            MajorDiplomaticRelation diplomaticRelation = this.diplomaticRelations[watchingEmpire.Index][empireIndex];
            for (int availableTermIndex = 0; availableTermIndex < diplomaticRelation.AvailableContextualTerms.Count; availableTermIndex++)
            {
                MajorDiplomaticRelation.ContextualTermWithContext availableTerm = diplomaticRelation.AvailableContextualTerms[availableTermIndex];
                // The context is stored as a ulong in the entry and is cast back to GameEntityGUID
                // to compare with the records.
                if ((this as IContextualDiplomacyService).IsTermNewlyAvailable(availableTerm.Term.Name, watchingEmpire, empire, (GameEntityGUID)availableTerm.TermContextGuid))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The same test limited to one pair. Both indices are bounds-checked, so an empire outside the
    /// matrix gives false.
    /// </summary>
    bool IContextualDiplomacyService.HasNewlyAvailableTermsWithEmpire(Empire watchingEmpire, Empire otherEmpire)
    {
        if (watchingEmpire.Index >= this.diplomaticRelations.Length || otherEmpire.Index >= this.diplomaticRelations[watchingEmpire.Index].Length)
        {
            return false;
        }

        MajorDiplomaticRelation diplomaticRelation = this.diplomaticRelations[watchingEmpire.Index][otherEmpire.Index];
        for (int availableTermIndex = 0; availableTermIndex < diplomaticRelation.AvailableContextualTerms.Count; availableTermIndex++)
        {
            MajorDiplomaticRelation.ContextualTermWithContext availableTerm = diplomaticRelation.AvailableContextualTerms[availableTermIndex];
            if ((this as IContextualDiplomacyService).IsTermNewlyAvailable(availableTerm.Term.Name, watchingEmpire, otherEmpire, (GameEntityGUID)availableTerm.TermContextGuid))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds a record for this term, pair and context unless one already exists. It raises
    /// TermAvailabilityChange only when a record is added, so repeated calls change nothing.
    /// </summary>
    void IContextualDiplomacyService.NotifyTermNoLongerNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID)
    {
        for (int termAvailabilityIndex = 0; termAvailabilityIndex < this.termsAvailability.Count; termAvailabilityIndex++)
        {
            ContextualDiplomaticTermAvailability termAvailability = this.termsAvailability[termAvailabilityIndex];

            if (termAvailability.TermName != termName)
            {
                continue;
            }

            if (termAvailability.FirstEmpireIndex != firstEmpire.Index)
            {
                continue;
            }

            if (termAvailability.SecondEmpireIndex != secondEmpire.Index)
            {
                continue;
            }

            if (termAvailability.ContextGUID != contextGUID)
            {
                continue;
            }

            return;
        }

        this.termsAvailability.Add(new ContextualDiplomaticTermAvailability(termName, firstEmpire.Index, secondEmpire.Index, contextGUID));
        this.NotifyTermAvailabilityChange();
    }

    /// <summary>
    /// Marks a pair for recomputation by the next Update. Flags are OR-ed, so causes accumulate:
    /// FleetAttacked followed by ColonizationChanged leaves both bits set until Update or
    /// ClientBeginTurn clears them. Self pairs, calls made while the matrix is null, and indices
    /// outside the matrix are ignored.
    /// </summary>
    void IContextualDiplomacyService.NotifyContextUpdated(int firstEmpireIndex, int secondEmpireIndex, ContextualDiplomacyFlag flag)
    {
        if (firstEmpireIndex == secondEmpireIndex)
        {
            return;
        }

        if (this.diplomaticRelations == null)
        {
            return;
        }

        if (firstEmpireIndex >= this.diplomaticRelations.Length || secondEmpireIndex >= this.diplomaticRelations[firstEmpireIndex].Length)
        {
            return;
        }

        this.diplomaticRelations[firstEmpireIndex][secondEmpireIndex].DirtyFlag |= (int)flag;
    }

    void IContextualDiplomacyService.EnableContextUpdate(bool enabled)
    {
        this.contextualUpdateEnabled = enabled;
    }
    
    /// <summary>
    /// Raises the event only when someone has subscribed.
    /// </summary>
    private void NotifyTermAvailabilityChange()
    {
        if (this.TermAvailabilityChange != null)
        {
            this.TermAvailabilityChange(this, new EventArgs());
        }
    }

    /// <summary>
    /// Only base attributes; this class writes all of its own state as elements.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// Exchanges are always saved, and the later elements are gated by version. On an older save
    /// the gated lines are skipped. Cooldowns and availability records then keep their empty
    /// initial lists, and the interaction history stays null until LoadGame builds it.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.activeExchanges = serializer.SerializeElement("ActiveExchanges", this.activeExchanges);

        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            this.empireInteractionHistory = serializer.SerializeElement("EmpireInteractionHistory", this.empireInteractionHistory);
        }

        if (versionNumber >= 2)
        {
            this.activeCooldowns = serializer.SerializeElement("ActiveCooldowns", this.activeCooldowns);
        }

        if (versionNumber >= 3)
        {
            this.termsAvailability = serializer.SerializeElement("TermsAvailability", this.termsAvailability);
        }
    }

    /// <summary>
    /// Runs after data is loaded and needs gameEntityRepositoryService, which BindServices
    /// provides. It registers each saved exchange again and calls its LoadGame, builds an empty
    /// history when none was loaded, caches the term definitions, then builds the relation matrix.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++) 
        {
            this.gameEntityRepositoryService.Register(this.activeExchanges[exchangeIndex]);
            this.activeExchanges[exchangeIndex].LoadGame(game);
        }

        if (this.empireInteractionHistory == null)
        {
            // Each ordered pair of distinct majors gets a fresh history: with four majors, four
            // inner dictionaries of three entries each.
            this.empireInteractionHistory = new Dictionary<int, Dictionary<int, EmpireInteractionHistory>>(game.MajorEmpiresCount);
            for (int empireIndex1 = 0; empireIndex1 < game.MajorEmpiresCount; empireIndex1++)
            {
                Dictionary<int, EmpireInteractionHistory> interactionsForEmpire = new Dictionary<int, EmpireInteractionHistory>(game.MajorEmpiresCount);
                this.empireInteractionHistory.Add(empireIndex1, interactionsForEmpire);
                for (int empireIndex2 = 0; empireIndex2 < game.MajorEmpiresCount; empireIndex2++)
                {
                    if (empireIndex1 != empireIndex2)
                    {
                        interactionsForEmpire.Add(empireIndex2, new EmpireInteractionHistory());
                    }
                }
            }
        }

        IDatabase<ContextualDiplomaticTermDefinition> termsDatabase = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
        global::Game.AssertNotNull(termsDatabase);
        this.contextualTermDefinitions = termsDatabase.GetValues();

        // Row i holds empire i's relations with every major, itself included, and the as-cast
        // leaves null where a relation is not a MajorDiplomaticRelation. The matrix is not part of
        // the saved elements, so it is rebuilt from each empire's DepartmentOfForeignAffairs on
        // every load.
        int majorCount = game.MajorEmpiresCount;
        this.diplomaticRelations = new MajorDiplomaticRelation[majorCount][];
        for (int empireIndex1 = 0; empireIndex1 < majorCount; empireIndex1++)
        {
            DepartmentOfForeignAffairs doffa = game.Empires[empireIndex1].GetAgency<DepartmentOfForeignAffairs>();
            global::Game.AssertNotNull(doffa);

            this.diplomaticRelations[empireIndex1] = new MajorDiplomaticRelation[majorCount];
            for (int empireIndex2 = 0; empireIndex2 < majorCount; empireIndex2++)
            {
                this.diplomaticRelations[empireIndex1][empireIndex2] = doffa.GetDiplomaticRelation(game.Empires[empireIndex2]) as MajorDiplomaticRelation;
            }
        }
    }

    /// <summary>
    /// Binds each service and subscribes to its change event right after. It publishes itself as
    /// IContextualDiplomacyService only once every dependency is in place.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        yield return this.BindService<IGameEntityRepositoryService>(service => this.gameEntityRepositoryService = service);
        yield return this.BindService<IEventService>(service => this.eventService = service);
        this.eventService.EventRaised += this.EventService_EventRaised;
        yield return this.BindService<IInfluenceService>(service => this.influenceService = service);
        this.influenceService.InfluenceUpdated += this.InfluenceService_InfluenceUpdated;
        yield return this.BindService<ITimeBubbleRepositoryService>(service => this.timeBubblesService = service);
        this.timeBubblesService.TimeBubblesCollectionChange += this.TimeBubblesService_TimeBubblesCollectionChange;
        yield return this.BindService<IColonizedStarSystemRepositoryService>(service => this.systemRepositoryService = service);
        this.systemRepositoryService.OnColonizedStarSystemCollectionChanged += this.SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        yield return this.BindService<IDiplomaticWarRepositoryService>(service => this.warService = service);
        this.warService.OnWarCollectionChange += this.WarService_OnWarCollectionChange;

        serviceContainer.AddService<IContextualDiplomacyService>(this);
    }

    /// <summary>
    /// Mirrors BindServices: unsubscribes every handler, drops the references and withdraws the
    /// service before the base class unbinds.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        if (this.eventService != null)
        {
            this.eventService.EventRaised -= this.EventService_EventRaised;
            this.eventService = null;
        }
        if (this.influenceService != null)
        {
            this.influenceService.InfluenceUpdated -= this.InfluenceService_InfluenceUpdated;
            this.influenceService = null;
        }
        if (this.timeBubblesService != null)
        {
            this.timeBubblesService.TimeBubblesCollectionChange -= this.TimeBubblesService_TimeBubblesCollectionChange;
            this.timeBubblesService = null;
        }
        if (this.systemRepositoryService != null)
        {
            this.systemRepositoryService.OnColonizedStarSystemCollectionChanged -= this.SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
            this.systemRepositoryService = null;
        }
        if (this.warService != null)
        {
            this.warService.OnWarCollectionChange -= this.WarService_OnWarCollectionChange;
            this.warService = null;
        }
        this.gameEntityRepositoryService = null;

        serviceContainer.RemoveService<IContextualDiplomacyService>();

        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// Releases every exchange and empties the list, then nulls the cached definitions and the
    /// matrix. With the matrix null, NotifyContextUpdated and the colonized-system handler return
    /// early.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();

        for (int exchangeIndex = 0; exchangeIndex < this.activeExchanges.Count; exchangeIndex++)
        {
            this.activeExchanges[exchangeIndex].Release();
        }
        this.activeExchanges.Clear();

        this.contextualTermDefinitions = null;
        this.diplomaticRelations = null;
    }

    /// <summary>
    /// Does nothing until EnableContextUpdate(true) is called. It visits each unordered pair once,
    /// as ClientBeginTurn does, but handles each direction separately. A direction is recomputed
    /// with exactly its own accumulated flags and then reset, so a dirty [0][1] does not force a
    /// recomputation of [1][0].
    /// </summary>
    private void Update()
    {
        if (!this.contextualUpdateEnabled)
        {
            return;
        }

        // Left false, so only flagged terms are recomputed; true would pass byte.MaxValue for
        // every pair on every call.
        bool fullUpdate = false; // Enable this one to fully refresh all contextual terms

        for (int empireIndex1 = 0; empireIndex1 < this.diplomaticRelations.Length - 1; empireIndex1++)
        {
            for (int empireIndex2 = empireIndex1; empireIndex2 < this.diplomaticRelations[empireIndex1].Length; empireIndex2++)
            {
                int dirtyFlags = fullUpdate ? byte.MaxValue : this.diplomaticRelations[empireIndex1][empireIndex2].DirtyFlag;
                if (dirtyFlags != 0)
                {
                    this.UpdateContextualTerms(empireIndex1, empireIndex2, dirtyFlags);
                    this.diplomaticRelations[empireIndex1][empireIndex2].DirtyFlag = 0;
                }

                // Symmetric
                dirtyFlags = fullUpdate ? byte.MaxValue : this.diplomaticRelations[empireIndex2][empireIndex1].DirtyFlag;
                if (dirtyFlags != 0)
                {
                    this.UpdateContextualTerms(empireIndex2, empireIndex1, dirtyFlags);
                    this.diplomaticRelations[empireIndex2][empireIndex1].DirtyFlag = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the terms the first empire can offer the second. A flag of 0 or a self pair does
    /// nothing. The prerequisite context gets the first empire as its simulation object and the
    /// second under OtherEmpireContextName. Each relevant term is then evaluated again, and the
    /// context is cleared afterwards. TermAvailabilityChange is raised at the end even if no list
    /// changed.
    /// </summary>
    private void UpdateContextualTerms(int firstEmpireIndex, int secondEmpireIndex, int flag)
    {
        if (flag == 0)
        {
            return;
        }
        if (firstEmpireIndex == secondEmpireIndex)
        {
            return;
        }

        Empire firstEmpire = this.Game.Empires[firstEmpireIndex];
        Empire secondEmpire = this.Game.Empires[secondEmpireIndex];

        // Prepare simulation context
        this.prerequisiteContext.SimulationObject = firstEmpire.SimulationObject;
        this.prerequisiteContext.Register(InterpreterContext.ContextName, firstEmpire.SimulationObject);
        this.prerequisiteContext.InterpreterContext.Register(ContextualDiplomaticTermDefinition.OtherEmpireContextName, secondEmpire.SimulationObject);

        // Update terms
        foreach (ContextualDiplomaticTermDefinition term in this.contextualTermDefinitions)
        {
            // If not a full update (flag byte.MaxValue), check if the current flag applies to this term
            if (flag != byte.MaxValue && (term.Condition == null || (flag & ((int)term.Condition.Flag)) == 0))
            {
                continue;
            }

            // Remove all current terms from the available list
            List<MajorDiplomaticRelation.ContextualTermWithContext> availableCurrentTerms = this.diplomaticRelations[firstEmpireIndex][secondEmpireIndex].AvailableContextualTerms;
            global::Game.AssertNotNull(availableCurrentTerms);
            // Only this term's entries are removed, so skipped terms keep their earlier entries.
            // Removal runs backwards so RemoveAt does not skip neighbours.
            for (int i = availableCurrentTerms.Count - 1; i >= 0; i--)
            {
                if (availableCurrentTerms[i].Term == term)
                {
                    availableCurrentTerms.RemoveAt(i);
                }
            }

            this.contextCache.Clear();
            this.failureInfosCache.Clear();

            // A new list per term, shared by every entry this term adds below.
            List<ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts = new List<ContextualDiplomaticTermDynamicEffectContext>();

            // Fills contextCache with the contexts where the term applies; the call below then
            // drops contexts already used by an exchange opened with this term for this pair.
            term.FillAvailableContexts(firstEmpire, secondEmpire, this.prerequisiteContext, this.contextCache, this.failureInfosCache);

            (this as IContextualDiplomacyService).FilterActiveContexts(term, firstEmpire, secondEmpire, this.contextCache);

            term.FillAvailableDynamicContexts(firstEmpire, secondEmpire, false, dynamicEffectContexts);

            // One entry per remaining context, except contexts still cooling down for this ordered
            // pair; the GUID is stored in the entry as a ulong.
            for (int j = 0; j < this.contextCache.Count; j++)
            {
                GameEntityGUID contextGUID = this.contextCache[j];

                // Check if in cooldown
                if ((this as IContextualDiplomacyService).IsTermCoolingDown(term.Name, firstEmpire, secondEmpire, contextGUID))
                {
                    continue;
                }

                // Add to list
                availableCurrentTerms.Add(new MajorDiplomaticRelation.ContextualTermWithContext(term, (ulong)contextGUID, dynamicEffectContexts));
            }
        }

        // Clear our dynamic prerequisite context
        this.prerequisiteContext.InterpreterContext.Clear();
        // Clearing keeps the shared prerequisite context from carrying these empires into the next
        // pair's evaluation.
        this.prerequisiteContext.SimulationObject = null;

        this.NotifyTermAvailabilityChange();
    }

    /// <summary>
    /// Removes every entry for this term and context from the first empire's list towards the
    /// second, after the same self-pair and bounds checks as NotifyContextUpdated.
    /// TermAvailabilityChange is raised only if something was removed.
    /// </summary>
    private void RemoveActiveTermsFromAvailableList(int firstEmpireIndex, int secondEmpireIndex, ContextualDiplomaticTermDefinition term, GameEntityGUID contextGUID)
    {
        if (firstEmpireIndex == secondEmpireIndex)
        {
            return;
        }

        if (firstEmpireIndex >= this.diplomaticRelations.Length || secondEmpireIndex >= this.diplomaticRelations[firstEmpireIndex].Length)
        {
            return;
        }

        List<MajorDiplomaticRelation.ContextualTermWithContext> availableCurrentTerms = this.diplomaticRelations[firstEmpireIndex][secondEmpireIndex].AvailableContextualTerms;
        bool termFound = false;
        for (int availableTermIndex = availableCurrentTerms.Count - 1; availableTermIndex >= 0; availableTermIndex--)
        {
            if (availableCurrentTerms[availableTermIndex].Term == term && (GameEntityGUID)availableCurrentTerms[availableTermIndex].TermContextGuid == contextGUID)
            {
                availableCurrentTerms.RemoveAt(availableTermIndex);
                termFound = true;
            }
        }

        if (termFound)
        {
            this.NotifyTermAvailabilityChange();
        }
    }

    /// <summary>
    /// Cancels exchanges that MustBeCancelled reports as no longer valid. The default -1 checks
    /// every exchange; any other value limits the check to exchanges with that empire index on
    /// either side. Exchanges in the middle of applying effects are left alone. Walks backwards
    /// because CancelExchange removes entries.
    /// </summary>
    private void ClientCancelInvalidExchanges(int empireInvolvedIndex = -1)
    {
        // Check each exchange
        for (int exchangeIndex = this.activeExchanges.Count - 1; exchangeIndex >= 0; exchangeIndex--)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];

            // Does the exchange involve this empire?
            if (empireInvolvedIndex != -1 && (exchange.FirstEmpireIndex != empireInvolvedIndex && exchange.SecondEmpireIndex != empireInvolvedIndex))
            {
                continue;
            }

            // If an effect is currently applied, do abort
            if (exchange.IsApplyingEffects)
            {
                continue;
            }

            // This function will cancel the exchange if the conditions are not respected anymore
            if (exchange.MustBeCancelled())
            {
                this.CancelExchange(exchange);
            }
        }
    }

    /// <summary>
    /// Cancels exchanges that a new war breaks, based on the current term's CancelOnWarDeclaration
    /// and the attacker's side. Both cancels whichever side attacks, SenderOnly only when the
    /// attacker is the first empire, ReceiverOnly only when it is the second, and None never.
    /// Exchanges with no current term, and exchanges not involving the attacker, are kept.
    /// </summary>
    private void ClientCancelExchangesFollowingWarDeclaration(Empire attacker)
    {
        // Check each exchange
        for (int exchangeIndex = this.activeExchanges.Count - 1; exchangeIndex >= 0; exchangeIndex--)
        {
            ContextualDiplomaticExchange exchange = this.activeExchanges[exchangeIndex];

            // Check if it should be affected by war
            if (exchange.CurrentTermDefinition == null)
            {
                continue;
            }
            if (exchange.CurrentTermDefinition.CancelOnWarDeclaration == ContextualDiplomaticTermDefinition.WarDeclarationType.None)
            {
                continue;
            }

            // Check if the attacker empire is involved
            if (exchange.FirstEmpire == attacker)
            {
                if (exchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.Both && exchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.SenderOnly)
                {
                    continue;
                }
            }
            else if (exchange.SecondEmpire == attacker)
            {
                if (exchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.Both && exchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.ReceiverOnly)
                {
                    continue;
                }
            }
            else
            {
                continue;
            }

            this.CancelExchange(exchange);
        }
    }

    /// <summary>
    /// Tells both empires about the cancellation and removes any cooldown for the exchange's
    /// opening term, pair and context, so the term is no longer blocked by it. Then it releases the
    /// exchange.
    /// </summary>
    private void CancelExchange(ContextualDiplomaticExchange exchange)
    {
        this.eventService.Notify(new EventContextualDiplomaticExchangeCancelled(exchange.FirstEmpire, exchange));
        this.eventService.Notify(new EventContextualDiplomaticExchangeCancelled(exchange.SecondEmpire, exchange));

        // Remove cooldown
        for (int cooldownIndex = this.activeCooldowns.Count - 1; cooldownIndex >= 0; cooldownIndex--)
        {
            ContextualDiplomaticTermCooldown cooldown = this.activeCooldowns[cooldownIndex];
            if (cooldown.TermName != exchange.FirstTermName)
            {
                continue;
            }

            if (cooldown.FirstEmpireIndex != exchange.FirstEmpireIndex)
            {
                continue;
            }

            if (cooldown.SecondEmpireIndex != exchange.SecondEmpireIndex)
            {
                continue;
            }

            if (cooldown.ContextGUID != exchange.ContextGUID)
            {
                continue;
            }

            this.activeCooldowns.RemoveAt(cooldownIndex);
        }

        this.ReleaseExchange(exchange);
    }

    /// <summary>
    /// Listeners get the Remove notification before the exchange is unregistered, removed from the
    /// list and released.
    /// </summary>
    private void ReleaseExchange(ContextualDiplomaticExchange exchange)
    {
        // Notify
        this.NotifyExchangeCollectionChanged(CollectionChangeAction.Remove, exchange);

        // Unregister
        this.gameEntityRepositoryService.Unregister(exchange);
        this.activeExchanges.Remove(exchange);
        exchange.Release();
    }

    /// <summary>
    /// Turns hostile events into fleet-attack records. Fleet attacks count unless privateers take
    /// part or the node has minigame objectives, ion wave reports count unless only privateers are
    /// involved, and both kinds of probe destruction count. Each yields an instigator and a
    /// receiver; the turn is stamped under [receiver][instigator] and that ordered pair is flagged
    /// FleetAttacked. Other event types and failed casts to Empire leave an empire null and are
    /// ignored.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        Empire instigator = null, receiver = null;

        // Check if a fleet has attacked a system
        EventFleetHasAttackedAnEnemy fleetHasAttackedAnEnemy = e.RaisedEvent as EventFleetHasAttackedAnEnemy;
        if (fleetHasAttackedAnEnemy != null)
        {
            // Do not take playground operations into account
            if (fleetHasAttackedAnEnemy.InvolvesPrivateers)
            {
                return;
            }
            if (fleetHasAttackedAnEnemy.GameNode.RelatedMinigameObjectives.Count > 0)
            {
                return;
            }

            instigator = fleetHasAttackedAnEnemy.Empire as Empire;
            receiver = fleetHasAttackedAnEnemy.AttackedEmpire;
        }

        EventIonWaveReport ionWaveReport = e.RaisedEvent as EventIonWaveReport;
        if (ionWaveReport != null)
        {
            // Do not take alien fleets into account
            if (ionWaveReport.InvolvesOnlyPrivateers)
            {
                return;
            }

            instigator = ionWaveReport.Instigator as Empire;
            receiver = ionWaveReport.Empire as Empire;
        }

        EventProbeDestroyed probeDestroyed = e.RaisedEvent as EventProbeDestroyed;
        if (probeDestroyed != null)
        {
            instigator = probeDestroyed.Instigator as Empire;
            receiver = probeDestroyed.Empire as Empire;
        }

        EventDetectionProbeDestroyed detectionProbeDestroyed = e.RaisedEvent as EventDetectionProbeDestroyed;
        if (detectionProbeDestroyed != null)
        {
            instigator = detectionProbeDestroyed.Instigator as Empire;
            receiver = detectionProbeDestroyed.Empire as Empire;
        }

        if (instigator == null || receiver == null)
        {
            return;
        }

        // Skips pairs the history does not hold, such as a self pair or an index outside the major
        // empires it was built for.
        if (!this.empireInteractionHistory.ContainsKey(receiver.Index) || !this.empireInteractionHistory[receiver.Index].ContainsKey(instigator.Index))
        {
            return;
        }

        EmpireInteractionHistory history = this.empireInteractionHistory[receiver.Index][instigator.Index];
        history.TurnOfLastFleetAttack = this.Game.Turn;
        (this as IContextualDiplomacyService).NotifyContextUpdated(receiver.Index, instigator.Index, ContextualDiplomacyFlag.FleetAttacked);
    }

    /// <summary>
    /// Rechecks every exchange first. Then, for each index below the length of
    /// EmpiresFleetWhoseInfluenceChanged, every empire's relation towards that index is flagged
    /// FleetInfluenceChanged. NotifyContextUpdated drops the self pairs and out-of-range indices.
    /// </summary>
    private void InfluenceService_InfluenceUpdated(object sender, InfluenceUpdatedEventArgs e)
    {
        this.ClientCancelInvalidExchanges();

        for (int empireThatHasFleetIndex = 0; empireThatHasFleetIndex < e.EmpiresFleetWhoseInfluenceChanged.Length; empireThatHasFleetIndex++)
        {
            for (int empireIndex = 0; empireIndex < this.diplomaticRelations.Length; empireIndex++)
            {
                (this as IContextualDiplomacyService).NotifyContextUpdated(empireIndex, empireThatHasFleetIndex, ContextualDiplomacyFlag.FleetInfluenceChanged);
            }
        }
    }

    /// <summary>
    /// Additions and other changes recheck every exchange; removals skip the recheck. In every
    /// case, the owner of each colonized system at the bubble's node has its relation towards the
    /// bubble's empire flagged TimeBubbleChanged.
    /// </summary>
    private void TimeBubblesService_TimeBubblesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action != CollectionChangeAction.Remove)
        {
            this.ClientCancelInvalidExchanges();
        }

        TimeBubble timeBubble = e.Element as TimeBubble;
        global::Game.AssertNotNull(timeBubble);
        Empire empire = timeBubble.Empire;
        global::Game.AssertNotNull(empire);

        IEnumerable<ColonizedStarSystem> impactedSystems = this.systemRepositoryService.GetValues(timeBubble.NodePosition);
        foreach (ColonizedStarSystem impactedSystem in impactedSystems)
        {
            (this as IContextualDiplomacyService).NotifyContextUpdated(impactedSystem.Empire.Index, empire.Index, ContextualDiplomacyFlag.TimeBubbleChanged);
        }
    }

    /// <summary>
    /// Only removals recheck exchanges. Each empire's relation towards the system's owner is then
    /// flagged ColonizationChanged, unless the matrix has not been built.
    /// </summary>
    private void SystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Remove)
        {
            this.ClientCancelInvalidExchanges();
        }

        if (this.diplomaticRelations == null)
        {
            return;
        }

        ColonizedStarSystem system = e.Element as ColonizedStarSystem;
        global::Game.AssertNotNull(system);
        Empire empire = system.Empire;
        global::Game.AssertNotNull(empire);

        for (int empireIndex = 0; empireIndex < this.diplomaticRelations.Length; empireIndex++)
        {
            (this as IContextualDiplomacyService).NotifyContextUpdated(empireIndex, empire.Index, ContextualDiplomacyFlag.ColonizationChanged);
        }
    }

    /// <summary>
    /// Only added wars matter; each empire in the attacking group triggers
    /// ClientCancelExchangesFollowingWarDeclaration.
    /// </summary>
    private void WarService_OnWarCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action != CollectionChangeAction.Add)
        {
            return;
        }

        WarInstance addedWar = e.Element as WarInstance;
        global::Game.AssertNotNull(addedWar);

        foreach (WarEmpire attackerWarEmpire in addedWar.AttackerGroup)
        {
            this.ClientCancelExchangesFollowingWarDeclaration(attackerWarEmpire.Empire);
        }
    }

    /// <summary>
    /// Raises DiplomaticExchangeCollectionChange only when someone has subscribed.
    /// </summary>
    private void NotifyExchangeCollectionChanged(CollectionChangeAction action, ContextualDiplomaticExchange exchange)
    {
        if (this.DiplomaticExchangeCollectionChange != null)
        {
            this.DiplomaticExchangeCollectionChange(this, new CollectionChangeEventArgs(action, exchange));
        }
    }

    #endregion
}
