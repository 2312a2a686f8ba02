using UnityEngine;

/// <summary>
/// One place of a ground battle formation zone in the formation editor: the unit sprite shown there
/// and the label with the place's index.
/// </summary>
public class GroundBattleFormationZoneSlotItem : MonoBehaviour
{
	public SpriteRenderer SpriteRenderer;

	public SpriteRenderer SocleRenderer;

	/// <summary>
	/// The renderer of the index label.
	/// </summary>
	public MeshRenderer TextMesh;

	public int Index { get; private set; }

	public GroundBattleTroopType TroopType { get; private set; }

	public void SetIndex(int index)
	{
		this.Index = index;
	}

	public void SetTroopType(GroundBattleTroopType troopType)
	{
		this.TroopType = troopType;
	}
}
