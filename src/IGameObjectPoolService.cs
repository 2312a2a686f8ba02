/*
 * Pooled GameObjects: Instantiate places one at a position and rotation under an optional parent,
 * and Recycle hands it back.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGameObjectPoolService : IService
{
	GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parentTfm = null, bool logNewGO = true);

	void Recycle(GameObject poolGO);
}
