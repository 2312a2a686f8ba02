/*
 * Damage gauge cell that, while hovered, makes a linked troop cell show its hover state too.
 */
using UnityEngine;

public class TroopDamageGaugeCell : DamageGaugeCell
{
	public AgeControlHoverArea HoverArea;

	public TroopCell LinkedTroopCell
	{
		get;
		set;
	}

	public override void Refresh(GuiDamageData damageData, AgeTransform container, float totalDamage)
	{
		base.Refresh(damageData, container, totalDamage);
		// The link is cleared on every Refresh, so it must be set again afterwards.
		this.LinkedTroopCell = null;
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.LinkedTroopCell != null)
		{
			this.LinkedTroopCell.ForegroundHoverArea.SimulateHover(true);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.LinkedTroopCell != null)
		{
			this.LinkedTroopCell.ForegroundHoverArea.SimulateHover(false);
		}
	}
}
