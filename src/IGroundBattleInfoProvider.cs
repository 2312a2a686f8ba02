/*
 * Exposes the ground battles to display as a read-only list.
 */
using System.Collections.Generic;

public interface IGroundBattleInfoProvider
{
	List<GuiGroundBattle> GuiGroundBattles
	{
		get;
	}
}
