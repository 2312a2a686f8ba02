/*
 * Describes a technology link loaded from XML: its prerequisites, how they combine, and the
 * simulation descriptors that mark it as researched. IsAvailable first requires every prerequisite
 * to pass under the Prerequisite flag. It then combines the prerequisites under the
 * TechnologyLinkAvailability flag by AND, OR or XOR. IsResearched builds one SimulationPath per
 * descriptor on its first call and requires every path to be valid on the research object.
 * InitializeTechnologyReferences fills each link's Target list with technologies whose
 * prerequisites name the link's descriptors, and its Source list with technologies whose
 * descriptors the link's own prerequisites name. ReferencesTechnology reads those lists, and
 * UninitializeTechnologyReferences empties them.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class TechnologyLinkDefinition : DatatableElement, ICategoryProvider, IPrerequisiteProvider
{
    /// <summary>
    /// Built on the first IsResearched call, one path per descriptor in the same order, and reused
    /// on later calls.
    /// </summary>
    private SimulationPath[] simulationPaths;

    /// <summary>
    /// Cache filled through the ref argument in the Descriptors getter.
    /// </summary>
    private SimulationDescriptor[] descriptors;

    public static readonly StaticString TechnologyLinkTypeDependency = (StaticString)"TechnologyLinkTypeDependency";
    public static readonly StaticString TechnologyLinkTypeExclusion = (StaticString)"TechnologyLinkTypeExclusion";
    public static readonly StaticString TechnologyLinkTypeCostReduction = (StaticString)"TechnologyLinkTypeCostReduction";

    private static readonly StaticString ReadOnlyCategory = (StaticString)"CategoryTechnologyLink";
    private static readonly StaticString ReadOnlyDefaultClass = (StaticString)"ClassEmpire";

    public enum PrerequisiteResolutionType
    {
        AND,
        OR,
        XOR
    }

    public enum State
    {
        NotAvailable,
        Available,
        Researched
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public TechnologyLinkDefinition()
    {
    }

    [XmlIgnore]
    public virtual StaticString Category
    {
        get
        {
            return TechnologyLinkDefinition.ReadOnlyCategory;
        }
    }

     /// <summary>
     /// The XML "Category" attribute actually fills SubCategory; Category itself always returns the
     /// fixed link category.
     /// </summary>
     [XmlAttribute("Category")]
    public string XmlSerializableSubCategory
    {
        get
        {
            return (String)this.SubCategory;
        }

        set
        {
            this.SubCategory = (StaticString)value;
        }
    }


    [XmlIgnore]
    public StaticString SubCategory { get; private set; }

    [DefaultValue(TechnologyLinkDefinition.PrerequisiteResolutionType.AND)]
    [XmlAttribute(AttributeName = "PrerequisiteResolution", Type = typeof(TechnologyLinkDefinition.PrerequisiteResolutionType))]
    public TechnologyLinkDefinition.PrerequisiteResolutionType PrerequisiteResolution { get; private set; }

    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
    [XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
    [XmlElement(ElementName = "TechnologyPrerequisite", Type = typeof(TechnologyPrerequisite))]
    [XmlElement(ElementName = "GameSettingPrerequisite", Type = typeof(GameSettingPrerequisite))]
    [XmlElement(ElementName = "DatePrerequisite", Type = typeof(DatePrerequisite))]
    public Prerequisite[] Prerequisites { get; protected set; }

    [XmlIgnore]
    public List<ScienceConstructibleElement> SourceTechnologyReferences { get; private set; }

    [XmlIgnore]
    public List<ScienceConstructibleElement> TargetTechnologyReferences { get; private set; }

    public StaticString DefaultClass
    {
        get
        {
            return TechnologyLinkDefinition.ReadOnlyDefaultClass;
        }
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The helper resolves the XML references and stores the array in descriptors through
            // ref, so later reads return the cached array.
            return descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);
        }
    }

    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; protected set; }

    public static void InitializeTechnologyReferences()
    {
        foreach (TechnologyLinkDefinition technologyLink in Databases.GetDatabase<TechnologyLinkDefinition>(true))
        {
            technologyLink.RetrieveTechnologyReferences();
        }
    }

    public static void UninitializeTechnologyReferences()
    {
        foreach (TechnologyLinkDefinition technologyLink in Databases.GetDatabase<TechnologyLinkDefinition>(true))
        {
            technologyLink.ClearTechnologyReferences();
        }
    }

    public bool ReferencesTechnology(ScienceConstructibleElement technology)
    {
        // Both lists are created in RetrieveTechnologyReferences, so
        // InitializeTechnologyReferences must have run before this is called.
        return this.SourceTechnologyReferences.Contains(technology) || this.TargetTechnologyReferences.Contains(technology);
    }

    public bool IsResearched(SimulationObjectWrapper researchSimulationObjectWrapper)
    {
        // A link with no descriptors counts as researched. With descriptors, every path is
        // evaluated, with no early exit, and all of them must pass.
        bool result = true;
        if (Descriptors != null)
        {
            if (this.simulationPaths == null)
            {
                this.simulationPaths = new SimulationPath[this.Descriptors.Length];
                for (int index = 0; index < this.Descriptors.Length; index++)
                {
                    // Each descriptor's name is used as the path text.
                    this.simulationPaths[index] = new SimulationPath((string)this.Descriptors[index].Name);
                }
            }

            for (int i = 0; i < this.simulationPaths.Length; i++)
            {
                result &= this.simulationPaths[i].IsSimulationObjectValid(researchSimulationObjectWrapper);
            }
        }

        return result;
    }

    public bool IsAvailable(Empire empire)
    {
        // This gate must pass under the Prerequisite flag before the resolution type is
        // considered; if it fails, the result is false in every mode.
        if (!PrerequisiteHelper.CheckPrerequisites(empire, this, ConstructionFlags.Prerequisite))
        {
            return false;
        }

        switch (this.PrerequisiteResolution)
        {
            case TechnologyLinkDefinition.PrerequisiteResolutionType.AND:
                return PrerequisiteHelper.CheckPrerequisites(empire, this, ConstructionFlags.TechnologyLinkAvailability);

            case TechnologyLinkDefinition.PrerequisiteResolutionType.OR:
                // OR yields true when at least one prerequisite passes, but every prerequisite is
                // still evaluated.
                bool orResult = false;
                for (int index = 0; index < this.Prerequisites.Length; index++)
                {
                    orResult |= PrerequisiteHelper.CheckPrerequisite(empire, this.Prerequisites[index], ConstructionFlags.TechnologyLinkAvailability);
                }

                return orResult;
            case TechnologyLinkDefinition.PrerequisiteResolutionType.XOR:
                // Chained XOR is true when an odd number of prerequisites pass: three passing give
                // true, two give false, and none gives false.
                bool xorResult = false;
                for (int index = 0; index < this.Prerequisites.Length; index++)
                {
                    xorResult = xorResult ^ PrerequisiteHelper.CheckPrerequisite(empire, this.Prerequisites[index], ConstructionFlags.TechnologyLinkAvailability);
                }

                return xorResult;
            default:
                // Reached only by a value outside the three named resolution types.
                throw new ArgumentOutOfRangeException(this.PrerequisiteResolution.ToString());
        }
    }

    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Returns the cached array if it exists; otherwise Descriptors resolves and caches it.
        return this.descriptors ?? this.Descriptors;
    }

    private void RetrieveTechnologyReferences()
    {
        // The lists are cleared and reused, so running initialization again starts from empty
        // instead of appending duplicates.
        if (this.SourceTechnologyReferences != null)
        {
            this.SourceTechnologyReferences.Clear();
        }
        else
        {
            this.SourceTechnologyReferences = new List<ScienceConstructibleElement>();
        }

        if (this.TargetTechnologyReferences != null)
        {
            this.TargetTechnologyReferences.Clear();
        }
        else
        {
            this.TargetTechnologyReferences = new List<ScienceConstructibleElement>();
        }

        var db = Databases.GetDatabase<ScienceConstructibleElement>(false);
        if (db == null)
        {
            // Building the references needs the technology database to be loaded; without it this
            // throws.
            throw new NullReferenceException("technologyDatabase");
        }
        ScienceConstructibleElement[] technologies = db.GetValues();
        for (int index = 0; index < technologies.Length; index++)
        {
            ScienceConstructibleElement technology = technologies[index];
            if (technology.Prerequisites == null)
            {
                continue;
            }

            // Only technology prerequisites can link technologies to each other; all other
            // prerequisite kinds are ignored here.
            Prerequisite[] prerequisites = Array.FindAll(technology.Prerequisites, p => p is TechnologyPrerequisite);
            for (int i = 0; i < prerequisites.Length; i++)
            {
                TechnologyPrerequisite prerequisite = prerequisites[i] as TechnologyPrerequisite;
                // A technology becomes a target when one of its technology prerequisites names a
                // descriptor of this link. It is added once per matching prerequisite, so two
                // matches add it twice.
                if (!Array.Exists(this.Descriptors, d => d.Name == prerequisite.SimulationDescriptorReference))
                {
                    continue;
                }

                this.TargetTechnologyReferences.Add(technology);
            }
        }

        // Without prerequisites of its own, this link keeps an empty source list.
        if (this.Prerequisites == null)
        {
            return;
        }

        Prerequisite[] linkPrerequisites = Array.FindAll(this.Prerequisites, p => p is TechnologyPrerequisite);
        for (int i = 0; i < linkPrerequisites.Length; i++)
        {
            TechnologyPrerequisite prerequisite = linkPrerequisites[i] as TechnologyPrerequisite;
            for (int j = 0; j < technologies.Length; j++)
            {
                ScienceConstructibleElement technology = technologies[j];
                // A technology becomes a source when one of its descriptors is named by one of
                // this link's prerequisites. It is added once per matching prerequisite.
                if (!Array.Exists(technology.Descriptors, d => d.Name == prerequisite.SimulationDescriptorReference))
                {
                    continue;
                }

                this.SourceTechnologyReferences.Add(technology);
            }
        }
    }

    private void ClearTechnologyReferences()
    {
        // The lists are emptied but kept, so InitializeTechnologyReferences can refill them.
        this.SourceTechnologyReferences.Clear();
        this.TargetTechnologyReferences.Clear();
    }
}
