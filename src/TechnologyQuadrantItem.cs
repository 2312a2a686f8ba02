/*
 * Lays out one angular sector of a circular technology tree and drives its highlight effects. Bind
 * stores the sector's angle and radius range and splits the radius into equal rings. It then
 * builds a child per regular stage plus an optional victory child, and places the title, the
 * centre images and a tilted deed banner. Each Highlight call animates a 0–1 value through
 * TransparencyController, then uses that value to crossfade the centre images and blend every
 * stage. Unbind releases the observers bound in Bind and unbinds the stage items, which
 * RegisterTechnology, Refresh and GetStageByName also reach through the container's children.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyQuadrantItem : GuiBehaviour
{
    /// <summary>
    /// This is the number of equal rings the radius range is split into. Stages numbered at or
    /// above it are taken as the victory stage.
    /// </summary>
    public int MaxTechnologyStages { get; private set; }

    public float MinAngle { get; private set; }
    public float MaxAngle { get; private set; }
    public float MinRadius { get; private set; }
    public float MaxRadius { get; private set; }
    public float InterRadius { get; private set; }
    public float ViewportNormalizedSize { get; private set; }

    public const float TransitionDuration = 0.3f;
    public const float DeedBackgroundNormalizedHeight = 30;

    public Transform TechnologyStagePrefab;
    public Transform VictoryTechnologyStagePrefab;
    public AgeTransform TechnologyStagesContainer;
    public TechnologyQuadrantGuiElement QuadrantGuiElement { get; private set; }
    public GuiValueController TransparencyController;
    public GuiValueController ZoomController { get; private set; }
    public AgeTransform DeedBackground;
    public AgePrimitiveSector HoverSector;
    public AgePrimitiveSector BackgroundSector;
    public AgePrimitiveSector HighlightSector;
    public AgeModifierSet TransparencyModifier;
    public AgePrimitiveSector CenterBackgroundDesaturated;
    public AgePrimitiveSector CenterBackground;
    public AgePrimitiveSector CenterSelector;
    public AgePrimitiveLabel QuadrantBackground;
    public AgePrimitiveLabel QuadrantTitle;
    public AgePrimitiveLineRadial RadialSeparator;

    public bool CurrentHighlight { get; private set; }

    public ITechnologyQuadrantClient Client { get; private set; }

    public void Bind(TechnologyQuadrantGuiElement quadrantGuiElement,  int maxTechnologyStages, float minRadius, float maxRadius, float minAngle, float maxAngle, float viewportNormalizedSize, GuiValueController zoomController, ITechnologyQuadrantClient client)
	{
        // Client is stored first because BindStage and BindVictoryStage read its
        // HighlightFrameOverride later in this method.
        this.Client = client;
        this.QuadrantGuiElement = quadrantGuiElement;
		this.MaxTechnologyStages = maxTechnologyStages;
        this.MinRadius = minRadius;
        this.MaxRadius = maxRadius;
        this.MinAngle = minAngle;
        this.MaxAngle = maxAngle;
        // For example, MinRadius 0.2, MaxRadius 1.0 and 4 stages give InterRadius 0.2, so stage n
        // spans 0.2+0.2(n-1) to 0.2+0.2n.
        this.InterRadius = (this.MaxRadius - this.MinRadius) / this.MaxTechnologyStages;
        this.ViewportNormalizedSize = viewportNormalizedSize;
        this.ZoomController = zoomController;

        // The hover sector covers the whole wedge out to MaxRadius. The background, highlight and
        // separator below stop one ring short, at 0.8 in the example above.
        this.HoverSector.MinRadius = 0;
        this.HoverSector.MaxRadius = this.MaxRadius;
        this.HoverSector.MinAngle = this.MinAngle;
        this.HoverSector.MaxAngle = this.MaxAngle;

        this.BackgroundSector.MinRadius = 0;
        this.BackgroundSector.MaxRadius = this.MaxRadius - this.InterRadius;
        this.BackgroundSector.MinAngle = this.MinAngle;
        this.BackgroundSector.MaxAngle = this.MaxAngle;

        this.HighlightSector.MinRadius = 0;
        this.HighlightSector.MaxRadius = this.MaxRadius - this.InterRadius;
        this.HighlightSector.MinAngle = this.MinAngle;
        this.HighlightSector.MaxAngle = this.MaxAngle;

        this.RadialSeparator.MinRadius = 0;
        this.RadialSeparator.MaxRadius = this.MaxRadius - this.InterRadius;
        this.RadialSeparator.Angle = this.MinAngle;

		List<GuiTechnologyStage> stageWrappers = new List<GuiTechnologyStage>();
        GuiTechnologyStage victoryStage = null;

		for(int i = 0; i < Gui.GuiWrapperProviderService.GuiTechnologyStages.Count; i++)
		{
			GuiTechnologyStage stage = Gui.GuiWrapperProviderService.GuiTechnologyStages[i];
            if (stage.TechnologyQuadrantDefinition.Name == this.QuadrantGuiElement.Name)
            {
				// Stage 1 maps to the innermost ring. Stages numbered below MaxTechnologyStages
				// become regular rings in provider order, and any other matching stage becomes the
				// victory stage, with the last one found winning.
				if(stage.StageNumber < this.MaxTechnologyStages)
				{
					stageWrappers.Add(stage);
                }
				else
				{
					victoryStage = stage;
				}
            }
        }

		// ReserveChildren sizes the container for the regular stages before RefreshChildrenIList
		// hands each child and its stage to BindStage.
		this.TechnologyStagesContainer.ReserveChildren(stageWrappers.Count, this.TechnologyStagePrefab, "Stage");
		this.TechnologyStagesContainer.RefreshChildrenIList<GuiTechnologyStage>(stageWrappers, new AgeTransform.RefreshTableItem<GuiTechnologyStage>(this.BindStage));
		// A sector with no victory stage gets no victory child.
		if (victoryStage != null)
		{
			this.BindVictoryStage(victoryStage);
		}

        // Icon and name on the background.
        this.CenterBackground.MaxRadius = 1f;
        this.CenterBackground.MinAngle = this.MinAngle;
        this.CenterBackground.MaxAngle = this.MaxAngle;

        this.CenterBackground.Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Large);

        this.CenterBackgroundDesaturated.MaxRadius = 1f;
        this.CenterBackgroundDesaturated.MinAngle = this.MinAngle;
        this.CenterBackgroundDesaturated.MaxAngle = this.MaxAngle;
        this.CenterBackgroundDesaturated.Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Large);

        this.CenterSelector.MinRadius = 0;
        this.CenterSelector.MinAngle = this.MinAngle;
        this.CenterSelector.MaxAngle = this.MaxAngle;

        this.QuadrantTitle.Text = quadrantGuiElement.Title;
        AgeTooltip tooltip = this.QuadrantTitle.AgeTransform.AgeTooltip;
        tooltip.Content = quadrantGuiElement.Description;
        // Tooltip anchor and title alignment follow the sector's centre angle: 45–135 uses
        // BottomMiddle, above 135 up to 225 uses HorizontalLeft, and above 225 up to 315 uses
        // TopMiddle. Anything below 45 or above 315 falls to HorizontalRight. For example,
        // CenterAngle 180 gives HorizontalLeft with middle-left text.
        if (quadrantGuiElement.CenterAngle >= 45 && quadrantGuiElement.CenterAngle <= 135)
        {
            tooltip.AnchorMode = AgeTooltipAnchorMode.BottomMiddle;
            this.QuadrantTitle.Alignement = AgeTextAnchor.LowerLeft;
        }
        else if (quadrantGuiElement.CenterAngle > 135 && quadrantGuiElement.CenterAngle <= 225)
        {
            tooltip.AnchorMode = AgeTooltipAnchorMode.HorizontalLeft;
            this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleLeft;
        }
        else if (quadrantGuiElement.CenterAngle > 225 && quadrantGuiElement.CenterAngle <= 315)
        {
            tooltip.AnchorMode = AgeTooltipAnchorMode.TopMiddle;
            this.QuadrantTitle.Alignement = AgeTextAnchor.UpperRight;
        }
        else
        {
            tooltip.AnchorMode = AgeTooltipAnchorMode.HorizontalRight;
            this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleLeft;
        }
        // The background label copies the title's text and alignment, and its visibility is set in
        // Highlight.
        this.QuadrantBackground.Text = this.QuadrantTitle.Text;
        this.QuadrantBackground.Alignement = this.QuadrantTitle.Alignement;

		// The deed banner follows zoom, while the highlight sector, centre selector and background
		// label follow the transparency value animated in Highlight.
		this.DeedBackground.GetComponent<GuiValueObserverMultiplier>().Bind(this.ZoomController);
		this.HighlightSector.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);
        this.CenterSelector.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);
        this.QuadrantBackground.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);

        // Starting unhighlighted at 0 means the first Highlight(true) animates the full 0 to 1
        // change.
        this.CurrentHighlight = false;
        this.TransparencyController.CurrentValue = 0;

        float TMP_VIEWPORT_NORMALIZED_SIZE = 0.5f * this.ViewportNormalizedSize;
        float TMP_Y = TMP_VIEWPORT_NORMALIZED_SIZE;
        float TMP_X = TMP_VIEWPORT_NORMALIZED_SIZE;
        float TMP_CENTER_ANGLE = 0.5f * (this.MinAngle + this.MaxAngle);
        // The banner sits at the middle of the regular rings, MinRadius to MaxRadius -
        // InterRadius, scaled to half the viewport, along the centre angle. The angle is measured
        // clockwise from the top with Y downward. For a viewport of 800 with the radii above, the
        // distance is 0.5*(0.2+1-0.2)*0.5*800 = 200 and the width 800*(1-0.2-0.2)*0.5 = 240.
        float TMP_DISTANCE = 0.5f * (this.MinRadius + this.MaxRadius - this.InterRadius) * 0.5f * this.ViewportNormalizedSize;
        GuiValueObserverMultiplier tmpMultiplier = this.DeedBackground.GetComponent<GuiValueObserverMultiplier>();
        tmpMultiplier.NormalizedWidth = this.ViewportNormalizedSize * (1 - this.MinRadius - this.InterRadius) * 0.5f;
        tmpMultiplier.NormalizedHeight = DeedBackgroundNormalizedHeight;
        tmpMultiplier.NormalizedX = TMP_X + (TMP_DISTANCE * Mathf.Cos(Mathf.PI / 180 * (90 - TMP_CENTER_ANGLE)));
        // Subtracting half the width and half the height turns the computed centre point into the
        // position the multiplier expects, so the banner is centred on it.
        tmpMultiplier.NormalizedX -= 0.5f * tmpMultiplier.NormalizedWidth;
        tmpMultiplier.NormalizedY = TMP_Y - (TMP_DISTANCE * Mathf.Sin(Mathf.PI / 180 * (90 - TMP_CENTER_ANGLE)));
        tmpMultiplier.NormalizedY -= 0.5f * tmpMultiplier.NormalizedHeight;
        DeedBackground.TiltAngle = TMP_CENTER_ANGLE + 90;
    }

    public void Unbind()
    {
        this.Client = null;
        // Each multiplier bound in Bind is unbound here, and the zoom controller reference is
        // dropped.
        this.HighlightSector.GetComponent<GuiValueObserverMultiplier>().Unbind();
        this.CenterSelector.GetComponent<GuiValueObserverMultiplier>().Unbind();
        this.QuadrantBackground.GetComponent<GuiValueObserverMultiplier>().Unbind();
		this.DeedBackground.GetComponent<GuiValueObserverMultiplier>().Unbind();

        this.ZoomController = null;

        foreach (BaseTechnologyStageItem technologyStageItem in this.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(recurse: true))
        {
            technologyStageItem.Unbind();
        }
    }

	public void RegisterTechnology(TechnologyItem2 technologyItem)
	{
		// Stage number n maps to container child n-1, so stage 2 goes to child 1. A technology
		// whose stage falls outside the child range is not registered anywhere.
		int stageIndex = technologyItem.GuiTechnology.GuiTechnologyStage.StageNumber - 1;
		if(0 <= stageIndex && stageIndex < this.TechnologyStagesContainer.Children.Count)
		{
			BaseTechnologyStageItem stageItem = this.TechnologyStagesContainer.Children[stageIndex].GetComponent<BaseTechnologyStageItem>();
			stageItem.RegisterTechnology(technologyItem);
		}
	}

	public void UnregisterTechnologies()
	{
		foreach(BaseTechnologyStageItem stage in this.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(recurse: true))
		{
			stage.UnregisterTechnologies();
		}
	}

    public void Refresh()
    {
        for (int i = 0; i < this.TechnologyStagesContainer.Children.Count; i++)
        {
            BaseTechnologyStageItem technologyStageItem = this.TechnologyStagesContainer.Children[i].GetComponent<BaseTechnologyStageItem>();
			technologyStageItem.Refresh();
		}
    }

    public void Highlight(bool highlight, float zoomFactor, bool zoomInProgress, float centerWheelSize)
    {
        // A call with an unchanged highlight state does not restart the modifier, so a fade
        // already running continues.
        bool skipAnimation = highlight == this.CurrentHighlight;
		if (!skipAnimation)
		{
			this.CurrentHighlight = highlight;

			// The fade starts from the controller's current value, so a reversal can begin
			// mid-fade. Its duration scales with the distance left: reversing at 0.4 toward 0
			// takes 0.3*0.4 = 0.12 seconds, while a full change takes 0.3.
			float currentValue = this.TransparencyController.CurrentValue;
			this.TransparencyModifier.ModifierItems[0].SetValue(0, currentValue);

			float nextValue = this.CurrentHighlight ? 1 : 0;
			this.TransparencyModifier.ModifierItems[0].SetValue(1, nextValue);
			this.TransparencyModifier.ModifierItems[0].Duration = TechnologyQuadrantItem.TransitionDuration * Mathf.Abs(nextValue - currentValue);
			this.TransparencyModifier.StartModifiers(true);
		}

		// This reads the value at this moment, possibly mid-fade, so the visibility and alpha
		// below track the fade on each call.
		float transparencyValue = this.TransparencyController.CurrentValue;

        this.HighlightSector.AgeTransform.Visible = (transparencyValue > 0);
        this.CenterSelector.AgeTransform.Visible = (transparencyValue > 0) && !zoomInProgress;
		// The centre images show only when zoomFactor is not 1 and no zoom is under way. The
		// colour image's alpha rises with the transparency value while the desaturated one's
		// falls, so they crossfade.
		this.CenterBackground.AgeTransform.Visible = ((zoomFactor != 1) && !zoomInProgress);
		this.CenterBackground.AgeTransform.Alpha = transparencyValue;
		this.CenterBackgroundDesaturated.AgeTransform.Visible = ((zoomFactor != 1) && !zoomInProgress);
		this.CenterBackgroundDesaturated.AgeTransform.Alpha = 1 - transparencyValue;
		this.QuadrantBackground.Visible = ((transparencyValue > 0) && ((zoomFactor != 1) && !zoomInProgress));

        if (this.CenterBackground.AgeTransform.Visible)
        {
            // The centre images are sized to centerWheelRadius in pixels and offset by half of it
            // to centre them. Their inner radius is the fraction
            // centerWheelSize/centerWheelRadius, so 200 and 50 give MinRadius 0.25.
            float centerWheelRadius = this.ViewportNormalizedSize * this.MinRadius * zoomFactor * AgeUtils.CurrentUpscaleFactor();
            this.CenterBackground.MinRadius = centerWheelSize / centerWheelRadius;
            this.CenterBackground.AgeTransform.Width = centerWheelRadius;
            this.CenterBackground.AgeTransform.Height = centerWheelRadius;
            this.CenterBackground.AgeTransform.PixelOffsetLeft = -0.5f * centerWheelRadius;
            this.CenterBackground.AgeTransform.PixelOffsetTop = -0.5f * centerWheelRadius;

            this.CenterBackgroundDesaturated.MinRadius = centerWheelSize / centerWheelRadius;
            this.CenterBackgroundDesaturated.AgeTransform.Width = centerWheelRadius;
            this.CenterBackgroundDesaturated.AgeTransform.Height = centerWheelRadius;
            this.CenterBackgroundDesaturated.AgeTransform.PixelOffsetLeft = -0.5f * centerWheelRadius;
            this.CenterBackgroundDesaturated.AgeTransform.PixelOffsetTop = -0.5f * centerWheelRadius;

            // The selector fills exactly that inner part, up to where the images begin.
            this.CenterSelector.MaxRadius = centerWheelSize / centerWheelRadius;
            this.CenterSelector.AgeTransform.Width = centerWheelRadius;
            this.CenterSelector.AgeTransform.Height = centerWheelRadius;
            this.CenterSelector.AgeTransform.PixelOffsetLeft = -0.5f * centerWheelRadius;
            this.CenterSelector.AgeTransform.PixelOffsetTop = -0.5f * centerWheelRadius;

            // The background label is placed at 0.35 of the zoomed inner radius along the centre
            // angle, using the same clockwise-from-top convention as in Bind.
            float TMP_DISTANCE = 0.35f * this.ViewportNormalizedSize * this.MinRadius * zoomFactor * AgeUtils.CurrentUpscaleFactor();
            float TMP_Y = 0.5f * this.ViewportNormalizedSize * zoomFactor * AgeUtils.CurrentUpscaleFactor();
            float TMP_X = TMP_Y;
            float TMP_CENTER_ANGLE = 0.5f * (this.MinAngle + this.MaxAngle);
            this.QuadrantBackground.AgeTransform.CenterX = TMP_X + (TMP_DISTANCE * Mathf.Cos(Mathf.PI / 180 * (90 - TMP_CENTER_ANGLE)));
            this.QuadrantBackground.AgeTransform.CenterY = TMP_Y - (TMP_DISTANCE * Mathf.Sin(Mathf.PI / 180 * (90 - TMP_CENTER_ANGLE)));
        }
        else if (this.CenterSelector.AgeTransform.Visible)
        {
            // Without the centre images, the selector is drawn as a full sector of size
            // centerWheelSize.
            float centerWheelRadius = centerWheelSize;
            this.CenterSelector.MaxRadius = 1;
            this.CenterSelector.AgeTransform.Width = centerWheelRadius;
            this.CenterSelector.AgeTransform.Height = centerWheelRadius;
            this.CenterSelector.AgeTransform.PixelOffsetLeft = -0.5f * centerWheelRadius;
            this.CenterSelector.AgeTransform.PixelOffsetTop = -0.5f * centerWheelRadius;
        }

        for (int i = 0; i < this.TechnologyStagesContainer.Children.Count; i++)
        {
            BaseTechnologyStageItem technologyStageItem = this.TechnologyStagesContainer.Children[i].GetComponent<BaseTechnologyStageItem>();
            bool unlocked_Prec = false;

            // Each stage blends according to whether the stage before it is unlocked, and the
            // first stage counts as having an unlocked predecessor. It reads Locked of child i-1,
            // so it relies on the children being in stage order.
            if (i == 0)
            {
                unlocked_Prec = true;
            }
            else
            {
                BaseTechnologyStageItem prec = this.TechnologyStagesContainer.Children[i - 1].GetComponent<BaseTechnologyStageItem>();
                unlocked_Prec = !prec.Locked;
            }

            technologyStageItem.Blend(transparencyValue, zoomFactor, zoomInProgress, unlocked_Prec);
        }
    }

    public BaseTechnologyStageItem GetStageByName(string stageName)
    {
        // The name is converted to StaticString for the comparison. The first matching stage item
        // is returned, or null if none matches.
        StaticString technologyStageName = stageName;
        foreach (BaseTechnologyStageItem technologyStageItem in this.TechnologyStagesContainer.GetChildren<BaseTechnologyStageItem>(recurse: true))
        {
            if (technologyStageItem.GuiTechnologyStage.Name == technologyStageName)
            {
                return technologyStageItem;
            }
        }

        return null;
    }

    private void BindStage(AgeTransform item, GuiTechnologyStage guiTechnologyStage, int index)
    {
		TechnologyStageItem techStageItem = item.GetComponent<TechnologyStageItem>();

        // Stage n occupies the nth ring of width InterRadius outward from MinRadius, as in the
        // example at Bind.
        float minRadius = this.MinRadius + this.InterRadius * (guiTechnologyStage.StageNumber - 1);
        float maxRadius = this.MinRadius + this.InterRadius * guiTechnologyStage.StageNumber;

		// Only the first regular child draws its bottom arc.
		techStageItem.BottomArc.AgeTransform.Visible = (index == 0);

        techStageItem.Bind(guiTechnologyStage, minRadius, maxRadius, this.MinAngle, this.MaxAngle, this.ViewportNormalizedSize, this.ZoomController, this.Client.HighlightFrameOverride);
    }

	private void BindVictoryStage(GuiTechnologyStage guiVictoryStage)
	{
		VictoryTechnologyStageItem victoryTechStageItem = this.TechnologyStagesContainer.InstantiateChild<VictoryTechnologyStageItem>(this.VictoryTechnologyStagePrefab, "VictoryStage");
		Gui.AssertNotNull(victoryTechStageItem);

		// The victory stage gets the ring its number selects, by the same formula as BindStage.
		// With 4 stages and number 4 that is the outermost ring, 0.8 to 1.0 in the example above.
		float minRadius = this.MinRadius + this.InterRadius * (guiVictoryStage.StageNumber - 1);
		float maxRadius = this.MinRadius + this.InterRadius * guiVictoryStage.StageNumber;

		victoryTechStageItem.Bind(guiVictoryStage, minRadius, maxRadius, this.MinAngle, this.MaxAngle, this.ViewportNormalizedSize, this.ZoomController, this.Client.HighlightFrameOverride);
	}

    private void OnSectorClickCb(GameObject obj)
    {
        // Clicks reach the client only while GodGalaxyCursor does not report god mode.
        if (!GodGalaxyCursor.IsGuiInGodMode())
        {
            this.Client.OnSectorClick(this);
        }
    }
}
