/*
 * Processes the hero orders of an empire. Each order has a preprocessor and a processor. The
 * preprocessor checks the order, logs a warning on refusal, and stores values the processor needs
 * on the order: a heal cost, new GUIDs, a ship model. The processor coroutine looks up the hero or
 * definition again, logs an error if it is gone, and applies the change. The lookup helpers share
 * LogOrderFailure, whose flag picks warning or error. Two maps keyed by gauge index hold the card
 * the player picked and the choice a gauge offers; recruiting from a gauge clears both. Assigning,
 * injuring and unassigning all call LeaveAssignation first.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

[OrderProcessor(typeof(OrderAddHeroUnlockGaugeClassPoints), "AddHeroUnlockGaugeClassPoints")]
[OrderProcessor(typeof(OrderAssignHero), "AssignHero")]
[OrderProcessor(typeof(OrderHealHero), "HealHero")]
[OrderProcessor(typeof(OrderInjureHero), "InjureHero")]
[OrderProcessor(typeof(OrderPrepareHeroChoice), "PrepareHeroChoice")]
[OrderProcessor(typeof(OrderRecruitHero), "RecruitHero")]
[OrderProcessor(typeof(OrderSetHeroProperties), "SetHeroProperties")]
[OrderProcessor(typeof(OrderUnassignHero), "UnassignHero")]
[OrderProcessor(typeof(OrderUnlockHeroSkill), "UnlockHeroSkill")]
public partial class DepartmentOfEducation
{
	/// <summary>
	/// Written by PrepareHeroChoice. The entry of a gauge is removed when a hero is recruited from
	/// it.
	/// </summary>
	private readonly Dictionary<int, int> preparedCardIndexByGaugeIndex = new Dictionary<int, int>();

	/// <summary>
	/// RecruitHeroPreprocessor requires the recruited hero's name among the references of the
	/// gauge's choice. The entry is removed with the recruit.
	/// </summary>
	private readonly Dictionary<int, HeroChoice> heroChoiceByGaugeIndex = new Dictionary<int, HeroChoice>();

	/// <summary>
	/// The department's own academy wins. Otherwise the game's academy is used, and null when there
	/// is neither.
	/// </summary>
	private Academy CurrentAcademy
	{
		get
		{
			if (this.Academy != null)
			{
				return this.Academy;
			}
			return (this.Game != null) ? this.Game.Academy : null;
		}
	}

	/// <summary>
	/// The card the player picked in the choice of the gauge; -1 when none.
	/// </summary>
	public int GetPreparedHeroCardIndex(int gaugeIndex)
	{
		int cardIndex;
		return this.preparedCardIndexByGaugeIndex.TryGetValue(gaugeIndex, out cardIndex) ? cardIndex : -1;
	}

	private bool AddHeroUnlockGaugeClassPointsPreprocessor(OrderAddHeroUnlockGaugeClassPoints order)
	{
		// The gauge is found by its resource name through GetHeroUnlockGauge, which returns the
		// first match.
		if (this.GetHeroUnlockGauge(order.ResourceName) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No hero unlock gauge of resource '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ResourceName
			});
			return false;
		}
		return true;
	}

	private IEnumerator AddHeroUnlockGaugeClassPointsProcessor(OrderAddHeroUnlockGaugeClassPoints order)
	{
		HeroUnlockGauge gauge = this.GetHeroUnlockGauge(order.ResourceName);
		if (gauge == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: No hero unlock gauge of resource '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ResourceName
			});
			yield break;
		}
		// The points are added before CheckHeroUnlockGauge runs, so it sees the new total.
		gauge.Points += order.Points;
		this.CheckHeroUnlockGauge(gauge);
		// The empire's refresh tells its panels, the academy's gauges among them, that the points changed.
		this.empire.Refresh(false);
	}

	private bool AssignHeroPreprocessor(OrderAssignHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, true, out hero))
		{
			return false;
		}
		FailureInfo failureInfo;
		// An invalid assignation GUID turns the order into an unassignment. The hero must then be
		// assigned, and its assignation, if any, must allow unassigning.
		if (!order.AssignationGUID.IsValid)
		{
			if (!hero.IsAssigned)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} is not assigned", new object[]
				{
					this.empire,
					order.GetType(),
					order.HeroGUID
				});
				return false;
			}
			if (hero.Role.Assignation != null && !hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} cannot be unassigned ({3})", new object[]
				{
					this.empire,
					order.GetType(),
					order.HeroGUID,
					failureInfo
				});
				return false;
			}
			return true;
		}
		IHeroAssignation assignation;
		if (!this.TryGetOwnAssignation(order, order.AssignationGUID, out assignation))
		{
			return false;
		}
		// Because of the ||, a hero that cannot be assigned stops the check before the assignation
		// is asked. failureInfo then holds the hero's reason.
		if (!hero.CanBeAssigned(out failureInfo) || !assignation.CanHeroBeAssignedTo(hero, out failureInfo))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} cannot be assigned to #{3} ({4})", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID,
				order.AssignationGUID,
				failureInfo
			});
			return false;
		}
		return true;
	}

	private IEnumerator AssignHeroProcessor(OrderAssignHero order)
	{
		Hero hero;
		// Passing false makes lookup failures log as processor errors.
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero))
		{
			yield break;
		}
		if (!order.AssignationGUID.IsValid)
		{
			this.LeaveAssignation(hero);
			hero.SetRole(null, false);
			yield break;
		}
		IHeroAssignation assignation;
		if (!this.TryGetOwnAssignation(order, order.AssignationGUID, out assignation))
		{
			yield break;
		}
		// A hero already holding this assignation changes nothing and raises no event.
		if (hero.Role != null && hero.Role.Assignation == assignation && assignation.AssignedHero == hero)
		{
			yield break;
		}
		// The hero first leaves its old post. Any other hero holding the target is then pushed out
		// and its role cleared, so the assignation ends with one hero.
		this.LeaveAssignation(hero);
		Hero replacedHero = assignation.AssignedHero;
		if (replacedHero != null && replacedHero != hero)
		{
			this.LeaveAssignation(replacedHero);
			replacedHero.SetRole(null, false);
		}
		// The hero is assigned and its simulation bound before its role points at the assignation.
		// The notices follow the completed change.
		assignation.AssignHero(hero);
		assignation.BindHeroSimulation(hero);
		hero.SetRole(new HeroRole(assignation), false);
		this.NotifyHeroAssigned(hero);
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventHeroAssigned(this.empire, hero, assignation));
		}
	}

	private bool HealHeroPreprocessor(OrderHealHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, true, out hero))
		{
			return false;
		}
		if (!hero.IsInjured())
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} is not injured", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID
			});
			return false;
		}
		// A forced heal is free and skips both the healing lock and the treasury check.
		if (order.Force)
		{
			order.Cost = 0f;
			return true;
		}
		if (this.HeroHealingLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero healing is locked", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// Example: a heal cost of 40 gives an amount of -40, which is tested as a withdrawal of
		// empire money. A cost of 0 or less needs no check.
		order.Cost = hero.GetHealCost();
		if (order.Cost > 0f)
		{
			float amount = -order.Cost;
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref amount))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
				{
					this.empire,
					order.GetType(),
					order.Cost,
					DepartmentOfTheTreasury.Resources.EmpireMoney
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator HealHeroProcessor(OrderHealHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero))
		{
			yield break;
		}
		// The processor charges the Cost stored on the order by the preprocessor and does not
		// compute it again. A cost of 0, as with a forced heal, skips the treasury.
		if (order.Cost > 0f)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
				{
					this.empire,
					order.GetType(),
					order.Cost,
					DepartmentOfTheTreasury.Resources.EmpireMoney
				});
				yield break;
			}
		}
		// Healing happens only after the payment succeeded; a failed payment leaves the hero
		// injured.
		hero.Heal();
	}

	private bool InjureHeroPreprocessor(OrderInjureHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, true, out hero))
		{
			return false;
		}
		if (hero.IsInjured())
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} is already injured", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID
			});
			return false;
		}
		return true;
	}

	private IEnumerator InjureHeroProcessor(OrderInjureHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero))
		{
			yield break;
		}
		// The hero is taken off its assignation and put back under the empire before being
		// injured.
		this.LeaveAssignation(hero);
		hero.Injure();
	}

	private bool PrepareHeroChoicePreprocessor(OrderPrepareHeroChoice order)
	{
		// The index must fall inside the HeroUnlockGauges array.
		if (order.GaugeIndex < 0 || order.GaugeIndex >= this.HeroUnlockGauges.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No hero unlock gauge #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.GaugeIndex
			});
			return false;
		}
		return true;
	}

	private IEnumerator PrepareHeroChoiceProcessor(OrderPrepareHeroChoice order)
	{
		// A later order for the same gauge replaces the earlier pick.
		this.preparedCardIndexByGaugeIndex[order.GaugeIndex] = order.CardIndex;
		yield break;
	}

	private bool RecruitHeroPreprocessor(OrderRecruitHero order)
	{
		HeroDefinition heroDefinition;
		if (!this.TryGetHeroDefinition(order, order.HeroDefinitionName, true, out heroDefinition))
		{
			return false;
		}
		// A negative gauge index means recruiting from the academy's offer. Otherwise the hero
		// must come from that gauge's prepared choice.
		if (order.GaugeIndex < 0)
		{
			Academy academy = this.CurrentAcademy;
			if (academy == null || !academy.AvailableHeroes.Contains(heroDefinition))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The academy does not offer hero '{2}'", new object[]
				{
					this.empire,
					order.GetType(),
					order.HeroDefinitionName
				});
				return false;
			}
		}
		else if (order.GaugeIndex >= this.HeroUnlockGauges.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No hero unlock gauge #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.GaugeIndex
			});
			return false;
		}
		else if (!this.heroChoiceByGaugeIndex.ContainsKey(order.GaugeIndex) || System.Array.IndexOf(this.heroChoiceByGaugeIndex[order.GaugeIndex].HeroDefinitionReferences, heroDefinition.Name) < 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero unlock gauge #{2} offers no hero '{3}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.GaugeIndex,
				order.HeroDefinitionName
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No game entity repository", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// The GUIDs are made in the preprocessor and carried by the order, so the processor
		// creates the hero, its ship and its ship design under exactly these GUIDs.
		order.HeroGUID = gameEntityRepositoryService.GenerateGUID();
		order.HeroShipGUID = gameEntityRepositoryService.GenerateGUID();
		order.HeroShipDesignGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.HeroGUID.IsValid || !order.HeroShipGUID.IsValid || !order.HeroShipDesignGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// The post-increment gives the order the current model number and advances the shared
		// counter. Example: with NextModel at 7, the order gets 7 and the counter becomes 8. It is
		// the last step, so a refused order takes no number.
		order.HeroShipModel = ShipDesign.NextModel++;
		return true;
	}

	private IEnumerator RecruitHeroProcessor(OrderRecruitHero order)
	{
		HeroDefinition heroDefinition;
		if (!this.TryGetHeroDefinition(order, order.HeroDefinitionName, false, out heroDefinition))
		{
			yield break;
		}
		Hero hero = this.CreateHero(heroDefinition, order.HeroGUID, order.HeroShipGUID, order.HeroShipDesignGUID, order.HeroShipModel);
		this.RecruitHero(hero);
		// An academy recruit makes that hero unavailable there. A gauge recruit clears the gauge's
		// pick and choice and raises the recruited notice with the gauge index.
		if (order.GaugeIndex < 0)
		{
			Academy academy = this.CurrentAcademy;
			if (academy != null)
			{
				academy.MakeHeroUnavailable(heroDefinition.Name);
			}
		}
		else
		{
			this.preparedCardIndexByGaugeIndex.Remove(order.GaugeIndex);
			this.heroChoiceByGaugeIndex.Remove(order.GaugeIndex);
			this.NotifyHeroRecruited(new HeroRecruitedEventArgs(this.empire.Index, order.GaugeIndex, hero));
		}
		// The game-wide event is sent for both kinds of recruit.
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventHeroRecruited(this.empire, hero));
		}
	}

	private bool SetHeroPropertiesPreprocessor(OrderSetHeroProperties order)
	{
		Hero hero;
		return this.TryGetActiveHero(order, order.HeroGUID, true, out hero);
	}

	private IEnumerator SetHeroPropertiesProcessor(OrderSetHeroProperties order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero))
		{
			yield break;
		}
		// Experience is set as a base value and the hero refreshed before UpdateLevel, so the
		// level follows the new experience.
		hero.SetPropertyBaseValue(SimulationProperties.Hero.Experience, order.Experience);
		// Health is only set when the hero has a ship; otherwise that value of the order is
		// ignored.
		if (hero.HeroShip != null)
		{
			hero.HeroShip.SetPropertyBaseValue(SimulationProperties.Ship.Health, order.Health);
		}
		hero.SetAssignmentCooldown(order.Cooldown);
		hero.Refresh(true);
		hero.UpdateLevel(false);
	}

	private bool UnassignHeroPreprocessor(OrderUnassignHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, true, out hero))
		{
			return false;
		}
		if (!hero.IsAssigned)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} is not assigned", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID
			});
			return false;
		}
		FailureInfo failureInfo;
		// Force skips the assignation's own consent, but the hero must still be assigned.
		if (!order.Force && hero.Role.Assignation != null && !hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} cannot be unassigned ({3})", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID,
				failureInfo
			});
			return false;
		}
		return true;
	}

	private IEnumerator UnassignHeroProcessor(OrderUnassignHero order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero))
		{
			yield break;
		}
		// Unlike LeaveAssignation alone, the role is cleared too.
		this.LeaveAssignation(hero);
		hero.SetRole(null, false);
	}

	private bool UnlockHeroSkillPreprocessor(OrderUnlockHeroSkill order)
	{
		Hero hero;
		if (!this.TryGetActiveHero(order, order.HeroGUID, true, out hero))
		{
			return false;
		}
		HeroSkillDefinition heroSkillDefinition;
		if (!this.TryGetHeroSkillDefinition(order, order.HeroSkillDefinitionName, true, out heroSkillDefinition))
		{
			return false;
		}
		int currentLevel = hero.GetSkillLevel(heroSkillDefinition);
		// The target level must be above the current one and below the number of defined levels.
		// Example: with 4 levels and current level 1, targets 2 and 3 pass and 4 is refused. Going
		// from 1 to 3 needs 2 skill points unless the order is free.
		if (heroSkillDefinition.SkillLevels == null || order.Level <= currentLevel || order.Level >= heroSkillDefinition.SkillLevels.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Skill '{2}' cannot go from level {3} to level {4}", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroSkillDefinitionName,
				currentLevel,
				order.Level
			});
			return false;
		}
		// Each unlocked level takes one skill point (see Hero.SpentSkillPoints).
		if (!order.IsFree && hero.AvailableSkillPoints < order.Level - currentLevel)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero #{2} has {3} skill points for {4} levels", new object[]
			{
				this.empire,
				order.GetType(),
				order.HeroGUID,
				hero.AvailableSkillPoints,
				order.Level - currentLevel
			});
			return false;
		}
		return true;
	}

	private IEnumerator UnlockHeroSkillProcessor(OrderUnlockHeroSkill order)
	{
		Hero hero;
		HeroSkillDefinition heroSkillDefinition;
		if (!this.TryGetActiveHero(order, order.HeroGUID, false, out hero) || !this.TryGetHeroSkillDefinition(order, order.HeroSkillDefinitionName, false, out heroSkillDefinition))
		{
			yield break;
		}
		hero.UnlockSkill(heroSkillDefinition, order.Level);
		hero.Refresh(true);
	}

	private HeroUnlockGauge GetHeroUnlockGauge(StaticString resourceName)
	{
		// Null slots are skipped. The first gauge with the resource name wins, and null is
		// returned when none matches.
		for (int index = 0; index < this.HeroUnlockGauges.Length; index++)
		{
			if (this.HeroUnlockGauges[index] != null && this.HeroUnlockGauges[index].ResourceName == resourceName)
			{
				return this.HeroUnlockGauges[index];
			}
		}
		return null;
	}

	/// <summary>
	/// The hero of this empire; a hero that is missing or of another empire is logged as a
	/// preprocessor warning or a processor error.
	/// </summary>
	private bool TryGetActiveHero(Order order, GameEntityGUID heroGUID, bool preprocessor, out Hero hero)
	{
		hero = this.activeHeroes.Find(match => match.GUID == heroGUID);
		if (hero == null)
		{
			this.LogOrderFailure(order, preprocessor, "Could not retrieve hero #{2} of the empire", heroGUID);
			return false;
		}
		return true;
	}

	private bool TryGetOwnAssignation(Order order, GameEntityGUID assignationGUID, out IHeroAssignation assignation)
	{
		// The out value starts null so every failure path leaves it null. It is reset again on the
		// ownership failure, because the repository may already have filled it.
		assignation = null;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue<IHeroAssignation>(assignationGUID, out assignation) || assignation == null)
		{
			// Failures here are always logged as preprocessor warnings, also when
			// AssignHeroProcessor is the caller.
			this.LogOrderFailure(order, true, "Could not retrieve hero assignation #{2}", assignationGUID);
			return false;
		}
		Garrison garrison = assignation as Garrison;
		IEmpireProvider empireProvider = assignation as IEmpireProvider;
		// A garrison's or an empire provider's empire is used. An assignation that is neither
		// counts as this empire's and passes.
		Empire owner = (garrison != null) ? garrison.Empire : ((empireProvider != null) ? empireProvider.Empire : this.empire);
		if (owner != this.empire)
		{
			this.LogOrderFailure(order, true, "Hero assignation #{2} belongs to another empire", assignationGUID);
			assignation = null;
			return false;
		}
		return true;
	}

	private bool TryGetHeroDefinition(Order order, StaticString name, bool preprocessor, out HeroDefinition heroDefinition)
	{
		heroDefinition = null;
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
		// A null or empty name, a missing database and an unknown name all give the same logged
		// failure.
		if (StaticString.IsNullOrEmpty(name) || database == null || !database.TryGetValue(name, out heroDefinition))
		{
			this.LogOrderFailure(order, preprocessor, "Could not retrieve HeroDefinition '{2}'", name);
			return false;
		}
		return true;
	}

	private bool TryGetHeroSkillDefinition(Order order, StaticString name, bool preprocessor, out HeroSkillDefinition heroSkillDefinition)
	{
		heroSkillDefinition = null;
		IDatabase<HeroSkillDefinition> database = Databases.GetDatabase<HeroSkillDefinition>(false);
		if (StaticString.IsNullOrEmpty(name) || database == null || !database.TryGetValue(name, out heroSkillDefinition))
		{
			this.LogOrderFailure(order, preprocessor, "Could not retrieve HeroSkillDefinition '{2}'", name);
			return false;
		}
		return true;
	}

	private void LogOrderFailure(Order order, bool preprocessor, string reason, object value)
	{
		// The value fills the {2} placeholder that each reason string uses.
		object[] arguments = new object[] { this.empire, order.GetType(), value };
		if (preprocessor)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: " + reason, arguments);
			return;
		}
		Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: " + reason, arguments);
	}

	/// <summary>
	/// The hero leaves what it is assigned to and goes back under its empire; its role is left to
	/// the caller.
	/// </summary>
	private void LeaveAssignation(Hero hero)
	{
		IHeroAssignation assignation = (hero.Role != null) ? hero.Role.Assignation : null;
		// The hero is unassigned only when the assignation still names this hero. It is put back
		// under the empire in every case, even when it held no post.
		if (assignation != null && assignation.AssignedHero == hero)
		{
			assignation.UnassignHero(hero);
			assignation.UnbindHeroSimulation(hero);
		}
		this.empire.AddChild(hero);
	}
}
