/*
 * Collects the neighbours of the curiosity's node as seen by the empire and raises every one below
 * Revealed to Revealed. Only the raised nodes are counted, and when there are none the result is
 * null.
 */
using System.Collections.Generic;

/// <summary>
/// Reveals to the empire the nodes next to the curiosity's node.
/// </summary>
public class CuriosityEffectDefinition_RevealNeighbours : CuriosityEffectDefinition
{
	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		GameNode node = curiosity.GetNode();
		if (node == null)
		{
			return null;
		}
		int revealed = 0;
		List<GameNode> neighbours = new List<GameNode>();
		node.FillNeighbours(empire, ref neighbours);
		for (int index = 0; index < neighbours.Count; index++)
		{
			GameNode neighbour = neighbours[index];
			// The comparison relies on the enum order: nodes already at Revealed or higher are
			// left as they are and are not counted.
			if (neighbour.Exploration != null && neighbour.Exploration.GetState(empire) < EntityExploration.State.Revealed)
			{
				neighbour.Exploration.SetState(empire, EntityExploration.State.Revealed);
				revealed++;
			}
		}
		return (revealed > 0) ? new CuriosityEffectInfo_Reveal(revealed) : null;
	}
}
