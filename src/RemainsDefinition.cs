/*
 * Base data-table definition for remains, holding the droplists and the ranking rules that decide
 * whether new remains may go on a planet and which existing remains they replace. Subclasses call
 * PlanetHasGreaterRemains and GetElementsCount to choose a planet, and call
 * RemovePlanetLesserRemains to clear what they outrank. All three rely on the virtual IsGreater.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

public abstract class RemainsDefinition : DatatableElement
{
    protected RemainsDefinition()
    {
    }

    [XmlElement("Droplist")]
    public RemainsDroplist[] Droplists { get; private set; }

    [XmlIgnore]
    public virtual bool VisibleInSystemOverview { get { return false; } }

    public static RemainsDefinition GetRemainsDefinition(StaticString name)
    {
        IDatabase<RemainsDefinition> database = Databases.GetDatabase<RemainsDefinition>();
        Game.AssertNotNull(database);
        RemainsDefinition result;
        database.TryGetValue(name, out result);
        return result;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.Droplists == null)
        {
            // Keeps Droplists non-null after loading, so callers can iterate without a null check.
            this.Droplists = new RemainsDroplist[0];
        }
    }

    public bool PlanetHasGreaterRemains(Planet planet, int value)
    {
        // True when any existing remains outranks a new remains of this definition with the given
        // value.
        for (int i = planet.Remains.Count - 1; i >= 0; i--)
        {
            Remains remains = planet.Remains[i];
            if (remains.IsGreater(this, value))
            {
				return true;
            }
        }
		return false;
    }

    public virtual void RemovePlanetLesserRemains(Planet planet, int myValue)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // Walks from the end so that removing an entry does not shift the entries still to be
        // visited. The anomaly is removed and the entity unregistered before Release clears its
        // definition.
        for (int i = planet.Remains.Count - 1; i >= 0; i--)
        {
            Remains remains = planet.Remains[i];
            if (this.IsGreater(myValue, remains.Definition, remains.Value))
            {
                planet.RemoveRemains(remains);
                if (!StaticString.IsNullOrEmpty(remains.SpawnedAnomalyName))
                {
                    planet.RemoveAnomaly(remains.SpawnedAnomalyName);
                }
                gameEntityRepositoryService.Unregister(remains);
                remains.Release();
            }
        }
    }

    /// <summary>
    /// Base rule: only remains of the very same definition instance with a strictly smaller value
    /// are outranked. Equal values are not, so 10 against 10 gives false.
    /// </summary>
    public virtual bool IsGreater(int myValue, RemainsDefinition otherDefinition, int otherValue)
    {
		return otherDefinition == this && myValue > otherValue;
    }

    /// <summary>
    /// Counts curiosities, anomalies and deposits, minus one for each outranked remains whose
    /// spawned anomaly is still present, since those would be replaced. Example: 1 curiosity and 2
    /// anomalies, one of them from outranked remains, give 3 - 1 = 2.
    /// </summary>
    public int GetElementsCount(Planet planet, int myValue)
    {
        int elementCount = planet.Curiosities.Count + planet.Anomalies.Count + planet.ResourceDeposits.Count;
        for (int j = 0; j < planet.Remains.Count; j++)
        {
            Remains remains = planet.Remains[j];
            if (!this.IsGreater(myValue, remains.Definition, remains.Value))
            {
                continue;
            }

            if (StaticString.IsNullOrEmpty(remains.SpawnedAnomalyName))
            {
                continue;
            }
            
            for (int k = 0; k < planet.Anomalies.Count; k++)
            {
                if (planet.Anomalies[k].AnomalyName == remains.SpawnedAnomalyName)
                {
                    --elementCount;
                    break;
                }
            }
            
        }

        return elementCount;
    }
}
