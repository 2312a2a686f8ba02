/*
 * Places one threshold marker along a gauge and fills its icon and tooltip from a GUI element
 * looked up by name. The marker is disabled whenever any failure info is given.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GaugeThresholdItem : GuiBehaviour
{
	public AgePrimitiveImage SeparatorIcon;

	public AgeTooltip Tooltip;

	public GuiHighlightBaseTarget Highlight;

	public void Bind(int index, float value, string prefix, List<FailureInfo> failureInfos)
	{
		base.AgeTransform.Enable = (failureInfos.Count == 0);
		// The element key joins prefix, "Threshold" and index, e.g. prefix "Food" and index 2 give
		// "FoodThreshold2".
		Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement(new StaticString(prefix + "Threshold" + index));
		if (guiElement != null)
		{
			this.SeparatorIcon.Visible = true;
			this.SeparatorIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Medium, null);
			this.Tooltip.Content = Gui.FormatFailureInfos(Gui.Localize(guiElement.Description), failureInfos, Gui.Rounding.None);
		}
		else
		{
			// Without a matching element the icon is hidden and tooltip data is released.
			this.SeparatorIcon.Visible = false;
			this.Tooltip.ReleaseData();
		}
		// Value is used directly as the left offset in percent, so 40 places the marker 40% along.
		base.AgeTransform.PercentLeft = value;
		if (this.Highlight != null)
		{
			this.Highlight.Specify(index.ToString());
		}
	}
}
