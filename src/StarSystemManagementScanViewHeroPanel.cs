/*
 * Shows the hero assigned to a colonized star system in the system management scan view. It
 * displays the hero's portrait, an efficiency pie and a pie of the hero's bonus outputs across
 * five system properties, with value labels split left and right. Load(client) must run first,
 * because Load reads the client's gui element to build one sector per property. Bind then computes
 * the efficiency and the bonus pies from the system's assigned hero, fits and centers the panel,
 * and attaches the portrait.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.ObjectModel;
using UnityEngine;

public class StarSystemManagementScanViewHeroPanel : GuiPanel
{
    /// <summary>
    /// The order of this array sets the index of each sector, gui element and temporary value in
    /// the arrays below.
    /// </summary>
    public static readonly StaticString[] BonusHeroFidsiProperties = new StaticString[]
	{
		SimulationProperties.StarSystem.BonusHeroSystemFood,
		SimulationProperties.StarSystem.BonusHeroSystemIndustry,
		SimulationProperties.StarSystem.BonusHeroSystemDust,
		SimulationProperties.StarSystem.BonusHeroSystemScience,
		SimulationProperties.StarSystem.BonusHeroSystemPrestige
	};

    public AgePrimitiveImage PortraitImage;
    public AnimatedPortraitDisplay PortraitDisplay;

    public AgeTransform EfficiencyGroup;
    public AgePrimitiveSector EfficiencySector;
    public AgePrimitiveSector EmptySector;
    public AgePrimitiveImage HeroEfficiencyIcon;

    public AgeTransform OutputGroup;
    public AgeTransform OutputGroupNoneLabel;
    public AgeTransform OutputSectorGroup;
    public Transform OuputPrefab;
    public AgePrimitiveLabel LeftFidsiLabel;
    public AgePrimitiveLabel RightFidsiLabel;

    StarSystemManagementScanViewWindow client;
    GuiColonizedStarSystem guiColonizedStarSystem;
    GuiHero guiHero;
    /// <summary>
    /// These arrays are sized from the property list. Load replaces the sector array with the
    /// created children.
    /// </summary>
    StarSystemManagementScanViewFidsiSector[] fidsiSectors = new StarSystemManagementScanViewFidsiSector[BonusHeroFidsiProperties.Length];
    ExtendedGuiElement[] fidsiGuiElements = new ExtendedGuiElement[BonusHeroFidsiProperties.Length];
    float[] fidsiTmpValues = new float[BonusHeroFidsiProperties.Length];

    /// <summary>
    /// Stores the client before the base Load runs, because Load asserts that the client is set.
    /// </summary>
    public void Load(StarSystemManagementScanViewWindow client)
    {
        this.client = client;
        this.Load();
    }

    public override void Load()
    {
        Gui.Assert(this.client != null);
        base.Load();

        // Creates one output item per property. The sectors found in the children are then assumed
        // to follow the property order.
        this.OutputSectorGroup.ReserveChildren(BonusHeroFidsiProperties.Length, this.OuputPrefab, "Item");
        this.fidsiSectors = this.OutputSectorGroup.GetComponentsInChildren<StarSystemManagementScanViewFidsiSector>();
        for (int i = 0; i < BonusHeroFidsiProperties.Length; i++)
        {
            ExtendedGuiElement fidsi = Gui.GetExtendedGuiElement(BonusHeroFidsiProperties[i]);
            StarSystemManagementScanViewFidsiSector fidsiSector = this.fidsiSectors[i];
            this.fidsiGuiElements[i] = fidsi;
            // A property without a gui element gets a gray sector.
            fidsiSector.Color = fidsi != null ? fidsi.Color : Color.gray;
            fidsiSector.MinRadius = 0;
            fidsiSector.AgeTransform.Visible = false;
        }

        ScanViewCaptionItemGuiElement heroEfficiencyItem = null;
        ScanViewWindowGuiElement scanViewGuiElement = this.client.ScanViewGuiElement;
        if (scanViewGuiElement != null)
        {
            ScanViewCaptionGroupGuiElement heroGroup = scanViewGuiElement.FindGroup(new StaticString("Hero"));
            if (heroGroup != null)
            {
                heroEfficiencyItem = heroGroup.FindItem(new StaticString("SkillSynergy"));
            }
        }
        // The efficiency icon comes from the "SkillSynergy" item of the "Hero" caption group, and
        // it has no image when either of them is missing.
        this.HeroEfficiencyIcon.Image = (heroEfficiencyItem != null) ? Gui.GetTexture(heroEfficiencyItem, Gui.ImageSize.Small) : null;
    }

    public override void Unload()
    {
        this.client = null;
        base.Unload();
    }

    public void Bind(GuiColonizedStarSystem guiColonizedStarSystem)
    {
        // Unbinding first releases any earlier portrait before the new system is bound.
        this.Unbind();

        // Without an assigned hero the panel asserts, hides itself and keeps no system.
        if (guiColonizedStarSystem.ColonizedStarSystem.AssignedHero == null)
        {
            Gui.Assert(false, "[StarSystemMgmtScanView] Invalid AssignedHero on ColonizedStarSystem");
            this.Hide(true);
            return;
        }

        this.guiColonizedStarSystem = guiColonizedStarSystem;
        this.guiHero = new GuiHero(guiColonizedStarSystem.ColonizedStarSystem.AssignedHero);

        this.RefreshEfficiency();
        this.RefreshFidsiBonus();

        // Fitting and centering come after both refreshes, because those refreshes change which
        // children are visible.
        this.AgeTransform.FitToLastVisibleChildHorizontally();
        this.AgeTransform.CenterOnParentHorizontally();

        this.BindPortrait();
    }

    public void Unbind()
    {
        this.UnbindPortrait();

        this.guiColonizedStarSystem = null;
        this.guiHero = null;
    }

    private void BindPortrait()
    {
        this.UnbindPortrait();

        // Uses the animated portrait when a model loads. Otherwise it falls back to the large
        // static image.
        GameObject modelObject = this.guiHero.LoadModel();
        if (modelObject != null)
        {
            this.PortraitDisplay.AgeTransform.Visible = true;
            this.PortraitImage.AgeTransform.Visible = false;
            this.PortraitDisplay.Bind(modelObject, this.guiHero.Hero, true, true);
        }
        else
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.PortraitImage.AgeTransform.Visible = true;
            this.PortraitImage.Image = this.guiHero.GetImage(Gui.ImageSize.Large);
        }
    }

    private void UnbindPortrait()
    {
        this.PortraitDisplay.Unbind();
    }

    /// <summary>
    /// Counts the unlocked skills tagged for colonized star systems that carry at least one visible
    /// modifier at their current level. A skill counts as completed when, for each descriptor that
    /// has visible modifiers, every such modifier's path is valid on the hero, and for count
    /// modifiers the count path is valid too. The completed share becomes the angle of the filled
    /// sector. Example: 3 counted and 2 completed give 240 degrees.
    /// </summary>
    private void RefreshEfficiency()
    {
        int count = 0;
        int completed = 0;

        Hero heroInstance = this.guiHero.Hero;
        ReadOnlyCollection<HeroSkill> skills = heroInstance.UnlockedSkills;
        for (int i = 0; i < skills.Count; i++)
        {
            HeroSkill skill = skills[i];
            if (!skill.Definition.Tags.Contains(HeroSkillDefinition.TagColonizedStarSystem))
            {
                continue;
            }

            bool lockExists = true;
            bool lockNeeded = true;

            // The skill's Level must be a valid index into its SkillLevels.
            HeroSkillDefinition.HeroSkillLevelDefinition skillLevel = skill.Definition.SkillLevels[skill.Level];
            SimulationDescriptor[] descriptors = skillLevel.HeroDescriptors;
            for (int descriptorIndex = 0; descriptorIndex < descriptors.Length; descriptorIndex++)
            {
                bool unlocked = true;
                bool unlockNeeded = true;

                SimulationDescriptor descriptor = descriptors[descriptorIndex];
                if (descriptor.SimulationModifierDescriptors != null)
                {
                    // The loop stops at the first visible modifier that fails, and hidden
                    // modifiers are skipped without being checked.
                    for (int j = 0; unlocked && j < descriptor.SimulationModifierDescriptors.Length; j++)
                    {
                        SimulationModifierDescriptor modifierDescriptor = descriptor.SimulationModifierDescriptors[j];
                        if (modifierDescriptor.TooltipHidden)
                        {
                            continue;
                        }

                        unlockNeeded = false;
                        if (modifierDescriptor.Path.IsSimulationObjectValid(heroInstance.SimulationObject, PathNavigatorSemantic.First))
                        {
                            Cyrotor.Unity.Simulation.SimulationModifierDescriptors.CountSimulationModifierDescriptor countModifier = modifierDescriptor as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.CountSimulationModifierDescriptor;
                            unlocked = (countModifier == null || countModifier.CountPath.IsSimulationObjectValid(heroInstance.SimulationObject, PathNavigatorSemantic.First));
                        }
                        else
                        {
                            unlocked = false;
                        }
                    }
                }

                // A descriptor with only hidden modifiers, or none at all, still needs no unlock,
                // so it neither counts as a failure nor makes the skill count.
                lockExists &= ((unlockNeeded || unlocked));
                lockNeeded &= unlockNeeded;
            }

            if (!lockNeeded)
            {
                count += 1;
                if (lockExists)
                {
                    completed += 1;
                }
            }
        }

        float degree = 0f;
        // With no counted skill the angle stays 0, which avoids dividing by zero.
        if (count > 0)
        {
            degree = ((float)completed / count) * 360f;
        }
        this.EfficiencySector.MaxAngle = degree;
        this.EmptySector.MinAngle = degree;
    }

    /// <summary>
    /// Reads the five bonus properties and splits 360 degrees among them in proportion to their
    /// values. It then sends each visible sector's label to the right column when the sector's
    /// midpoint is under 180 degrees, and to the left column otherwise. Example: food 30 and
    /// industry 10 give a total of 40. Food spans 0 to 270 with a midpoint of 135 and goes right,
    /// while industry spans 270 to 360 with a midpoint of 315 and goes left.
    /// </summary>
    private void RefreshFidsiBonus()
    {
        System.Array.Clear(this.fidsiTmpValues, 0, this.fidsiTmpValues.Length);
        int count = 0;
        float total = 0;
        for (int i = 0; i < fidsiTmpValues.Length; i++)
        {
            float fidsiVal = this.guiColonizedStarSystem.ColonizedStarSystem.GetPropertyValue(BonusHeroFidsiProperties[i]);
            this.fidsiTmpValues[i] = fidsiVal;
            total += fidsiVal;
            // The count of positive values is computed here but not read later in this method.
            if (fidsiVal > float.Epsilon)
            {
                count++;
            }
        }

        // The pie is hidden and the "none" label shown when the total is not above epsilon. The
        // division below therefore only runs with a positive total.
        this.OutputGroup.Visible = total > float.Epsilon;
        this.OutputGroupNoneLabel.Visible = !this.OutputGroup.Visible;

        if (this.OutputGroup.Visible)
        {
            LeftFidsiLabel.Text = string.Empty;
            RightFidsiLabel.Text = string.Empty;

            float currentAngle = 0;
            for (int i = 0; i < BonusHeroFidsiProperties.Length; i++)
            {
                StarSystemManagementScanViewFidsiSector sector = fidsiSectors[i];
                float beginAngle = currentAngle;
                // A zero-valued property gets a sector whose start and end angles are equal.
                currentAngle += 360 * (this.fidsiTmpValues[i] / total);
                float endAngle = currentAngle;
                sector.Refresh(beginAngle, endAngle);

                if (sector.AgeTransform.Visible)
                {
                    float middle = (beginAngle + endAngle) / 2;
                    string fidsiLabel = this.fidsiTmpValues[i].ToString(0, false, false) + " " + Gui.GetSymbolString(this.fidsiGuiElements[i]);
                    if (middle < 180)
                    {
                        if (!string.IsNullOrEmpty(RightFidsiLabel.Text))
                            RightFidsiLabel.Text += "\n";
                        RightFidsiLabel.Text += fidsiLabel;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(LeftFidsiLabel.Text))
                            fidsiLabel += "\n";
                        // Left labels are prepended, so that column lists its values in reverse of
                        // the property order.
                        LeftFidsiLabel.Text = fidsiLabel + LeftFidsiLabel.Text;
                    }
                }
            }
        }
    }
}
