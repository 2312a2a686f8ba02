/*
 * A collider contract with a Loaded flag and Load call, a parameter index, world-local matrices,
 * and a unique impact id created from an IHxFxSystem.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IHxFxCollider
{
	bool Loaded
	{
		get;
	}

	int ParameterIndex
	{
		get;
	}

	Matrix4x4 WorldToLocalMatrix
	{
		get;
	}

	Matrix4x4 LocalToWorldMatrix
	{
		get;
	}

	int ColliderImpactUniqueId
	{
		get;
	}

	void Load();

    void CreateColliderImpactUniqueId(IHxFxSystem hxFxSystemManager);
}
