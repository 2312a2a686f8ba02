using Cyrotor.Unity.Game;

/// <summary>
/// A context that takes place at one node of the galaxy.
/// </summary>
public interface ILocalEntityActionContext
{
	GameNode GetGameNode();
}
