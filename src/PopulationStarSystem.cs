/*
 * Population of a star system that tracks a list of active politics, each with a score, a targeted
 * score and a trend. The main politics is kept as the entry with the highest score, and only the
 * main politics is marked through SetAsMainPolitics. Politics are seeded from the definition's
 * defaults at build time and changed by AddPoliticsScore and RefreshPoliticsScores. An entry is
 * dropped once its score reaches zero or below. Score-change events from every entry are forwarded
 * through this object's OnPoliticalScoreChanged, and handlers are attached whenever an entry is
 * added or loaded.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;

public class PopulationStarSystem : Population
{
  public static readonly StaticString SimulationClass = new StaticString("ClassPopulationStarSystem");
  public static readonly StaticString ReadOnlyPoliticsScoreModifierCategory = new StaticString("PopulationPoliticalFlat");

  public event EventHandler<PoliticalScoreChangedEventArgs> OnPoliticalScoreChanged;
  
  public PopulationStarSystem(
    SimulationObjectWrapper parentObject,
    PopulationDefinition populationDefinition)
    : base(parentObject, populationDefinition, true)
  {
  }
  
  protected PopulationStarSystem()
  {
  }
  
  public override void SerializeAttributes(
    IAttributesSerializer serializer,
    IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }
  
  public override void SerializeElements(
    IElementsSerializer serializer,
    IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    // The list is written under the name "ActivePolitics". When reading, each loaded entry is
    // linked back to this population. Load then recomputes the main politics and subscribes
    // handlers.
    this.ActivePolitics = serializer.SerializeElement<PopulationActivePolitics>(
      nameof (ActivePolitics), this.ActivePolitics);
    if (serializer.Mode != Serializer.SerializationMode.Reader)
      return;
    if (this.MainPolitics != null)
      this.MainPolitics.SetPopulation(this);
    foreach (PopulationActivePolitics activePolitic in this.ActivePolitics)
      activePolitic.SetPopulation(this);
  }
  
  public override StaticString DefaultSimulationClass
  {
    get
    {
      return PopulationStarSystem.SimulationClass;
    }
  }
  
  public List<PopulationActivePolitics> ActivePolitics { get; private set; }
  
  public PopulationActivePolitics MainPolitics { get; private set; }
  
  public override void Load(SimulationObjectWrapper parentObject)
  {
    base.Load(parentObject);
    this.ComputeMainPolitics();
    // Deserialized entries have no handlers yet, so each is subscribed here.
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
      this.ActivePolitics[index].OnPoliticalScoreChanged += new EventHandler<PoliticalScoreChangedEventArgs>(this.PopulationActivePolitics_OnPoliticalScoreChanged);
  }
  
  public bool TryGetActivePolitics(StaticString politicsName, out PopulationActivePolitics activePolitics)
  {
    activePolitics = null;
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      // Names are compared as StaticStrings, and the first match wins.
      if (StaticString.Compare(this.ActivePolitics[index].Politics.Name, politicsName) == 0)
      {
        activePolitics = this.ActivePolitics[index];
        return true;
      }
    }
    return false;
  }
  
  public float GetPoliticsScore(PoliticsDefinition politicsDefinition)
  {
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      // Definitions are matched by reference, and an absent politics scores 0.
      if (this.ActivePolitics[index].Politics == politicsDefinition)
        return this.ActivePolitics[index].Score;
    }
    return 0.0f;
  }
  
  public void AddPoliticsScore(PoliticsDefinition politicsDefinition, float amount)
  {
    PopulationActivePolitics activePolitics = (PopulationActivePolitics) null;
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      if (this.ActivePolitics[index].Politics == politicsDefinition)
      {
        // Only the targeted score changes, and only on the first matching entry.
        this.ActivePolitics[index].TargetedScore += amount;
        activePolitics = this.ActivePolitics[index];
        break;
      }
    }
    // A positive amount for an absent politics creates an entry with trend 0 and an initial score
    // equal to the amount.
    if ((double) amount > 0.0 && activePolitics == null)
      this.AddActivePolitics(politicsDefinition, 0.0f, amount);
    // A negative amount removes the entry only if its current Score is already at or below zero.
    if ((double) amount < 0.0 && activePolitics != null && (double) activePolitics.Score <= 0.0)
      this.RemoveActivePolitics(activePolitics);
    this.ComputeMainPolitics();
  }
  
  public void RefreshPoliticsScores()
  {
    PopulationActivePolitics bestPolitics = (PopulationActivePolitics) null;
    float bestScore = float.MinValue;
    IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
    PoliticsDefinition[] values = database.GetValues();
    if (values != null)
    {
      for (int index = 0; index < values.Length; ++index)
      {
        // Every politics whose trend property on this population is non-zero is added if not
        // already active.
        if (values[index].PopulationModifier != null && (double) this.GetPropertyValue(values[index].PopulationModifier.TrendPropertyName) != 0.0)
          this.AddActivePolitics(values[index]);
      }
    }
    // With at most one active politics, scores are not advanced and the main politics is left
    // unchanged.
    if (this.ActivePolitics.Count <= 1)
      return;
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      PopulationActivePolitics currentPolitics = this.ActivePolitics[index];
      // Each entry's trend is added to its targeted score, which is then applied to the score.
      currentPolitics.TargetedScore += currentPolitics.Trend;
      currentPolitics.ApplyTargetedScoreIntoScore();
      // The best search starts at float.MinValue, so some entry is chosen even when every score is
      // negative. Ties keep the earlier entry.
      if ((double) currentPolitics.Score > (double) bestScore)
      {
        bestScore = currentPolitics.Score;
        bestPolitics = currentPolitics;
      }
    }
    this.SetMainPolitics(bestPolitics);
    // Entries at or below zero are removed backwards. If the main politics is among them, it is
    // cleared, and the main is then recomputed from the survivors. For example, scores 3 and -1
    // leave one entry as the main.
    for (int index = this.ActivePolitics.Count - 1; index >= 0; --index)
    {
      PopulationActivePolitics currentPolitics = this.ActivePolitics[index];
      if ((double) currentPolitics.Score <= 0.0)
        this.RemoveActivePolitics(currentPolitics);
    }
    if (this.MainPolitics != null)
      return;
    this.ComputeMainPolitics();
  }
  
  public override string ToString()
  {
    return base.ToString() + "_" + (string) this.Affinity;
  }
  
  /// <summary>
  /// An existing entry for the definition is returned as is, so duplicates are never created.
  /// </summary>
  public PopulationActivePolitics AddActivePolitics(PoliticsDefinition politics)
  {
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      if (this.ActivePolitics[index].Politics == politics)
        return this.ActivePolitics[index];
    }
    PopulationActivePolitics population = new PopulationActivePolitics((Population) this, politics);
    this.ActivePolitics.Add(population);
    population.OnPoliticalScoreChanged += new EventHandler<PoliticalScoreChangedEventArgs>(this.PopulationActivePolitics_OnPoliticalScoreChanged);
    return population;
  }
  
  public void ComputeMainPolitics()
  {
    // A null list, as left by Dispose, clears the main politics.
    if (this.ActivePolitics == null)
    {
      this.SetMainPolitics((PopulationActivePolitics) null);
      return;
    }
    // Starting at -1 means an entry scoring -1 or lower is never chosen, so all scores at or below
    // -1 give no main. Ties keep the first entry.
    float bestScore = -1f;
    PopulationActivePolitics mainPolitics = (PopulationActivePolitics) null;
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      PopulationActivePolitics activePolitic = this.ActivePolitics[index];
      if ((double) activePolitic.Score > (double) bestScore)
      {
        bestScore = activePolitic.Score;
        mainPolitics = activePolitic;
      }
    }
    this.SetMainPolitics(mainPolitics);
  }
  
  protected override void Dispose(bool disposing)
  {
    // Every handler is unsubscribed before the list is cleared and set to null.
    if (!this.disposed && disposing && this.ActivePolitics != null)
    {
      for (int index = 0; index < this.ActivePolitics.Count; ++index)
        this.ActivePolitics[index].OnPoliticalScoreChanged -= new EventHandler<PoliticalScoreChangedEventArgs>(this.PopulationActivePolitics_OnPoliticalScoreChanged);
      this.ActivePolitics.Clear();
      this.ActivePolitics = (List<PopulationActivePolitics>) null;
    }
    base.Dispose(disposing);
  }
  
  protected override void CreateSimulationObject()
  {
    this.SimulationObject = new SimulationObject(new StaticString("PopulationStarSystem" + (string) this.Affinity));
  }
  
  protected override void BuildSimulationObject(
    SimulationObjectWrapper parentObject,
    PopulationDefinition populationDefinition,
    bool doBind = true)
  {
    base.BuildSimulationObject(parentObject, populationDefinition, doBind);
    // Politics are built after the base build and before aspirations are refreshed.
    this.BuildActivePolitics(populationDefinition);
    this.RefreshActiveAspirations();
  }
  
  protected override void ResetPrerequisiteContext(
    PrerequisiteContext prerequisiteContext)
  {
    base.ResetPrerequisiteContext(prerequisiteContext);
    // Conditions see MainPoliticsScore as 0 when there is no main politics.
    float mainPoliticsScore = 0.0f;
    if (this.MainPolitics != null)
      mainPoliticsScore = this.MainPolitics.Score;
    prerequisiteContext.InterpreterContext.Register(new StaticString("MainPoliticsScore"), (object) mainPoliticsScore);
  }
  
  private void BuildActivePolitics(PopulationDefinition populationDefinition)
  {
    // A fresh list is created even without defaults, so the other members can iterate it.
    this.ActivePolitics = new List<PopulationActivePolitics>();
    if (populationDefinition.DefaultPolitics == null)
      return;
    float bestBaseScore = -1f;
    PopulationActivePolitics politics = (PopulationActivePolitics) null;
    for (int index = 0; index < populationDefinition.DefaultPolitics.Length; ++index)
    {
      PoliticsDefinition instanceFromXmlReference = null;
      Cyrotor.Unity.Xml.XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(populationDefinition.DefaultPolitics[index].PoliticsReference, ref instanceFromXmlReference);
      if (instanceFromXmlReference != null)
      {
        float baseScore = (float) populationDefinition.DefaultPolitics[index].BaseScore;
        // A default entry starts with its base trend and a score of 0. Its base score is applied
        // through a score modifier keyed by the category plus the definition name, so a definition
        // "Foo" gives "PopulationPoliticalFlatFoo". References that do not resolve are skipped.
        PopulationActivePolitics activePolitics = this.AddActivePolitics(instanceFromXmlReference, populationDefinition.DefaultPolitics[index].BaseTrend, 0.0f);
        activePolitics.SetScoreModifier((StaticString)((string) PopulationStarSystem.ReadOnlyPoliticsScoreModifierCategory + (string) populationDefinition.Name), PopulationStarSystem.ReadOnlyPoliticsScoreModifierCategory, baseScore, true);
        // The initial main politics is the highest base score above -1, with ties keeping the
        // first entry.
        if ((double) baseScore > (double) bestBaseScore)
        {
          bestBaseScore = baseScore;
          politics = activePolitics;
        }
      }
    }
    this.SetMainPolitics(politics);
    this.Refresh(true);
  }
  
  private PopulationActivePolitics AddActivePolitics(
    PoliticsDefinition politics,
    float defaultTrend,
    float defaultScore)
  {
    for (int index = 0; index < this.ActivePolitics.Count; ++index)
    {
      // An existing entry is returned unchanged, and the trend and score arguments are ignored.
      if (this.ActivePolitics[index].Politics == politics)
        return this.ActivePolitics[index];
    }
    PopulationActivePolitics population = new PopulationActivePolitics((Population) this, politics, defaultTrend, defaultScore);
    this.ActivePolitics.Add(population);
    population.OnPoliticalScoreChanged += new EventHandler<PoliticalScoreChangedEventArgs>(this.PopulationActivePolitics_OnPoliticalScoreChanged);
    return population;
  }
  
  private void RemoveActivePolitics(PopulationActivePolitics politics)
  {
    if (politics == null)
      return;
    // The main politics is cleared first so the removed entry is unmarked before it leaves the
    // list.
    if (this.MainPolitics == politics)
      this.SetMainPolitics((PopulationActivePolitics) null);
    this.ActivePolitics.Remove(politics);
    politics.OnPoliticalScoreChanged -= new EventHandler<PoliticalScoreChangedEventArgs>(this.PopulationActivePolitics_OnPoliticalScoreChanged);
  }
  
  private void SetMainPolitics(PopulationActivePolitics mainPolitics)
  {
    // Setting the current value does nothing. Otherwise the old main is unmarked before the new
    // one is marked.
    if (this.MainPolitics == mainPolitics)
      return;
    if (this.MainPolitics != null)
      this.MainPolitics.SetAsMainPolitics(false);
    this.MainPolitics = mainPolitics;
    if (this.MainPolitics == null)
      return;
    this.MainPolitics.SetAsMainPolitics(true);
  }
  
  private void PopulationActivePolitics_OnPoliticalScoreChanged(object sender, PoliticalScoreChangedEventArgs e)
  {
    this.NotifyPoliticalScorechanged();
  }
  
  private void NotifyPoliticalScorechanged()
  {
    // Re-raises with this population as the sender, so subscribers see the population rather than
    // the individual politics.
    if (this.OnPoliticalScoreChanged == null)
      return;
    this.OnPoliticalScoreChanged((object) this, new PoliticalScoreChangedEventArgs((Population) this));
  }
}
