/*
 * Keeps every flag and check of the sleep definition and only swaps the built action for
 * SleepForThisTurnFleetAction, still returning null with an error for initiators that are not
 * fleets.
 */
using System.Xml.Serialization;

[XmlType("SleepForThisTurnFleetAction")]
[XmlRoot("SleepForThisTurnFleetAction")]
public class SleepForThisTurnFleetActionDefinition : SleepFleetActionDefinition
{
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new SleepForThisTurnFleetAction(entityActionID, this, fleet);
	}
}
