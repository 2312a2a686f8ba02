using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// A full screen of the game: it reaches the side panels window once loaded and follows the client
/// state changes of the end turn service while a game is on.
/// </summary>
public class GuiScreen : GuiWindow
{
	protected SidePanelsWindow sidePanelsWindow;

	private IEndTurnService endTurnService;

	public virtual bool HasVideoBackground
	{
		get
		{
			return false;
		}
	}

	public WindowGuiElement WindowGuiElement
	{
		get
		{
			return Gui.GetGuiElement(this.GetType().ToString()) as WindowGuiElement;
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
	}

	protected override void Unload()
	{
		this.sidePanelsWindow = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
		}
	}

	protected override void OnGameReleasing()
	{
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
		base.OnGameReleasing();
	}

	protected virtual void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
	}
}
