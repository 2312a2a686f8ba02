/// <summary>
/// Galaxy view of a ground battle; it holds the viewer that plays the battle.
/// </summary>
public class GalaxyGroundBattle : GalaxyEntity
{
	public GroundBattle GroundBattle
	{
		get
		{
			return this.GameEntity as GroundBattle;
		}
	}

	public GroundBattleViewer Viewer
	{
		get
		{
			return this.GetComponentInChildren<GroundBattleViewer>(true);
		}
	}

	public void DisplayViewer(bool display)
	{
		GroundBattleViewer viewer = this.Viewer;
		if (viewer != null)
		{
			viewer.gameObject.SetActive(display);
		}
	}
}
