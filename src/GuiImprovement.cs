/*
 * Wraps an improvement for the GUI, exposing its simulation object, descriptors and money upkeep,
 * with title, description and image looked up by name. Instantiate picks the specialised wrapper
 * for star system and recipe improvements and this base class for any other kind. Upkeep is
 * collected in UpkeepValues, and both the formatted Upkeep text and UpkeepTotalValue are derived
 * from it.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiImprovement : GuiWrapper, IDescriptorEffectProviderExtended, ISimulationObjectProvider, IUpkeepProvider, IDescriptorEffectProvider
{
    #region Constructors (1)

    public GuiImprovement(Improvement improvement, StaticString name) : base(name)
    {
        this.Improvement = improvement;
    }

    #endregion Constructors

    #region Properties (12)

    public Improvement Improvement
    {
        get;
        private set;
    }

    public virtual StaticString DefaultClass
    {
        get { return this.Improvement.DefaultClass; }
    }

    public virtual Tags IgnoreContextTags
    {
        // No context tags are ignored at this level; derived wrappers can return their own.
        get { return null; }
    }

    public SimulationObject SimulationObject
    {
        get { return this.Improvement.SimulationObject; }
    }

    public override string Title
    {
        get
        {
            return Gui.GetTitle(this.Name);
        }
    }

    public override string Description
    {
        get
        {
            return Gui.GetDescription(this.Name);
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Improvement";
        }
    }

    /// <summary>
    /// Gets the upkeep cost value as a formatted string
    /// </summary>
    public string Upkeep
    {
        get
        {
            // As written, UpkeepValues always holds exactly one entry (the system money upkeep),
            // so the dash appears only when that getter returns nothing.
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            if (upkeepValues == null || upkeepValues.Count == 0)
            {
                return "-";
            }

            float upkeep = 0f;
            // If the key is absent, TryGetValue leaves upkeep at 0.
            upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out upkeep);

            return string.Format("{0} [upkeepColored]", upkeep.ToString(0, false, false));
        }
    }

    /// <summary>
    /// Gets the Upkeep total value
    /// </summary>
    public float UpkeepTotalValue
    {
        get
        {
            float upkeepTotal = 0f;
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            // Sums every upkeep category; with only money upkeep, a value of 3.5 gives a total of
            // 3.5.
            foreach (KeyValuePair<StaticString, float> item in upkeepValues)
            {
                upkeepTotal += item.Value;
            }
            return upkeepTotal;
        }
    }

    /// <summary>
    /// Gets the upkeep categorized values.
    /// </summary>
    public Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            // Builds a new dictionary on each read, so callers may change it without affecting the
            // improvement, and each read queries the improvement's property again.
            Dictionary<StaticString, float> upkeepValues = new Dictionary<StaticString, float>(1);

            StaticString upkeepValueName = SimulationProperties.StarSystem.SystemMoneyUpkeep;
            upkeepValues.Add(upkeepValueName, this.Improvement.GetPropertyValue(upkeepValueName));

            return upkeepValues;
        }
    }
    public virtual bool IsDestructible
    {
        get
        {
            // Base improvements report themselves as not destructible; derived wrappers can
            // override this.
            return false;
        }
    }

    #endregion Properties

    /// <summary>
    ///  Factory to easily create the Gui object associated to an improvement.
    /// </summary>
    public static GuiImprovement Instantiate(Improvement improvement)
    {
        // Star system improvements are tested first, then recipe improvements, and the first match
        // wins; any other improvement gets a plain wrapper named after the improvement.
        StarSystemImprovement starSystemImprovement = improvement as StarSystemImprovement;
        if (starSystemImprovement != null)
        {
            return new GuiStarSystemImprovement(starSystemImprovement);
        }

        RecipeImprovement recipeImplrovement = improvement as RecipeImprovement;
        if (recipeImplrovement != null)
        {
            return new GuiRecipeImprovement(recipeImplrovement);
        }

        return new GuiImprovement(improvement, improvement.Name);
    }

    public override Texture2D GetImage(StaticString size)
    {
        Texture2D texture2D = null;

        // A skinned texture for the element is preferred; otherwise the texture is looked up by
        // the wrapper's name.
        if (!Gui.TryGetSkinnedTexture(this.guiElement, size, out texture2D))
        {
            texture2D = Gui.GetTexture(Name, size);
        }

        return texture2D;
    }

    /// <summary>
    /// Gets the descriptors effects.
    /// </summary>
    /// <returns>Returns the instance as a <see cref="IEnumerable{SimulationDescriptor}">IEnumerable&lt;SimulationDescriptor&gt;</see>.</returns>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Virtual, so derived wrappers can replace the improvement's own descriptors.
        return this.Improvement.GetDescriptors();
    }
}
