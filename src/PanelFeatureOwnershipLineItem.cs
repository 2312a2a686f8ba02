/*
 * Fills one ownership row with the owner name and the ownership value, adding the per-turn change
 * only when it is nonzero.
 */
using Cyrotor.Extensions;

public class PanelFeatureOwnershipLineItem : GuiBehaviour
{
	public AgePrimitiveLabel EmpireLabel;

	public AgePrimitiveLabel ValueLabel;

	/// <summary>
	/// Slot 0 takes the formatted ownership and slot 1 the per-turn delta.
	/// </summary>
	private static string valueFormat = "{0} [deltaValue]{1}[blue-gray]/[turn]";

	public void Bind(IOwnershipProvider colony)
	{
		EmpireLabel.Text = colony.Owner();
		float ownership = colony.GetOwnership();
		string text = ownership.ToString(0, true, false);
		float ownershipPerTurn = colony.GetOwnershipPerTurn();
		// A per-turn change of exactly 0 shows only the value, for example "40" instead of the
		// delta format.
		ValueLabel.Text = ((ownershipPerTurn != 0f) ? string.Format(valueFormat, text, ownershipPerTurn.ToString(0, true, true)) : text);
	}
}
