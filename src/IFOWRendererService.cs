using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Draws the local player's fog of war: the shapes revealed this frame, and a full refresh from
/// the empire's gameplay fog.
/// </summary>
public interface IFOWRendererService : IService
{
	void AddCapsule(Vector2 center0, Vector2 center1, float radius);

	void AddCircle(Vector2 center, float radius);

	void RefreshFogOfWarFromGameplayData(Empire empire);
}
