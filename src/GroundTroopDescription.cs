/*
 * Describes one troop type in the troop management window. Bind looks up the troop's GUI element
 * to get its large image and name. RefreshValues rebuilds a GuiTroop for the player empire to fill
 * the miniature and the stats.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundTroopDescription : GroundTroopParametrer
{
	/// <summary>
	/// Inserts the enum value's name into TroopTypeGuiElementName, giving "Troop", then the name,
	/// then "Common".
	/// </summary>
	public static string BuildGuiElementName(GroundBattleTroopType type)
	{
		return string.Format(GroundTroopDescription.TroopTypeGuiElementName, type.ToString());
	}

	public override void Bind(GroundBattleTroopType type)
	{
		base.Bind(type);
		this.troopGuiElement = Gui.GetGuiElement(GroundTroopDescription.BuildGuiElementName(type));
		// The element must exist for every troop type, because the lines below read it.
		Gui.AssertNotNull(this.troopGuiElement);
		this.TypeImage.Image = Gui.GetTexture(this.troopGuiElement, Gui.ImageSize.Large, null);
		this.NameLabel.Text = Gui.Localize(this.troopGuiElement.Title);
		this.TroopStats.ShowDetails = false;
		if (this.StatsHighlight != null)
		{
			this.StatsHighlight.Specify(type.ToString());
		}
	}

	public void RefreshValues()
	{
		if (Gui.PlayerEmpire != null)
		{
			this.guiTroop = new GuiTroop(Gui.PlayerEmpire, base.TroopType);
			this.TypeMiniature.Image = this.guiTroop.GetImage(Gui.ImageSize.Small);
			this.TroopStats.Bind(base.TroopType.ToString(), this.guiTroop, Gui.PlayerEmpire);
		}
		else
		{
			this.guiTroop = null;
			this.TypeMiniature.Image = null;
		}
	}

	private void OnHintCb(GameObject obj = null)
	{
		Gui.GuiService.HideWindow<GroundTroopManagementModalWindow>(false);
		if (Gui.IsHintActive(this.HintButton.AgeTransform))
		{
			Gui.ActivateHint(this.HintButton.AgeTransform);
		}
	}

	public AgePrimitiveImage TypeMiniature;

	public AgePrimitiveImage TypeImage;

	public AgePrimitiveLabel NameLabel;

	public PanelFeatureTroopStats TroopStats;

	public GuiHighlightBaseTarget StatsHighlight;

	public AgeControlButton HintButton;

	public static readonly string TroopTypeGuiElementName = "Troop{0}Common";

	private GuiTroop guiTroop;

	private GuiElement troopGuiElement;
}
