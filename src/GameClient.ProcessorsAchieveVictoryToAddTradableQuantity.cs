/*
 * Client-side order processors for the game client. Each one takes an order, checks its fields,
 * and then changes game state: empire victories, diplomatic pressure between two empires, fleet
 * experience, hero levels, quest markers or tradable quantities. On a failed check it logs an
 * error and stops through yield break. Each method is a C# iterator, so its body runs only when
 * the returned IEnumerator is enumerated. The processors share the Services registry and
 * Game.Empires, which is indexed by empire index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Applies a victory order, in which EmpireIndexes and VictoryTypes are parallel arrays. It
	/// marks each listed empire as victorious, updates the victory service, raises one event per
	/// empire, shows the victory window and reports the outcome to the prism game service.
	/// </summary>
	private System.Collections.IEnumerator AchieveVictoryProcessor(OrderAchieveVictory order)
	{
		if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
		{
			global::Game.LogError("Order preprocessor failed because the Empire index array is not valid.");
		}
		else if (order.VictoryTypes == null || order.VictoryTypes.Length == 0)
		{
			global::Game.LogError("Order preprocessor failed because the VictoryTypes array is not valid.");
		}
		else if (order.EmpireIndexes.Length != order.VictoryTypes.Length)
		{
			global::Game.LogError("Order preprocessor failed because the empire index and victory type arrays have different sizes.");
		}
		else
		{
			// An invalid entry stops the whole processor, but empires earlier in the array have
			// already had AchieveVictory applied by then.
			for (int i = 0; i < order.EmpireIndexes.Length; i++)
			{
				if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= Game.Empires.Length)
				{
					global::Game.LogError("Order preprocessor failed because the Empire index is not valid.");
					yield break;
				}
				MajorEmpire majorEmpire = Game.Empires[order.EmpireIndexes[i]] as MajorEmpire;
				if (majorEmpire == null)
				{
					global::Game.LogError("Order preprocessor failed because the Empire#{0} is not a Major empire", order.EmpireIndexes[i]);
					yield break;
				}
				if (majorEmpire.HasBeenEliminated)
				{
					global::Game.LogError("Order preprocessor failed because the Empire#{0} is already eliminated", order.EmpireIndexes[i]);
					yield break;
				}
				majorEmpire.AchieveVictory(order.VictoryTypes[i]);
			}
			IVictoryManagementService victoryService = Services.GetService<IVictoryManagementService>();
			global::Game.Assert(victoryService != null);
			if (victoryService != null)
			{
				victoryService.ClientSetAchievedVictory(order.VictoryTypes);
			}
			// Every index here was already checked in the first loop to be an uneliminated
			// MajorEmpire, so this cast cannot yield null.
			for (int j = 0; j < order.EmpireIndexes.Length; j++)
			{
				MajorEmpire empire = Game.Empires[order.EmpireIndexes[j]] as MajorEmpire;
				IEventService victoryEventService = Services.GetService<IEventService>();
				EventVictoryAchieved e = new EventVictoryAchieved(empire, order.VictoryTypes[j]);
				victoryEventService.Notify(e);
			}
			VictoryAchievedModalWindow window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>(true);
			// IndexOf returns -1 when the player's empire is not among the listed empires.
			// Math.Max then falls back to the first victory type: with EmpireIndexes {3,5}, player
			// 5 gives position 1, while player 2 gives -1 and so position 0.
			int playerPosition = Array.IndexOf(order.EmpireIndexes, Gui.PlayerEmpire.Index);
			window.Bind(order.VictoryTypes[Math.Max(playerPosition, 0)]);
			Gui.GuiService.ShowWindow(window, false);
			IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
			global::Game.AssertNotNull(prismGameService);
			IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
			global::Game.AssertNotNull(playerControllerService);
			global::Game.AssertNotNull(playerControllerService.ActivePlayerController);
			global::Game.AssertNotNull(playerControllerService.ActivePlayerController.Empire);
			int index = playerControllerService.ActivePlayerController.Empire.Index;
			bool isPlayerEmpireListed = false;
			string text = string.Empty;
			// Each pass copies the current victory type, and the loop breaks on the player's
			// entry. When the player is listed, text therefore holds the player's own victory
			// type.
			for (int k = 0; k < order.EmpireIndexes.Length; k++)
			{
				text = order.VictoryTypes[k];
				if (order.EmpireIndexes[k] == index)
				{
					isPlayerEmpireListed = true;
					break;
				}
			}
			if (!isPlayerEmpireListed)
			{
				// Builds the defeat text by appending every victory type with no separator. For
				// example, types "Economy" and "Science" give "Defeat (EconomyScience)".
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("Defeat (");
				for (int l = 0; l < order.VictoryTypes.Length; l++)
				{
					stringBuilder.Append(order.VictoryTypes[l]);
				}
				stringBuilder.Append(")");
				text = stringBuilder.ToString();
			}
			prismGameService.OnGameEnded(text);
		}
	}

	/// <summary>
	/// Moves diplomatic pressure between two empires as a zero-sum pair. The first empire's view of
	/// the second gains Pressure and the second's view of the first loses it. For example, with
	/// Pressure 5 and base values 10 and 2, the results are 15 and -3.
	/// </summary>
	private System.Collections.IEnumerator AddDiplomaticPressureProcessor(OrderAddDiplomaticPressure order)
	{
		// Both indexes are checked up front because each one is used both to pick an empire and to
		// pick the diplomatic object that empire holds for the other.
		if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= Game.Empires.Length || order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= Game.Empires.Length)
		{
			global::Game.LogError("Order processor failed because the Empire index is not valid.");
			yield break;
		}
		Empire empire = Game.Empires[order.FirstEmpireIndex];
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		global::Game.AssertNotNull(agency);
		SimulationObject diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(order.SecondEmpireIndex);
		global::Game.AssertNotNull(diplomaticEmpireSimulationObject);
		float propertyBaseValue = diplomaticEmpireSimulationObject.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);
		diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, propertyBaseValue + order.Pressure);
		// The simulation object is refreshed right after its base value changes, before the
		// opposite side is touched.
		diplomaticEmpireSimulationObject.Refresh();
		empire = Game.Empires[order.SecondEmpireIndex];
		agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		global::Game.AssertNotNull(agency);
		diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(order.FirstEmpireIndex);
		global::Game.AssertNotNull(diplomaticEmpireSimulationObject);
		propertyBaseValue = diplomaticEmpireSimulationObject.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);
		diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, propertyBaseValue - order.Pressure);
		diplomaticEmpireSimulationObject.Refresh();
		yield break;
	}

	/// <summary>
	/// Adds order.Amount experience to the ships of each listed fleet, passing on whether the hero
	/// ship is included.
	/// </summary>
	private System.Collections.IEnumerator AddExperienceToFleetsProcessor(OrderAddExperienceToFleets order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Data, "The game entity repository cannot be found");
			yield break;
		}
		if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Data, "There are no fleets to heal");
			yield break;
		}
		GameEntityGUID[] fleetGUIDs = order.FleetGUIDs;
		// Fleets are processed in order, and the first invalid GUID, missing entity or non-fleet
		// entity stops the loop. Fleets before it keep the experience they have already received.
		for (int i = 0; i < fleetGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = fleetGUIDs[i];
			IGameEntity fleetEntity;
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Data, "The fleet GUID is invalid");
				yield break;
			}
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out fleetEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Data, "The fleet could not be found in the repository");
				yield break;
			}
			Fleet fleet = fleetEntity as Fleet;
			if (fleet == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Data, "The entity with GUID {0} is not a fleet", gameEntityGUID);
				yield break;
			}
			fleet.AddExperienceToShips(order.Amount, order.IncludeHeroShip);
		}
	}

	/// <summary>
	/// Raises each listed hero by order.Amount levels. All heroes are resolved first, so one
	/// missing GUID aborts the order before any hero gains a level.
	/// </summary>
	private System.Collections.IEnumerator AddLevelsToHeroesProcessor(OrderAddLevelsToHeroes order)
	{
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (repositoryService == null)
		{
			global::Game.LogError("Processor failed because the game entity repository service is not available");
		}
		else if (order.HeroGUIDs == null || order.HeroGUIDs.Length == 0)
		{
			global::Game.LogError("Processor failed because there are no hero guids");
		}
		else if (order.Amount <= 0f)
		{
			global::Game.LogError("Processor failed because the amount is <= 0");
		}
		else
		{
			List<Hero> resolvedHeroes = new List<Hero>();
			for (int i = 0; i < order.HeroGUIDs.Length; i++)
			{
				Hero resolvedHero;
				if (!repositoryService.TryGetValue(order.HeroGUIDs[i], out resolvedHero))
				{
					global::Game.LogError("Processor failed because the hero#{0} could not be found", order.HeroGUIDs[i]);
					yield break;
				}
				resolvedHeroes.Add(resolvedHero);
			}
			for (int j = 0; j < resolvedHeroes.Count; j++)
			{
				Hero hero = resolvedHeroes[j];
				// Because k is compared as a float, a fractional Amount rounds up: 2.5 gives k =
				// 0, 1, 2, which is three levels.
				for (int k = 0; (float)k < order.Amount; k++)
				{
					// Only the level where k equals Amount - 1 is non-silent. Amount 3 makes the
					// third level non-silent, while Amount 2.5 never matches, so every level in
					// that case is silent.
					AddLevel(hero, (float)k != order.Amount - 1f);
				}
			}
		}
	}

	/// <summary>
	/// Sets the hero's experience base value to the experience needed for the next level, refreshes
	/// the hero, and then lets UpdateLevel apply the level change with the given silent flag.
	/// </summary>
	private void AddLevel(Hero hero, bool silent)
	{
		float propertyValue = hero.GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);
		hero.SetPropertyBaseValue(SimulationProperties.Hero.Experience, propertyValue);
		hero.Refresh(false);
		hero.UpdateLevel(silent);
	}

	/// <summary>
	/// Creates one quest marker per entry of the parallel MarkerGUIDs and BoundTargetGUIDs arrays
	/// and registers each with the quest service. Two empty arrays pass the checks and register
	/// nothing.
	/// </summary>
	private System.Collections.IEnumerator AddQuestMarkersProcessor(OrderAddQuestMarkers order)
	{
		if (order.MarkerGUIDs == null || order.BoundTargetGUIDs == null || order.MarkerGUIDs.Length != order.BoundTargetGUIDs.Length)
		{
			Diagnostics.LogError(Diagnostics.Flags.Data, "The GUID is not valid");
		}
		else if (order.EmpireIndexes == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Data, "The empire indexes are null");
		}
		else if (StaticString.IsNullOrEmpty(order.StepName))
		{
			Diagnostics.LogError(Diagnostics.Flags.Data, "The step name is empty");
		}
		else
		{
			IQuestManagementService service = Services.GetService<IQuestManagementService>();
			global::Game.AssertNotNull(service);
			for (int i = 0; i < order.MarkerGUIDs.Length; i++)
			{
				QuestMarker questMarker = new QuestMarker();
				// Every marker created by this order receives the same EmpireIndexes array, quest
				// instance, step name, reveal flag and marker type; only the GUID and the bound
				// target differ.
				questMarker.EmpireIndexes = order.EmpireIndexes;
				questMarker.QuestInstanceID = order.QuestInstanceID;
				questMarker.BoundTargetGUID = order.BoundTargetGUIDs[i];
				questMarker.GUID = order.MarkerGUIDs[i];
				questMarker.StepName = order.StepName;
				questMarker.RevealsLocation = order.RevealsLocation;
				questMarker.MarkerType = order.MarkerType;
				// Each marker is loaded and then initialized before it is handed to the quest
				// service.
				questMarker.Load();
				questMarker.Initialize();
				service.Register(questMarker);
			}
		}
		yield break;
	}

	/// <summary>
	/// Adds order.Quantity to the tradable whose UID matches the order.
	/// </summary>
	private System.Collections.IEnumerator AddTradableQuantityProcessor(OrderAddTradableQuantity order)
	{
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(service);
		Tradable tradable;
		if (!service.TryGetTradableByUID(order.TradableUID, out tradable))
		{
			// The log names both the processor's type and the order's type next to the UID that
			// was not found.
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Tradable #{2}", GetType(), order.GetType(), order.TradableUID);
			yield break;
		}
		tradable.AddQuantity(order.Quantity);
	}
}
