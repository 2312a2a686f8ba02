/*
 * One empire entry of the victory screen. With an empire it shows the faction icon tinted in the
 * empire colour, the name and the winner mark, and it enables the control. With null it shows a
 * "no one" image and label and disables the control.
 */
using Cyrotor;
using UnityEngine;

public class VictoryScreenEmpireToggle : GuiBehaviour
{
	public AgePrimitiveImage IconGroup;

	public AgePrimitiveImage Icon;

	public AgeTransform WinnerIcon;

	public AgePrimitiveLabel Label;

	public AgePrimitiveImage NoOneImage;

	public static readonly StaticString NoOneLocalization = "%VictoryScreenEmpireToggleNoOne";

	public OfflineEmpire Empire
	{
		get;
		private set;
	}

	public void Bind(OfflineEmpire empire, bool isWinner)
	{
		Gui.AssertNotNull(this.Icon);
		Gui.AssertNotNull(this.Label);
		if (empire != null)
		{
			this.Empire = empire;
			// An empire without a faction falls back to the unknown-faction texture.
			this.Icon.Image = ((empire.Faction == null) ? Gui.GetTexture(GuiEndGameSummary.FactionUnknown, Gui.ImageSize.MediumInverted, null) : empire.Faction.GetImage(Gui.ImageSize.MediumInverted));
			this.Icon.TintColor = empire.Color;
			this.WinnerIcon.Visible = isWinner;
			this.Label.Text = (string)empire.LocalizedName;
			this.IconGroup.Visible = true;
			this.NoOneImage.Visible = false;
			base.AgeTransform.Enable = true;
		}
		else
		{
			// Empire is not reset here, so it keeps any earlier bound value.
			this.Label.Text = Gui.Localize(VictoryScreenEmpireToggle.NoOneLocalization);
			this.IconGroup.Visible = false;
			this.NoOneImage.Visible = true;
			base.AgeTransform.Enable = false;
		}
	}
}
