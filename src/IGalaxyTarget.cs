using UnityEngine;

/// <summary>
/// Something weapons aim at in the battle view: its bounds, its sections, where it will be, and
/// its collider in the effects system.
/// </summary>
public interface IGalaxyTarget
{
	Bounds GetInnerBounds(float time);

	Bounds GetOuterBounds(float time);

	int GetSectionId(string sectionName);

	IGalaxyModuleSection GetSection(int sectionId);

	Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime);

	int HxFxColliderIndex();

	bool StillAlive(float time);
}
