/*
 * Offers itself as INodesVisibilityManagementService. On request, it has every non-null node of
 * the current galaxy refresh its own visibility against the game, and it does nothing while there
 * is no game or galaxy.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// Works out again which game nodes each empire sees, from each node's visibility conditions.
/// </summary>
public class NodesVisibilityManager : GameAncillary, INodesVisibilityManagementService
{
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<INodesVisibilityManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<INodesVisibilityManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public void RefreshGameNodesVisibility()
	{
		Game game = base.Game;
		if (game == null || game.Galaxy == null)
		{
			return;
		}
		GameNode[] gameNodes = game.Galaxy.GameNodes;
		for (int i = 0; i < gameNodes.Length; i++)
		{
			if (gameNodes[i] != null)
			{
				gameNodes[i].RefreshVisibility(game);
			}
		}
	}
}
