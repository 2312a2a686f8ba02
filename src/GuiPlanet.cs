/*
 * Presents a planet to the interface from the player empire's point of view: type, size,
 * population, ownership status, curiosities, anomalies, mining probe values and descriptor
 * effects. The constructor picks the player's colonized view of the planet when one exists, and
 * type, size and population are read through it. Identity, curiosities, deposits and status checks
 * read the raw planet. Several getters refill one cached collection per instance, so a collection
 * returned earlier changes on the next call. Colonization checks consult the player's interior and
 * industry agencies and the star system repository service.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;


public class GuiPlanet : GuiWrapper, IDescriptorEffectProvider, IDescriptorEffectSetProvider, ISimulationObjectProvider, IMaxPopulationProvider, IAnomaliesProvider, IPlanetPropertiesProvider, IPlanetStatusProvider, IVisibleCuriosityCountProvider, IMiningProbeBonusProvider, ITerraformationInProgressProvider, IAnomalyReductionProvider
{
    /// <summary>
    /// Descriptor type names passed to GetDescriptorNameFromType to pick the planet's type and size
    /// descriptors.
    /// </summary>
    private static readonly StaticString ReadOnlyPlanetType = "PlanetType";
    private static readonly StaticString ReadOnlyPlanetSize = "PlanetSize";

    /// <summary>
    /// Class name and tags shared by every descriptor set built in GetDescriptorSet.
    /// </summary>
    private static readonly StaticString ClassPlanet = "ClassPlanet";
    private static readonly Tags ClassPlanetTags = new Tags("ClassPlanet");

    private readonly Planet planet;
    /// <summary>
    /// Either the player's colonized planet or the planet itself, chosen once at construction;
    /// later colonization does not swap it.
    /// </summary>
    private readonly SimulationObjectWrapper planetWrapper;
    /// <summary>
    /// Reused buffers: GetRemainingCuriosities and MiningValuesBySymbol clear and refill them on
    /// each call instead of allocating.
    /// </summary>
    private List<Curiosity> remainingCuriosities = new List<Curiosity>();
    private Dictionary<string, float> privateMiningValuesBySymbol = new Dictionary<string, float>();

    public GuiPlanet(Planet planet)
        : base(planet.Name)
    {
        if (planet == null)
        {
            throw new NullReferenceException("planet");
        }

        this.planet = planet;

        // Prefers the colonized view, when the player has one, so that type, size and population
        // are read from the colony rather than the bare planet.
        ColonizedPlanet colonizedPlanet = planet.GetColonizedPlanet(Gui.PlayerEmpire, true, Gui.PlayerEmpire);
        if (colonizedPlanet != null)
        {
            this.planetWrapper = colonizedPlanet;
        }
        else
        {
            this.planetWrapper = planet;
        }
    }

    public enum PlanetStatuses
    {
        Unknown = 0,
        ColonizedByMe = 1,
        ColonizedByEnemy = 2,
        Outpost = 3,
        OutpostBy = 4,
        Colonizable = 5,
        Hostile = 6,
        Destroyed = 7,
        Unavailable = 8,
    }

    public bool HasNoPlanetWrapper
    {
        get
        {
            // True when the chosen wrapper, colonized or raw, has no simulation object attached.
            return this.planetWrapper.SimulationObject == null;
        }
    }

	public bool IsColonized
	{
		get
		{
			return this.planet.IsColonized;
		}
	}
	
	public Planet Planet
    {
        get
        {
            return this.planet;
        }
    }

    public Cyrotor.Unity.Simulation.SimulationObject SimulationObject
    {
        get
        {
            // Always the raw planet's object, not the colonized view held in planetWrapper.
            return (SimulationObjectWrapper)this.planet;
        }
    }

    public Cyrotor.StaticString PlanetType
    {
        get
        {
            return this.planetWrapper.GetDescriptorNameFromType(ReadOnlyPlanetType);
        }
    }

    public Cyrotor.StaticString PlanetSize
    {
        get
        {
            return this.planetWrapper.GetDescriptorNameFromType(ReadOnlyPlanetSize);
        }
    }

	public List<StaticString> PlanetGameplayTypes
	{
		get 
		{
			List<StaticString> planetGameplayTypes = new List<StaticString>();
			// A fresh list per read, holding the names of every descriptor of type
			// PlanetGameplayType on the planet.
			this.planet.FillDescriptorNameListFromType("PlanetGameplayType", ref planetGameplayTypes);
			return planetGameplayTypes;
		}
	}
	
	public override string Title
	{
		get
		{
			return this.Planet.LocalizedName;
		}
	}

    public override string Description
    {
        get
        {
            // Unique planets describe themselves by their unique name; others fall back to their
            // type descriptor's description.
            if (this.Planet.IsUnique)
            {
                return Gui.GetDescription(this.Planet.UniquePlanetName);
            }
            return Gui.GetDescription(this.PlanetType);
        }
    }

    public int MaxPopulation
    {
        get
        {
            return this.GetMaxPopulation();
        }
    }

    public int NaturalMaxPopulation
    {
        get
        {
            return this.GetMaxPopulation(true);
        }
    }

    public GuiPlanet.PlanetStatuses PlanetStatus
    {
        get
        {
            // Checks run in order: a colony or outpost owner decides first, then destruction, then
            // whether the player can colonize at all (Hostile), then whether it is allowed to
            // (Unavailable). A colonized planet whose system is in any other state falls through
            // to these checks. Unknown is not returned here.
            ColonizedPlanet colonizedPlanet = this.Planet.ColonizedPlanet;
            if (colonizedPlanet != null)
            {
                if (colonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
                {
                    if (colonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
                    {
                        return GuiPlanet.PlanetStatuses.ColonizedByMe;
                    }
                    else
                    {
                        return GuiPlanet.PlanetStatuses.ColonizedByEnemy;
                    }
                }
                else if (colonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
                {
                    if (colonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
                    {
                        return GuiPlanet.PlanetStatuses.Outpost;
                    }
                    else
                    {
                        return GuiPlanet.PlanetStatuses.OutpostBy;
                    }
                }
            }
            if (this.Planet.IsDestroyed)
            {
                return GuiPlanet.PlanetStatuses.Destroyed;
            }
            else if (this.Planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, null) == false)
            {
                return GuiPlanet.PlanetStatuses.Hostile;
            }
            else if (this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, null) == false)
            {
                return GuiPlanet.PlanetStatuses.Unavailable;
            }
            return GuiPlanet.PlanetStatuses.Colonizable;
        }
    }

    public int SearchableCuriosityCount
    {
        get
        {
            return this.Planet.GetSearchableCuriosityCount(Gui.PlayerEmpire);
        }
    }

    public bool PlanetIsUnique
    {
        get
        {
            return this.planet.IsUnique;
        }
    }

    public bool PlanetIsInPirateLairSystem
    {
        get
        {
            return this.Planet.IsPlanetInPirateLairStarSystem();
        }
    }

    public ColonizedPlanet GhostColonizedPlanet
    {
        get
        {
            return this.Planet.GhostColonizedPlanet;
        }
    }

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return "ClassPlanet";
		}
	}

	public bool IsMining
	{
		get
		{
			// A probe only counts as mining when it has an owning empire.
			return this.Planet.MiningProbe != null && this.Planet.MiningProbe.Empire != null;
		}
	}

	public Empire MiningEmpire
	{
		get
		{
			if (!this.IsMining)
			{
				return null;
			}
			return this.Planet.MiningProbe.Empire;
		}
	}

	public Dictionary<string, float> MiningValuesBySymbol
	{
		get
		{
			// Clears the shared dictionary first, so a non-mining planet returns it empty.
			this.privateMiningValuesBySymbol.Clear();
			if (!this.IsMining)
			{
				return this.privateMiningValuesBySymbol;
			}
			for (int i = 0; i < this.Planet.ResourceDeposits.Count; i++)
			{
				GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(this.Planet.ResourceDeposits[i]);
				// Only deposits the probe's empire can exploit get an entry. The value is the
				// probe property named Net followed by the deposit's related resource reference.
				// Dictionary.Add throws if two exploitable deposits share a symbol.
				if (guiResourceDeposit.CanBeExploited(this.Planet.MiningProbe.Empire, null))
				{
					float propertyValue = this.Planet.MiningProbe.GetPropertyValue("Net" + guiResourceDeposit.Definition.XmlSerializableRelatedResourceDefinitionReference);
					this.privateMiningValuesBySymbol.Add(guiResourceDeposit.SymbolString, propertyValue);
				}
			}
			return this.privateMiningValuesBySymbol;
		}
	}

	public float MiningRemainingTurns
	{
		get
		{
			if (!this.IsMining)
			{
				// Non-mining defaults: zero turns here and a multiplier of 1 in the next two
				// properties, which leaves a value unchanged when multiplied.
				return 0f;
			}
			return this.Planet.MiningProbe.RemainingLifetime;
		}
	}

	public float MiningDepositValueMultiplier
	{
		get
		{
			if (!this.IsMining)
			{
				return 1f;
			}
			return this.Planet.MiningProbe.GetPropertyValue(SimulationProperties.MiningProbe.DepositValueMultiplier);
		}
	}

	public float MiningPlanetStatsMultiplier
	{
		get
		{
			if (!this.IsMining)
			{
				return 1f;
			}
			return this.Planet.MiningProbe.GetPropertyValue(SimulationProperties.MiningProbe.PlanetStatsMultiplier);
		}
	}

    public TerraformPlanetEmpireLocalAction TerraformationInProgress
    {
        get
        {
            return this.Planet.TerraformationInProgress;
        }
    }

    public ReduceAnomalyEmpireLocalAction AnomalyReductionInProgress
    {
        get
        {
            return this.Planet.AnomalyReductionInProgress;
        }
    }

    public string PlanetTitle
    {
        get
        {
            return this.Title;
        }
    }

    public StaticString AnomalyName
    {
        get
        {
            return StaticString.Empty;
        }
    }

    /// <summary>
    /// Rounds the float property to the nearest integer; natural selects RawMaximumPopulation
    /// instead of MaximumPopulation. Both are read from planetWrapper, so the colonized view is
    /// used when present.
    /// </summary>
    public int GetMaxPopulation(bool natural = false)
    {
        if (natural)
        {
            return Mathf.RoundToInt(this.planetWrapper.GetPropertyValue(SimulationProperties.Planet.RawMaximumPopulation));
        }
        return Mathf.RoundToInt(this.planetWrapper.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
    }

    /// <summary>
    /// Checks, in order, whether the player could colonize this planet when its star system is
    /// already the player's colony. The planet must be uncolonized, the interior agency must allow
    /// colonizing, the system at this node must be the player's colony, no colonization may be
    /// queued or underway, and the planet itself must be colonizable. The first three early exits
    /// add no failure info; later ones add a flag to failureInfos, which defaults to null.
    /// </summary>
    public bool CanColonizeWithImprovement(List<FailureInfo> failureInfos = null)
    {
        if (this.Planet.ColonizedPlanet != null)
        {
            return false;
        }
        DepartmentOfTheInterior agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        if (agency == null || !agency.CanColonize)
        {
            return false;
        }
        IColonizedStarSystemRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        if (service == null)
        {
            Gui.LogError("Cannot find service 'IColonizedStarSystemRepositoryService'");
            return false;
        }
        // The system is looked up by the player empire and this planet's node position, so it is
        // the player's own system around this planet, or null.
        ColonizedStarSystem value = service.GetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition);
        if (value == null || value.State != StarSystemState.Colony)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }
        if (this.IsQueuedForColonization(value))
        {
            FailureInfo.Add(FailureFlags.PlanetColonizationQueued, failureInfos);
            return false;
        }
        // A tag on the raw planet marks colonization as already in progress.
        if (this.Planet.SimulationObject.Tags.Contains("PlanetStatusBeingColonized"))
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        if (!this.Planet.IsColonizable(Gui.PlayerEmpire, failureInfos))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the shared list with the curiosities watchingEmpire can see. A searchable one is
    /// inserted at the front when the list already has items; everything else is appended. For
    /// example, visible A (not searchable) followed by B (searchable) gives [B, A]. The read-only
    /// wrapper shares the list, so it changes on the next call.
    /// </summary>
    public ReadOnlyCollection<Curiosity> GetRemainingCuriosities(Empire watchingEmpire)
    {
        this.remainingCuriosities.Clear();
        for (int i = 0; i < this.planet.Curiosities.Count; i++)
        {
            Curiosity curiosity = this.planet.Curiosities[i];
            if (curiosity.CanBeSeen(watchingEmpire, null))
            {
                if (curiosity.CanBeSearched(watchingEmpire, null, null) && this.remainingCuriosities.Count > 0)
                {
                    this.remainingCuriosities.Insert(0, curiosity);
                }
                else
                {
                    this.remainingCuriosities.Add(curiosity);
                }
            }
        }
        return this.remainingCuriosities.AsReadOnly();
    }

    /// <summary>
    /// Lazy iterator that rereads the anomaly count on each step, so changes made during
    /// enumeration are seen.
    /// </summary>
    public IEnumerable<Anomaly> GetAnomalies()
    {
        int index = 0;
        while (index < this.Planet.Anomalies.Count)
        {
            yield return this.Planet.Anomalies[index];
            index++;
        }
        yield break;
    }

    /// <summary>
    /// Lazily yields the planet's own descriptors, then each resource deposit's descriptors in
    /// deposit order.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        SimulationDescriptor[] descriptors;

        descriptors = this.Planet.GetSimulationDescriptors();
        {
            for (int i = 0; i < descriptors.Length; i++)
            {
                yield return descriptors[i];
            }
        }

        for (int i = 0; i < this.Planet.ResourceDeposits.Count; i++)
        {
            ResourceDeposit deposit = this.Planet.ResourceDeposits[i];

            descriptors = deposit.GetSimulationDescriptors();
            for (int j = 0; j < descriptors.Length; j++)
            {
                yield return descriptors[j];
            }
        }

        yield break;
    }

    /// <summary>
    /// Splits the planet's descriptors into four titled sets: general, anomalies, deposits and
    /// depletions. Anomaly and deposit sets come from their definitions and depletions from
    /// descriptors of type PlanetDepletion. Each is then removed from a copy of the planet's
    /// descriptors. List.Remove drops only the first match, so a descriptor present twice on the
    /// planet but once in a definition still stays once in the general set. Only the Planet effect
    /// set is expected.
    /// </summary>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        Gui.Assert(demandedSet == PanelFeatureEffectsSets.EffectSet.Planet);

        List<SimulationDescriptor> anomalies = new List<SimulationDescriptor>();

        for (int k = 0; k < this.planet.Anomalies.Count; k++)
        {
            anomalies.AddRange(this.planet.Anomalies[k].AnomalyDefinition.Descriptors);
        }

        List<SimulationDescriptor> deposits = new List<SimulationDescriptor>();

        for (int k = 0; k < this.planet.ResourceDeposits.Count; k++)
        {
            deposits.AddRange(this.planet.ResourceDeposits[k].Definition.Descriptors);
        }

        List<SimulationDescriptor> depletions = new List<SimulationDescriptor>();

        this.planet.FillDescriptorListFromType("PlanetDepletion", ref depletions);

        List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
        descriptors.AddRange(this.Planet.GetSimulationDescriptors());

        for (int i = 0; i < anomalies.Count; ++i)
        {
            descriptors.Remove(anomalies[i]);
        }

        for (int i = 0; i < deposits.Count; ++i)
        {
            descriptors.Remove(deposits[i]);
        }

        for (int i = 0; i < depletions.Count; ++i)
        {
            descriptors.Remove(depletions[i]);
        }

        return 
            new List<DescriptorEffectSet>
            {
                new DescriptorEffectSet("%PanelFeaturePlanetDescriptorSetTitle", ClassPlanet, ClassPlanetTags, descriptors),
                new DescriptorEffectSet("%PanelFeaturePlanetAnomaliesDescriptorSetTitle", ClassPlanet, ClassPlanetTags, anomalies),
                new DescriptorEffectSet("%PanelFeaturePlanetDepositDescriptorSetTitle", ClassPlanet, ClassPlanetTags, deposits),
                new DescriptorEffectSet("%PanelFeaturePlanetDepletionDescriptorSetTitle", ClassPlanet, ClassPlanetTags, depletions),
            };
    }

    public override Texture2D GetImage(Cyrotor.StaticString size)
    {
        // The fake planet type uses composed texture names: a colonized one appends the size name
        // with its PlanetSize prefix removed, and an uncolonized one appends Uncolonized.
        // Otherwise unique planets use their unique name and the rest use their type.
        if (this.PlanetType == Planet.PlanetTypeFake)
        {
            if(this.IsColonized)
            {
                return Gui.GetTexture(this.PlanetType + this.PlanetSize.ToString().Replace("PlanetSize", string.Empty), size);
            }
            else
            {
                return Gui.GetTexture(this.PlanetType + "Uncolonized", size);
            }
        }

        if (this.Planet.IsUnique)
        {
            return Gui.GetTexture(this.Planet.UniquePlanetName, size);
        }

        return Gui.GetTexture(this.PlanetType, size);
    }

    /// <summary>
    /// Returns empty when the empire already holds the planet or nothing blocks colonizing;
    /// otherwise it returns a red-coloured reason. Destroyed takes precedence over the colonization
    /// checks, and when the shared downloadable content is present it adds whether the planet can
    /// be restored.
    /// </summary>
    public string GetColonizationStatus(Empire empire)
    {
        if (this.Planet.GetColonizedPlanet(empire, false, null) != null)
        {
            return string.Empty;
        }

        // Filled by whichever colonization check fails, then formatted into the message.
        var failureInfos = new List<FailureInfo>();

        if (this.Planet.IsDestroyed)
        {
            string result = Gui.Localize("%PlanetStatusHostileTitle") + ": " + Gui.Localize("%PlanetStatusDestroyedDescription");
            IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
            if (service != null && service.IsShared(DownloadableContent16.ReadOnlyName))
            {
                result += " ";
                if (this.Planet.IsUnique)
                {
                    result += Gui.Localize("%PlanetStatusUniquePlanetCantBeRestoredDescription");
                }
                else
                {
                    result = result + Gui.Localize("%PlanetStatusCanBeRestoredDescription", new object[]
                    {
                        Gui.GetLocalizedTitle("ModuleSupportJuggernautTerraformer2", true)
                    }) + ".";
                }
            }
            return Gui.ColorizeText(result, "#E73C3C#");
        }

        if (!this.Planet.IsEmpireAbleToColonize(empire, failureInfos))
        {
            return "#E73C3C#" + Gui.Localize("%PlanetStatusHostileTitle") + ": " + Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
        }

        if (!this.Planet.IsEmpireAllowedToColonize(empire, failureInfos))
        {
            return "#E73C3C#" + Gui.Localize("%PlanetStatusUnavailableTitle") + ": " + Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
        }

        return string.Empty;
    }

    #region Private Methods
    
    /// <summary>
    /// True only when the player's construction queue for the given system holds an entry whose
    /// constructible name matches this planet's colonization constructible and whose context is
    /// this planet, matched by GUID; any missing piece returns false.
    /// </summary>
    private bool IsQueuedForColonization(ColonizedStarSystem colonizedStarSystem)
    {
        PlanetColonizationConstructibleElement colonizationConstructible = this.planet.GetColonizationConstructible(Gui.PlayerEmpire, null);
        if (colonizationConstructible == null)
        {
            return false;
        }
        DepartmentOfIndustry agency = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
        if (agency == null)
        {
            return false;
        }
        ConstructionQueue constructionQueue = agency.GetConstructionQueue(colonizedStarSystem);
        if (constructionQueue == null)
        {
            return false;
        }
        if (!constructionQueue.Exists((Construction construction) => construction.ConstructibleElement.Name == colonizationConstructible.Name && construction.ConstructionContext.GUID == this.Planet.GUID))
        {
            return false;
        }
        return true;
    }

    #endregion
}
