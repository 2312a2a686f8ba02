/*
 * Wraps an anomaly definition for the GUI, either given directly, looked up by name in the
 * AnomalyDefinition database, or paired with the planet it sits on. Category, subcategory and
 * color all derive from the definition's quality, and descriptors come straight from the
 * definition. Planet-dependent members fall back to null or an empty string when no planet was
 * given, as with the first two constructors. GetTechRequirement scans the anomaly reduction
 * definitions whose source anomaly matches this wrapper's name and builds a missing-technology
 * message from the prerequisites the given context fails.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Custom version of the GuiWrapper that allows the use of an AnomalyDefinition in a clean way
/// </summary>
public class GuiAnomaly : GuiWrapper, IDescriptorEffectProviderExtended, IRequiredTechProvider, IAnomalyReductionProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// A single static Tags instance, returned by IgnoreContextTags for every anomaly wrapper.
    /// </summary>
    public static readonly global::Cyrotor.Tags ReadOnlyIgnoreContextTags = new global::Cyrotor.Tags(new object[]
    {
        "ClassPlanet",
        "ClassColonizedPlanet"
    });

    public GuiAnomaly(AnomalyDefinition anomalyDefinition) : base(anomalyDefinition.Name)
    {
        Gui.AssertNotNull(anomalyDefinition);
        this.AnomalyDefinition = anomalyDefinition;
    }

    /// <summary>
    /// Resolves the definition by name; on a miss it logs an error before the assert checks the
    /// result. Planet stays null.
    /// </summary>
    public GuiAnomaly(StaticString anomalyDefinitionName) : base(anomalyDefinitionName)
    {
        IDatabase<AnomalyDefinition> anomalyDefinitionDatabase = Databases.GetDatabase<AnomalyDefinition>(false);
        Gui.AssertNotNull(anomalyDefinitionDatabase);

        AnomalyDefinition anomalyDefinition;
        if (!anomalyDefinitionDatabase.TryGetValue(anomalyDefinitionName, out anomalyDefinition))
        {
            Gui.LogError("Could not retrieve AnomalyDefinition '{0}'", new object[] { anomalyDefinitionName });
        }
        Gui.AssertNotNull(anomalyDefinition);
        this.AnomalyDefinition = anomalyDefinition;
    }

    /// <summary>
    /// The only constructor that sets Planet, which AnomalyReductionInProgress and PlanetTitle
    /// depend on.
    /// </summary>
    public GuiAnomaly(AnomalyDefinition anomalyDefinition, Planet planet) : base(anomalyDefinition.Name)
    {
        Gui.AssertNotNull(anomalyDefinition);
        this.AnomalyDefinition = anomalyDefinition;
        this.Planet = planet;
    }

    public AnomalyDefinition AnomalyDefinition { get; private set; }

    public Planet Planet { get; private set; }

    public override Color Color
    {
        get
        {
            return Gui.GetColor(this.SubCategory, false);
        }
    }

    public override string Category
    {
        get
        {
            // Remains-quality anomalies get their own category; every other quality maps to
            // CategoryAnomaly.
            return this.AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Remains ? "CategoryRemains" : "CategoryAnomaly";
        }
    }

    public override string SubCategory
    {
        get
        {
            // Appends the quality enum name, so a quality of Remains yields
            // CategoryAnomalyQualityRemains; Color uses this same key for its lookup.
            return "CategoryAnomalyQuality" + this.AnomalyDefinition.Quality;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Anomaly";
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return "ClassPlanet";
        }
    }

    public Tags IgnoreContextTags
    {
        get
        {
            return GuiAnomaly.ReadOnlyIgnoreContextTags;
        }
    }

    public ReduceAnomalyEmpireLocalAction AnomalyReductionInProgress
    {
        get
        {
            if (this.Planet == null)
            {
                return null;
            }
            return this.Planet.AnomalyReductionInProgress;
        }
    }

    public string PlanetTitle
    {
        get
        {
            if (this.Planet == null)
            {
                return string.Empty;
            }
            return this.Planet.LocalizedName;
        }
    }

    public StaticString AnomalyName
    {
        get
        {
            return this.AnomalyDefinition.Name;
        }
    }

    /// <summary>
    /// Defines the list of descriptors that are available for this GuiElement.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.AnomalyDefinition.Descriptors;
    }

    /// <summary>
    /// Returns an empty string unless at least one failing prerequisite requires a technology and
    /// none of the failing ones is an affinity restriction.
    /// </summary>
    public string GetTechRequirement(SimulationObject context)
    {
        string result = string.Empty;
        IDatabase<AnomalyReductionDefinition> reductionDefinitions = Databases.GetDatabase<AnomalyReductionDefinition>(false);

        Prerequisite technologyPrerequisite = null;
        bool isprerequisiteOfAffinity = false;

        foreach (AnomalyReductionDefinition reductionDefinition in reductionDefinitions)
        {
            // Only reduction definitions whose source anomaly reference equals this wrapper's name
            // are checked; several may match, and all of them are scanned.
            if (reductionDefinition.SourceAnomalyReference == this.Name)
            {
                for (int i = 0; i < reductionDefinition.Prerequisites.Length; i++)
                {
                    Prerequisite prerequisite = reductionDefinition.Prerequisites[i];

                    if (!PrerequisiteHelper.CheckPrerequisite(context, prerequisite, ConstructionFlags.Discard))
                    {
                        // Accumulated with |= across all matching definitions, so one failing
                        // affinity prerequisite anywhere suppresses the whole message.
                        isprerequisiteOfAffinity |= prerequisite.HasFlag(FailureFlags.MustntHaveAffinity);

                        if (prerequisite.HasFlag(FailureFlags.MustHaveTechnology))
                        {
                            // If several technology prerequisites fail, the last one scanned is
                            // the one reported.
                            technologyPrerequisite = prerequisite;
                        }
                    }
                }
            }
        }

        // Show just tech if there were no failures of type affinity and the prerequisite refers to technology
        if (!isprerequisiteOfAffinity && technologyPrerequisite != null)
        {
            // Formats only the chosen technology prerequisite's content, then appends the
            // localized click hint on a new line.
            result = Gui.FormatFailure(string.Empty, FailureFlags.MustHaveTechnology, technologyPrerequisite.PrerequisiteContent, null, null, Gui.Rounding.None);
            result += "\n" + Gui.Localize("%MissingTechnologyClickDescription");
        }

        return result;
    }
}
