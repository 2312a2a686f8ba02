/*
 * Shows a population affinity's icon and count, and attaches a population tooltip built from the
 * definition looked up by affinity in the population definition database.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class ObliteratorPopulationItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Count;

	public void Refresh(StaticString affinity, int count)
	{
		Icon.Image = Gui.GetTexture(affinity, Gui.ImageSize.Small);
		Count.Text = count.ToString();
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
		Gui.AssertNotNull(database);
		// When the definition is missing, an error is logged, the icon and count stay set, and the
		// tooltip is left unchanged.
		if (!database.TryGetValue(affinity, out var value))
		{
			Gui.LogError("Could not retrieve PopulationDefinition '{0}'", affinity);
		}
		else
		{
			GuiPopulationDefinition guiPopulationDefinition = new GuiPopulationDefinition(value, count);
			base.AgeTransform.AgeTooltip.Class = guiPopulationDefinition.TooltipClass;
			base.AgeTransform.AgeTooltip.Target = guiPopulationDefinition;
			base.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
		}
	}
}
