/*
 * Shows a star system's population growth. Bind fills the growth tooltip and the
 * turns-until-change label. For the next population that will change, it shows either an icon or a
 * +/- symbol label with a tooltip, a destination label when a gain would go to a ghost system, and
 * corners for a super population. The item's height grows to fit the destination label when it is
 * shown, and otherwise returns to the height recorded in Awake at the current upscale factor.
 * GetGrowthValues supplies gauge values to subclasses.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class GrowthItem : GuiBehaviour
{
  public AgePrimitiveLabel TurnsBeforeNextPop;
  public AgeTooltip SystemGrowthTooltip;
  public AgePrimitiveImage NextPopulationIcon;
  public AgePrimitiveLabel NextPopulationLabel;
  public AgePrimitiveLabel NextPopulationDestinationLabel;
  public AgeTransform NextPopulationCorners;
  private float startHeight;

  public PopulationChange NextPopulationChange { get; set; }

  public int TurnsBeforeChange { get; set; }

  public AgeTooltip NextPopulationTooltip { get; private set; }

  protected override void Awake()
  {
    base.Awake();
    // Stored without the upscale factor so Bind can restore the height at whatever factor is
    // current later.
    this.startHeight = this.AgeTransform.Height / AgeUtils.CurrentUpscaleFactor();
  }

  public virtual void Bind(ColonizedStarSystem colonizedStarSystem)
  {
    // Hidden first; only a super population turns it back on further down.
    if ((Object) this.NextPopulationCorners != (Object) null)
      this.NextPopulationCorners.Visible = false;
    if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
    {
      GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);
      this.SystemGrowthTooltip.Class = guiSystemGrowth.TooltipClass;
      this.SystemGrowthTooltip.Target = (object) guiSystemGrowth;
      this.NextPopulationChange = guiSystemGrowth.NextChange;
      Population changingPopulation = guiSystemGrowth.NextChangingPopulation;
      this.TurnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;
      // A count of 0 is shown as 1; negative counts are shown as "--" below.
      if (this.TurnsBeforeChange == 0)
        this.TurnsBeforeChange = 1;
      this.TurnsBeforeNextPop.Visible = true;
      this.TurnsBeforeNextPop.Text = (this.TurnsBeforeChange < 0 ? "--" : this.TurnsBeforeChange.ToString()) + "[turnColored]";
      if (changingPopulation != null)
      {
        GuiPopulationDefinition populationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(changingPopulation.Affinity);
        this.NextPopulationTooltip = (AgeTooltip) null;
        // The icon takes precedence over the label, and the tooltip comes from whichever one is
        // used.
        if ((Object) this.NextPopulationIcon != (Object) null)
        {
          this.NextPopulationIcon.Visible = true;
          this.NextPopulationIcon.Image = populationDefinition.GetImage(Gui.ImageSize.Small);
          this.NextPopulationTooltip = this.NextPopulationIcon.AgeTransform.AgeTooltip;
        }
        else if ((Object) this.NextPopulationLabel != (Object) null)
        {
          this.NextPopulationLabel.Visible = true;
          switch (this.NextPopulationChange)
          {
            case PopulationChange.Gain:
              this.NextPopulationLabel.Text = "+" + populationDefinition.SymbolString;
              break;
            case PopulationChange.Loss:
              this.NextPopulationLabel.Text = "-" + populationDefinition.SymbolString;
              break;
            case PopulationChange.None:
              this.NextPopulationLabel.Text = string.Empty;
              break;
          }
          this.NextPopulationTooltip = this.NextPopulationLabel.AgeTransform.AgeTooltip;
        }
        if ((Object) this.NextPopulationTooltip != (Object) null)
        {
          // Despite its name, this holds the localization key picked for the change kind.
          string empty = string.Empty;
          switch (this.NextPopulationChange)
          {
            case PopulationChange.Gain:
              empty = "%StarSystemSideNextPopulationGainDescription";
              break;
            case PopulationChange.Loss:
              empty = "%StarSystemSideNextPopulationLossDescription";
              break;
            case PopulationChange.None:
              empty = "%StarSystemSideNextPopulationNoneDescription";
              break;
          }
          this.NextPopulationTooltip.Content = Gui.Localize(empty, (object) populationDefinition.GetFullTitle(false, true));
        }
        if ((Object) this.NextPopulationDestinationLabel != (Object) null)
        {
          // A destination is shown only for a gain when the system is full and can create
          // population on ghosts. The target is the interior department's most suitable ghost, and
          // the label is hidden if there is none.
          if (this.NextPopulationChange == PopulationChange.Gain && colonizedStarSystem.PopulationCount == colonizedStarSystem.MaximumPopulationCount && colonizedStarSystem.CanCreatePopulationOnGhosts())
          {
            DepartmentOfTheInterior agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
            Gui.AssertNotNull((object) agency);
            ColonizedStarSystem gainTarget = agency.GetMostSuitableGhostForPopulationGain();
            if (gainTarget != null)
            {
              this.NextPopulationDestinationLabel.Visible = true;
              this.NextPopulationDestinationLabel.Text = Gui.Localize("%StarSystemSideNextPopulationGainDestinationFormat", (object) gainTarget.LocalizedName);
            }
            else
              this.NextPopulationDestinationLabel.Visible = false;
          }
          else
            this.NextPopulationDestinationLabel.Visible = false;
        }
        if ((Object) this.NextPopulationCorners != (Object) null && populationDefinition.Definition.IsSuperPopulation)
          this.NextPopulationCorners.Visible = true;
      }
      else
      {
        if ((Object) this.NextPopulationIcon != (Object) null)
          this.NextPopulationIcon.Visible = false;
        else if ((Object) this.NextPopulationLabel != (Object) null)
          this.NextPopulationLabel.Visible = false;
        if ((Object) this.NextPopulationDestinationLabel != (Object) null)
          this.NextPopulationDestinationLabel.Visible = false;
      }
    }
    else
    {
      this.SystemGrowthTooltip.Class = string.Empty;
      this.SystemGrowthTooltip.Target = (object) null;
      this.SystemGrowthTooltip.Content = Gui.Localize("%PanelFeatureGrowthNoPopulationTypesWhichShouldGrowDescription");
      this.TurnsBeforeNextPop.Visible = false;
      if ((Object) this.NextPopulationIcon != (Object) null)
        this.NextPopulationIcon.Visible = false;
      else if ((Object) this.NextPopulationLabel != (Object) null)
        this.NextPopulationLabel.Visible = false;
      if ((Object) this.NextPopulationDestinationLabel != (Object) null)
        this.NextPopulationDestinationLabel.Visible = false;
    }
    if ((Object) this.NextPopulationDestinationLabel != (Object) null && this.NextPopulationDestinationLabel.Visible)
    {
      // Top margin plus label height makes the item tall enough to contain the destination label.
      this.AgeTransform.Height = this.NextPopulationDestinationLabel.AgeTransform.PixelMarginTop + this.NextPopulationDestinationLabel.AgeTransform.Height;
    }
    else
    {
      this.AgeTransform.Height = this.startHeight * AgeUtils.CurrentUpscaleFactor();
    }
  }

  public virtual void Unbind()
  {
    this.SystemGrowthTooltip.ReleaseData();
  }

  /// <summary>
  /// A ghost system shows the gauge at its minimum with no net. A system that can still grow, or
  /// can grow onto ghosts, shows its real stock and net. A full system shows the gauge at its
  /// maximum with no net.
  /// </summary>
  protected virtual void GetGrowthValues(ColonizedStarSystem colonizedStarSystem, out float stock, out float net, out float min, out float max)
  {
    colonizedStarSystem.GetGrowthLimits(out min, out max);
    if (colonizedStarSystem.State == StarSystemState.Ghost)
    {
      stock = min;
      net = 0.0f;
    }
    else if (colonizedStarSystem.PopulationCount < colonizedStarSystem.MaximumPopulationCount || colonizedStarSystem.CanCreatePopulationOnGhosts())
    {
      stock = colonizedStarSystem.SystemGrowthStock;
      net = colonizedStarSystem.NetSystemGrowth;
    }
    else
    {
      stock = max;
      net = 0.0f;
    }
  }
}
