using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiEmpireImprovement : GuiUnlock, IDescriptorEffectProvider
{
    #region Static fields
    public static StaticString SubCategoryResourceExploitation = "SubCategoryResourceExploitation";
    /// <summary>
    /// Static string representing the strategic resource tag
    /// </summary>
    public static StaticString StrategicResourceTag = "CategoryStrategic";
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="GuiEmpireImprovement"/> class.
    /// </summary>
    /// <param name="empireImprovement">The empire improvement unlock.</param>
    public GuiEmpireImprovement(EmpireImprovementDefinition empireImprovement) : base(empireImprovement)
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the associated <see cref="EmpireImprovementDefinition"/>.
    /// </summary>
    /// <value>
    /// The empire improvement definition.
    /// </value>
    public EmpireImprovementDefinition EmpireImprovement
    {
      get
      {
        return (EmpireImprovementDefinition)this.Unlock;
      }
    }
    /// <summary>
    /// Gets the category.
    /// </summary>
    /// <value>
    /// The category.
    /// </value>
    public override string Category
    {
      get
      {
        return EmpireImprovement.Category;
      }
    }

    /// <summary>
    /// Gets the color of the category.
    /// </summary>
    /// <value>
    /// The color of the category.
    /// </value>
    public override UnityEngine.Color CategoryColor
    {
      get
      {
        // Only resource-exploitation improvements take their colour from the category. All others
        // use the base unlock colour.
        if ((StaticString)SubCategory == SubCategoryResourceExploitation)
        {
          return Gui.GetColor(Category);
        }
        return base.CategoryColor;
      }
    }

    /// <summary>
    /// Gets the sub category.
    /// </summary>
    /// <value>
    /// The sub category.
    /// </value>
    public override string SubCategory
    {
      get
      {
        // Approval improvements show under Honor when the inspected empire can use honor. This
        // makes the subcategory depend on the current inspection, not only on the definition.
        if (EmpireImprovement.SubCategory == GuiUnlock.SubCategoryApproval && Gui.InspectedPropertyFilterProvider != null && Gui.InspectedPropertyFilterProvider.CanUseHonor)
          return GuiUnlock.SubCategoryHonor;
        return EmpireImprovement.SubCategory;
      }
    }

    /// <summary>
    /// Gets the tooltip class.
    /// </summary>
    /// <value>
    /// The tooltip class.
    /// </value>
    public override string TooltipClass
    {
      get
      {
        return "EmpireImprovement";
      }
    }

    /// <summary>
    /// Gets the default class.
    /// </summary>
    /// <value>
    /// The default class.
    /// </value>
    StaticString IDescriptorEffectProvider.DefaultClass
    {
      get
      {
        return "ClassEmpire";
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <param name="size">The size.</param>
    /// <returns></returns>
    public override Texture2D GetImage(StaticString size)
    {
      Texture2D result = null;
      // A skinned texture for the gui element takes priority, and the base image is only the
      // fallback.
      if (!Gui.TryGetSkinnedTexture(this.guiElement, size, out result))
      {
        result = base.GetImage(size);
      }
      return result;
    }

    /// <summary>
    /// Gets the underlying descriptors.
    /// </summary>
    /// <returns></returns>
    IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
      return this.EmpireImprovement.GetDescriptors();
    }

    #endregion
}
