/*
 * Carries an empire, an optional instigator and the name of a score provider list, and resolves
 * that name to a ScoreProviderListDefinition in the database. The static strings are names code
 * can pass to the constructors. The two constructors differ only in the instigator, which the
 * shorter one leaves null. The interface members forward to the base event.
 * GetScoreProviderListDefinition resolves any IScoreProviderEvent, not only this class, the same
 * way.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// A plain event worth score: the empire it is for and the name of the score provider list that
/// rates it. The names of the lists raised by the game are kept here.
/// </summary>
public class ScoreProviderEvent : EmpireEvent, IScoreProviderEvent
{
	/// <summary>
	/// A name resolves only if a ScoreProviderListDefinition of exactly that name exists in the
	/// database; otherwise the lookup gives null.
	/// </summary>
	public static readonly StaticString AnomalyImproved = "AnomalyImproved";
	public static readonly StaticString Empire = "Empire";
	public static readonly StaticString FleetGotAttackedByAnEnemy = "FleetGotAttackedByAnEnemy";
	public static readonly StaticString FleetGotInterceptedByAnEnemy = "FleetGotInterceptedByAnEnemy";
	public static readonly StaticString FleetHasAttackedAnEnemy = "FleetHasAttackedAnEnemy";
	public static readonly StaticString FleetHasInterceptedAnEnemy = "FleetHasInterceptedAnEnemy";
	public static readonly StaticString GalaxyDiscoveryMilestoneReached = "GalaxyDiscoveryMilestoneReached";
	public static readonly StaticString HeroAssignedToFleet = "HeroAssignedToFleet";
	public static readonly StaticString HeroAssignedToSystem = "HeroAssignedToSystem";
	public static readonly StaticString HeroInjured = "HeroInjured";
	public static readonly StaticString HeroRecruited = "HeroRecruited";
	public static readonly StaticString Instigator = "Instigator";
	public static readonly StaticString MajorEmpireMet = "MajorEmpireMet";
	public static readonly StaticString MinorEmpireAssimilated = "MinorEmpireAssimilated";
	public static readonly StaticString MinorEmpireMet = "MinorEmpireMet";
	public static readonly StaticString NewPopulationInEmpire = "NewPopulationInEmpire";
	public static readonly StaticString OutpostCreated = "OutpostCreated";
	public static readonly StaticString OwnedFleetDockedToNode = "OwnedFleetDockedToNode";
	public static readonly StaticString OwnedNodeGotDockedTo = "OwnedNodeGotDockedTo";
	public static readonly StaticString PlanetGained = "PlanetGained";
	public static readonly StaticString PlanetLost = "PlanetLost";
	public static readonly StaticString PlanetTerraformed = "PlanetTerraformed";
	public static readonly StaticString SystemColonized = "SystemColonized";
	public static readonly StaticString SystemDecolonized = "SystemDecolonized";
	public static readonly StaticString TradingCompanyBranchPlaced = "TradingCompanyBranchPlaced";

	public ScoreProviderEvent(Cyrotor.Unity.Game.Empire empire, StaticString scoreProviderReferenceName)
		: this(empire, null, scoreProviderReferenceName)
	{
	}

	public ScoreProviderEvent(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, StaticString scoreProviderReferenceName)
		: base(empire, instigator, new object[0])
	{
		this.ScoreProviderReferenceName = scoreProviderReferenceName;
	}

	public StaticString ScoreProviderReferenceName { get; private set; }

	/// <summary>
	/// The base qualifier is needed because this class also declares static fields named Empire and
	/// Instigator. Interface callers and EmpireEvent callers therefore see the same values.
	/// </summary>
	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get
		{
			return base.Empire;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get
		{
			return base.Instigator;
		}
	}

	public static ScoreProviderListDefinition GetScoreProviderListDefinition(IScoreProviderEvent scoreProviderEvent)
	{
		// A null event gives null instead of throwing.
		if (scoreProviderEvent == null)
		{
			return null;
		}

		return ScoreProviderEvent.GetScoreProviderListDefinitionFromName(scoreProviderEvent.ScoreProviderReferenceName);
	}

	/// <summary>
	/// Null when the name is empty or no list of that name is in the database.
	/// </summary>
	public static ScoreProviderListDefinition GetScoreProviderListDefinitionFromName(StaticString name)
	{
		if (StaticString.IsNullOrEmpty(name))
		{
			return null;
		}

		IDatabase<ScoreProviderListDefinition> database = Databases.GetDatabase<ScoreProviderListDefinition>(false);
		ScoreProviderListDefinition definition;
		// A missing database and an unknown name both give null, so callers cannot tell the two
		// cases apart.
		if (database == null || !database.TryGetValue(name, out definition))
		{
			return null;
		}

		return definition;
	}
}
