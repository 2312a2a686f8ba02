/// <summary>
/// Fills one battle play card. It shows the title, a localized range name and a range indicator per
/// slot, the family icon on both sides, and the description. It then sets its own height to end at
/// the bottom of the effects area.
/// </summary>
public class PanelFeaturePlayItem : GuiPanelFeatureContainer
{
	public AgePrimitiveLabel PlayTitle;

	public BattlePlayCardRangeIndicator[] RangeIndicators;

	public AgePrimitiveLabel[] Ranges;

	public AgePrimitiveImage PlayTypeFamilyLeft;

	public AgePrimitiveImage PlayTypeFamilyRight;

	public AgePrimitiveLabel EffectsDescription;

	public AgeTransform EffectsTransform;

	public void Bind(GuiBattlePlayCard guiBattlePlayCard)
	{
		PlayTitle.Text = guiBattlePlayCard.Title;
		// The order matters because GetFlotillaOptimalRangeIndex returns an index into this array:
		// 0 is Long, 1 is Medium and 2 is Short. An index above 2 would throw.
		string[] rangeNames = new string[3]
		{
			GuiShip.ShipEfficiencyRange.Long.ToString(),
			GuiShip.ShipEfficiencyRange.Medium.ToString(),
			GuiShip.ShipEfficiencyRange.Short.ToString()
		};
		for (int i = 0; i < Ranges.Length; i++)
		{
			// Each label slot i shows the range for flotilla i, so the Ranges array must not be
			// longer than the card has flotillas.
			Ranges[i].Text = Gui.GetLocalizedTitle(rangeNames[guiBattlePlayCard.GetFlotillaOptimalRangeIndex(i)], false);
		}
		for (int j = 0; j < RangeIndicators.Length; j++)
		{
			RangeIndicators[j].Refresh(guiBattlePlayCard.GetFlotillaOptimalRangeIndex(j), Gui.PlayerEmpire, null);
		}
		PlayTypeFamilyLeft.Image = Gui.GetTexture("Play" + guiBattlePlayCard.EncounterPlayDefinition.FamilyName, Gui.ImageSize.Small, null);
		PlayTypeFamilyRight.Image = PlayTypeFamilyLeft.Image;
		EffectsDescription.Text = guiBattlePlayCard.Description;
		// The effects area is as tall as the description plus its bottom margin. The card then
		// ends at the bottom of the effects area: for example, Y 40 plus height 60 gives 100.
		EffectsTransform.Height = EffectsDescription.AgeTransform.Height + EffectsDescription.AgeTransform.PixelMarginBottom;
		base.AgeTransform.Height = EffectsTransform.Y + EffectsTransform.Height;
	}
}
