// The game's panel of one fleet or garrison taking part in a battle.
using UnityEngine;

public class BattleGarrisonPanel : GuiPanel
{
	public GuiBattleGarrison GuiBattleGarrison { get; private set; }

	public GameObject Client { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public virtual void Bind(GuiBattleGarrison guiBattleGarrison, GameObject client, Empire otherEmpire, bool interactive)
	{
		this.GuiBattleGarrison = guiBattleGarrison;
		this.Client = client;
		this.OtherEmpire = otherEmpire;
	}

	public virtual void Unbind()
	{
		this.GuiBattleGarrison = null;
		this.Client = null;
		this.OtherEmpire = null;
	}
}
