using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The academy that trains heroes: its level, the heroes it offers and the star system it stands
/// in. Each hero definition can be recruited several times; instances are numbered.
/// </summary>
public class Academy
{
	public static readonly StaticString WorldAcademyTag = new StaticString("WorldAcademy");

	public static readonly StaticString PlanetAnomalyAcademy = new StaticString("PlanetAnomalyAcademy");

	public static readonly StaticString PlanetAnomalyAcademyRestored = new StaticString("PlanetAnomalyAcademyRestored");

	public static readonly StaticString PlanetAnomalyAcademyDestroyed = new StaticString("PlanetAnomalyAcademyDestroyed");

	private readonly List<HeroDefinition> availableHeroes = new List<HeroDefinition>();

	private readonly Dictionary<StaticString, int> instanceCountByHeroName = new Dictionary<StaticString, int>();

	public Academy()
	{
		this.Level = 1;
	}

	public int Level { get; set; }

	public bool HasBeenDiscovered { get; set; }

	public StarSystemNode WorldAcademy { get; set; }

	public ReadOnlyCollection<HeroDefinition> AvailableHeroes
	{
		get
		{
			return this.availableHeroes.AsReadOnly();
		}
	}

	public void MakeHeroAvailable(HeroDefinition heroDefinition)
	{
		if (heroDefinition != null && !this.availableHeroes.Contains(heroDefinition))
		{
			this.availableHeroes.Add(heroDefinition);
		}
	}

	public void MakeHeroUnavailable(StaticString heroDefinitionName)
	{
		this.availableHeroes.RemoveAll(heroDefinition => heroDefinition.Name == heroDefinitionName);
	}

	/// <summary>
	/// The number of the next instance of this hero (1 for the first one recruited).
	/// </summary>
	public int GetHeroInstanceNumber(HeroDefinition heroDefinition)
	{
		if (heroDefinition == null)
		{
			return 0;
		}
		int count;
		this.instanceCountByHeroName.TryGetValue(heroDefinition.Name, out count);
		count++;
		this.instanceCountByHeroName[heroDefinition.Name] = count;
		return count;
	}

	/// <summary>
	/// Offers again every hero of the database that is not on offer yet.
	/// </summary>
	public void ServerDistributeHeroes()
	{
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
		if (database == null)
		{
			return;
		}
		foreach (HeroDefinition heroDefinition in database.GetValues())
		{
			this.MakeHeroAvailable(heroDefinition);
		}
	}
}
