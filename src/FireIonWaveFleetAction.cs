/*
 * When the action starts on a client, the fleet's battleship-role ships are given the definition's
 * cooldown, its battleship descriptors and exhausted movement, and are recorded by GUID. The ion
 * wave then strikes every fleet docked at the same game node that passes the definition's check,
 * destroying or damaging each ship by comparing its health ratio with the damage ratio. One report
 * is gathered per victim empire, and each is registered and notified. At each turn start, ships
 * whose net-turns property is nonzero have their movement exhausted again, and each unlocked turn
 * end counts toward Duration before the action ends. On finalize, the descriptors are removed from
 * the recorded ships.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;

public class FireIonWaveFleetAction : FleetAction
{
	public FireIonWaveFleetAction(ulong entityActionID, FireIonWaveFleetActionDefinition definition, Fleet initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	protected FireIonWaveFleetAction()
	{
	}

	public static readonly StaticString ActionDefinitionReference = "FireIonWaveFleetAction";

	/// <summary>
	/// Turns counted by ClientEndTurn. It is saved as an attribute, so a loaded action resumes its
	/// countdown.
	/// </summary>
	private int elapsedTurns;

	/// <summary>
	/// GUIDs of the ships that received the battleship descriptors, saved so ClientFinalize can
	/// find those ships again after a load.
	/// </summary>
	private List<GameEntityGUID> affectedShipGUIDs = new List<GameEntityGUID>();

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public FireIonWaveFleetActionDefinition FireIonWaveFleetActionDefinition
	{
		get
		{
			return this.Definition as FireIonWaveFleetActionDefinition;
		}
	}

	public int RemainingTurns
	{
		get
		{
			return this.FireIonWaveFleetActionDefinition.Duration - this.elapsedTurns;
		}
	}

	public override bool CanBeCancelled()
	{
		return false;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.elapsedTurns = serializer.SerializeAttribute<int>("ElapsedTurns", this.elapsedTurns);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.affectedShipGUIDs = serializer.SerializeElement<GameEntityGUID>("AffectedShipGUIDs", this.affectedShipGUIDs);
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		using (IEnumerator<Ship> enumerator = this.Fleet.ShipsIncludingHero.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Ship ship = enumerator.Current;
				// Any nonzero net-turns value keeps the ship immobile for this turn, because spent
				// movement is pushed to the float maximum.
				if (ship.GetPropertyValue(this.FireIonWaveFleetActionDefinition.NetTurnsProperty) != 0f)
				{
					ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
				}
			}
		}
		this.Fleet.Refresh(false);
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// A locked fleet's turn is not counted, so the action lasts longer than Duration turns of
		// play.
		if (this.Fleet.IsLocked)
		{
			return;
		}
		this.elapsedTurns++;
		if (this.elapsedTurns >= this.FireIonWaveFleetActionDefinition.Duration)
		{
			base.TerminateAction();
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		using (IEnumerator<Ship> enumerator = this.Fleet.ShipsIncludingHero.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Ship ship = enumerator.Current;
				// The double negation is an equality test: only ships whose role name equals the
				// battleship role are changed.
				if (!(ship.ShipDesign.Role.Name != FireIonWaveFleetActionDefinition.ShipRoleBattleship))
				{
					ship.SetPropertyBaseValue(this.FireIonWaveFleetActionDefinition.TurnsProperty, (float)this.FireIonWaveFleetActionDefinition.Cooldown);
					this.affectedShipGUIDs.Add(ship.GUID);
					for (int i = 0; i < this.FireIonWaveFleetActionDefinition.BattleshipDescriptors.Length; i++)
					{
						ship.AddDescriptor(this.FireIonWaveFleetActionDefinition.BattleshipDescriptors[i], false);
					}
					ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
				}
			}
		}
		this.Fleet.Refresh(false);
		this.Fleet.OnIonWaveFired();
		Dictionary<int, IonWaveReport> dictionary = new Dictionary<int, IonWaveReport>();
		float damageRatio = this.FireIonWaveFleetActionDefinition.DamageRatio;
		GameNode gameNode = this.Fleet.GetGameNode();
		// The docked-fleet loop and the ship loop run from the last index down. If destroying a
		// ship removes it, or its emptied fleet, from the list, the entries not yet visited keep
		// their indices.
		for (int j = gameNode.DockedEntities.Count - 1; j >= 0; j--)
		{
			Fleet fleet = gameNode.DockedEntities[j];
			if (this.FireIonWaveFleetActionDefinition.CheckFleet(this.Fleet, fleet, false, null))
			{
				IonWaveReport orCreateReport = this.GetOrCreateReport(gameNode, dictionary, fleet.Empire.Index);
				DepartmentOfDefense agency = fleet.Empire.GetAgency<DepartmentOfDefense>();
				Game.AssertNotNull(agency);
				for (int k = fleet.Ships.Count - 1; k >= 0; k--)
				{
					Ship ship2 = fleet.Ships[k];
					if (ship2.MaximumHealth > 0f)
					{
						float shipHealthRatio = ship2.Health / ship2.MaximumHealth;
						// Automated ships are destroyed at any health. With damageRatio 0.3, a
						// ship at 50/200 (ratio 0.25) is destroyed, while a ship at 150/200 (ratio
						// 0.75) is damaged and set to 0.45.
						if (ship2.IsAutomated || shipHealthRatio <= damageRatio)
						{
							orCreateReport.AddDestroyedShip(ship2);
							agency.DestroyShip(ship2, true, true, true, -1, false);
						}
						else
						{
                            orCreateReport.AddDamagedShip(ship2);
							// SetHealth is given a ratio here, the same kind of value as shipHealthRatio.
							ship2.SetHealth(shipHealthRatio - damageRatio);
						}
					}
				}
				// The hero ship is handled apart from Ships. It is never removed: at or below the
				// damage ratio its health goes to 0 and the assigned hero is injured instead.
				if (fleet.HeroShip != null && fleet.HeroShip.MaximumHealth > 0f)
				{
					Ship heroShip = fleet.HeroShip;
					float heroHealthRatio = heroShip.Health / heroShip.MaximumHealth;
					if (heroHealthRatio <= damageRatio)
					{
						orCreateReport.AddDestroyedShip(heroShip);
						heroShip.SetHealth(0f);
						fleet.AssignedHero.Injure();
					}
					else
					{
                        orCreateReport.AddDamagedShip(heroShip);
						heroShip.SetHealth(heroHealthRatio - damageRatio);
					}
				}
				// The refresh is skipped for a fleet that the destroyed ships have left destroyed.
				if (!fleet.IsDestroyed)
				{
					fleet.Refresh(false);
				}
			}
		}
		Cyrotor.Unity.Event.IEventService service = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		Game.AssertNotNull(service);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		DepartmentOfDefense agency2 = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency2);
		// Every victim report is registered with the firing empire's defense agency, but only
		// victims from other empires get a notification.
		foreach (KeyValuePair<int,IonWaveReport> keyValuePair in dictionary) {
			agency2.RegisterDamageReport(keyValuePair.Value);
			Empire empire = game.Empires[keyValuePair.Key];
			if (this.Fleet.Empire.Index != empire.Index)
			{
				service.Notify(new EventIonWaveReport(game.Empires[keyValuePair.Key], this.Fleet.Empire, keyValuePair.Value));
			}
		}
		// The firing empire is always notified, with a new report for the node that has no ships
		// added to it.
		service.Notify(new EventIonWaveReport(this.Fleet.Empire, this.Fleet.Empire, new IonWaveReport(gameNode, this.Fleet.Empire.Index)));
	}

	protected override void ClientFinalize()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		Game.AssertNotNull(this.affectedShipGUIDs);
		for (int i = 0; i < this.affectedShipGUIDs.Count; i++)
		{
			Ship ship;
			if (service.TryGetValue<Ship>(this.affectedShipGUIDs[i], out ship))
			{
				if (ship.SimulationObject != null) {
					for (int j = 0; j < this.FireIonWaveFleetActionDefinition.BattleshipDescriptorReferences.Length; j++) {
						ship.RemoveDescriptor(this.FireIonWaveFleetActionDefinition.BattleshipDescriptors[j]);
					}
				}
			}
		}
		base.ClientFinalize();
	}

	/// <summary>
	/// Looks up the report for an empire index and creates it on first use, so each victim empire
	/// gets exactly one report in the dictionary.
	/// </summary>
	private IonWaveReport GetOrCreateReport(GameNode gameNode, Dictionary<int, IonWaveReport> victimReports, int empireIndex)
	{
		if (!victimReports.ContainsKey(empireIndex))
		{
			victimReports.Add(empireIndex, new IonWaveReport(gameNode, empireIndex));
		}
		return victimReports[empireIndex];
	}
}
