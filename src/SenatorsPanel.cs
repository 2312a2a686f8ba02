/*
 * Shows one card per senator of a bound Senate, ordered by senator support, with empty cards added
 * up to three entries. Load creates a comparer that reads supportByPolitics, which Refresh fills
 * before sorting. Bind and Refresh unbind every existing card first. Hover highlighting can be
 * driven from outside through HighlightPolitics or passed on to the senate screen.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SenatorsPanel : GuiPanel
{
	public const int MaxSenatorSlots = 3;

	public Transform SenatorCardPrefab;

	public AgeTransform SenatorCardsTable;

	public AgeTransform HighlightContainer;

	private SenateScreen senateScreen;

	private List<GuiPolitics> guiPolitics = new List<GuiPolitics>();

	private Dictionary<GuiPolitics, float> supportByPolitics = new Dictionary<GuiPolitics, float>();

	private IComparer<GuiPolitics> politicsComparer;

	private Senate Senate
	{
		get;
		set;
	}

	public override void Load()
	{
		base.Load();
		senateScreen = Gui.GuiService.GetWindow<SenateScreen>(true);
		// The comparer holds this dictionary, so the dictionary must be filled before each Sort.
		politicsComparer = new SenateScreen.PoliticsSupportComparer(supportByPolitics);
	}

	public override void Unload()
	{
		politicsComparer = null;
		senateScreen = null;
		base.Unload();
	}

	public void Bind(Senate senate)
	{
		// Unbinding first clears cards bound to any earlier senate.
		Unbind();
		Senate = senate;
	}

	public void Unbind()
	{
		foreach (SenatorCard child in SenatorCardsTable.GetChildren<SenatorCard>(includeInactive: true))
		{
			child.Unbind();
		}
		Senate = null;
	}

	public void HighlightPolitics(string politicsName = null)
	{
		foreach (SenatorCard child in SenatorCardsTable.GetChildren<SenatorCard>(includeInactive: true))
		{
			if (child.GuiPolitics != null)
			{
				// Hover is simulated with the shared AgeManager cursor. With the default null,
				// every card whose politics has a name gets a mouse leave.
				if (child.GuiPolitics.Name == politicsName)
				{
					child.HoverArea.MouseEnter(AgeManager.Instance.Cursor);
				}
				else
				{
					child.HoverArea.MouseLeave(AgeManager.Instance.Cursor);
				}
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		foreach (SenatorCard child in SenatorCardsTable.GetChildren<SenatorCard>(includeInactive: true))
		{
			child.Unbind();
		}
		guiPolitics.Clear();
		supportByPolitics.Clear();
		// Requires a bound Senate. supportByPolitics.Add throws if the same GuiPolitics wrapper
		// comes back for two senators.
		for (int i = 0; i < Senate.Senators.Count; i++)
		{
			GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(Senate.Senators[i].Politics.Name);
			this.guiPolitics.Add(guiPolitics);
			supportByPolitics.Add(guiPolitics, Senate.Senators[i].GetPropertyValue(SimulationProperties.Senator.Support));
		}
		this.guiPolitics.Sort(politicsComparer);
		// Pads with null up to the literal 3, which matches MaxSenatorSlots: one senator gives two
		// null entries, and three or more give none.
		for (int j = Senate.Senators.Count; j < 3; j++)
		{
			this.guiPolitics.Add(null);
		}
		SenatorCardsTable.ReserveChildren(this.guiPolitics.Count, SenatorCardPrefab, "SenatorCard");
		SenatorCardsTable.RefreshChildrenIList(this.guiPolitics, BindPoliticsCard);
	}

	private void BindPoliticsCard(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
	{
		// The second Bind argument is true for indexes at or past the senate's
		// NumberOfSenatorSlots property, truncated to int. With 2 slots, the card at index 2 gets
		// true.
		int numberOfSenatorSlots = (int)Senate.GetPropertyValue(SimulationProperties.Senate.NumberOfSenatorSlots);
		SenatorCard component = tableItem.GetComponent<SenatorCard>();
		if (component != null)
		{
			component.Bind(guiPolitics, index >= numberOfSenatorSlots, base.gameObject);
			component.Refresh();
		}
	}

	private void OnMouseEnter(SenatorCard senatorCard)
	{
		senateScreen.HighlightPolitics(senatorCard.GuiPolitics.Name);
	}

	private void OnMouseLeave(SenatorCard senatorCard)
	{
		senateScreen.UnhighlightPolitics();
	}
}
