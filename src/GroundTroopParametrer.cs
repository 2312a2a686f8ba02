/*
 * Base for troop-type widgets: Bind records the type, and subclasses call it first.
 */
using Cyrotor.Unity.Gui;

public class GroundTroopParametrer : GuiBehaviour
{
	public GroundBattleTroopType TroopType { get; private set; }

	public virtual void Bind(GroundBattleTroopType troopType)
	{
		this.TroopType = troopType;
	}
}
