using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The empire's heroes: the ones it recruited and still has, and the gauges that unlock new ones.
/// </summary>
public partial class DepartmentOfEducation : Agency
{
	private readonly List<Hero> activeHeroes = new List<Hero>();

	private ReadOnlyCollection<Hero> readOnlyActiveHeroes;

	private int heroUnlockGaugeFillTurn = -1;

	public DepartmentOfEducation(Empire empire)
		: base(empire)
	{
		this.HeroUnlockGauges = new HeroUnlockGauge[0];
	}

	public event CollectionChangeEventHandler ActiveHeroesCollectionChange;

	public event EventHandler HeroAssigned;

	public event EventHandler<HeroRecruitedEventArgs> HeroRecruited;

	/// <summary>
	/// The academy heroes are recruited from; set when the game binds it.
	/// </summary>
	public Academy Academy { get; set; }

	public ReadOnlyCollection<Hero> ActiveHeroes
	{
		get
		{
			if (this.readOnlyActiveHeroes == null)
			{
				this.readOnlyActiveHeroes = this.activeHeroes.AsReadOnly();
			}
			return this.readOnlyActiveHeroes;
		}
	}

	public HeroUnlockGauge[] HeroUnlockGauges { get; set; }

	public bool HeroHealingLocked { get; set; }

	public bool HeroRecruitmentUnlocked
	{
		get
		{
			return this.HeroUnlockGauges.Length > 0 || this.activeHeroes.Count > 0;
		}
	}

	/// <summary>
	/// A level 1 hero of the definition, on a new ship of the design the definition names (a new
	/// design of the given model); the hero and its ship are registered, not yet recruited.
	/// </summary>
	public Hero CreateHero(HeroDefinition heroDefinition, GameEntityGUID heroGUID, GameEntityGUID heroShipGUID, GameEntityGUID heroShipDesignGUID, uint heroShipModel)
	{
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		ShipDesign shipDesign = departmentOfDefense.CreateShipDesignFromDefinitionName(heroShipDesignGUID, heroShipModel, 0u, heroDefinition.ShipDesignReference);
		departmentOfDefense.RegisterShipDesign(shipDesign);
		HeroShip heroShip = departmentOfDefense.CreateHeroShip(heroShipGUID, shipDesign);
		int instanceNumber = (this.Academy != null) ? this.Academy.GetHeroInstanceNumber(heroDefinition) : 1;
		Hero hero = new Hero(heroDefinition, heroGUID, heroShip, 1, instanceNumber);
		hero.Empire = this.empire;
		IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> descriptors = Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
		Cyrotor.Unity.Simulation.SimulationDescriptor classDescriptor;
		if (descriptors != null && heroDefinition.ClassReference != null && descriptors.TryGetValue(heroDefinition.ClassReference.Name, out classDescriptor))
		{
			hero.AddDescriptor(classDescriptor, true);
		}
		hero.Load();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(hero);
		}
		return hero;
	}

	public void RecruitHero(Hero hero)
	{
		if (hero == null || this.activeHeroes.Contains(hero))
		{
			return;
		}
		this.activeHeroes.Add(hero);
		this.empire.AddChild(hero);
		this.OnActiveHeroesCollectionChange(CollectionChangeAction.Add, hero);
	}

	public void RemoveHero(Hero hero)
	{
		if (hero == null || !this.activeHeroes.Remove(hero))
		{
			return;
		}
		// A hero who leaves the empire leaves its fleet or system first.
		this.LeaveAssignation(hero);
		hero.SetRole(null, true);
		this.empire.RemoveChild(hero);
		this.OnActiveHeroesCollectionChange(CollectionChangeAction.Remove, hero);
	}

	// The heroes, the gauges' points and the turn they were last filled, and the offers of filled gauges still waiting for the player's choice.
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<Hero>("Heroes", this.activeHeroes, "Hero");
		List<float> points = serializer.SerializeElement<float>("HeroUnlockGaugePoints", new List<float>(System.Array.ConvertAll(this.HeroUnlockGauges, gauge => gauge.Points)), "Points");
		for (int index = 0; serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && index < points.Count && index < this.HeroUnlockGauges.Length; index++)
		{
			this.HeroUnlockGauges[index].Points = points[index];
		}
		this.heroUnlockGaugeFillTurn = serializer.SerializeElement<int>("HeroUnlockGaugeFillTurn", this.heroUnlockGaugeFillTurn);
		serializer.SerializeElement<int, HeroChoice>("HeroChoices", this.heroChoiceByGaugeIndex);
		serializer.SerializeElement<int, int>("PreparedHeroCards", this.preparedCardIndexByGaugeIndex);
	}

	// The saved heroes come back under their empire, their ships on their designs, as recruited.
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (Hero hero in this.activeHeroes)
		{
			hero.Empire = this.empire;
			if (hero.HeroShip != null)
			{
				hero.HeroShip.Load();
			}
			hero.Load();
			gameEntityRepositoryService.Register(hero);
			this.empire.AddChild(hero);
		}
	}

	// Once the fleets and star systems are loaded, each hero takes its role again.
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (Hero hero in this.activeHeroes)
		{
			IHeroAssignation assignation;
			if (hero.AssignationGUID.IsValid && gameEntityRepositoryService.TryGetValue<IHeroAssignation>(hero.AssignationGUID, out assignation))
			{
				assignation.AssignHero(hero);
				assignation.BindHeroSimulation(hero);
				hero.SetRole(new HeroRole(assignation), true);
			}
		}
	}

	public void NotifyHeroRecruited(HeroRecruitedEventArgs e)
	{
		if (this.HeroRecruited != null)
		{
			this.HeroRecruited(this, e);
		}
	}

	public void NotifyHeroAssigned(Hero hero)
	{
		if (this.HeroAssigned != null)
		{
			this.HeroAssigned(hero, EventArgs.Empty);
		}
	}

	private void OnActiveHeroesCollectionChange(CollectionChangeAction action, Hero hero)
	{
		if (this.ActiveHeroesCollectionChange != null)
		{
			this.ActiveHeroesCollectionChange(this, new CollectionChangeEventArgs(action, hero));
		}
	}

	/// <summary>
	/// The heroes a filled unlock gauge offers to choose from.
	/// </summary>
	public class HeroChoice : Cyrotor.Serialization.ISerializable
	{
		public HeroChoice()
		{
			this.HeroDefinitionReferences = new StaticString[0];
		}

		public HeroChoice(int gaugeIndex, StaticString[] heroDefinitionReferences)
		{
			this.GaugeIndex = gaugeIndex;
			this.HeroDefinitionReferences = heroDefinitionReferences ?? new StaticString[0];
		}

		public int GaugeIndex { get; private set; }

		public StaticString[] HeroDefinitionReferences { get; private set; }

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			this.GaugeIndex = serializer.SerializeAttribute<int>("GaugeIndex", this.GaugeIndex);
		}

		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
			string[] names = System.Array.ConvertAll(this.HeroDefinitionReferences, name => name.ToString());
			names = serializer.SerializeElement<string>("HeroDefinitionReferences", names);
			this.HeroDefinitionReferences = System.Array.ConvertAll(names ?? new string[0], name => (StaticString)name);
		}
	}
}
