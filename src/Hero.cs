using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Serialization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A hero: its definition, its ship, its level and experience (properties of its simulation
/// object), and the role it is assigned to.
/// </summary>
public class Hero : SimulationObjectWrapper, IGameEntity
{
	public static readonly StaticString SystemSkillDescriptorType = new StaticString("HeroSkillSystem");

	private static readonly StaticString HealCostPropertyName = new StaticString("HealCost");

	private const string ExperienceFormulasRegistryPath = "Gameplay/Heroes/ExperienceFormulas/";

	private bool injured;

	// What the hero was assigned to when it was saved; its empire assigns it again once the game is loaded.
	private GameEntityGUID assignationGUID;

	public Hero(HeroDefinition heroDefinition, GameEntityGUID guid, HeroShip heroShip, int level, int instanceNumber) : base(new StaticString("Hero#" + guid))
	{
		this.Definition = heroDefinition;
		this.GUID = guid;
		this.HeroShip = heroShip;
		this.InstanceNumber = instanceNumber;
		if (heroShip != null)
		{
			heroShip.Hero = this;
		}
		this.SetPropertyBaseValue(SimulationProperties.Hero.Level, (float)level);
	}

	protected Hero()
	{
	}

	public event EventHandler OnAssigned;

	public event CollectionChangeEventHandler SkillsUpdated;

	public event EventHandler HeroPropertyChange;

	public GameEntityGUID GUID { get; private set; }

	public HeroDefinition Definition { get; private set; }

	public HeroShip HeroShip { get; private set; }

	public Ship Ship
	{
		get
		{
			return this.HeroShip;
		}
	}

	public int InstanceNumber { get; private set; }

	/// <summary>
	/// Battle plays the hero brings to any battle its ship fights in.
	/// </summary>
	public System.Collections.Generic.List<EncounterPlayDefinition> UnlockedEncounterPlayDefinitions { get; private set; } = new System.Collections.Generic.List<EncounterPlayDefinition>();

	public Empire Empire { get; set; }

	public HeroRole Role { get; private set; }

	private readonly System.Collections.Generic.List<HeroSkill> unlockedSkills = new System.Collections.Generic.List<HeroSkill>();

	public System.Collections.ObjectModel.ReadOnlyCollection<HeroSkill> UnlockedSkills
	{
		get
		{
			return this.unlockedSkills.AsReadOnly();
		}
	}

	public HeroSkillTreeDefinition[] SkillTrees
	{
		get
		{
			return (this.Definition != null) ? this.Definition.GetSkillTrees() : new HeroSkillTreeDefinition[0];
		}
	}

	/// <summary>
	/// One point per unlocked skill level.
	/// </summary>
	public int SpentSkillPoints
	{
		get
		{
			int points = 0;
			for (int i = 0; i < this.unlockedSkills.Count; i++)
			{
				points += this.unlockedSkills[i].Level + 1;
			}
			return points;
		}
	}

	/// <summary>
	/// One point per hero level, less the points spent.
	/// </summary>
	public int AvailableSkillPoints
	{
		get
		{
			return System.Math.Max(0, this.Level - this.SpentSkillPoints);
		}
	}

	public bool IsAssigned
	{
		get
		{
			return this.Role != null;
		}
	}

	public int Level
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.Hero.Level);
		}
	}

	public float Experience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Hero.Experience);
		}
	}

	public float NextLevelRequestedExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);
		}
	}

	public float Upkeep
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Hero.Upkeep);
		}
	}

	public float Health
	{
		get
		{
			return (this.HeroShip != null) ? this.HeroShip.Health : 0f;
		}
	}

	public string LocalizedName
	{
		get
		{
			string name = (this.Definition != null) ? this.Definition.Name.ToString() : this.GUID.ToString();
			return (this.InstanceNumber > 1) ? string.Format("{0} {1}", name, this.InstanceNumber) : name;
		}
	}

	public void SetRole(HeroRole role, bool silent = false)
	{
		bool leftUnassigned = this.Role != null && role == null;
		IHeroAssignation previous = (this.Role != null) ? this.Role.Assignation : null;
		IHeroAssignation next = (role != null) ? role.Assignation : null;
		if (previous != null && previous != next && previous.AssignedHero == this)
		{
			previous.UnassignHero(this);
		}
		this.Role = role;
		// The assignation takes this hero; the hero it had is left without a role.
		if (next != null && next.AssignedHero != this)
		{
			Hero replacedHero = next.AssignedHero;
			next.AssignHero(this);
			if (replacedHero != null && replacedHero.Role != null && replacedHero.Role.Assignation == next)
			{
				replacedHero.SetRole(null, silent);
			}
		}
		if (!silent && this.OnAssigned != null)
		{
			this.OnAssigned(this, EventArgs.Empty);
		}
		// An injured hero's notice is the injury's.
		if (!silent && leftUnassigned && !this.injured)
		{
			this.NotifyEvent(new EventHeroLeftUnassigned(this.Empire, this));
		}
	}

	public bool IsInjured()
	{
		return this.injured;
	}

	// An injured hero leaves its role.
	public void Injure()
	{
		bool wasInjured = this.injured;
		this.injured = true;
		this.SetRole(null, false);
		this.OnHeroPropertyChange();
		if (!wasInjured)
		{
			this.NotifyEvent(new EventHeroInjured(this.Empire, this));
		}
	}

	// A healed hero may take a role again.
	public void Heal()
	{
		if (!this.injured)
		{
			return;
		}
		this.injured = false;
		this.OnHeroPropertyChange();
		this.NotifyEvent(new EventHeroRecovered(this.Empire, this));
	}

	public GameEntityGUID AssignationGUID
	{
		get
		{
			return this.assignationGUID;
		}
	}

	public void Load()
	{
		if (this.HeroShip != null)
		{
			this.HeroShip.Hero = this;
		}
		this.Refresh(true);
	}

	/// <summary>
	/// The hero is written with its ship and its unlocked skills; its definition by name.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.InstanceNumber = serializer.SerializeAttribute<int>("InstanceNumber", this.InstanceNumber);
		this.injured = serializer.SerializeAttribute<bool>("Injured", this.injured);
		this.assignationGUID = serializer.SerializeAttribute<GameEntityGUID>("AssignationGUID", (this.Role != null && this.Role.Assignation != null) ? this.Role.Assignation.GUID : GameEntityGUID.Zero);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Definition = (HeroDefinition)serializer.SerializeElement<DatabaseElementSerializer<HeroDefinition>>("Definition", new DatabaseElementSerializer<HeroDefinition>(this.Definition, Databases.GetDatabase<HeroDefinition>(false)));
		this.HeroShip = serializer.SerializeElement<HeroShip>("HeroShip", this.HeroShip);
		serializer.SerializeElement<HeroSkill>("UnlockedSkills", this.unlockedSkills, "HeroSkill");
	}

	// Raises the level as long as the experience reached the next level's requirement.
	public void UpdateLevel(bool silent = false)
	{
		int levelsGained = 0;
		float requested = this.NextLevelRequestedExperience;
		while (requested > 0f && this.Experience >= requested && levelsGained < 100)
		{
			this.SetPropertyBaseValue(SimulationProperties.Hero.Level, (float)(this.Level + 1));
			this.Refresh(true);
			levelsGained++;
			float next = this.NextLevelRequestedExperience;
			if (next <= requested)
			{
				break;
			}
			requested = next;
		}
		if (levelsGained > 0 && !silent)
		{
			this.OnHeroPropertyChange();
			this.NotifyEvent(new EventHeroLevelup(this.Empire, this));
		}
	}

	public void NotifySkillsUpdated(CollectionChangeAction action, object element)
	{
		if (this.SkillsUpdated != null)
		{
			this.SkillsUpdated(this, new CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// Turns left before the hero may be assigned again (the stored value, no modifiers).
	/// </summary>
	public float GetAssignmentCooldownRaw()
	{
		return this.GetPropertyBaseValue(SimulationProperties.Hero.AssignmentCooldown);
	}

	public int GetAssignmentCooldown()
	{
		return (int)this.GetPropertyValue(SimulationProperties.Hero.AssignmentCooldown);
	}

	public void SetAssignmentCooldown(float cooldown)
	{
		this.SetPropertyBaseValue(SimulationProperties.Hero.AssignmentCooldown, Math.Max(0f, cooldown));
		this.OnHeroPropertyChange();
	}

	/// <summary>
	/// The cooldown falls by the per-turn decrement (1 when none is set); e.g. 5 at 2 per turn leaves 3 turns.
	/// </summary>
	public int GetAssignmentCooldownTurnsRemaining()
	{
		float cooldown = this.GetAssignmentCooldown();
		if (cooldown <= 0f)
		{
			return 0;
		}
		float decrement = this.GetPropertyValue(SimulationProperties.Hero.AssignmentCooldownDecrementPerTurn);
		return (int)Math.Ceiling(cooldown / ((decrement > 0f) ? decrement : 1f));
	}

	/// <summary>
	/// The descriptors the hero's skills give the star system it is assigned to.
	/// </summary>
	public System.Collections.Generic.List<SimulationDescriptor> GetSystemSkillDescriptors()
	{
		System.Collections.Generic.List<SimulationDescriptor> descriptors = new System.Collections.Generic.List<SimulationDescriptor>();
		this.FillDescriptorListFromType(Hero.SystemSkillDescriptorType, ref descriptors);
		return descriptors;
	}

	/// <summary>
	/// A hero whose CanBeSold property is set to 0 (one a quest gave) stays with its empire.
	/// </summary>
	public bool CanBeSold(out FailureInfo failure)
	{
		failure = null;
		if (this.HasProperty(SimulationProperties.Hero.CanBeSold) && this.GetPropertyValue(SimulationProperties.Hero.CanBeSold) < 1f)
		{
			failure = new FailureInfo(FailureFlags.CannotSellQuestHero);
			return false;
		}
		return true;
	}

	/// <summary>
	/// An injured hero, or one whose assignment cooldown still runs, cannot take a role.
	/// </summary>
	public bool CanBeAssigned(out FailureInfo failure)
	{
		failure = null;
		if (this.IsInjured())
		{
			failure = new FailureInfo(FailureFlags.HeroIsInjured);
			return false;
		}
		if (this.GetAssignmentCooldown() > 0)
		{
			failure = new FailureInfo(FailureFlags.HeroAssignmentOnCooldown);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The money healing costs: the hero's HealCost property (0 without one).
	/// </summary>
	public float GetHealCost()
	{
		return this.HasProperty(Hero.HealCostPropertyName) ? this.GetPropertyValue(Hero.HealCostPropertyName) : 0f;
	}

	/// <summary>
	/// The experience the registry's formula for the event gives (0 without a formula); the formula
	/// reads Hero (the simulation object) and Level, and the names of the given context.
	/// </summary>
	public float GetExperienceFromFormula(StaticString formulaName, InterpreterContext context)
	{
		string formula = Runtime.Registry.GetValue<string>(new StaticString(Hero.ExperienceFormulasRegistryPath + formulaName));
		if (string.IsNullOrEmpty(formula))
		{
			return 0f;
		}
		InterpreterContext interpreterContext = context ?? new InterpreterContext();
		interpreterContext.Register(new StaticString("Hero"), this.SimulationObject);
		interpreterContext.Register(new StaticString("Level"), (float)this.Level);
		return Convert.ToSingle(Interpreter.Execute(Interpreter.TokenizeToReversePolishNotation(formula), interpreterContext));
	}

	/// <summary>
	/// The copy takes the source's definition and unlocked skills.
	/// </summary>
	public static void InitializeCopy(Hero source, Hero copy)
	{
		copy.Definition = source.Definition;
		copy.unlockedSkills.Clear();
		for (int i = 0; i < source.unlockedSkills.Count; i++)
		{
			copy.unlockedSkills.Add(new HeroSkill(source.unlockedSkills[i].Definition, source.unlockedSkills[i].Level));
		}
	}

	/// <summary>
	/// The copy takes the definition alone, with no skill unlocked.
	/// </summary>
	public static void InitializeDummy(HeroDefinition heroDefinition, Hero copy)
	{
		copy.Definition = heroDefinition;
		copy.unlockedSkills.Clear();
	}

	/// <summary>
	/// Unlocks the skill at the level (or raises it to that level).
	/// </summary>
	public void UnlockSkill(HeroSkillDefinition definition, int level)
	{
		HeroSkill skill = this.unlockedSkills.Find(match => match.Definition == definition);
		if (skill == null)
		{
			skill = new HeroSkill(definition, level);
			this.unlockedSkills.Add(skill);
			this.ApplySkillLevel(null, skill.CurrentLevel);
			this.NotifySkillsUpdated(CollectionChangeAction.Add, skill);
			return;
		}
		HeroSkillDefinition.HeroSkillLevelDefinition previousLevel = skill.CurrentLevel;
		skill.Level = level;
		this.ApplySkillLevel(previousLevel, skill.CurrentLevel);
		this.NotifySkillsUpdated(CollectionChangeAction.Refresh, skill);
	}

	// The level's descriptors replace the previous level's on the hero and on its ship.
	private void ApplySkillLevel(HeroSkillDefinition.HeroSkillLevelDefinition previousLevel, HeroSkillDefinition.HeroSkillLevelDefinition level)
	{
		for (int i = 0; previousLevel != null && i < previousLevel.HeroDescriptors.Length; i++)
		{
			this.RemoveDescriptor(previousLevel.HeroDescriptors[i]);
		}
		for (int i = 0; previousLevel != null && this.HeroShip != null && i < previousLevel.ShipDescriptors.Length; i++)
		{
			this.HeroShip.RemoveDescriptor(previousLevel.ShipDescriptors[i]);
		}
		for (int i = 0; level != null && i < level.HeroDescriptors.Length; i++)
		{
			this.AddDescriptor(level.HeroDescriptors[i], true);
		}
		for (int i = 0; level != null && this.HeroShip != null && i < level.ShipDescriptors.Length; i++)
		{
			this.HeroShip.AddDescriptor(level.ShipDescriptors[i], true);
		}
		if (this.HeroShip != null)
		{
			this.HeroShip.Refresh(false);
		}
	}

	/// <summary>
	/// The level index of the unlocked skill; -1 when it is not unlocked.
	/// </summary>
	public int GetSkillLevel(HeroSkillDefinition definition)
	{
		HeroSkill skill = this.unlockedSkills.Find(match => match.Definition == definition || (definition != null && match.Definition.Name == definition.Name));
		return (skill != null) ? skill.Level : -1;
	}

	/// <summary>
	/// The unlocked skill levels that belong to the mastery.
	/// </summary>
	public int GetMasteryLevel(StaticString masteryName)
	{
		int level = 0;
		for (int i = 0; i < this.unlockedSkills.Count; i++)
		{
			HeroSkillDefinition definition = this.unlockedSkills[i].Definition;
			for (int j = 0; definition.SkillLevels != null && j <= this.unlockedSkills[i].Level && j < definition.SkillLevels.Length; j++)
			{
				level += HeroDefinition.CountMastery(definition.SkillLevels[j], masteryName);
			}
		}
		return level;
	}

	/// <summary>
	/// The effects of the current levels of the unlocked skills, by target (hero, senate, ship, system).
	/// </summary>
	public System.Collections.Generic.List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		System.Collections.Generic.List<SimulationDescriptor> heroDescriptors = new System.Collections.Generic.List<SimulationDescriptor>();
		System.Collections.Generic.List<SimulationDescriptor> senateDescriptors = new System.Collections.Generic.List<SimulationDescriptor>();
		System.Collections.Generic.List<SimulationDescriptor> shipDescriptors = new System.Collections.Generic.List<SimulationDescriptor>();
		System.Collections.Generic.List<SimulationDescriptor> systemDescriptors = new System.Collections.Generic.List<SimulationDescriptor>();
		for (int i = 0; i < this.unlockedSkills.Count; i++)
		{
			HeroSkillDefinition.HeroSkillLevelDefinition levelDefinition = this.unlockedSkills[i].CurrentLevel;
			if (levelDefinition == null)
			{
				continue;
			}
			Hero.AddAll(heroDescriptors, levelDefinition.HeroDescriptors);
			Hero.AddAll(senateDescriptors, levelDefinition.SenateDescriptors);
			Hero.AddAll(shipDescriptors, levelDefinition.ShipDescriptors);
			Hero.AddAll(systemDescriptors, levelDefinition.SystemDescriptors);
		}
		System.Collections.Generic.List<DescriptorEffectSet> result = new System.Collections.Generic.List<DescriptorEffectSet>();
		if (heroDescriptors.Count > 0)
		{
			result.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroDescriptors));
		}
		if (senateDescriptors.Count > 0)
		{
			result.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", senateDescriptors));
		}
		if (shipDescriptors.Count > 0)
		{
			result.Add(new DescriptorEffectSet("%OnShip", "ClassShip", shipDescriptors));
		}
		if (systemDescriptors.Count > 0)
		{
			result.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", systemDescriptors));
		}
		return result;
	}

	/// <summary>
	/// Where the hero's ship stands; NodePosition.Invalid when it is in no garrison.
	/// </summary>
	public NodePosition GetNextValidNodePosition()
	{
		Ship ship = this.Ship;
		if (ship == null || ship.Garrison == null)
		{
			return NodePosition.Invalid;
		}
		return ship.Garrison.NodePosition;
	}

	private static void AddAll(System.Collections.Generic.List<SimulationDescriptor> list, SimulationDescriptor[] descriptors)
	{
		if (descriptors != null)
		{
			list.AddRange(descriptors);
		}
	}

	private void NotifyEvent(EventOnHero heroEvent)
	{
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (this.Empire != null && eventService != null)
		{
			eventService.Notify(heroEvent);
		}
	}

	protected void OnHeroPropertyChange()
	{
		if (this.HeroPropertyChange != null)
		{
			this.HeroPropertyChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The events that give a hero experience; each names a formula of the registry.
	/// </summary>
	public static class ExperienceFormulas
	{
		public static readonly StaticString NodeDiscovered = new StaticString("NodeDiscovered");
	}
}
