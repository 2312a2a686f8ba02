/*
 * Styles one legend entry for a technology state. It looks up a color and a GUI element by prefix
 * plus state name, and shows the outer ring only for Available, Queued and InProgress.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TechnologyKeyGroup : GuiBehaviour {
    public AgeTooltip Tooltip;
	public AgePrimitiveSector MainDisk;
	public AgePrimitiveSector OuterCircle;
	public AgePrimitiveImage MinimalImage;
	public AgePrimitiveLabel Key;

	public void Bind(ScienceConstructibleElement.State state) {
		// The keys are built from the enum member's name, so renaming a state changes which
		// entries are found.
		string s = TechnologyItem2.TechnologyStateBackgroundPrefix + state.ToString();
        MainDisk.TintColor = Gui.GetColor(s, false);

		s = TechnologyItem2.TechnologyStateIconPrefix + state.ToString();
		ExtendedGuiElement ege = Gui.GetExtendedGuiElement(s);
		MinimalImage.TintColor = ege.Color;
		Key.Text = ege.Title;
		Tooltip.Content = ege.Description;
		OuterCircle.AgeTransform.Visible = (state == ScienceConstructibleElement.State.Available || state == ScienceConstructibleElement.State.Queued || state == ScienceConstructibleElement.State.InProgress);
    }
}
