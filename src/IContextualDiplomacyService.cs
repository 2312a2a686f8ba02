/*
 * Service for contextual diplomacy: exchanges between two empires about a term, set on a context
 * entity given by GUID. An exchange starts with a definition, a context, an optional mood message
 * override and dynamic effect contexts. It is answered by choice name, can be found by GUID or per
 * empire, and can be cancelled for an empire. Each term has a cooldown and a newly-available flag
 * per empire pair and context, and an event fires when availability changes. Notify methods bring
 * game events in, and client begin/end turn hooks and a switch for context updates complete the
 * contract.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IContextualDiplomacyService : IService
{
	void CancelExchangesInvolvingEmpire(int empireIndex);

	void FilterActiveContexts(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> contexts);

	ContextualDiplomaticExchange GetExchangeByGUID(GameEntityGUID guid);

	int GetTermCooldown(ContextualDiplomaticTermDefinition termDefition, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	bool HasNewlyAvailableTerms(Empire watchingEmpire);

	bool HasNewlyAvailableTermsWithEmpire(Empire watchingEmpire, Empire otherEmpire);

	bool IsContextActive(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	bool IsTermCoolingDown(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	bool IsTermNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID);

	/// <summary>
	/// Takes empire indices and a flag, while most methods here take Empire objects.
	/// </summary>
	void NotifyContextUpdated(int firstEmpireIndex, int secondEmpireIndex, ContextualDiplomacyFlag flag);

	void NotifyEntityActionChange(EntityAction entityAction);

	void NotifySystemColonized(ColonizedStarSystem colonizedStarSystem);

	void NotifyTermNoLongerNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID);

	void NotifyTraceSuccessful(HackingOperation hackingOperation);

	/// <summary>
	/// Each Reset method here pairs with a GetTurnsSince method below for the same empire pair:
	/// fleet attack, neighbour colonization and successful trace.
	/// </summary>
	void ResetTurnOfLastFleetAttack(Empire firstEmpire, Empire secondEmpire);

	void ResetTurnOfLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire);

	void ResetTurnOfLastSuccessfulTrace(Empire firstEmpire, Empire secondEmpire);

	void RespondToExchange(GameEntityGUID guid, StaticString choiceName);

	void StartExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, ContextualDiplomaticTermDefinition definition, IGameEntity context, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts);

	event EventHandler<EventArgs> TermAvailabilityChange;

	void ClientEndTurn();

	IEnumerable<ContextualDiplomaticExchange> GetExchanges(Empire empire);

	bool EmpireHasActiveExchange(Empire empire);

	void NotifyDiplomaticAbilityChange(StaticString abilityName, CollectionChangeAction action, Empire initiator, Empire otherEmpire);

	void NotifyInvisibleFleetVisibilityChange(Fleet fleet);

	int GetTurnsSinceLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire);

	int GetTurnsSinceLastFleetAttack(Empire firstEmpire, Empire secondEmpire);

	int GetTurnsSinceLastSuccessfulTrace(Empire firstEmpire, Empire secondEmpire);

	void EnableContextUpdate(bool enabled);

	void ClientBeginTurn();
}
