/*
 * A technology stage that unlocks once the empire has enough technologies in certain quadrants.
 * Each UnlockCount names a count property and a base required count, which is raised by any
 * AdditionalTechnologyUnlockCount entries whose Check passes. The Fill methods write one figure
 * per UnlockCount into a caller's list, in array order: the empire's current count, the count
 * required now, and the largest count that could be required. CheckUnlocks needs every UnlockCount
 * to hold. PostDeserialization replaces a missing array with an empty one, so the other members
 * can read its Length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class TechnologyStageDefinition : ScienceConstructibleElement
{
    public static readonly string ReadOnlyCategory = "CategoryTechnologyStage";

    private TechnologyQuadrantDefinition technologyQuadrant;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TechnologyStageDefinition()
    {
    }

    /// <summary>
    /// Gets the stage number.
    /// </summary>
    [XmlAttribute("StageNumber")]
    public int StageNumber { get; private set; }

    [DefaultValue(false)]
    [XmlAttribute("HideNotification")]
    public bool HideNotification { get; private set; }

    [XmlElement("UnlockCount")]
    public TechnologyStageDefinition.UnlockCount[] UnlockCounts { get; private set; }

    [XmlIgnore]
    public TechnologyQuadrantDefinition TechnologyQuadrant
    {
        get
        {
            // Resolves the quadrant from its XML name on first access and caches it through ref.
            return this.technologyQuadrant ?? XmlNamedReference.GetInstanceFromXmlReference((StaticString)this.TechnologyQuadrantReference, ref this.technologyQuadrant);
        }
    }

    [XmlAttribute("TechnologyQuadrant")]
    public string TechnologyQuadrantReference { get; private set; }

    public string[] QuadrantNeededToUnlock
    {
        get
        {
            string[] quadrants = new string[UnlockCounts.Length];
            for (int i = 0; i < UnlockCounts.Length; i++)
            {
                string quadrantName = (string)UnlockCounts[i].CountPropertyName;
                // Keeps the text before the first "Stage" and prefixes "Technology", so
                // "FooStageCount" becomes "TechnologyFoo". The property name must contain "Stage".
                quadrants[i] = "Technology" + quadrantName.Substring(0, quadrantName.IndexOf("Stage"));
            }
            return quadrants;
        }
    }

    public int[] QuadrantCountNeededToUnlock
    {
        get
        {
            int[] quadrantsCount = new int[UnlockCounts.Length];
            for (int i = 0; i < UnlockCounts.Length; i++)
            {
                // Base counts only; the additional counts are not included here.
                quadrantsCount[i] = UnlockCounts[i].BaseUnlockTechnologyCount;
            }
            return quadrantsCount;
        }
    }

    public void FillCurrentTechnologyCount(Empire empire, List<int> unlocks)
    {
        // Clearing first leaves exactly one entry per UnlockCount even when the caller reuses its
        // list.
        unlocks.Clear();

        if (UnlockCounts.Length == 0)
            return;

        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        Game.AssertNotNull(departmentOfScience);
        for (int i = 0; i < UnlockCounts.Length; i++)
        {
            // The float property value is truncated by the cast, so 6.9 becomes 6.
            unlocks.Add((int)departmentOfScience.ResearchSimulationObjectWrapper.GetPropertyValue(UnlockCounts[i].CountPropertyName));
        }
    }

    public void FillUnlockTechnologyCount(List<int> unlocks)
    {
        unlocks.Clear();

        if (UnlockCounts.Length == 0)
            return;

        for (int i = 0; i < UnlockCounts.Length; i++)
        {
            // The required count includes only the additional counts whose Check currently passes.
            unlocks.Add(UnlockCounts[i].GetUnlockTechnologyCount());
        }
    }

    public void FillMaxUnlockTechnologyCount(List<int> unlocks)
    {
        unlocks.Clear();

        if (UnlockCounts.Length == 0)
            return;

        for (int i = 0; i < UnlockCounts.Length; i++)
        {
            // Adds every positive additional count whatever its Check returns, which makes this an
            // upper bound.
            unlocks.Add(UnlockCounts[i].GetMaxUnlockTechnologyCount());
        }
    }

    public bool CheckUnlocks(SimulationObject context)
    {
        // An empty UnlockCounts array means the stage is always unlocked.
        for (int i = 0; i < UnlockCounts.Length; i++)
        {
            if (!UnlockCounts[i].Check(context))
            {
                return false;
            }
        }
        return true;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (UnlockCounts == null)
        {
            // An empty array instead of null lets every member loop over UnlockCounts and read its
            // Length.
            UnlockCounts = new TechnologyStageDefinition.UnlockCount[0];
        }
        else
        {
            if (UnlockCounts.Length > 2)
            {
                // Only logged; entries beyond two are still kept and checked by CheckUnlocks.
                Data.LogError("{0} {1} has too many UnlockCount. Maximum supported by GUI is 2.", GetType(), Name);
            }
            for (int i = 0; i < UnlockCounts.Length; i++)
            {
                if (StaticString.IsNullOrEmpty(UnlockCounts[i].CountPropertyName))
                {
                    Data.LogError("{0} {1} has an invalid UnlockCount", GetType(), Name);
                }
            }
        }
    }

    /// <summary>
    /// the compulsory technology count needed to unlock below a certain stage.
    /// </summary>
    public class UnlockCount
    {
        public UnlockCount()
        {
        }

        /// <summary>
        /// Gets the property name representing the technology count.
        /// </summary>
        [XmlIgnore]
        public StaticString CountPropertyName { get; private set; }

        [XmlAttribute("CountPropertyName")]
        public string XmlSerializableCountPropertyName
        {
            get
            {
                return (String)this.CountPropertyName;
            }
            private set
            {
                this.CountPropertyName = (StaticString)value;
            }
        }

        /// <summary>
        /// Gets the base technology count needed to unlock.
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute("UnlockCount")]
        public int BaseUnlockTechnologyCount { get; private set; }  

        /// <summary>
        /// Gets additional technology unlock counts.
        /// </summary>
        [XmlElement("AdditionalTechnologyUnlockCount")]
        public TechnologyStageDefinition.AdditionalTechnologyUnlockCount[] AdditionalTechnologyUnlockCounts { get; private set; }

        /// <summary>
        /// Check if the context match with the UnlockCount;
        /// </summary>
        public bool Check(SimulationObject context)
        {
            int unlockTechnologyCount = GetUnlockTechnologyCount();
            // With base 5 and one passing +2 entry, a property value of 7 passes and 6 fails.
            return context.GetPropertyValue(CountPropertyName) >= unlockTechnologyCount;
        }

        public int GetUnlockTechnologyCount()
        {
            int unlockCount = BaseUnlockTechnologyCount;
            if (AdditionalTechnologyUnlockCounts != null)
            {
                for (int j = 0; j < AdditionalTechnologyUnlockCounts.Length; j++)
                {
                    TechnologyStageDefinition.AdditionalTechnologyUnlockCount additionalTechnologyUnlockCount = AdditionalTechnologyUnlockCounts[j];
                    // A passing entry's Count, which may be negative, is added. For example, base
                    // 4 with a passing −1 entry requires 3.
                    if (additionalTechnologyUnlockCount.Check())
                    {
                        unlockCount = unlockCount + additionalTechnologyUnlockCount.Count;
                    }
                }
            }
            Game.Assert(unlockCount >= 0);
            return unlockCount;
        }

        public int GetMaxUnlockTechnologyCount()
        {
            int unlockCount = BaseUnlockTechnologyCount;
            if (AdditionalTechnologyUnlockCounts == null)
            {
                return unlockCount;
            }
            for (int j = 0; j < AdditionalTechnologyUnlockCounts.Length; j++)
            {
                TechnologyStageDefinition.AdditionalTechnologyUnlockCount additionalTechnologyUnlockCount = AdditionalTechnologyUnlockCounts[j];
                // Negative counts are skipped, so base 4 with entries of +3 and −1 gives a maximum
                // of 7, whereas with both entries passing the current requirement would be 6.
                if (additionalTechnologyUnlockCount.Count > 0)
                {
                    unlockCount += additionalTechnologyUnlockCount.Count;
                }
            }
            Game.Assert(unlockCount >= 0);
            return unlockCount;
        }
    }

    /// <summary>
    /// Its Check comes from the base prerequisite class; Count is added to the requirement only
    /// when that Check passes.
    /// </summary>
    public class AdditionalTechnologyUnlockCount : DownloadableContentPrerequisite
    {
        public AdditionalTechnologyUnlockCount() : base()
        {
        }

        [XmlAttribute]
        public int Count { get; private set; }
    }
}
