/*
 * Holds a population's standing with one politics as a base score plus keyed modifiers, and raises
 * OnPoliticalScoreChanged whenever either part actually changes. ApplyTargetedScoreIntoScore
 * copies the targeted score into the base, SetScoreModifier adds or replaces a modifier, and the
 * Score getter sums both. Serialization stores base, target and trend as attributes, and the
 * politics reference and the modifiers as elements.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// One politics a star-system population leans to: a score that moves toward its targeted score
/// each turn by its trend, plus flat modifiers kept by key (setting a key again replaces it).
/// </summary>
public class PopulationActivePolitics : ISerializable
{
	/// <summary>
	/// Keyed so that a source sets its modifier again rather than stacking a second one.
	/// </summary>
	private readonly Dictionary<StaticString, PopulationActivePolitics.ScoreModifier> scoreModifiers = new Dictionary<StaticString, PopulationActivePolitics.ScoreModifier>();

	private float baseScore;

	public PopulationActivePolitics(Population population, PoliticsDefinition politics)
		: this(population, politics, 0f, 0f)
	{
	}

	public PopulationActivePolitics(Population population, PoliticsDefinition politics, float defaultTrend, float defaultScore)
	{
		this.Population = population;
		this.Politics = politics;
		this.Trend = defaultTrend;
		this.baseScore = defaultScore;
		this.TargetedScore = defaultScore;
	}

	/// <summary>
	/// Leaves Population and Politics null until serialization or SetPopulation fills them.
	/// </summary>
	protected PopulationActivePolitics()
	{
	}

	public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;

	public Population Population { get; private set; }

	public PoliticsDefinition Politics { get; private set; }

	public float Trend { get; set; }

	public float TargetedScore { get; set; }

	public bool IsMainPolitics { get; private set; }

	public float Score
	{
		get
		{
			// For example, a base of 2 with modifiers 1 and -0.5 gives 2.5.
			float score = this.baseScore;
			foreach (PopulationActivePolitics.ScoreModifier modifier in this.scoreModifiers.Values)
			{
				score += modifier.Value;
			}

			return score;
		}
	}

	public void SetPopulation(Population population)
	{
		this.Population = population;
	}

	public void SetAsMainPolitics(bool isMainPolitics)
	{
		this.IsMainPolitics = isMainPolitics;
	}

	public void ApplyTargetedScoreIntoScore()
	{
		// No event is raised when the target already equals the base.
		if (this.baseScore == this.TargetedScore)
		{
			return;
		}

		this.baseScore = this.TargetedScore;
		this.NotifyScoreChanged();
	}

	public void SetScoreModifier(StaticString key, StaticString category, float value, bool isReadOnly)
	{
		PopulationActivePolitics.ScoreModifier modifier;
		// Only the value is compared, so the same value with another category or read-only flag
		// leaves the stored entry as it was.
		if (this.scoreModifiers.TryGetValue(key, out modifier) && modifier.Value == value)
		{
			return;
		}

		this.scoreModifiers[key] = new PopulationActivePolitics.ScoreModifier(category, value, isReadOnly);
		this.NotifyScoreChanged();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The Score attribute holds the base only; modifiers are saved separately, so the summed
		// Score comes back whole after loading.
		this.baseScore = serializer.SerializeAttribute<float>("Score", this.baseScore);
		this.TargetedScore = serializer.SerializeAttribute<float>("TargetedScore", this.TargetedScore);
		this.Trend = serializer.SerializeAttribute<float>("Trend", this.Trend);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		DatabaseElementSerializer<PoliticsDefinition> databaseElementSerializer = new DatabaseElementSerializer<PoliticsDefinition>(this.Politics, Databases.GetDatabase<PoliticsDefinition>(false));
		this.Politics = (PoliticsDefinition)serializer.SerializeElement<DatabaseElementSerializer<PoliticsDefinition>>("Politics", databaseElementSerializer);
		serializer.SerializeElement<StaticString, PopulationActivePolitics.ScoreModifier>("ScoreModifiers", this.scoreModifiers);
	}

	private void NotifyScoreChanged()
	{
		if (this.OnPoliticalScoreChanged != null)
		{
			// The event carries the population current at the time, so SetPopulation changes what
			// later events report.
			this.OnPoliticalScoreChanged(this, new PoliticalScoreChangedEventArgs(this.Population));
		}
	}

	private struct ScoreModifier
	{
		public ScoreModifier(StaticString category, float value, bool isReadOnly)
		{
			this.Category = category;
			this.Value = value;
			this.IsReadOnly = isReadOnly;
		}

		public StaticString Category;

		public float Value;

		public bool IsReadOnly;
	}
}
