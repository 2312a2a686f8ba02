/*
 * Builds one unlock gauge per hero class found in the hero database, then registers two turn
 * passes. At turn begin it posts one order per gauge adding the registry's points per turn, at
 * most once per turn. At turn end it adds each active hero's experience per turn to its base
 * experience and updates its level. When a gauge's points reach the threshold,
 * CheckHeroUnlockGauge spends the threshold, records up to three heroes of that class under the
 * gauge's index, and raises an event. The order of the gauge array fixes the indices that choices
 * and saved gauge points refer to.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;

/// <summary>
/// The hero unlock gauges: one for each hero class of the database, filled at each turn's begin;
/// a filled gauge offers the heroes of its class. Heroes gain their experience per turn at each turn's end.
/// </summary>
public partial class DepartmentOfEducation
{
	private const string RegistryPath = "Gameplay/Empire/Agencies/DepartmentOfEducation/";

	private static readonly StaticString HeroUnlockThresholdModifier = new StaticString("HeroUnlockThresholdModifier");

	/// <summary>
	/// Cap on how many heroes one filled gauge offers; a class with fewer definitions offers fewer.
	/// </summary>
	private const int HeroChoiceSize = 3;

	protected override IEnumerator OnInitialize()
	{
		// The base initialization runs to its end, its yielded steps passed through, before any
		// gauge is built.
		IEnumerator enumerator = base.OnInitialize();
		while (enumerator != null && enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
		List<HeroUnlockGauge> gauges = new List<HeroUnlockGauge>();
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
		HeroDefinition[] heroDefinitions = (database != null) ? database.GetValues() : new HeroDefinition[0];
		for (int index = 0; index < heroDefinitions.Length; index++)
		{
			StaticString className = (heroDefinitions[index].ClassReference != null) ? heroDefinitions[index].ClassReference.Name : StaticString.Empty;
			// Definitions without a class are skipped, and a class already seen adds no second
			// gauge, so gauges follow the order in which each class first appears in the database.
			if (!StaticString.IsNullOrEmpty(className) && !gauges.Exists(gauge => gauge.ResourceName == className))
			{
				gauges.Add(new HeroUnlockGauge(className));
			}
		}
		this.HeroUnlockGauges = gauges.ToArray();
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "FillHeroUnlockGauges", this.GameServerState_Turn_Begin_FillHeroUnlockGauges);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeHeroExperience", this.GameClientState_Turn_End_ComputeHeroExperience);
	}

	private IEnumerator GameClientState_Turn_End_ComputeHeroExperience(string context, string name)
	{
		for (int index = 0; index < this.activeHeroes.Count; index++)
		{
			Hero hero = this.activeHeroes[index];
			float experiencePerTurn = hero.GetPropertyValue(SimulationProperties.Hero.ExperiencePerTurn);
			// Only a positive per-turn value changes anything; zero or negative leaves the hero
			// untouched.
			if (experiencePerTurn > 0f)
			{
				hero.SetPropertyBaseValue(SimulationProperties.Hero.Experience, hero.GetPropertyBaseValue(SimulationProperties.Hero.Experience) + experiencePerTurn);
				hero.Refresh(false);
				hero.UpdateLevel(false);
			}
		}
		yield break;
	}

	/// <summary>
	/// The points a gauge needs, raised by the empire's threshold modifier.
	/// </summary>
	public float GetHeroUnlockGaugeThreshold()
	{
		float threshold = Runtime.Registry.GetValue<float>(new StaticString(DepartmentOfEducation.RegistryPath + "HeroUnlockGaugeThreshold"), 100f);
		// With the default of 100, a modifier of 0.5 gives 150; a modifier of -1 gives 0, which
		// CheckHeroUnlockGauge treats as a gauge that never fills.
		return threshold * (1f + this.empire.GetPropertyValue(DepartmentOfEducation.HeroUnlockThresholdModifier));
	}

	// Once a turn: a game loaded at a turn goes through that turn's beginning again.
	private IEnumerator GameServerState_Turn_Begin_FillHeroUnlockGauges(string context, string name)
	{
		if (this.Game.Turn <= this.heroUnlockGaugeFillTurn)
		{
			yield break;
		}
		// The turn is recorded before the checks below, so a turn with no points or no server
		// controller is not tried again.
		this.heroUnlockGaugeFillTurn = this.Game.Turn;
		float points = Runtime.Registry.GetValue<float>(new StaticString(DepartmentOfEducation.RegistryPath + "HeroUnlockGaugePointsPerTurn"), 0f);
		// A missing registry entry defaults to 0 points, which fills nothing.
		if (points <= 0f || this.empire.PlayerControllers.Server == null)
		{
			yield break;
		}
		for (int index = 0; index < this.HeroUnlockGauges.Length; index++)
		{
			this.empire.PlayerControllers.Server.PostOrder(new OrderAddHeroUnlockGaugeClassPoints(this.empire.Index, this.HeroUnlockGauges[index].ResourceName, points));
		}
	}

	/// <summary>
	/// A gauge that reached its threshold is emptied by it and offers the heroes of its class.
	/// </summary>
	private void CheckHeroUnlockGauge(HeroUnlockGauge gauge)
	{
		float threshold = this.GetHeroUnlockGaugeThreshold();
		if (threshold <= 0f || gauge.Points < threshold)
		{
			return;
		}
		// Only one threshold is spent per call: 250 points against 100 leaves 150 and makes one
		// choice.
		gauge.Points -= threshold;
		List<StaticString> heroNames = new List<StaticString>();
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
		HeroDefinition[] heroDefinitions = (database != null) ? database.GetValues() : new HeroDefinition[0];
		// Heroes are taken in database order, the first three of the gauge's class.
		for (int index = 0; index < heroDefinitions.Length && heroNames.Count < DepartmentOfEducation.HeroChoiceSize; index++)
		{
			if (heroDefinitions[index].ClassReference != null && heroDefinitions[index].ClassReference.Name == gauge.ResourceName)
			{
				heroNames.Add(heroDefinitions[index].Name);
			}
		}
		HeroChoice choice = new HeroChoice(System.Array.IndexOf(this.HeroUnlockGauges, gauge), heroNames.ToArray());
		// A new choice for the same gauge replaces one still waiting.
		this.heroChoiceByGaugeIndex[choice.GaugeIndex] = choice;
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventHeroUnlockGaugeFilled(this.empire, choice));
		}
	}
}
