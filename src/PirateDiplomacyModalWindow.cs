// The game's modal window of diplomacy with the pirates.
public class PirateDiplomacyModalWindow : GuiModalWindow
{
	public PirateEmpire PirateEmpire { get; private set; }

	public void Bind(PirateEmpire pirateEmpire)
	{
		this.PirateEmpire = pirateEmpire;
	}
}
