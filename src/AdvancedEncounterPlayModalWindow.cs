using UnityEngine;

/// <summary>
/// Modal window for choosing a battle play in detail, opened from the battle setup notification,
/// which stays hidden meanwhile: a card for each play of the player's group, the card chosen sets
/// the group's setup, the start button starts the battle as the notification does, and cancelling
/// brings the notification back.
/// </summary>
public class AdvancedEncounterPlayModalWindow : GuiModalWindow
{
	public AgeTransform PlayCardsTable;

	public Transform BattlePlayCardPrefab;

	public NotificationBattleSetup NotificationBattleSetup { get; set; }

	private EncounterGroup PlayerEncounterGroup
	{
		get
		{
			return this.NotificationBattleSetup.GetEncounter().Groups[this.NotificationBattleSetup.LeftEmpireGroupIndex];
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		EncounterGroup group = this.PlayerEncounterGroup;
		this.PlayCardsTable.DestroyAllChildren();
		for (int index = 0; index < group.AvailablePlays.Count; index++)
		{
			BattlePlayCard card = this.PlayCardsTable.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "PlayCard" + index);
			card.Bind(null, new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(group.AvailablePlays[index])), group.Leader.Empire, true, false, index, base.gameObject, null, group.Setup.FlotillaSetups);
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		EncounterGroup group = this.PlayerEncounterGroup;
		foreach (BattlePlayCard card in this.PlayCardsTable.GetChildren<BattlePlayCard>())
		{
			card.Toggle.State = group.AvailablePlays[card.Index] == group.Setup.PlayDefinition;
		}
	}

	private void OnSelectPlayCb(GameObject obj)
	{
		EncounterGroup group = this.PlayerEncounterGroup;
		group.SetSetupPlay(group.AvailablePlays[obj.GetComponent<BattlePlayCard>().Index]);
		this.Dirty = true;
	}

	private void OnStartBattleCb(GameObject obj = null)
	{
		this.Hide(false);
		this.NotificationBattleSetup.StartBattle();
	}

	protected override void OnCancelCb(GameObject obj = null)
	{
		base.OnCancelCb(obj);
		Gui.GuiNotificationService.ToggleGuiNotification(this.NotificationBattleSetup, false);
	}
}
