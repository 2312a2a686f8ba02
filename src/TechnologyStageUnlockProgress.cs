/*
 * Shows the round marker for a technology stage's unlock state: a locked or unlocked icon on a
 * tinted disk, with a tooltip that counts unlocks. Bind must run before Refresh, because it
 * attaches the zoom multiplier, presets both icon tints and, if a highlight target exists,
 * registers it against the given frame. Unbind releases the highlight target and the zoom
 * multiplier.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class TechnologyStageUnlockProgress : GuiBehaviour
{
	public const float StageUnlockNormalizedSize = 6f;
	public GuiValueObserverMultiplier ZoomMultiplier;
	public AgePrimitiveSector BackgroundDisk;
	public AgePrimitiveImage UnlockedIcon;
	public AgePrimitiveImage LockedIcon;
	public AgeTooltip Tooltip;
	public GuiHighlightBaseTarget HighlightTarget;

	public void Bind(GuiValueController zoomController, AgeTransform highlightFrame)
	{
		ZoomMultiplier.Bind(zoomController);
		// The size matches StageUnlockNormalizedSize, but is written as a literal.
		ZoomMultiplier.NormalizedWidth = 6f;
		ZoomMultiplier.NormalizedHeight = 6f;
		// Colour names are a prefix plus a state name. The locked icon uses the Available colour
		// and the unlocked icon uses the Researched colour, and the background in Refresh follows
		// the same mapping.
		string iconColorName = TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Available;
		LockedIcon.TintColor = Gui.GetColor(iconColorName);
		iconColorName = TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched;
		UnlockedIcon.TintColor = Gui.GetColor(iconColorName);
		if (HighlightTarget != null)
		{
			HighlightTarget.FrameOverride = highlightFrame;
			HighlightTarget.Register();
		}
	}

	public void Unbind()
	{
		if (HighlightTarget != null)
		{
			HighlightTarget.Unregister();
			HighlightTarget.FrameOverride = null;
		}
		ZoomMultiplier.Unbind();
	}

	public void Refresh(bool unlocked, int currentUnlocks, int maxUnlocks, bool unlockedSpecial)
	{
		UnlockedIcon.Visible = unlocked;
		LockedIcon.Visible = !unlocked;
		string backgroundColorName = TechnologyItem2.TechnologyStateBackgroundPrefix + ((!unlocked) ? ScienceConstructibleElement.State.Available : ScienceConstructibleElement.State.Researched);
		BackgroundDisk.TintColor = Gui.GetColor(backgroundColorName);
		// Three wordings are used: no progress at zero, the single form at one (which passes only
		// maxUnlocks), and the plural form with both counts for any other value, negative values
		// included.
		if (currentUnlocks == 0)
		{
			Tooltip.Content = Gui.Localize("%TechnologyStageNoUnlockProgressDescription");
		}
		else if (currentUnlocks == 1)
		{
			Tooltip.Content = Gui.Localize("%TechnologyStageUnlockProgressSingleDescription", new object[]
			{
				maxUnlocks
			});
		}
		else
		{
			Tooltip.Content = Gui.Localize("%TechnologyStageUnlockProgressPluralDescription", new object[]
			{
				currentUnlocks,
				maxUnlocks
			});
		}
		if (unlockedSpecial)
		{
			GuiLaw guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(DepartmentOfScience.AdvancedResearchLaw);
			// The localized text is passed to string.Format with the law's title, so it needs a
			// {0} placeholder. The line is appended after whichever count text was chosen above.
			Tooltip.Content = Tooltip.Content + "\n\r" + string.Format(Gui.Localize("%TechnologyStageUnlockedSpecialDescription"), guiLaw.Title);
		}
	}
}
