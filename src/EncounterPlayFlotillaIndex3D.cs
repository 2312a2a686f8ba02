/*
 * Shows a flotilla's numbered badge: Bind makes it visible, enables it only for a valid flotilla
 * and tints the background and label with the given color, including label modifier ranks 2 and 3
 * when a modifier set is assigned; Unbind hides it.
 */
using Cyrotor.Extensions;
using UnityEngine;

public class EncounterPlayFlotillaIndex3D : GuiBehaviour
{
	public AgePrimitiveImage Background;

	public AgePrimitiveLabel IndexLabel;

	public AgeModifierSet IndexLabelModifierSet;

	public void Bind(int index, Color color, bool isValid)
	{
		base.AgeTransform.Visible = true;
		base.AgeTransform.Enable = isValid;
		this.Background.TintColor = color;
		this.IndexLabel.Text = index.ToString();
		if (this.IndexLabelModifierSet != null)
		{
			Gui.OverrideTintColorRGBAtRank(this.IndexLabelModifierSet, "AgePrimitiveLabel", color.r, color.g, color.b, 2);
			Gui.OverrideTintColorRGBAtRank(this.IndexLabelModifierSet, "AgePrimitiveLabel", color.r, color.g, color.b, 3);
		}
		this.IndexLabel.TintColor = color;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
	}
}
