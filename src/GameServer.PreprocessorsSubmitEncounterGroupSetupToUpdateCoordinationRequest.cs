/*
 * Checks incoming orders on the server before they run, with one preprocessor per order type that
 * returns true to accept the order or false to reject it after logging why. Each one fetches the
 * services it needs from the Services registry. It then resolves the order's GUIDs, indices or
 * names against repositories, the game's empire array or a database. Checks run in a fixed
 * sequence and stop at the first failure. Two preprocessors do more than check: the
 * auto-improvements one writes computed improvement lists and freshly generated GUIDs into the
 * order, and the rebellion one triggers the rebellion on the target empire's senate once the index
 * passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Accepts a group setup only when the encounter exists in both this server's own encounter
	/// registry and the shared encounter repository, and when the group index, the setup, the group
	/// leader, the validation state, the unpacking and the play cost all pass. Only the index,
	/// null-setup and missing-leader failures call RaiseError on the server encounter. The earlier
	/// failures have no server encounter yet, and the later ones are only logged as warnings.
	/// </summary>
	private bool SubmitEncounterGroupSetupPreprocessor(OrderSubmitEncounterGroupSetup order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid");
			return false;
		}
		ServerEncounter serverEncounter = null;
		// This TryGetValue is GameServer's own ServerEncounter lookup, separate from the encounter
		// repository lookup just below.
		if (!TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The server encounter with GUID {0} is not registered", new object[1] { order.EncounterGUID });
			return false;
		}
		Encounter encounter = null;
		if (!service.TryGetValue(order.EncounterGUID, out encounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[1] { order.EncounterGUID });
			return false;
		}
		// Bounds check before indexing Groups: with two groups, indices 0 and 1 pass and 2 is
		// rejected.
		if (0 > order.GroupIndex || order.GroupIndex >= encounter.Groups.Length)
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The group index {0} is not valid", new object[1] { order.GroupIndex });
			serverEncounter.RaiseError();
			return false;
		}
		if (order.GroupSetup == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The group setup cannot be null");
			serverEncounter.RaiseError();
			return false;
		}
		EncounterGroup encounterGroup = encounter.Groups[order.GroupIndex];
		if (encounterGroup.Leader == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Server, "The group does not define a leader");
			serverEncounter.RaiseError();
			return false;
		}
		// A group whose setup was already validated rejects any further submission, so a setup
		// counts only once.
		if (encounterGroup.HasSetupBeenValidated)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "The group setup has elready been submitted");
			return false;
		}
		if (!order.GroupSetup.HasBeenProperlyUnpacked)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "The group setup has not been properly unpacked.");
			return false;
		}
		// Affordability is judged by the group itself against the play definition carried in the
		// submitted setup.
		if (!encounterGroup.CanAffordPlay(order.GroupSetup.PlayDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "The group cannot afford the selected play");
			return false;
		}
		return true;
	}

	private bool SwitchFactionPreprocessor(OrderSwitchFaction order)
	{
		// The only requirement is a faction name that is neither null nor empty; whether the
		// faction exists is not checked here.
		if (StaticString.IsNullOrEmpty(order.FactionName))
		{
			global::Game.LogWarning("Order pprerocessor failed because the FactionName is not valid.");
			return false;
		}
		return true;
	}

	private bool TerminateHackingOperationPreprocessor(OrderTerminateHackingOperation order)
	{
		IHackingService service = Services.GetService<IHackingService>();
		// The hacking service must exist; the assertion stands in for a null check here.
		global::Game.AssertNotNull(service);
		// The order is accepted once the operation can be resolved by its GUID, whatever state the
		// operation is in.
		HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(order.OperationGUID);
		if (hackingOperationByGUID == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingOperation#{2}", new object[3]
			{
				GetType(),
				order.GetType(),
				order.OperationGUID
			});
			return false;
		}
		return true;
	}

	private bool TransferLocalManpowerPreprocessor(OrderTransferLocalManpower order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "The game entity repository cannot be found");
			return false;
		}
		if (order.GUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "The order GUID array is null");
			return false;
		}
		// Every GUID must be valid, present in the entity repository and belong to an
		// ILocalManpowerHolder; the first one that fails rejects the whole order. An empty array
		// passes.
		GameEntityGUID[] gUIDs = order.GUIDs;
		foreach (GameEntityGUID gameEntityGUID in gUIDs)
		{
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Server, "The GUID is invalid");
				return false;
			}
			IGameEntity gameEntity = null;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Server, "The entity#{0} is not in the repository", new object[1] { gameEntityGUID });
				return false;
			}
			if (!(gameEntity is ILocalManpowerHolder))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Server, "The entity#{0} is not a ILocalManpowerHolder. Type: {1}", new object[2]
				{
					gameEntityGUID,
					gameEntity.GetType().ToString()
				});
				return false;
			}
		}
		return true;
	}

	private bool TransferWarPointsPreprocessor(OrderTransferWarPoints order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		// The GUID's validity is checked before the repository is asked, so an invalid GUID never
		// reaches the war lookup.
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order preprocessor failed because the GUID is not valid.");
			return false;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepository = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(diplomaticWarRepository);
		WarInstance warInstance = null;
		if (!diplomaticWarRepository.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[1] { order.WarInstanceGUID });
			return false;
		}
		// The war must include the empire named by the order, not just exist.
		if (!warInstance.Contains(order.EmpireIndex))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} does not contains the empire #{1}.", new object[2] { order.WarInstanceGUID, order.EmpireIndex });
			return false;
		}
		return true;
	}

	private bool TransferWarExhaustPreprocessor(OrderTransferWarExhaust order)
	{
		IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(service);
		WarInstance warInstance = null;
		// Only the existence of the war instance is checked; the empire involved is not compared.
		if (!service.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve WarInstance #{2}", new object[3]
			{
				GetType(),
				order.GetType(),
				order.WarInstanceGUID
			});
			return false;
		}
		return true;
	}

	private bool TriggerEmpireRebellionPreprocessor(OrderTriggerEmpireRebellion order)
	{
		// The valid range is 0 to Empires.Length - 1; with 8 empires, index 8 is rejected.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex", new object[3]
			{
				GetType(),
				order.GetType(),
				order.EmpireIndex
			});
			return false;
		}
		Empire rebellingEmpire = this.Game.Empires[order.EmpireIndex];
		DepartmentOfDomesticAffairs agency = rebellingEmpire.GetAgency<DepartmentOfDomesticAffairs>();
		global::Game.AssertNotNull(agency);
		// The rebellion is triggered here in the preprocessor itself as soon as the index is
		// valid, and the method then returns true.
		agency.Senate.ServerTriggerRebellion();
		return true;
	}

	private bool TriggerPopulationEventPreprocessor(OrderTriggerPopulationEvent order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The game entity repository cannot be found");
			return false;
		}
		if (!order.ContextGUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The context GUID is not valid");
			return false;
		}
		IGameEntity gameEntity = null;
		// The context entity only has to exist; its type is not checked.
		if (!service.TryGetValue(order.ContextGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The entity with context GUID {0} cannot be found", new object[1] { order.ContextGUID });
			return false;
		}
		if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The empire index is not valid");
			return false;
		}
		// The false argument is passed to GetDatabase, and a null result rejects the order.
		IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The population event database cannot be found");
			return false;
		}
		// Each listed event name must resolve in the database; one unknown name rejects the order,
		// and an empty list passes.
		for (int i = 0; i < order.PopulationEventDefinitions.Length; i++)
		{
			PopulationEventDefinition populationEventDefinition = null;
			if (!database.TryGetValue(order.PopulationEventDefinitions[i], out populationEventDefinition))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Server, "[OrderTriggerPopulationEvent] The population event named {0} cannot be found", new object[1] { order.PopulationEventDefinitions[i] });
				return false;
			}
		}
		return true;
	}

	private bool UpdateAIDiplomacyTermFeedbackPreprocessor(OrderUpdateAIDiplomacyTermFeedback order)
	{
		// Accepts every order of this type without any check.
		return true;
	}

	/// <summary>
	/// Fills the order's add and remove lists on the server. The improvements to add come from the
	/// system's empire and state, and each one gets a newly generated entity GUID. The improvements
	/// to remove are every existing colony or outpost improvement. Later handling can then work
	/// from the lists stored in the order.
	/// </summary>
	private bool UpdateAutoImprovementsPreprocessor(OrderUpdateAutoImprovements order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (!service.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var colonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3]
			{
				GetType(),
				order.GetType(),
				order.ColonizedStarSystemGUID
			});
			return false;
		}
		Empire empire = colonizedStarSystem.Empire;
		// For example, three auto improvements give two arrays of length 3. Each slot i holds the
		// name of improvement i and a fresh GUID.
		IndustryConstructibleElement[] autoImprovements = ColonizedStarSystem.GetAutoImprovements(empire, colonizedStarSystem.State);
		if (autoImprovements != null)
		{
			order.StarSystemImprovementsToAdd = new StaticString[autoImprovements.Length];
			order.StarSystemImprovementsGuidToAdd = new GameEntityGUID[autoImprovements.Length];
			for (int i = 0; i < autoImprovements.Length; i++)
			{
				order.StarSystemImprovementsToAdd[i] = autoImprovements[i].Name;
				order.StarSystemImprovementsGuidToAdd[i] = service.GenerateGUID();
				// A failed GUID generation rejects the order straight away, leaving the add arrays
				// only filled up to that slot.
				if (!order.StarSystemImprovementsGuidToAdd[i].IsValid)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[2]
					{
						GetType(),
						order.GetType()
					});
					return false;
				}
			}
		}
		else
		{
			// When there is nothing to add, the order still gets empty arrays rather than null
			// ones.
			order.StarSystemImprovementsToAdd = new StaticString[0];
			order.StarSystemImprovementsGuidToAdd = new GameEntityGUID[0];
		}
		List<StarSystemImprovement> improvementsToRemove = new List<StarSystemImprovement>();
		foreach (StarSystemImprovement starSystemImprovement in colonizedStarSystem.StarSystemImprovements)
		{
			// Only the colony and outpost subcategories are marked for removal; all other
			// improvements stay.
			if (starSystemImprovement.StarSystemImprovementDefinition.SubCategory == IndustryConstructibleElement.SubCategoryColony || starSystemImprovement.StarSystemImprovementDefinition.SubCategory == IndustryConstructibleElement.SubCategoryOutpost)
			{
				improvementsToRemove.Add(starSystemImprovement);
			}
		}
		// Only the GUIDs of the matched improvements are copied into the order, in enumeration
		// order.
		order.StarSystemImprovementsGuidToRemove = new GameEntityGUID[improvementsToRemove.Count];
		for (int k = 0; k < improvementsToRemove.Count; k++)
		{
			order.StarSystemImprovementsGuidToRemove[k] = improvementsToRemove[k].GUID;
		}
		return true;
	}

	private bool UpdateCoordinationRequestPreprocessor(OrderUpdateCoordinationRequest order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		// The entity repository is asserted present but is not used in the rest of the check.
		global::Game.AssertNotNull(service);
		ICoordinationRequestRepositoryService coordinationRequestRepository = Services.GetService<ICoordinationRequestRepositoryService>();
		global::Game.AssertNotNull(coordinationRequestRepository);
		// The order passes once a coordination request with this GUID exists; its contents are not
		// inspected.
		CoordinationRequest coordinationRequest = coordinationRequestRepository.GetCoordinationRequest(order.CoordinationRequestGUID);
		if (coordinationRequest == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find the Coordination Request Game Entity", new object[2]
			{
				GetType(),
				order.GetType()
			});
			return false;
		}
		return true;
	}
}
