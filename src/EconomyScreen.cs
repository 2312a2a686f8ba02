using System.Collections;

// The game's economy screen, with tabs; the marketplace panel shows whichever tab it opens on.
public class EconomyScreen : GuiScreen
{
	public MarketplacePanel MarketplacePanel;

	public enum TabName
	{
		Economy,
		Marketplace
	}

	public EconomyScreen.TabName CurrentTabName { get; set; }

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		this.MarketplacePanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		this.MarketplacePanel.OnGameReleasing();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.MarketplacePanel.Show(instant);
	}

	protected override void OnEndHide()
	{
		if (this.MarketplacePanel.Shown)
		{
			this.MarketplacePanel.Hide(true);
		}
		base.OnEndHide();
	}
}
