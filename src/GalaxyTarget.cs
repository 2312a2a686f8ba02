using UnityEngine;

/// <summary>
/// The aimable part of a ship model: the bounds set on it, its sections below it, the collider
/// index of the effects collider beside it, and the speed the ship tester gives it.
/// </summary>
public class GalaxyTarget : MonoBehaviour, IGalaxyTarget
{
	public Bounds InnerBounds;

	public Bounds OuterBounds;

	public Vector3 Speed { get; set; }

	public Bounds GetInnerBounds(float time)
	{
		return this.InnerBounds;
	}

	public Bounds GetOuterBounds(float time)
	{
		return this.OuterBounds;
	}

	public int GetSectionId(string sectionName)
	{
		IGalaxyModuleSection[] sections = this.GetComponentsInChildren<IGalaxyModuleSection>(true);
		for (int i = 0; i < sections.Length; i++)
		{
			if (sections[i].SectionName == sectionName)
			{
				return i;
			}
		}
		return -1;
	}

	public IGalaxyModuleSection GetSection(int sectionId)
	{
		IGalaxyModuleSection[] sections = this.GetComponentsInChildren<IGalaxyModuleSection>(true);
		return (sectionId >= 0 && sectionId < sections.Length) ? sections[sectionId] : null;
	}

	public Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime)
	{
		return this.transform.localToWorldMatrix;
	}

	public int HxFxColliderIndex()
	{
		HxFxCollider hxFxCollider = this.GetComponent<HxFxCollider>();
		return (hxFxCollider != null) ? hxFxCollider.ColliderIndex : 0;
	}

	public bool StillAlive(float time)
	{
		return this.gameObject.activeInHierarchy;
	}
}
