using Cyrotor.Unity.Framework;

/// <summary>
/// Works out again which game nodes each empire sees.
/// </summary>
public interface INodesVisibilityManagementService : IService
{
	void RefreshGameNodesVisibility();
}
