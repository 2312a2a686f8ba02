/*
 * Shows one alliance member's leader and faction, as seen by the player empire, with the given
 * text alignment.
 */
namespace Cyrotor.Gui
{
	using Cyrotor.Unity.Gui;

	public class AllianceMemberLine : GuiBehaviour
	{
		public AgePrimitiveLabel NameLabel;

		public void Bind(GuiEmpire guiEmpire, AgeTextAnchor textAnchor)
		{
			this.NameLabel.Text = guiEmpire.GetLeaderAndFaction(global::Gui.PlayerEmpire, true, true);
			this.NameLabel.Alignement = textAnchor;
		}
	}
}
