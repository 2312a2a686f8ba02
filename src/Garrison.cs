using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A group of ships held by an empire at a node; fleets and hangars are garrisons. The hero ship,
/// when there is one, is kept apart from the other ships.
/// </summary>
public class Garrison : SimulationObjectWrapper, IGameEntity
{
	private readonly List<Ship> ships = new List<Ship>();

	private HeroShip heroShip;

	private ReadOnlyCollection<Ship> readOnlyShips;

	private Empire displayedEmpire;

	private string localizedName;

	public Garrison(GameEntityGUID guid) : this(guid, new StaticString("Garrison#" + guid), ModifierForwardType.Default)
	{
	}

	public Garrison(GameEntityGUID guid, StaticString name, ModifierForwardType modifierForwardType) : base(name, modifierForwardType)
	{
		this.GUID = guid;
		this.Name = name.ToString();
		this.NodePosition = NodePosition.Invalid;
	}

	// The garrison's GUID, names, node and empire, and its ships; read back, the empire is the game's of that index.
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
		this.localizedName = serializer.SerializeAttribute<string>("LocalizedName", this.localizedName);
		this.NodePosition = new NodePosition(serializer.SerializeAttribute<int>("NodePosition", this.NodePosition.NodeIndex));
		int empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", (this.Empire != null) ? this.Empire.Index : -1);
		IGameService gameService = Services.GetService<IGameService>();
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && empireIndex >= 0 && gameService != null && gameService.Game != null)
		{
			this.Empire = ((global::Game)gameService.Game).Empires[empireIndex];
		}
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		List<Ship> savedShips = serializer.SerializeElement<Ship>("Ships", new List<Ship>(this.ships), "Ship");
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && savedShips != null)
		{
			foreach (Ship ship in savedShips)
			{
				this.AddShip(ship, true);
			}
		}
	}

	public event EventHandler CompositionChanged;

	public event CollectionChangeEventHandler OnShipCollectionChanged;

	public event CollectionChangeEventHandler DescriptorCollectionChanged;

	public GameEntityGUID GUID { get; private set; }

	public string Name { get; set; }

	// The name shown to players; the garrison's name until one is given.
	public virtual string LocalizedName
	{
		get
		{
			return this.localizedName ?? this.Name;
		}
		set
		{
			this.localizedName = value;
		}
	}

	public Empire Empire { get; set; }

	/// <summary>
	/// How the player last spread this garrison's ships over a battle play's flotillas.
	/// </summary>
	public EncounterGroupSetup.ShipsDistributionMethod PreferredEncounterShipsDistributionMethod { get; set; }

	public Empire BaseEmpire
	{
		get
		{
			return this.Empire;
		}
		set
		{
			this.Empire = value;
		}
	}

	// The empire other players see; it is the owner unless another one was set to disguise it.
	public Empire DisplayedEmpire
	{
		get
		{
			return this.displayedEmpire ?? this.Empire;
		}
		set
		{
			this.displayedEmpire = value;
		}
	}

	public virtual NodePosition NodePosition { get; set; }

	// The hero's ship is a child of the garrison's simulation, as its other ships are.
	public HeroShip HeroShip
	{
		get
		{
			return this.heroShip;
		}
		set
		{
			if (this.heroShip != null)
			{
				this.RemoveChild(this.heroShip);
			}
			this.heroShip = value;
			if (value != null)
			{
				this.AddChild(value);
			}
		}
	}

	public bool IsLocked { get; set; }

	public bool IsInEncounter { get; set; }

	public bool IsDisbandOnly { get; set; }

	public bool IsReadOnly
	{
		get
		{
			return this.IsLocked || this.IsInEncounter;
		}
	}

	public ReadOnlyCollection<Ship> Ships
	{
		get
		{
			if (this.readOnlyShips == null)
			{
				this.readOnlyShips = this.ships.AsReadOnly();
			}
			return this.readOnlyShips;
		}
	}

	// True when no ship other than a hero's still has health left.
	public bool ContainsNoHealthyRegularShips
	{
		get
		{
			for (int index = 0; index < this.ships.Count; index++)
			{
				if (!(this.ships[index] is HeroShip) && this.ships[index].GetPropertyValue(SimulationProperties.Ship.Health) > 0f)
				{
					return false;
				}
			}
			return true;
		}
	}

	public IEnumerable<Ship> ShipsIncludingHero
	{
		get
		{
			if (this.HeroShip != null)
			{
				yield return this.HeroShip;
			}
			for (int index = 0; index < this.ships.Count; index++)
			{
				yield return this.ships[index];
			}
		}
	}

	public int ShipsCount
	{
		get
		{
			return this.ships.Count;
		}
	}

	public int ShipsIncludingHeroCount
	{
		get
		{
			return this.ships.Count + ((this.HeroShip != null) ? 1 : 0);
		}
	}

	public bool IsEmpty
	{
		get
		{
			return this.ShipsIncludingHeroCount == 0;
		}
	}

	public float CommandPoints
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Garrison.CommandPoints);
		}
	}

	public float MaximumCommandPoints
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.MaximumCommandPoints);
		}
	}

	public float ExperienceAtShipCreation
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Garrison.ExperienceAtShipCreation);
		}
	}

	// The ships read from a save load (they find their design again) and are found by GUID.
	public virtual void Load()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (Ship ship in this.ships)
		{
			if (!gameEntityRepositoryService.Contains(ship.GUID))
			{
				ship.Load();
				gameEntityRepositoryService.Register(ship);
			}
		}
		this.Refresh(true);
	}

	public GameNode GetGameNode()
	{
		if (!this.NodePosition.IsValid)
		{
			return null;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		if (game == null || game.Galaxy == null)
		{
			return null;
		}
		return game.Galaxy.GetGameNode(this.NodePosition);
	}

	public Ship GetShipByGUID(GameEntityGUID shipGUID)
	{
		if (this.HeroShip != null && this.HeroShip.GUID == shipGUID)
		{
			return this.HeroShip;
		}
		for (int index = 0; index < this.ships.Count; index++)
		{
			if (this.ships[index].GUID == shipGUID)
			{
				return this.ships[index];
			}
		}
		return null;
	}

	public virtual void AddShip(Ship ship, bool silent = false)
	{
		if (ship == null || this.ships.Contains(ship))
		{
			return;
		}
		this.ships.Add(ship);
		ship.SetGarrison(this);
		this.AddChild(ship);
		if (!silent)
		{
			this.Refresh(false);
		}
		this.OnShipsChanged(CollectionChangeAction.Add, ship, silent);
	}

	// keepShipColliders and keepEmptyFleet matter to the fleets that derive from this; a plain
	// garrison only drops the ship.
	public virtual void RemoveShip(Ship ship, bool keepShipColliders = false, bool keepEmptyFleet = false)
	{
		if (ship == null || !this.ships.Remove(ship))
		{
			return;
		}
		this.RemoveChild(ship);
		if (ship.Garrison == this)
		{
			ship.SetGarrison(null);
		}
		this.Refresh(false);
		this.OnShipsChanged(CollectionChangeAction.Remove, ship);
	}

	// Called once the owner has dropped the garrison; ships still listed are let go.
	public virtual void OnDestroyed()
	{
		for (int index = this.ships.Count - 1; index >= 0; index--)
		{
			Ship ship = this.ships[index];
			this.ships.RemoveAt(index);
			if (ship.Garrison == this)
			{
				ship.SetGarrison(null);
			}
		}
		this.HeroShip = null;
		this.IsLocked = false;
		this.IsInEncounter = false;
	}

	public void NotifyShipsShipDesignChanged()
	{
		this.OnShipsChanged(CollectionChangeAction.Refresh, null);
	}

	public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
	{
		base.AddDescriptor(descriptor, silent);
		if (this.DescriptorCollectionChanged != null)
		{
			this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, descriptor));
		}
	}

	public override void RemoveDescriptor(SimulationDescriptor descriptor)
	{
		base.RemoveDescriptor(descriptor);
		if (this.DescriptorCollectionChanged != null)
		{
			this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, descriptor));
		}
	}

	protected void OnShipsChanged(CollectionChangeAction action, Ship ship, bool discreet = false)
	{
		if (this.OnShipCollectionChanged != null)
		{
			this.OnShipCollectionChanged(this, new CollectionChangeEventArgs(action, ship));
		}
		if (this.CompositionChanged != null)
		{
			this.CompositionChanged(this, EventArgs.Empty);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null && this.Empire != null)
		{
			eventService.Notify(new EventGarrisonCompositionChanged(this.Empire, this, discreet));
		}
	}
}
