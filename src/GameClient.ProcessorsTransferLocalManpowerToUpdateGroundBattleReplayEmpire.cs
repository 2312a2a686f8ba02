/*
 * Applies received orders to game state for the client, with one coroutine per order type. Each
 * processor fetches the services, databases or empires it needs, checks the order's identifiers,
 * then changes entities, war data, events or battles in place. None of them contains a `yield
 * return`, so a single `MoveNext` runs the whole body at once. Most failed checks log an error and
 * end the processor with `yield break`, but several loops log or silently skip the bad item and go
 * on with the rest.
 */
using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Adds `order.LocalManpower` to the stock of every entity listed in `order.GUIDs`. For
	/// example, a stock of 10 and a `LocalManpower` of 5 gives 15; a negative amount lowers the
	/// stock. Entities are processed in array order, and the first bad entry ends the processor.
	/// Holders earlier in the array keep their increase, and later ones are left unchanged.
	/// </summary>
	private IEnumerator TransferLocalManpowerProcessor(OrderTransferLocalManpower order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("The game entity repository cannot be found");
			yield break;
		}
		if (order.GUIDs == null)
		{
			Diagnostics.LogError("The order GUID array is null");
			yield break;
		}
		// An empty GUID array passes the null check and changes nothing.
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.GUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError("The GUID is invalid");
				yield break;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError("The entity#{0} is not in the repository", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			// An entity that is found but does not take local manpower counts as a failure and
			// stops the loop, just like a missing entity.
			ILocalManpowerHolder localManpowerHolder = gameEntity as ILocalManpowerHolder;
			if (localManpowerHolder == null)
			{
				Diagnostics.LogError("The entity#{0} is not a ILocalManpowerHolder. Type: {1}", new object[]
				{
					gameEntityGUID,
					gameEntity.GetType()
				});
				yield break;
			}
			localManpowerHolder.SetLocalManpowerStock(localManpowerHolder.GetLocalManpowerStock() + order.LocalManpower);
		}
		yield break;
	}

	/// <summary>
	/// Moves war points to one empire in one war. It finds the war through its GUID, then the war
	/// group holding the empire index, then that group's war empire.
	/// </summary>
	private IEnumerator TransferWarPointsProcessor(OrderTransferWarPoints order)
	{
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order processor failed because the GUID is not valid.", new object[0]);
			yield break;
		}
		IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(service);
		WarInstance instance = null;
		if (!service.TryGetWarInstance(order.WarInstanceGUID, out instance))
		{
			global::Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", new object[]
			{
				order.WarInstanceGUID
			});
			yield break;
		}
		// Picks the first group the lambda accepts, meaning one whose members include
		// `order.EmpireIndex`. A null result means the empire is not a party to this war.
		WarGroup @group = instance.GetWarGroup((WarGroup wg) => wg.Contains(order.EmpireIndex));
		if (@group == null)
		{
			global::Game.LogError("Order processor failed because the war instance #{0} does not contains the empire #{1}.", new object[]
			{
				order.WarInstanceGUID,
				order.EmpireIndex
			});
			yield break;
		}
		WarEmpire warEmpire = @group.GetWarEmpire(order.EmpireIndex);
		base.AssertNotNull<WarEmpire>(warEmpire);
		warEmpire.TransferWarPoints(order.WarPoints, order.Source);
		yield break;
	}

	/// <summary>
	/// Unlike the war-points processor, this one does not check that the war GUID is valid first.
	/// An invalid or unknown GUID ends up at the failed lookup below.
	/// </summary>
	private IEnumerator TransferWarExhaustProcessor(OrderTransferWarExhaust order)
	{
		IDiplomaticWarRepositoryService readService = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(readService);
		WarInstance warInstance = null;
		if (!readService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve WarInstance #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.WarInstanceGUID
			});
			yield break;
		}
		// The war instance applies the exhaust itself, according to the side named by
		// `order.Role`.
		warInstance.TransferWarExhaust(order.Role, order.WarExhaust);
		yield break;
	}

	/// <summary>
	/// Raises one population event notification for a given empire and context entity. It carries
	/// every event definition the order names, resolved through the database.
	/// </summary>
	private IEnumerator TriggerPopulationEventProcessor(OrderTriggerPopulationEvent order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError("The game entity repository cannot be found");
			yield break;
		}
		if (!order.ContextGUID.IsValid)
		{
			Diagnostics.LogError("The context GUID is not valid");
			yield break;
		}
		IGameEntity context = null;
		if (!gameEntityRepositoryService.TryGetValue(order.ContextGUID, out context))
		{
			Diagnostics.LogError("The entity with context GUID {0} cannot be found", new object[]
			{
				order.ContextGUID
			});
			yield break;
		}
		// The index must address `Game.Empires`. With 4 empires, only 0 to 3 pass, and -1 or 4 are
		// rejected.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= base.Game.Empires.Length)
		{
			Diagnostics.LogError("The empire index is not valid");
			yield break;
		}
		IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError("The population event database cannot be found");
			yield break;
		}
		// The array matches the order's name list one to one. Every name must resolve before
		// anything is sent, so a single unknown name aborts the whole event rather than sending a
		// partial list.
		PopulationEventDefinition[] populationEvents = new PopulationEventDefinition[order.PopulationEventDefinitions.Length];
		for (int i = 0; i < order.PopulationEventDefinitions.Length; i++)
		{
			PopulationEventDefinition value = null;
			if (!database.TryGetValue(order.PopulationEventDefinitions[i], out value))
			{
				Diagnostics.LogError("The population event named {0} cannot be found", new object[]
				{
					order.PopulationEventDefinitions[i]
				});
				yield break;
			}
			populationEvents[i] = value;
		}
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		global::Game.AssertNotNull(eventService);
		// The event is only built after every check above has passed.
		eventService.Notify(new EventTriggerPopulationEvent(base.Game.Empires[order.EmpireIndex], context, populationEvents));
		yield break;
	}

	/// <summary>
	/// Brings a colony's improvements in line with the order. Removals come first, then additions.
	/// Failed removals only log a warning.
	/// </summary>
	private IEnumerator UpdateAutoImprovementsProcessor(OrderUpdateAutoImprovements order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem colony;
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colony))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.ColonizedStarSystemGUID
			});
			yield break;
		}
		foreach (GameEntityGUID improvementGUID in order.StarSystemImprovementsGuidToRemove)
		{
			if (!(colony.RemoveStarSystemImprovement(improvementGUID, true)))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor skipped improvement #{2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					improvementGUID
				});
			}
		}
		// The two add arrays are parallel: entry i of the GUID array belongs to the element name
		// at index i.
		global::Game.Assert(order.StarSystemImprovementsGuidToAdd.Length == order.StarSystemImprovementsToAdd.Length);
		DepartmentOfTheInterior departmentOfTheInterior = colony.Empire.GetAgency<DepartmentOfTheInterior>();
		global::Game.AssertNotNull(departmentOfTheInterior);
		IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
		// A name missing from the database, or a creation that returns null, is logged and
		// skipped. The remaining elements are still added.
		for (int i = 0; i < order.StarSystemImprovementsToAdd.Length; i++)
		{
			IndustryConstructibleElement industryConstructibleElement = database.GetValue(order.StarSystemImprovementsToAdd[i]);
			if (industryConstructibleElement == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve IndustryConstructibleElement '{2}'", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.StarSystemImprovementsToAdd[i]
				});
			}
			else
			{
				// Passes the GUID carried by the order at the same index, together with the
				// colony, to the creation call.
				StarSystemImprovement starSystemImprovement = departmentOfTheInterior.CreateStarSystemImprovement(industryConstructibleElement, order.StarSystemImprovementsGuidToAdd[i], colony);
				if (starSystemImprovement == null)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: StarSystemImprovement creation failed.", new object[]
					{
						base.GetType(),
						order.GetType()
					});
				}
				else
				{
					// Only an improvement that was created successfully is attached to the colony.
					departmentOfTheInterior.AddStarSystemImprovement(colony, starSystemImprovement, true);
				}
			}
		}
		yield break;
	}

	private IEnumerator UpdateCoordinationRequestProcessor(OrderUpdateCoordinationRequest order)
	{
		Empire empire = base.Game.Empires[order.EmpireIndex];
		ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		global::Game.AssertNotNull(coordinationRequestRepositoryService);
		// The request is looked up by GUID and asserted non-null before its position and message
		// are replaced.
		CoordinationRequest coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
		global::Game.AssertNotNull(coordinationRequest);
		coordinationRequestRepositoryService.UpdateCoordinationRequest(coordinationRequest, order.NewGalaxyPosition, order.NewMessage);
		yield break;
	}

	private IEnumerator UpdateAIDiplomacyTermFeedbackProcessor(OrderUpdateAIDiplomacyTermFeedback order)
	{
		IAITermFeedbackRepositoryControl aiTermFeedbackRepositoryControl = Services.GetService<IAITermFeedbackRepositoryControl>();
		// The whole order is handed to the feedback repository control, which does all of the
		// processing.
		aiTermFeedbackRepositoryControl.Process(order);
		yield break;
	}

	private IEnumerator UpdateDustInflationProcessor(OrderUpdateDustInflation order)
	{
		// Every major empire gets the same `DustGlobalProduction` base value from the order, and
		// other kinds of empire are skipped. Each one is refreshed right after its value changes.
		for (int index = 0; index < base.Game.Empires.Length; index++)
		{
			MajorEmpire majorEmpire = base.Game.Empires[index] as MajorEmpire;
			if (majorEmpire == null)
			{
				continue;
			}
			majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.DustGlobalProduction, order.DustGlobalProduction);
			majorEmpire.Refresh(false);
		}
		yield break;
	}

	private IEnumerator UpdateEffectZoneProcessor(OrderUpdateEffectZone order)
	{
		// An empty or null operation list returns before any service lookup, so no error is logged
		// in that case.
		if (order.Operations == null || order.Operations.Count == 0)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntities = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntities == null)
		{
			LogError("UpdateVisibilityProcessor failed because the IGameEntityRepositoryService is null.", new object[0]);
			yield break;
		}
		// Each operation needs both its provider and its target entity in the repository. The
		// provider must also expose an effect zone, and the target must be able to be one. Any
		// operation that fails these checks is skipped without logging, and later operations still
		// run.
		for (int index = 0; index < order.Operations.Count; index++)
		{
			OrderUpdateEffectZone.EffectZoneOperation operation = order.Operations[index];
			IGameEntity iGameEntityProvider = null;
			if (!gameEntities.TryGetValue(operation.ProviderGUID, out iGameEntityProvider))
			{
				continue;
			}
			IGameEntity iTargetProvider = null;
			if (!gameEntities.TryGetValue(operation.TargetGUID, out iTargetProvider))
			{
				continue;
			}
			IEffectZoneProvider provider = iGameEntityProvider as IEffectZoneProvider;
			if (provider == null)
			{
				continue;
			}
			IEffectZoneTarget target = iTargetProvider as IEffectZoneTarget;
			if (target == null)
			{
				continue;
			}
			// Operation types with no case here fall through the switch and change nothing.
			switch (operation.Type)
			{
			case OrderUpdateEffectZone.EffectZoneOperation.OperationType.AddToZone:
				provider.EffectZone.AddTarget(target);
				break;
			case OrderUpdateEffectZone.EffectZoneOperation.OperationType.RemoveFromZone:
				provider.EffectZone.RemoveTarget(target);
				break;
			case OrderUpdateEffectZone.EffectZoneOperation.OperationType.Refresh:
				provider.EffectZone.RefreshTarget(target);
				break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Sets which empire a ground battle replay is for, and resets the replay's time limit and
	/// replayed flag.
	/// </summary>
	private IEnumerator UpdateGroundBattleReplayEmpireProcessor(OrderUpdateGroundBattleReplayEmpire order)
	{
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		global::Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle value;
		if (!groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out value))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GroundBattleGUID
			});
			yield break;
		}
		// The empire stays null when `ReplayEmpireGUID` is invalid, so the battle's replay empire
		// is then set to null. A valid GUID that cannot be found aborts instead, and the battle is
		// left untouched.
		Empire empire = null;
		if (order.ReplayEmpireGUID.IsValid)
		{
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			global::Game.AssertNotNull(service);
			if (!service.TryGetValue<Empire>(order.ReplayEmpireGUID, out empire))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.ReplayEmpireGUID
				});
				yield break;
			}
		}
		// All three assignments happen together, and only after both lookups have succeeded, so
		// the battle never ends up partly updated.
		value.SetReplayEmpire(empire);
		value.ReplayTimeLimit = 0.0;
		value.HasBeenReplayed = false;
		yield break;
	}
}
