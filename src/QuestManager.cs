/*
 * Maps one game object to a lazy sequence of related objects or plain values, such as owned
 * systems, fleets, neighbours, names or GUIDs. Most methods build a QuestTargetEntity holding only
 * the candidate's GUID and pass it to questManagementService.Target.IsQuestTargetFree, so objects
 * already held as quest targets drop out of the results. Nearly all of them are iterator methods,
 * so the asserts, service lookups and agency reads inside them run only when enumeration starts,
 * not when the method is called. The methods that take a GameEvent test it against an event type
 * with `as` and yield nothing when it does not match. The name, GUID and number queries pass their
 * value through without the free-target check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities;
using UnityEngine;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
	/// <summary>
	/// Yields each colonized system of the minor empire whose GUID is free, in the order of the
	/// interior agency's list. The assert and the agency lookup fire on the first MoveNext, not at
	/// the call.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryColonizedStarSystemsFromMinorEmpire(MinorEmpire minorEmpire)
	{
		global::Game.AssertNotNull(minorEmpire);
		DepartmentOfTheInterior agency = minorEmpire.GetAgency<DepartmentOfTheInterior>();
		ReadOnlyCollection<ColonizedStarSystem> colonizedStarSystems = agency.ColonizedStarSystems;
		for (int indexColonizedStarSystem = 0; indexColonizedStarSystem < colonizedStarSystems.Count; indexColonizedStarSystem++)
		{
			ColonizedStarSystem colonizedStarSystem = colonizedStarSystems[indexColonizedStarSystem];
			// The entity carries only the GUID, and that GUID is the whole key for the free check.
			// A system that is already reserved is skipped, and the loop goes on to the next one.
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = colonizedStarSystem.GUID
			}))
			{
				yield return colonizedStarSystem;
			}
		}
		yield break;
	}

	/// <summary>
	/// Same walk and filter as the minor-empire version, reading the pirate empire's interior
	/// agency instead.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryColonizedStarSystemsFromPirateEmpire(PirateEmpire pirateEmpire)
	{
		global::Game.AssertNotNull(pirateEmpire);
		DepartmentOfTheInterior agency = pirateEmpire.GetAgency<DepartmentOfTheInterior>();
		ReadOnlyCollection<ColonizedStarSystem> colonizedStarSystems = agency.ColonizedStarSystems;
		for (int indexColonizedStarSystem = 0; indexColonizedStarSystem < colonizedStarSystems.Count; indexColonizedStarSystem++)
		{
			ColonizedStarSystem colonizedStarSystem = colonizedStarSystems[indexColonizedStarSystem];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = colonizedStarSystem.GUID
			}))
			{
				yield return colonizedStarSystem;
			}
		}
		yield break;
	}

	/// <summary>
	/// Yields at most one constellation, the one holding the system's node, and nothing if that
	/// constellation is already a target.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		global::Game.AssertNotNull(colonizedStarSystem);
		Constellation constellation = colonizedStarSystem.Node.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}
		yield break;
	}

	/// <summary>
	/// At most one result: the node's own constellation, if it is free.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromStarSystemNode(StarSystemNode starSystem)
	{
		global::Game.AssertNotNull(starSystem);
		Constellation constellation = starSystem.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}
		yield break;
	}

	/// <summary>
	/// Same single-result lookup as the star-system version, starting from any game node.
	/// </summary>
	private IEnumerable<Constellation> QueryConstellationFromGameNode(GameNode gameNode)
	{
		global::Game.AssertNotNull(gameNode);
		Constellation constellation = gameNode.Constellation;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = constellation.GUID
		}))
		{
			yield return constellation;
		}
		yield break;
	}

	/// <summary>
	/// Has no assert, so a null planet throws at the Count read on the first enumeration. Free
	/// curiosities are yielded in list order.
	/// </summary>
	private IEnumerable<Curiosity> QueryCuriositiesFromPlanet(Planet planet)
	{
		for (int curiosityIndex = 0; curiosityIndex < planet.Curiosities.Count; curiosityIndex++)
		{
			Curiosity curiosity = planet.Curiosities[curiosityIndex];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = curiosity.GUID
			}))
			{
				yield return curiosity;
			}
		}
		yield break;
	}

	/// <summary>
	/// Both conditions must hold: the GUID must be free, and the entity repository must resolve it.
	/// The free check runs first, so an unknown but free GUID yields an empty sequence. The
	/// repository service is fetched again on every enumeration.
	/// </summary>
	private IEnumerable<IGameEntity> QueryEntityFromGuid(ulong guid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		IGameEntity gameEntity;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = guid
		}) && gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
		{
			yield return gameEntity;
		}
		yield break;
	}

	/// <summary>
	/// Yields exactly one value, the faction name, with no free-target filter.
	/// </summary>
	private IEnumerable<string> QueryFactionNameFromEmpire(MajorEmpire empire)
	{
		yield return empire.Faction.Name;
		yield break;
	}

	/// <summary>
	/// Same as the major-empire version, for a minor empire.
	/// </summary>
	private IEnumerable<string> QueryFactionNameFromMinorEmpire(MinorEmpire empire)
	{
		yield return empire.Faction.Name;
		yield break;
	}

	/// <summary>
	/// Events that do not implement IEventOnFleet, or that carry a null fleet, give an empty
	/// sequence rather than an error.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		IEventOnFleet eventOnFleet = gameEvent as IEventOnFleet;
		if (eventOnFleet != null && eventOnFleet.Fleet != null)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = eventOnFleet.Fleet.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return eventOnFleet.Fleet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Walks every fleet of the empire's defense agency and keeps only those whose GUID is not
	/// already a quest target.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetsFromEmpire(MajorEmpire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		foreach (Fleet fleet in agency.Fleets)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = fleet.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return fleet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Same fleet filter as the major-empire version, over the minor empire's defense agency.
	/// </summary>
	private IEnumerable<Fleet> QueryFleetsFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		foreach (Fleet fleet in agency.Fleets)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = fleet.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return fleet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Two filters apply in order. The design must first pass CanBeEditedBy for this empire, and
	/// only then is the free-target check made, so designs that fail the first test never reach the
	/// second.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignsFromEmpire(MajorEmpire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		foreach (ShipDesign shipDesign in agency.AvailableShipDesigns)
		{
			if (shipDesign.CanBeEditedBy(empire))
			{
				QuestTargetEntity target = new QuestTargetEntity
				{
					GUID = shipDesign.GUID
				};
				if (this.questManagementService.Target.IsQuestTargetFree(target))
				{
					yield return shipDesign;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Same two-stage filter for a minor empire's available designs.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignsFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		foreach (ShipDesign shipDesign in agency.AvailableShipDesigns)
		{
			if (shipDesign.CanBeEditedBy(empire))
			{
				QuestTargetEntity target = new QuestTargetEntity
				{
					GUID = shipDesign.GUID
				};
				if (this.questManagementService.Target.IsQuestTargetFree(target))
				{
					yield return shipDesign;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Builds the module list once when enumeration begins and yields every entry, duplicates
	/// included, with no free-target check.
	/// </summary>
	private IEnumerable<ModuleDefinition> QueryModulesFromShipDesign(ShipDesign shipDesign)
	{
		List<ModuleDefinition> modules = shipDesign.BuildModuleList();
		foreach (ModuleDefinition module in modules)
		{
			yield return module;
		}
		yield break;
	}

	/// <summary>
	/// Single value, the design's Name, not filtered.
	/// </summary>
	private IEnumerable<string> QueryNameFromShipDesign(ShipDesign shipDesign)
	{
		yield return shipDesign.Name;
		yield break;
	}

	/// <summary>
	/// Each GUID query yields exactly one value. Its assert fires on the first MoveNext rather than
	/// when the method is called.
	/// </summary>
	private IEnumerable<ulong> QueryGUIDFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		global::Game.AssertNotNull(colonizedStarSystem);
		yield return colonizedStarSystem.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromCuriosity(Curiosity curiosity)
	{
		global::Game.AssertNotNull(curiosity);
		yield return curiosity.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromFleet(Fleet fleet)
	{
		global::Game.AssertNotNull(fleet);
		yield return fleet.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromHero(Hero hero)
	{
		global::Game.AssertNotNull(hero);
		yield return hero.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromShip(Ship ship)
	{
		global::Game.AssertNotNull(ship);
		yield return ship.GUID;
		yield break;
	}

	/// <summary>
	/// Unlike the other GUID queries, this one has no assert, so a null node throws when the GUID
	/// is read.
	/// </summary>
	private IEnumerable<ulong> QueryGUIDFromSpecialNode(SpecialNode specialNode)
	{
		yield return specialNode.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromStarSystemNode(StarSystemNode systemNode)
	{
		global::Game.AssertNotNull(systemNode);
		yield return systemNode.GUID;
		yield break;
	}

	private IEnumerable<ulong> QueryGUIDFromPlanet(Planet planet)
	{
		global::Game.AssertNotNull(planet);
		yield return planet.GUID;
		yield break;
	}

	/// <summary>
	/// Looks up the hangar through the defense agency of the system's own empire. If that empire
	/// has no defense agency, the sequence is empty. The returned hangar itself is used without a
	/// null check.
	/// </summary>
	private IEnumerable<Hangar> QueryHangarFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		global::Game.AssertNotNull(colonizedStarSystem);
		DepartmentOfDefense defenseAgency = colonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		if (defenseAgency != null)
		{
			Hangar hangar = defenseAgency.GetHangar(colonizedStarSystem);
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = hangar.GUID
			}))
			{
				yield return hangar;
			}
		}
		yield break;
	}

	/// <summary>
	/// Only the education agency's ActiveHeroes are considered, and each one is filtered on its own
	/// GUID.
	/// </summary>
	private IEnumerable<Hero> QueryHeroesFromEmpire(MajorEmpire empire)
	{
		DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
		foreach (Hero hero in agency.ActiveHeroes)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = hero.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return hero;
			}
		}
		yield break;
	}

	/// <summary>
	/// Checks the hero ship's GUID, not the hero's. A free hero can therefore still yield nothing
	/// when its ship is already a target.
	/// </summary>
	private IEnumerable<HeroShip> QueryHeroShipFromHero(Hero hero)
	{
		QuestTargetEntity target = new QuestTargetEntity
		{
			GUID = hero.HeroShip.GUID
		};
		if (this.questManagementService.Target.IsQuestTargetFree(target))
		{
			yield return hero.HeroShip;
		}
		yield break;
	}

	/// <summary>
	/// Reads HomeSystem without a null check, so an empire without one throws when its GUID is
	/// read.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryHomeColonizedStarSystemFromEmpire(MajorEmpire empire)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		ColonizedStarSystem colonizedStarSystem = agency.HomeSystem;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedStarSystem.GUID
		}))
		{
			yield return colonizedStarSystem;
		}
		yield break;
	}

	/// <summary>
	/// Same home-system lookup for a minor empire, also without a null check.
	/// </summary>
	private IEnumerable<ColonizedStarSystem> QueryHomeColonizedStarSystemFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		ColonizedStarSystem colonizedStarSystem = agency.HomeSystem;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedStarSystem.GUID
		}))
		{
			yield return colonizedStarSystem;
		}
		yield break;
	}

	/// <summary>
	/// Yields the home system node if it is free. No null check is made here, unlike the
	/// minor-empire variant further down.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryHomeStarSystemFromEmpire(MajorEmpire empire)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		StarSystemNode starSystem = agency.HomeSystemNode;
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = starSystem.GUID
		}))
		{
			yield return starSystem;
		}
		yield break;
	}

	/// <summary>
	/// The starting position is found by casting empire.Index to int, indexing
	/// Galaxy.StartingPositions and casting the entry to NodePosition. An index outside the list
	/// throws on enumeration. A missing positioning service, or a position with no game node,
	/// yields nothing.
	/// </summary>
	private IEnumerable<GameNode> QueryStartingNodeFromEmpire(MajorEmpire empire)
	{
		NodePosition startingPosition = (NodePosition)base.Game.Galaxy.StartingPositions[(int)empire.Index];
		IPositioningService positioningService = Services.GetService<IPositioningService>();
        if (positioningService != null)
		{
            GameNode node = positioningService.GetGameNode(startingPosition);
            if (node != null)
			{
                if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
                {
                    GUID = node.GUID
                }))
                {
                    yield return node;
                }
			}
		}
		yield break;
	}

	/// <summary>
	/// A null HomeSystemNode yields an empty sequence instead of throwing.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryHomeStarSystemFromMinorEmpire(MinorEmpire empire)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		StarSystemNode starSystem = agency.HomeSystemNode;
		if (starSystem != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = starSystem.GUID
			}))
			{
				yield return starSystem;
			}
		}
		yield break;
	}

	/// <summary>
	/// Mirrors the major-empire starting-node lookup, using the minor empire's Index into the same
	/// StartingPositions list.
	/// </summary>
	private IEnumerable<GameNode> QueryStartingNodeFromMinorEmpire(MinorEmpire empire)
	{
		NodePosition startingPosition = (NodePosition)base.Game.Galaxy.StartingPositions[(int)empire.Index];
		IPositioningService positioningService = Services.GetService<IPositioningService>();
        if (positioningService != null)
		{
            GameNode node = positioningService.GetGameNode(startingPosition);
            if (node != null)
			{
                if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
                {
                    GUID = node.GUID
                }))
                {
                    yield return node;
                }
            }
		}
		yield break;
	}

	/// <summary>
	/// Unwraps the colonized planet to its underlying Planet and filters on that planet's GUID.
	/// </summary>
	private IEnumerable<Planet> QueryPlanetFromColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
		{
			GUID = colonizedPlanet.Planet.GUID
		}))
		{
			yield return colonizedPlanet.Planet;
		}
		yield break;
	}

	/// <summary>
	/// Yields the revealed share of nodes as a whole percentage rounded down. A ratio of 0.456
	/// gives 45.6 and then 45, and a ratio of 1 gives 100.
	/// </summary>
	private IEnumerable<int> QueryRevealedNodePercentageFromEmpire(MajorEmpire majorEmpire)
	{
		DepartmentOfTheInterior doti = majorEmpire.GetAgency<DepartmentOfTheInterior>();
		global::Game.AssertNotNull(doti);
		float ratio = doti.GetNodesExplorationProgressRatio(EntityExploration.State.Revealed);
		int percentage = Mathf.FloorToInt(ratio * 100f);
		yield return percentage;
		yield break;
	}

	/// <summary>
	/// Yields every member of the empire's alliance that is a MajorEmpire other than the empire
	/// itself. There is no free-target filter here. A missing alliance service, or an empire with
	/// no alliance, gives an empty sequence.
	/// </summary>
	private IEnumerable<MajorEmpire> QueryAlliesFromEmpire(MajorEmpire empire)
	{
		DepartmentOfForeignAffairs foreignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		global::Game.AssertNotNull(foreignAffairs);
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        if (allianceRepositoryService != null)
		{
            Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);
            if (alliance != null)
			{
                foreach (AllianceEmpire allianceEmpire in alliance)
				{
                    MajorEmpire ally = allianceEmpire.Empire as MajorEmpire;
                    if (ally != null && ally != empire)
					{
                        yield return ally;
                    }
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Uses ShipsIncludingHero, so a hero's ship is among the candidates, and each ship is filtered
	/// on its own GUID.
	/// </summary>
	private IEnumerable<Ship> QueryShipsFromHangar(Hangar hangar)
	{
		foreach (Ship ship in hangar.ShipsIncludingHero)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = ship.GUID
			}))
			{
				yield return ship;
			}
		}
		yield break;
	}

	/// <summary>
	/// Same ship filter as the hangar version, read from the fleet's ShipsIncludingHero.
	/// </summary>
	private IEnumerable<Ship> QueryShipsFromFleet(Fleet fleet)
	{
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = ship.GUID
			}))
			{
				yield return ship;
			}
		}
		yield break;
	}

	/// <summary>
	/// Filters on the design's GUID, so every ship built from a reserved design yields nothing.
	/// </summary>
	private IEnumerable<ShipDesign> QueryShipDesignFromShip(Ship ship)
	{
		QuestTargetEntity target = new QuestTargetEntity
		{
			GUID = ship.ShipDesign.GUID
		};
		if (this.questManagementService.Target.IsQuestTargetFree(target))
		{
			yield return ship.ShipDesign;
		}
		yield break;
	}

	/// <summary>
	/// Yields the system's star node if that node's GUID is free.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemNodeFromColonizedStarSystem(ColonizedStarSystem system)
	{
		QuestTargetEntity target = new QuestTargetEntity
		{
			GUID = system.Node.GUID
		};
		if (this.questManagementService.Target.IsQuestTargetFree(target))
		{
			yield return system.Node;
		}
		yield break;
	}

	/// <summary>
	/// Walks the commerce agency's trading companies and keeps the free ones.
	/// </summary>
	private IEnumerable<TradingCompany> QueryTradeCompaniesFromEmpire(MajorEmpire empire)
	{
		DepartmentOfCommerce dptOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		foreach (TradingCompany tradingCompany in dptOfCommerce.TradingCompanies)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = tradingCompany.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return tradingCompany;
			}
		}
		yield break;
	}

	/// <summary>
	/// This is not an iterator, so the service lookup and the assert run at the call. The hacking
	/// service's sequence is returned as it is, with no free-target filter.
	/// </summary>
	private IEnumerable<HackingBeacon> QueryBeaconsFromEmpire(MajorEmpire empire)
	{
		IHackingService hackingService = Services.GetService<IHackingService>();
		global::Game.AssertNotNull(hackingService);
		return hackingService.GetEmpireHackingBeacons(empire);
	}

	/// <summary>
	/// Single value, the beacon's game node, not filtered.
	/// </summary>
	private IEnumerable<GameNode> QueryGameNodeFromBeacon(HackingBeacon beacon)
	{
		yield return beacon.GameNode;
		yield break;
	}

	/// <summary>
	/// Yields the law definition's Name property as it is.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromActiveLaw(ActiveLaw law)
	{
		yield return law.LawDefinition.Name;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromFleet(Fleet fleet)
	{
		yield return fleet.LocalizedName;
		yield break;
	}

	/// <summary>
	/// Floors the value before formatting, so 3.7 becomes "3" and -1.2 becomes "-2".
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromFloat(float value)
	{
		yield return Mathf.Floor(value).ToString();
		yield break;
	}

	/// <summary>
	/// Plain ToString of the integer, with no rounding step.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromInt(int value)
	{
		yield return value.ToString();
		yield break;
	}

	/// <summary>
	/// The assert fires on first enumeration, and then the constellation's LocalizedName is
	/// yielded.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromConstellation(Constellation constellation)
	{
		global::Game.AssertNotNull(constellation);
		string result = constellation.LocalizedName;
		yield return result;
		yield break;
	}

	/// <summary>
	/// Yields the curiosity's Name property, because Curiosity is not read through a LocalizedName
	/// here.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromCuriosity(Curiosity curiosity)
	{
		global::Game.AssertNotNull(curiosity);
		string result = curiosity.Name;
		yield return result;
		yield break;
	}

	/// <summary>
	/// Single localized hero name; the null assert runs when enumeration starts.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromHero(Hero hero)
	{
		global::Game.AssertNotNull(hero);
		string result = hero.LocalizedName;
		yield return result;
		yield break;
	}

	/// <summary>
	/// Accepts any Empire, so major, minor and pirate empires all share this lookup.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromEmpire(Empire empire)
	{
		global::Game.AssertNotNull(empire);
		string result = empire.LocalizedName;
		yield return result;
		yield break;
	}

	/// <summary>
	/// Localized design name, unlike QueryNameFromShipDesign, which yields Name.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromShipDesign(ShipDesign shipDesign)
	{
		global::Game.AssertNotNull(shipDesign);
		string result = shipDesign.LocalizedName;
		yield return result;
		yield break;
	}

	/// <summary>
	/// These single-value name lookups have no assert, so a null argument throws when the property
	/// is read.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromGameNode(GameNode node)
	{
		yield return node.LocalizedName;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromColonizedStarSystem(ColonizedStarSystem system)
	{
		yield return system.LocalizedName;
		yield break;
	}

	private IEnumerable<string> QueryLocalizedNameFromPlanet(Planet planet)
	{
		yield return planet.LocalizedName;
		yield break;
	}

	/// <summary>
	/// Yields UniquePlanetName, which is a separate property from LocalizedName.
	/// </summary>
	private IEnumerable<string> QueryUniquePlanetNameFromPlanet(Planet planet)
	{
		yield return planet.UniquePlanetName;
		yield break;
	}

	/// <summary>
	/// Single localized company name, not filtered.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromTradeCompany(TradingCompany company)
	{
		yield return company.LocalizedName;
		yield break;
	}

	/// <summary>
	/// Reads each link from this node's side. If the node is ExtremityNode1, the neighbour is
	/// ExtremityNode2; otherwise ExtremityNode1 is taken as the neighbour. Special nodes and
	/// reserved nodes are skipped. For links A–B and C–A seen from A, the result is B, then C. Two
	/// links to the same node yield that node twice.
	/// </summary>
	private IEnumerable<GameNode> QueryNeighboursFromStarSystemNode(StarSystemNode starSystem)
	{
		global::Game.AssertNotNull(starSystem);
		for (int indexLink = 0; indexLink < starSystem.Links.Count; indexLink++)
		{
			Link link = starSystem.Links[indexLink];
			if (link.ExtremityNode1 == starSystem)
			{
				// Special nodes are excluded before the free check, so they never reach the target
				// service.
				if (!(link.ExtremityNode2 is SpecialNode) && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = link.ExtremityNode2.GUID
				}))
				{
					yield return link.ExtremityNode2;
				}
			}
			else if (!(link.ExtremityNode1 is SpecialNode) && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = link.ExtremityNode1.GUID
			}))
			{
				yield return link.ExtremityNode1;
			}
		}
		yield break;
	}

	/// <summary>
	/// Events that do not implement IEventOnPlanet, or that carry a null planet, yield nothing.
	/// </summary>
	private IEnumerable<Planet> QueryPlanetFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		IEventOnPlanet eventOnPlanet = gameEvent as IEventOnPlanet;
		if (eventOnPlanet != null && eventOnPlanet.Planet != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnPlanet.Planet.GUID
			}))
			{
				yield return eventOnPlanet.Planet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Yields every free planet of the system, in the order of its Planets list.
	/// </summary>
	private IEnumerable<Planet> QueryPlanetsFromStarSystemNode(StarSystemNode starSystem)
	{
		global::Game.AssertNotNull(starSystem);
		for (int indexPlanet = 0; indexPlanet < starSystem.Planets.Count; indexPlanet++)
		{
			Planet planet = starSystem.Planets[indexPlanet];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = planet.GUID
			}))
			{
				yield return planet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Draws one index from Next(0, Count) with a new seed from GetNextRandomSeed, so each
	/// enumeration can pick a different planet. If the chosen planet is already a target, nothing
	/// is yielded and no other planet is tried. An empty system yields nothing and uses no seed.
	/// </summary>
	private IEnumerable<Planet> QueryAnyPlanetFromStarSystemNode(StarSystemNode starSystem)
	{
		global::Game.AssertNotNull(starSystem);
		if (starSystem.Planets.Count > 0)
		{
			Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(GetNextRandomSeed());
			int randomValue = random.Next(0, starSystem.Planets.Count);
			Planet planet = starSystem.Planets[randomValue];
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = planet.GUID
			}))
			{
				yield return planet;
			}
		}
		yield break;
	}

	/// <summary>
	/// Only EventOnPolitics matches, and the name is yielded without a free check.
	/// </summary>
	private IEnumerable<string> QueryPoliticsNameFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		EventOnPolitics politicsEvent = gameEvent as EventOnPolitics;
		if (politicsEvent != null)
		{
			yield return politicsEvent.Politics.Name;
		}
		yield break;
	}

	/// <summary>
	/// Only EventOnPopulation matches, and it yields its Affinity string.
	/// </summary>
	private IEnumerable<string> QueryPopulationAffinityFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		EventOnPopulation populationEvent = gameEvent as EventOnPopulation;
		if (populationEvent != null)
		{
			yield return populationEvent.Affinity;
		}
		yield break;
	}

	/// <summary>
	/// Only EventOnResource matches, and it yields the resource name.
	/// </summary>
	private IEnumerable<string> QueryResourceNameFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		EventOnResource resourceEvent = gameEvent as EventOnResource;
		if (resourceEvent != null)
		{
			yield return resourceEvent.ResourceName;
		}
		yield break;
	}

	/// <summary>
	/// Has no assert. A null event fails the `as` test and so yields nothing. An instigator that is
	/// not an Empire produces one null element rather than an empty sequence.
	/// </summary>
	private IEnumerable<Empire> QueryInstigatorFromGameEvent(GameEvent gameEvent)
	{
		EmpireEvent empireEvent = gameEvent as EmpireEvent;
		if (empireEvent != null)
		{
			yield return empireEvent.Instigator as Empire;
		}
		yield break;
	}

	/// <summary>
	/// The star-system interface is tried first. The game-node path runs only when that whole first
	/// check fails, for instance when the event's star-system node is null or is a SpecialNode.
	/// Both paths exclude special nodes and nodes that are already targets.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		IEventOnStarSystemNode eventOnStarSystem = gameEvent as IEventOnStarSystemNode;
		IEventOnGameNode eventOnGameNode = gameEvent as IEventOnGameNode;
		if (eventOnStarSystem != null && eventOnStarSystem.StarSystemNode != null && !(eventOnStarSystem.StarSystemNode is SpecialNode))
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnStarSystem.StarSystemNode.GUID
			}))
			{
				yield return eventOnStarSystem.StarSystemNode;
			}
		}
		else if (eventOnGameNode != null)
		{
			StarSystemNode gameNodeStarSystem = eventOnGameNode.GameNode as StarSystemNode;
			if (gameNodeStarSystem != null && !(gameNodeStarSystem is SpecialNode))
			{
				if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
				{
					GUID = gameNodeStarSystem.GUID
				}))
				{
					yield return gameNodeStarSystem;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Mirrors the star-system lookup. The special-node interface is tried first, and then the
	/// event's game node is used if it is a SpecialNode.
	/// </summary>
	private IEnumerable<SpecialNode> QuerySpecialNodeFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		IEventOnSpecialNode eventOnSpecialNode = gameEvent as IEventOnSpecialNode;
		IEventOnGameNode eventOnGameNode = gameEvent as IEventOnGameNode;
		if (eventOnSpecialNode != null && eventOnSpecialNode.SpecialNode != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnSpecialNode.SpecialNode.GUID
			}))
			{
				yield return eventOnSpecialNode.SpecialNode;
			}
		}
		else if (eventOnGameNode != null)
		{
			SpecialNode gameNodeSpecial = eventOnGameNode.GameNode as SpecialNode;
			if (gameNodeSpecial != null && this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = gameNodeSpecial.GUID
			}))
			{
				yield return gameNodeSpecial;
			}
		}
		yield break;
	}

	/// <summary>
	/// Takes any game node the event carries, special nodes included, as long as it is free.
	/// </summary>
	private IEnumerable<GameNode> QueryGameNodeFromGameEvent(GameEvent gameEvent)
	{
		global::Game.AssertNotNull(gameEvent);
		IEventOnGameNode eventOnStarSystem = gameEvent as IEventOnGameNode;
		if (eventOnStarSystem != null && eventOnStarSystem.GameNode != null)
		{
			if (this.questManagementService.Target.IsQuestTargetFree(new QuestTargetEntity
			{
				GUID = eventOnStarSystem.GameNode.GUID
			}))
			{
				yield return eventOnStarSystem.GameNode;
			}
		}
		yield break;
	}

	/// <summary>
	/// The StarSystemNodes list can contain special nodes, and they are skipped here.
	/// QuerySpecialNodesFromConstellation returns them instead.
	/// </summary>
	private IEnumerable<StarSystemNode> QueryStarSystemsFromConstellation(Constellation constellation)
	{
		foreach (StarSystemNode starSystem in constellation.StarSystemNodes)
		{
			if (!(starSystem is SpecialNode))
			{
				QuestTargetEntity target = new QuestTargetEntity
				{
					GUID = starSystem.GUID
				};
				if (this.questManagementService.Target.IsQuestTargetFree(target))
				{
					yield return starSystem;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Reads the constellation's separate SpecialNodes list and keeps the free ones.
	/// </summary>
	private IEnumerable<SpecialNode> QuerySpecialNodesFromConstellation(Constellation constellation)
	{
		foreach (SpecialNode specialNode in constellation.SpecialNodes)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = specialNode.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return specialNode;
			}
		}
		yield break;
	}

	/// <summary>
	/// Covers every game node of the constellation without any type filter, only the free-target
	/// check.
	/// </summary>
	private IEnumerable<GameNode> QueryGameNodesFromConstellation(Constellation constellation)
	{
		foreach (GameNode gameNode in constellation.GameNodes)
		{
			QuestTargetEntity target = new QuestTargetEntity
			{
				GUID = gameNode.GUID
			};
			if (this.questManagementService.Target.IsQuestTargetFree(target))
			{
				yield return gameNode;
			}
		}
		yield break;
	}

	/// <summary>
	/// The droppable queries unwrap a single value and do no free-target check.
	/// </summary>
	private IEnumerable<string> QueryStringFromStringDroppable(DroppableString droppable)
	{
		yield return droppable.Value;
		yield break;
	}

	private IEnumerable<int> QueryIntFromIntDroppable(DroppableInteger droppable)
	{
		yield return droppable.Value;
		yield break;
	}

	private IEnumerable<string> QueryNameFromHeroReference(DroppableReferenceHero droppable)
	{
		yield return droppable.Name;
		yield break;
	}

	/// <summary>
	/// Yields the Name of the referenced constructible element, not a localized string.
	/// </summary>
	private IEnumerable<string> QueryNameFromTechnologyReference(DroppableReferenceTechnology droppable)
	{
		yield return droppable.ConstructibleElement.Name;
		yield break;
	}

	/// <summary>
	/// Localized resource name taken straight from the droppable.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromDroppableResource(DroppableResource droppable)
	{
		yield return droppable.LocalizedResourceName;
		yield break;
	}

	/// <summary>
	/// Localized counterpart of QueryNameFromTechnologyReference, read from the droppable's
	/// LocalizedReferenceName.
	/// </summary>
	private IEnumerable<string> QueryLocalizedNameFromDroppableTechnology(DroppableReferenceTechnology droppable)
	{
		yield return droppable.LocalizedReferenceName;
		yield break;
	}
}
