/*
 * Fills an empire status side panel for one bound major empire: happiness or obedience, the
 * rebellion group, and an overcolonization gauge that compares owned systems to the threshold.
 * Bind stores the empire and, through the MajorEmpire setter, caches its DepartmentOfTheInterior,
 * which Refresh passes to RebellionGroup; Unbind clears both. Refresh runs RefreshHappiness first,
 * then the rebellion and overcolonization parts, and finally sizes the active effects button and
 * the panel height from the arranged content. While no empire is bound, Refresh only logs a
 * warning.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EmpireStatusSidePanel : SidePanel
{
	public AgePrimitiveLabel PanelTitle;

	public AgeTransform HappinessAndRebellionGroup;

	public AgePrimitiveImage HappinessIcon;

	public AgePrimitiveLabel HappinessValueLabel;

	public AgePrimitiveLabel HappinessStatusLabel;

	public AgeTooltip HappinessTooltip;

	public RebellionGroup RebellionGroup;

	public AgeTransform OvercolonizationGroup;

	public AgeTransform OvercolonizationGauge;

	public AgePrimitiveLabel OvercolonizationValue;

	public AgeControlButton ActiveEffectsButton;

	public AgePrimitiveLabel ActiveEffectsTitle;

	public Color UnderColonizedColor;

	public Color OverColonizedColor;

	/// <summary>
	/// Name of the GUI element whose title, alt title, color and description replace the happiness
	/// readout while a ManualHomeSystem faction has no home system.
	/// </summary>
	private static readonly StaticString NoHomeSystemHappinessStatusName = (StaticString)"HappinessStatusNoHomeSystem";

	private MajorEmpire privateMajorEmpire;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// The setter keeps departmentOfTheInterior in step with the empire, so Refresh never pairs one
	/// empire with another empire's department; null clears both.
	/// </summary>
	public MajorEmpire MajorEmpire
	{
		get
		{
			return this.privateMajorEmpire;
		}
		set
		{
			this.privateMajorEmpire = value;
			if (this.privateMajorEmpire != null)
			{
				this.departmentOfTheInterior = this.privateMajorEmpire.GetAgency<DepartmentOfTheInterior>();
			}
			else
			{
				this.departmentOfTheInterior = null;
			}
		}
	}

	public void Bind(MajorEmpire majorEmpire)
	{
		Gui.AssertNotNull(majorEmpire);
		this.MajorEmpire = majorEmpire;
	}

	public void Unbind()
	{
		this.MajorEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.MajorEmpire == null)
		{
			Gui.LogWarning("Trying to refresh HappinessSidePanel without any MajorEmpire");
			return;
		}
		this.RefreshHappiness();
		this.RebellionGroup.Refresh(this.departmentOfTheInterior);
		// Both simulation properties are floats truncated to int here, so a threshold of 4.9 is
		// displayed and compared as 4.
		int overColonizationThreshold = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		int systemCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		this.OvercolonizationValue.Text = Gui.Localize("%EmpireSideOvercolonizationFormat", new object[]
		{
			systemCount.ToString(),
			overColonizationThreshold.ToString()
		});
		// The tooltip goes by priority: an honor-using empire gets the Hisshos text even if it
		// also has ghost systems, and ghost systems only matter otherwise.
		if (this.MajorEmpire.CanUseHonor)
		{
			this.OvercolonizationGroup.AgeTooltip.Content = "%EmpireSideOvercolonizationHisshosDescription";
		}
		else if (this.MajorEmpire.HasGhostSystems)
		{
			this.OvercolonizationGroup.AgeTooltip.Content = "%EmpireSideOvercolonizationHauntsDescription";
		}
		else
		{
			this.OvercolonizationGroup.AgeTooltip.Content = "%EmpireSideOvercolonizationDescription";
		}
		// Gauge fill: zero systems leaves it empty in the under color, and more systems than the
		// threshold fills it in the over color. Otherwise it shows the ratio, so 3 systems with
		// threshold 4 gives 0.75 and PercentRight 75; equal to the threshold gives 1 but keeps the
		// under color. A threshold of 0 with any system takes the over branch, so the division
		// never gets a zero divisor.
		float gaugeRatio = 0f;
		this.OvercolonizationGauge.AgePrimitive.TintColor = this.UnderColonizedColor;
		if (systemCount > 0)
		{
			if (systemCount > overColonizationThreshold)
			{
				gaugeRatio = 1f;
				this.OvercolonizationGauge.AgePrimitive.TintColor = this.OverColonizedColor;
			}
			else
			{
				gaugeRatio = (float)systemCount / (float)overColonizationThreshold;
			}
		}
		this.OvercolonizationGauge.PercentRight = 100f * gaugeRatio;
		this.ActiveEffectsButton.Enable = false;
		// The title is resized to the measured width of its localized text, and the button is that
		// width plus the title's right margin, so the button follows the text length in the
		// current language.
		this.ActiveEffectsTitle.AgeTransform.Width = this.ActiveEffectsTitle.Font.ComputeTextWidth(Gui.Localize(this.ActiveEffectsTitle.Text), this.ActiveEffectsTitle.UsedSize, this.ActiveEffectsTitle.ForceCaps, true);
		this.ActiveEffectsButton.AgeTransform.Width = this.ActiveEffectsTitle.AgeTransform.Width + this.ActiveEffectsTitle.AgeTransform.PixelMarginRight;
		// Children are arranged before ContentGroup.Height is read, because the panel height comes
		// from it plus the top offset and a 4 pixel pad scaled by the current upscale factor.
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.PixelOffsetTop + this.ContentGroup.Height + 4f * AgeUtils.CurrentUpscaleFactor();
	}

	private void RefreshHappiness()
	{
		// The empire is read as IHappinessProvider for the current status and value used in the
		// two regular branches.
		IHappinessProvider happinessProvider = this.MajorEmpire;
		bool hasNoHomeSystem = false;
		// Only factions with the ManualHomeSystem trait can be in the no-home-system state; a
		// missing DepartmentOfTheInterior also leaves the flag false.
		if (this.MajorEmpire.Faction.HasTrait(FactionTrait.ManualHomeSystem))
		{
			DepartmentOfTheInterior interior = this.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
			hasNoHomeSystem = (interior != null && interior.HomeSystemNode == null);
		}
		GuiHappiness guiHappiness = GuiHappiness.Create<MajorEmpire>(this.MajorEmpire);
		this.PanelTitle.Text = Gui.Localize(guiHappiness.Title);
		this.PanelTitle.AgeTransform.AgeTooltip.Content = Gui.Localize(guiHappiness.Description);
		string happinessDescription = Gui.Localize("%StarSystemSideHappinessDescription");
		// For honor-using empires, the word happiness in the shared description is replaced by
		// obedience.
		this.HappinessIcon.AgeTransform.AgeTooltip.Content = (this.MajorEmpire.CanUseHonor ? Gui.ReplaceHappinessByObedience(happinessDescription) : happinessDescription);
		if (hasNoHomeSystem)
		{
			// In the no-home-system branch the icon is left as it was, and the tooltip's class,
			// target and context are cleared so it shows only the element's plain description
			// instead of the happiness breakdown.
			Cyrotor.Unity.Gui.ExtendedGuiElement noHomeSystemElement = Gui.GetExtendedGuiElement(EmpireStatusSidePanel.NoHomeSystemHappinessStatusName);
			Gui.Assert(noHomeSystemElement != null);
			this.HappinessStatusLabel.Text = noHomeSystemElement.Title;
			this.HappinessValueLabel.Text = noHomeSystemElement.AltTitle;
			this.HappinessValueLabel.TintColor = noHomeSystemElement.Color;
			this.HappinessTooltip.Class = string.Empty;
			this.HappinessTooltip.Target = null;
			this.HappinessTooltip.Context = null;
			this.HappinessTooltip.Content = noHomeSystemElement.Description;
		}
		else if (this.MajorEmpire.CanUseHonor)
		{
			Cyrotor.Unity.Gui.ExtendedGuiElement obedienceElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Obedience);
			this.HappinessIcon.Image = Gui.GetTexture(obedienceElement, Gui.ImageSize.Small, null);
			this.HappinessIcon.TintColor = obedienceElement.Color;
			Cyrotor.Unity.Gui.ExtendedGuiElement statusElement = Gui.GetExtendedGuiElement(happinessProvider.CurrentHappinessStatus.Name);
			// HappinessValue is scaled by 0.01 before display, so a stored 7500 shows as 75.
			float happinessValue = (float)happinessProvider.HappinessValue * 0.01f;
			this.HappinessValueLabel.Text = happinessValue.ToString(0, true, false);
			this.HappinessValueLabel.TintColor = statusElement.Color;
			this.HappinessStatusLabel.Text = statusElement.Title;
			this.HappinessTooltip.Class = guiHappiness.TooltipClass;
			this.HappinessTooltip.Content = guiHappiness.HappinessTag;
			this.HappinessTooltip.Target = guiHappiness;
		}
		else
		{
			Cyrotor.Unity.Gui.ExtendedGuiElement happinessElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Happiness);
			this.HappinessIcon.Image = Gui.GetTexture(happinessElement, Gui.ImageSize.Small, null);
			this.HappinessIcon.TintColor = happinessElement.Color;
			Cyrotor.Unity.Gui.ExtendedGuiElement statusElement = Gui.GetExtendedGuiElement(happinessProvider.CurrentHappinessStatus.Name);
			Gui.Assert(statusElement != null);
			float happinessValue = (float)happinessProvider.HappinessValue * 0.01f;
			this.HappinessValueLabel.Text = happinessValue.ToString(0, true, false);
			this.HappinessValueLabel.TintColor = statusElement.Color;
			this.HappinessStatusLabel.Text = statusElement.Title;
			this.HappinessTooltip.Class = guiHappiness.TooltipClass;
			this.HappinessTooltip.Content = guiHappiness.HappinessTag;
			this.HappinessTooltip.Target = guiHappiness;
		}
		// The labels change width with their text, so the group is rearranged after whichever
		// branch ran.
		this.HappinessAndRebellionGroup.ArrangeChildren(false);
	}

	private void OnEmpireEffectsCb()
	{
	}
}
