using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Context of an empire action that a fleet started (initiate-empire-action fleet actions).
/// </summary>
public interface IEntityActionContext_InitiatedAction
{
	GameEntityGUID GUID { get; }

	GameNode GameNode { get; }

	InitiateEmpireActionFleetActionDefinition InitiateActionDefinition { get; }

	bool IsPrivateering { get; set; }

	bool IsOutdated { get; set; }
}
