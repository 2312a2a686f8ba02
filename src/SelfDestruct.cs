/*
 * Returns this object to the game object pool in one of two ways. It can go after delay seconds of
 * ground battle viewer time, counted from each time it is enabled, or on the LateUpdate following
 * an animation event. WaitForGroundBattleViewerSeconds is a yield instruction that keeps a
 * coroutine waiting while the viewer's CurrentTime is below its creation time plus delay, so it
 * follows the viewer's clock rather than Unity's.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    /// <summary>
    /// A delay that is not positive turns off the timed recycle; only the animation event then
    /// recycles the object.
    /// </summary>
    [SerializeField]
    private float delay = -1.0f;

    private bool destruct;

    public void OnDestructAnimEvent()
    {
        destruct = true;
    }

    [ContextMenu("Destruct")]
    private void DoDestruct()
    {
        var poolService = Services.GetService<IGameObjectPoolService>();
        poolService.Recycle(gameObject);
    }

    private IEnumerator DestructCoroutine()
    {
        yield return new WaitForGroundBattleViewerSeconds(delay);

        DoDestruct();
    }

    private void OnEnable()
    {
        if (delay > 0)
        {
            // Runs on every enable, so a pooled object reused later starts a fresh countdown.
            StartCoroutine("DestructCoroutine");
        }
    }

    private void LateUpdate()
    {
        if (destruct)
        {
            DoDestruct();
            destruct = false;
        }
    }
}

public class WaitForGroundBattleViewerSeconds : IEnumerator
{
    private float endTime;

    public WaitForGroundBattleViewerSeconds(float delay)
    {
        var now = GroundBattleViewer.Instance.CurrentTime;
        endTime = now + delay;
    }

    public object Current
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Returning true keeps the coroutine suspended, and the check is repeated on each later step.
    /// </summary>
    public bool MoveNext()
    {
        return GroundBattleViewer.Instance.CurrentTime < endTime;
    }

    public void Reset()
    {
    }
}
