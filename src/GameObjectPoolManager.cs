/*
 * Keeps per-prefab pools of game objects so they can be reused instead of created again.
 * Instantiate takes a pooled instance or creates and registers a new one, then resets its
 * transform to the prefab's. Recycle uses that registration to put the object back under the
 * recycling transform. BindServices fills the pools across frames before registering the service.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameObjectPoolManager : Manager, IGameObjectPoolService
{
    [SerializeField]
    private Transform recyclingTfm;

    [SerializeField]
    private InitPoolContent[] initContents;

    [SerializeField]
    private float maxFrameDuration = 0.1f;

    /// <summary>
    /// Available instances, keyed by the instance ID of the prefab they came from.
    /// </summary>
    private Dictionary<int, List<GameObject>> goPoolByPfb =
        new Dictionary<int, List<GameObject>>();

    /// <summary>
    /// Maps each instance created here to its prefab's instance ID, so only objects made through
    /// Instantiate can be recycled.
    /// </summary>
    private Dictionary<int, int> goRecyclingPrefabs =
        new Dictionary<int, int>();

    [System.Serializable]
    private struct InitPoolContent
    {
        public GameObject Prefab;
        public int Count;
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        // Real-time budget per frame: once maxFrameDuration (0.1 s by default) passes, the
        // coroutine yields one frame and starts a new budget.
        float maxFrameTime = Time.realtimeSinceStartup + maxFrameDuration;

        for (int i = 0; i < initContents.Length; ++i)
        {
            var initContent = initContents[i];
            var gos = new GameObject[initContent.Count];
            
            // Every instance is created before any is recycled. Recycling inside this loop would
            // let the next Instantiate reuse that object, leaving one pooled instance instead of
            // Count.
            for (int j = 0; j < initContent.Count; j++)
            {
                gos[j] = Instantiate(
                    initContent.Prefab, Vector3.zero, Quaternion.identity, 
                    recyclingTfm, false);

                if(Time.realtimeSinceStartup >= maxFrameTime)
                {
                    yield return null;
                    maxFrameTime = Time.realtimeSinceStartup + maxFrameDuration;
                }
            }

            for (int j = 0; j < gos.Length; j++)
            {
                var go = gos[j];
                Recycle(go);

                if (Time.realtimeSinceStartup >= maxFrameTime)
                {
                    yield return null;
                    maxFrameTime = Time.realtimeSinceStartup + maxFrameDuration;
                }
            }
        }
        
        // Registered last, so callers only reach the service once every pool is filled.
        Services.AddService<IGameObjectPoolService>(this);
    }

    public GameObject Instantiate(GameObject prefab, Vector3 position, 
        Quaternion rotation, Transform parentTfm = null, bool logNewGO = true)
    {
        List<GameObject> goPool = null;

        int pfbId = prefab.GetInstanceID();
        if (!goPoolByPfb.TryGetValue(pfbId, out goPool))
        {
            goPool = new List<GameObject>();
            goPoolByPfb.Add(pfbId, goPool);
        }

        GameObject result = null;

        // An empty pool creates a new object, whose ID is recorded at the end for Recycle.
        bool lognew = goPool.Count == 0;
        if (lognew)
        {
            result = GameObject.Instantiate(prefab, position, rotation);
        }
        else
        {
            int lastGoIndex = 0;
            result = goPool[lastGoIndex];

            goPool.RemoveAt(lastGoIndex);
        }

        Transform resultTfm = result.transform;
        // New objects already got position and rotation from GameObject.Instantiate.
        if (!lognew)
        {
            resultTfm.position = position;
            resultTfm.rotation = rotation;
        }

        result.SetActive(true);

        Transform pfbTfm = prefab.transform;
        resultTfm.localScale = pfbTfm.localScale;

        if(resultTfm is RectTransform)
        {
            var resultRectTfm = resultTfm as RectTransform;
            var pfbRectTfm = pfbTfm as RectTransform;

            resultRectTfm.sizeDelta = pfbRectTfm.sizeDelta;
        }

        resultTfm.SetParent(parentTfm);

        if (lognew)
        {
            int resultId = result.GetInstanceID();
            goRecyclingPrefabs.Add(resultId, pfbId);
        }

        return result;
    }

    public void Recycle(GameObject poolGO)
    {
        int pfbId = 0;
        int poolGOId = poolGO.GetInstanceID();
        // An object with no recorded prefab has no pool, so it is destroyed instead.
        if(!goRecyclingPrefabs.TryGetValue(poolGOId, out pfbId))
        {
            UnityEngine.Debug.LogErrorFormat("Unable to recycle {0}: no recycling prefab found! > destroying game object...", poolGO.name);
            Destroy(poolGO);

            return;
        }

        var poolGOTfm = poolGO.transform;
        poolGOTfm.SetParent(recyclingTfm);

        List<GameObject> gos = null;
        if (!goPoolByPfb.TryGetValue(pfbId, out gos))
        {
            gos = new List<GameObject>();
            goPoolByPfb.Add(pfbId, gos);
        }

        gos.Add(poolGO);
    }
}
