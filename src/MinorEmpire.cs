/*
 * Runs a minor-faction empire that can be self-owned, integrated into another empire, or dead.
 * SetOwner records the owner and the ownership type; under integration, Color follows the owner.
 * IntegrateTo and Eliminate set relation states with every other non-basic empire and raise
 * events. IntegrateTo also hands this minor's fleets to the new owner. The minor trait descriptors
 * are added to each empire whose relation grants SharedEmpireTraits, tracked by empire index in
 * empiresWithBonus, and recomputed whenever a relation state changes. OnLoadGame rebuilds the
 * bonuses, restores the owner and registers with the minor management service; OnRelease undoes
 * the subscriptions and the registration.
 */
#region Using Clauses
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;
#endregion

/// <summary>
/// Version 1 added the EmpiresWithBonus element, and version 2 added the owner index and ownership
/// type attributes. Older saves skip whatever is newer than their version.
/// </summary>
[SerializationVersion(2)]
public class MinorEmpire : Empire
{
	private Color color;
	/// <summary>
	/// Holds -1 when no owner was recorded. It is filled from Owner when saving and read in
	/// OnLoadGame to restore Owner.
	/// </summary>
	private int ownerEmpireIndex = -1;
	/// <summary>
	/// Indices of the empires that currently carry this faction's trait descriptors. They are saved
	/// so these bonuses can be stripped again after a load.
	/// </summary>
	private List<int> empiresWithBonus = new List<int>();

	public MinorEmpire(GameEntityGUID guid, StaticString name, MinorFaction faction, int colorIndex)
		: base(guid, name, faction, colorIndex)
	{
		Diagnostics.Log("[Faction] {0} has faction '{1}'.", name, faction);
	}

	protected MinorEmpire()
	{
	}

	public override Faction Faction
	{
		// Faction always returns MinorFaction, so the two properties cannot disagree.
		get { return this.MinorFaction; }
		protected set
		{
			Game.Assert(value is MinorFaction);
			this.MinorFaction = value as MinorFaction;
		}
	}

	public MinorFaction MinorFaction { get; private set; }

	public override Color Color
	{
		get {
			// Integrated minors show their owner's color, while DefaultColor always keeps their
			// own.
			if (this.OwnershipType == MinorEmpireOwnershipType.Integration)
				return this.Owner.Color;
			return this.color;
		}
		protected set { this.color = value; }
	}

	public override Color DefaultColor
	{
		get { return this.color; }
	}

	public Empire Owner { get; set; }

	public bool IsBeingIntegrated { get; set; }

	public MinorEmpireOwnershipType OwnershipType { get; set; }

    public override string LocalizedName
    {
        get
        {
            GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.Faction.Name);
            if (guiFaction != null)
                return guiFaction.Title;
            // Falls back to the internal Name when the GUI has no entry for the faction.
            return this.Name;
        }
    }

    public Cyrotor.StaticString OffenseProgram { get; set; }

    public Cyrotor.StaticString DefenseProgram { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		uint version = versionProvider.GetVersionNumber();
		if (version >= 2)
		{
			// When saving, the index is first refreshed from Owner. When loading, the serializer's
			// return value overwrites it. A self-owned minor has Owner set to itself by SetOwner,
			// so it saves its own index, not -1.
			this.ownerEmpireIndex = (this.Owner != null) ? this.Owner.Index : -1;
			this.ownerEmpireIndex = serializer.SerializeAttribute<int>("OwnerEmpireIndex", this.ownerEmpireIndex);
			this.OwnershipType = serializer.SerializeAttribute<MinorEmpireOwnershipType>("OwnershipType", this.OwnershipType);
		}

		this.OffenseProgram = serializer.SerializeAttribute<StaticString>("OffenseProgram", this.OffenseProgram);
		this.DefenseProgram = serializer.SerializeAttribute<StaticString>("DefenseProgram", this.DefenseProgram);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			this.empiresWithBonus = serializer.SerializeElement<int>("EmpiresWithBonus", this.empiresWithBonus);
			if (version == 1)
			{
				// Version 1 files store a HasBeenIntegrated element after EmpiresWithBonus, and it
				// is skipped here. Version 0 files carry neither element.
				serializer.Skip("HasBeenIntegrated");
			}
		}
	}

	public void IntegrateTo(Empire newOwnerEmpire)
	{
		// The owner is set first, so the color and the system nodes already reflect the
		// integration when the notifications below go out.
		SetOwner(newOwnerEmpire, MinorEmpireOwnershipType.Integration);
		
		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();

		IGameService gameService = Services.GetService<IGameService>();
		Game.Assert(!(gameService == null));
		Game game = gameService.Game as Game;

		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);

		// Visits every empire except this one and any BasicEmpire. Non-owners get Dead on both
		// sides and a dead event, while the new owner gets Integrated on both sides. The state
		// changes pass emitEvent false, and one event per empire is raised explicitly.
		for (int i = 0; i < game.Empires.Length; i++)
		{
			Empire empiresToNotify = game.Empires[i];
			if (empiresToNotify == this)
				continue;

			if (empiresToNotify is BasicEmpire)
				continue;

			DepartmentOfForeignAffairs doc = empiresToNotify.GetAgency<DepartmentOfForeignAffairs>();

			if (empiresToNotify != newOwnerEmpire)
			{
				// Read before the state change, so the event carries whether the empire knew the
				// minor beforehand.
				bool empireWasKnown = DepartmentOfForeignAffairs.HasDiplomaticAbility(empiresToNotify, this, DiplomaticAbilityDefinition.Names.IsKnown);
				departmentOfForeignAffairs.SetDiplomaticRelationState(empiresToNotify, DiplomaticRelationState.Names.Minor.Dead, emitEvent: false);
				doc.SetDiplomaticRelationState(this, DiplomaticRelationState.Names.Minor.Dead, emitEvent: false);
				// If the new owner is not a MajorEmpire, this argument is null.
				eventService.Notify(new EventMinorEmpireDead(empiresToNotify, newOwnerEmpire as MajorEmpire, this, empireWasKnown));
			}
			else
			{
				departmentOfForeignAffairs.SetDiplomaticRelationState(empiresToNotify, DiplomaticRelationState.Names.Minor.Integrated, emitEvent: false);
				doc.SetDiplomaticRelationState(this, DiplomaticRelationState.Names.Minor.Integrated, emitEvent: false);
				eventService.Notify(new EventMinorEmpireIntegrated(empiresToNotify, this));
			}
		}

		DepartmentOfDevelopment departmentOfDevelopment = GetAgency<DepartmentOfDevelopment>();
		departmentOfDevelopment.OnEmpireIntegrated();

		DepartmentOfDefense departmentOfDefense = GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		DepartmentOfLabour departmentOfLabour = GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		DepartmentOfDefense newEmpireDod = newOwnerEmpire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(newEmpireDod);
		IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
		Game.AssertNotNull(fleetMissionManagementService);
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);

		// Walks backwards, so removing a fleet from Fleets inside the loop does not shift entries
		// not yet visited.
		for (int nFleet = departmentOfDefense.Fleets.Count - 1; nFleet >= 0; nFleet--)
		{
			Fleet fleet = departmentOfDefense.Fleets[nFleet];
			fleetMissionManagementService.UnassignFleet(fleet.GUID);
			// A fleet outside an encounter moves now: actions it started are cancelled, it changes
			// department and BaseEmpire, and its influence is refreshed. A fleet in an encounter
			// is queued instead, together with its current node position.
			if (!fleet.IsInEncounter)
			{
				departmentOfLabour.ClientCancelActions(action => action.Initiator == fleet);
				departmentOfDefense.RemoveFleet(fleet);
				newEmpireDod.AddFleet(fleet);
				fleet.BaseEmpire = newOwnerEmpire;
				fleet.RefreshInfluence(false);
			}
			else
			{
				FleetPendingTransfer transfer = new FleetPendingTransfer(fleet, newOwnerEmpire);
				minorManagementService.AddFleetPendingTransfer(transfer);
			}
		}
	}

	public void Eliminate(MajorEmpire attacker)
	{
		// The minor becomes its own owner with type Dead. Unlike IntegrateTo, no fleets move, and
		// every other non-basic empire gets Dead plus a razed event naming the attacker.
		SetOwner(this, MinorEmpireOwnershipType.Dead);

		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();

		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);

		for (int i = 0; i < game.Empires.Length; i++)
		{
			Empire empiresToNotify = game.Empires[i];
			if (empiresToNotify == this)
				continue;

			if (empiresToNotify is BasicEmpire)
				continue;

			bool empireWasKnown = DepartmentOfForeignAffairs.HasDiplomaticAbility(empiresToNotify, (Empire)this, DiplomaticAbilityDefinition.Names.IsKnown);
			DepartmentOfForeignAffairs doc = empiresToNotify.GetAgency<DepartmentOfForeignAffairs>();
			departmentOfForeignAffairs.SetDiplomaticRelationState(empiresToNotify, DiplomaticRelationState.Names.Minor.Dead, false);
			doc.SetDiplomaticRelationState(this, DiplomaticRelationState.Names.Minor.Dead, false);
			eventService.Notify(new EventMinorEmpireRazed(empiresToNotify, attacker, this, empireWasKnown));
		}

		DepartmentOfDevelopment departmentOfDevelopment = this.GetAgency<DepartmentOfDevelopment>();
		departmentOfDevelopment.OnEmpireIntegrated();
	}

	public void SetOwner(Empire owner, MinorEmpireOwnershipType ownershipType)
	{
		this.Owner = owner;
		this.OwnershipType = ownershipType;
		// Only Integration makes each colonized system's node raise a colonization change; other
		// types just store the owner and type.
		if (this.OwnershipType == MinorEmpireOwnershipType.Integration)
		{
			DepartmentOfTheInterior doi = this.GetAgency<DepartmentOfTheInterior>();
			for (int i = 0; i < doi.ColonizedStarSystems.Count; i++)
			{
				doi.ColonizedStarSystems[i].Node.NotifyColonizationChanged();
			}
		}
	}

	public void ApplyFactionBonusesOnEmpire(Empire empire)
	{
		SimulationDescriptor[] descriptors = this.MinorFaction.MinorTrait.Descriptors;
		for (int i = 0; i < descriptors.Length; i++)
		{
			empire.AddDescriptor(descriptors[i], false);
		}
		// The index is added even if it is already present; UpdateEmpireBonuses removes existing
		// bonuses before applying them again.
		this.empiresWithBonus.Add(empire.Index);
	}

	public void RemoveFactionBonusesFromEmpire(Empire empire)
	{
		SimulationDescriptor[] descriptors = this.MinorFaction.MinorTrait.Descriptors;
		for (int i = 0; i < descriptors.Length; i++)
		{
			empire.RemoveDescriptor(descriptors[i]);
		}
		// List.Remove drops only the first matching index.
		this.empiresWithBonus.Remove(empire.Index);
	}

	public override void UpdateGameModifiers(Game game)
	{
		base.UpdateGameModifiers(game);

		IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(simulationDescriptorDatabase);

		SimulationDescriptor simulationDescriptorOfTheGameDifficulty;
		// The descriptor name is built from the difficulty, so a difficulty X looks up
		// "MinorFactionDifficultyX". If no such descriptor exists, nothing is swapped.
		if (simulationDescriptorDatabase.TryGetValue("MinorFactionDifficulty" + (string) game.MinorFactionDifficulty, out simulationDescriptorOfTheGameDifficulty))
			this.SwapDescriptor(simulationDescriptorOfTheGameDifficulty);
	}

	public void UpdateEmpireBonuses(Empire empire)
	{
		// First strips any bonus the empire already has, then adds it back only if the relation
		// grants SharedEmpireTraits. The empire is refreshed either way.
		if (empiresWithBonus.Contains(empire.Index))
		{
			RemoveFactionBonusesFromEmpire(empire);
		}

		DepartmentOfForeignAffairs doFA = this.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation relation = doFA.GetDiplomaticRelation(empire);

		if (relation.HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
		{
			ApplyFactionBonusesOnEmpire(empire);
		}

		empire.Refresh(false);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		// The faction is loaded only after the base load has finished.
		this.MinorFaction.Load();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game gameLoaded)
	{
		yield return base.OnLoadGame(gameLoaded);

		Game game = gameLoaded as Game;

		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.EventRaised += EventService_EventRaised;

		// Rebuilds the bonuses from current relations before subscribing to relation state
		// changes.
		UpdateAllEmpireBonuses(game);
		GetAgency<DepartmentOfForeignAffairs>().DiplomaticRelationStateChange += DepartmentOfForeignAffairs_DiplomaticRelationStateChange;

		// Restores Owner from the saved index with the saved ownership type. With no saved index,
		// the minor becomes self-owned.
		if (this.ownerEmpireIndex != -1)
		{
			Empire[] empires = game.Empires;
			SetOwner(empires[ownerEmpireIndex], OwnershipType);
		}
		else
		{
			SetOwner(this, MinorEmpireOwnershipType.Self);
		}

		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		// Registered last, once the owner is restored; OnRelease unregisters it.
		minorManagementService.RegisterMinorEmpire(this);
	}

	private void UpdateAllEmpireBonuses(Game game)
	{
		Game.AssertNotNull(game);

		// Goes backwards because RemoveFactionBonusesFromEmpire removes entries from
		// empiresWithBonus. Each saved index must be valid in game.Empires.
		for (int i = this.empiresWithBonus.Count - 1; i >= 0; i--)
		{
			this.RemoveFactionBonusesFromEmpire(game.Empires[this.empiresWithBonus[i]]);
		}

		DepartmentOfForeignAffairs doFA = this.GetAgency<DepartmentOfForeignAffairs>();

		for (int empireIdx = 0; empireIdx < game.Empires.Length; empireIdx++)
		{
			Empire empire = game.Empires[empireIdx];

			if (empire == this)
				continue;
			DiplomaticRelation relation = doFA.GetDiplomaticRelation(empire);

			if (relation.HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
			{
				this.ApplyFactionBonusesOnEmpire(empire);
			}

			// Every other empire is refreshed, whether or not it received the bonus.
			empire.Refresh(false);
		}
	}

	protected override void OnRelease()
	{
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		minorManagementService.UnregisterMinorEmpire(this);

		DepartmentOfForeignAffairs doFA = this.GetAgency<DepartmentOfForeignAffairs>();

		// Tolerates a missing foreign affairs agency at release time.
		if (doFA != null)
		{
			doFA.DiplomaticRelationStateChange -= DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}

		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.EventRaised -= EventService_EventRaised;

		base.OnRelease();
	}

	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		this.AddAgency(new DepartmentOfDefense(this));
		this.AddAgency(new DepartmentOfForeignAffairs(this));
		this.AddAgency(new DepartmentOfIndustry(this));
		this.AddAgency(new DepartmentOfLabour(this));
		this.AddAgency(new DepartmentOfTheInterior(this));
		this.AddAgency(new DepartmentOfTheTreasury(this));
		this.AddAgency(new DepartmentOfTransportation(this));
		this.AddAgency(new DepartmentOfScience(this));
		this.AddAgency(new DepartmentOfDevelopment(this));
		this.AddAgency(new DepartmentOfInternalAffairs(this));
		this.AddAgency(new DepartmentOfIntelligence(this));
		this.AddAgency(new DepartmentOfAutomation(this));
		this.AddAgency(new DepartmentOfCommerce(this));
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// A major empire whose vision reaches one of this minor's systems meets it.
		EventEmpireSeen seen = e.RaisedEvent as EventEmpireSeen;
		// Acts only on EventEmpireSeen events where this minor was the one seen and a major empire
		// saw it. A pair that already knows each other is skipped.
		MajorEmpire major = (seen != null && seen.EmpireWhoHasBeenSeen == this) ? seen.EmpireWhoSaw as MajorEmpire : null;
		if (major == null || DepartmentOfForeignAffairs.HasDiplomaticAbility(major, this, DiplomaticAbilityDefinition.Names.IsKnown))
		{
			return;
		}
		// Both sides gain IsKnown before the met event is raised through the sender, which must be
		// an IEventService.
		major.GetAgency<DepartmentOfForeignAffairs>().AddDiplomaticRelationAbility(this, DiplomaticAbilityDefinition.Names.IsKnown);
		this.GetAgency<DepartmentOfForeignAffairs>().AddDiplomaticRelationAbility(major, DiplomaticAbilityDefinition.Names.IsKnown);
		((IEventService)sender).Notify(new EventMinorEmpireMet(major, this, seen.Witness));
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		// Any relation state change with any empire reevaluates that empire's bonuses.
		UpdateEmpireBonuses(e.EmpireWithWhichTheStatusChange);
	}

	#region Nested type: FleetPendingTransfer

	/// <summary>
	/// Records a fleet that was in an encounter during integration, with its destination empire and
	/// its node position at that moment, for the minor management service to transfer later.
	/// </summary>
	public class FleetPendingTransfer
	{
		public FleetPendingTransfer(Fleet fleet, Empire destinationEmpire)
		{
			this.Fleet = fleet;
			this.DestinationEmpire = destinationEmpire;
			this.NodePosition = fleet.NodePosition;
		}

		public Fleet Fleet { get; private set; }

		public Empire DestinationEmpire { get; private set; }

		public NodePosition NodePosition { get; private set; }
	}

	#endregion
}
