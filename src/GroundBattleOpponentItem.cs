/*
 * Shows one side of a ground battle, either the attacker or the defender: the leader name, the
 * manpower and one row per troop type. Bind builds one TroopRefreshInfo per troop type and hands
 * the array to the table, whose RefreshTroopItems callback binds each row. Unbind releases every
 * troop row.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleOpponentItem : GuiBehaviour
{
	public void Bind(GuiGroundBattle guiGroundBattle, GroundBattleOpponent opponent, Empire lookingEmpire)
	{
		Empire empire;
		bool isPlayerEmpire;
		bool lookingFromLeft;
		// The attacker side reads the displayed attacker empire and is marked as looking from the
		// left. The defender side uses the defender's empire and the right.
		if (opponent == GroundBattleOpponent.Attacker)
		{
			empire = guiGroundBattle.DisplayedAttacker;
			isPlayerEmpire = (guiGroundBattle.Attacker == Gui.PlayerEmpire);
			lookingFromLeft = true;
		}
		else
		{
			empire = guiGroundBattle.Defender.Empire;
			isPlayerEmpire = (guiGroundBattle.Defender.Empire == Gui.PlayerEmpire);
			lookingFromLeft = false;
		}
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = guiEmpire.GetLeaderName(guiGroundBattle.AttackerFleetGUID, lookingEmpire, false, true, true, "%EmpireYouTitle");
		}
		this.ManpowerAmount.Text = guiGroundBattle.GetManpowerAmountToShow(opponent);
		this.TroopItemTable.ReserveChildren(GroundBattle.TroopTypeCount, this.TroopItemPrefab, "TroopItem");
		// Index i is cast to the troop type, so entries follow the enum's numeric values from zero
		// up to TroopTypeCount minus one. The struct fields are written in place inside the array.
		GroundBattleOpponentItem.TroopRefreshInfo[] troopRefreshInfos = new GroundBattleOpponentItem.TroopRefreshInfo[GroundBattle.TroopTypeCount];
		for (int i = 0; i < troopRefreshInfos.Length; i++)
		{
			GroundBattleTroopType type = (GroundBattleTroopType)i;
			troopRefreshInfos[i].Troop = new GuiTroop(empire, type, lookingFromLeft, isPlayerEmpire);
			troopRefreshInfos[i].Amount = guiGroundBattle.GetTroopTypeAmountToShow(opponent, type);
		}
		this.TroopItemTable.RefreshChildrenArray(troopRefreshInfos, new AgeTransform.RefreshTableItem<GroundBattleOpponentItem.TroopRefreshInfo>(this.RefreshTroopItems));
	}

	public void Unbind()
	{
		foreach (GroundBattleTroopItem groundBattleTroopItem in this.TroopItemTable.GetChildren<GroundBattleTroopItem>(true))
		{
			groundBattleTroopItem.Unbind();
		}
	}

	private void RefreshTroopItems(AgeTransform tableItem, GroundBattleOpponentItem.TroopRefreshInfo info, int index)
	{
		GroundBattleTroopItem component = tableItem.GetComponent<GroundBattleTroopItem>();
		if (component != null)
		{
			component.Bind(info.Troop, info.Amount);
		}
	}

	public AgePrimitiveLabel EmpireName;

	public AgePrimitiveLabel ManpowerAmount;

	public AgeTransform TroopItemTable;

	public Transform TroopItemPrefab;

	public struct TroopRefreshInfo
	{
		public GuiTroop Troop;

		public string Amount;
	}
}
