// The game's panel of the flotillas of one side of a battle.
using System.Collections.Generic;
using UnityEngine;

public class BattleFlotillasPanel : GuiPanel
{
	public List<GuiBattleGarrison> GuiBattleGarrisons { get; private set; }

	public List<GuiFlotilla> GuiFlotillas { get; private set; }

	public GameObject Client { get; private set; }

	public Empire OtherEmpire { get; private set; }

	/// <summary>
	/// Stores references to the given lists, not copies, so later changes the caller makes to them
	/// show through the panel until Unbind.
	/// </summary>
	public void Bind(List<GuiBattleGarrison> guiBattleGarrisons, List<GuiFlotilla> guiFlotillas, GameObject client, Empire otherEmpire)
	{
		this.GuiBattleGarrisons = guiBattleGarrisons;
		this.GuiFlotillas = guiFlotillas;
		this.Client = client;
		this.OtherEmpire = otherEmpire;
	}

	/// <summary>
	/// Clears every binding so the panel no longer holds the lists, the client or the empire.
	/// </summary>
	public void Unbind()
	{
		this.GuiBattleGarrisons = null;
		this.GuiFlotillas = null;
		this.Client = null;
		this.OtherEmpire = null;
	}
}
