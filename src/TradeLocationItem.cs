/*
 * Shows one trading-company structure as a row: its location name and color, plus an icon and
 * tooltip picked from the entity that supports the structure and from whether the structure is
 * lost. Clicking asks the galaxy view to focus the bound location entity, and Unbind clears that
 * entity.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TradeLocationItem : GuiBehaviour
{
	public AgeControlButton SelectButton;

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgeTooltip Tooltip;

	public Texture2D SystemIcon;

	public Texture2D MothershipIcon;

	public Texture2D WreckedMothershipIcon;

	public IGameEntityWithGalaxyPosition LocationGameEntity { get; private set; }

	public void BindStructure(TradingCompanyStructure structure, bool active, string structureType)
	{
		// Inactive structures are drawn at half opacity, and active ones fully opaque.
		base.AgeTransform.Alpha = (active ? 1f : 0.5f);
		GuiTradingCompany.GetStructureLocation(structure, out var locationName, out var locationGameEntity, out var locationColor);
		Title.Text = locationName;
		LocationGameEntity = locationGameEntity;
		Title.TintColor = locationColor;
		IGameEntity entity = structure.GetSupportingEntity();
		// Only star systems and motherships set the icon and tooltip; any other supporting entity
		// leaves both as they were after an earlier bind.
		if (entity is ColonizedStarSystem)
		{
			if (structure.IsLost)
			{
				// Lost structures pass their turns before destruction into the localized text.
				Tooltip.Content = Gui.Localize(string.Format("%EconomySide{0}LocationLostDescription", structureType), structure.TurnsBeforeDestruction);
				Icon.Image = SystemIcon;
			}
			else
			{
				Tooltip.Content = string.Format("%EconomySide{0}LocationDescription", structureType);
				Icon.Image = SystemIcon;
			}
		}
		else if (entity is Mothership)
		{
			if (structure.IsLost)
			{
				Tooltip.Content = Gui.Localize(string.Format("%EconomySide{0}LocationMothershipLostDescription", structureType), structure.TurnsBeforeDestruction);
				Icon.Image = WreckedMothershipIcon;
			}
			else
			{
				Tooltip.Content = string.Format("%EconomySide{0}LocationMothershipDescription", structureType);
				Icon.Image = MothershipIcon;
			}
		}
	}

	public void Unbind()
	{
		LocationGameEntity = null;
	}

	private void OnClickCb(GameObject obj = null)
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(LocationGameEntity);
	}
}
