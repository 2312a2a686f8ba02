using Cyrotor;
using UnityEngine;

/// <summary>
/// Draws the ground a ground battle is fought on; the look depends on the defender's affinity and on
/// whether the battle is on a special node.
/// </summary>
public class GroundBattleTerrainRenderer : MonoBehaviour
{
	public bool IsSpecialNode { get; private set; }

	public StaticString TerrainMaterialGroupName { get; private set; }

	public void PickTerrainMaterialGroup(StaticString battleLocation, bool isSpecialNode)
	{
		this.TerrainMaterialGroupName = battleLocation;
		this.IsSpecialNode = isSpecialNode;
	}
}
