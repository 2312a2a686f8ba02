/*
 * Shows one population synergy as two small icons: the population's affinity image, and the
 * resource's texture tinted in that resource's GUI color.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class StarSystemManagementScanViewPopulationSynergyItem : GuiBehaviour
{
	public AgePrimitiveImage AffinityIcon;
	public AgePrimitiveImage FidsiIcon;

	public void Refresh(GuiPopulationDefinition guiPopulation, StaticString resource)
	{
		this.AffinityIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
		this.FidsiIcon.Image = Gui.GetTexture(resource, Gui.ImageSize.Small);
		this.FidsiIcon.TintColor = Gui.GetColor(resource);
	}
}
