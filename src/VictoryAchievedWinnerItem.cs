/*
 * Shows one winner row: the empire name as given and the victory's title, localized here.
 */
using Cyrotor;

public class VictoryAchievedWinnerItem : GuiBehaviour
{
	public AgePrimitiveLabel EmpireLabel;

	public AgePrimitiveLabel VictoryLabel;

	public void Refresh(string localizedEmpire, StaticString victory)
	{
		this.EmpireLabel.Text = localizedEmpire;
		this.VictoryLabel.Text = Gui.Localize(Gui.GetTitle(victory));
	}
}
