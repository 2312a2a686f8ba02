/*
 * Turns an animation event into a deferred play: on the next LateUpdate, each ParticleSystem found
 * on this object or its children is started once.
 */
using UnityEngine;

public class ParticleAutoPlay : MonoBehaviour
{
    private bool playParticle;

    public void OnPlayParticleAnimEvent()
    {
        playParticle = true;
    }

    private void DoPlayParticle()
    {
        var ps = GetComponentsInChildren<ParticleSystem>();
        for (var i = 0; i < ps.Length; i++)
        {
            if (ps[i] != null)
            {
                ps[i].Play();
            }
        }
    }

    private void LateUpdate()
    {
        if (!playParticle)
        {
            return;
        }
        DoPlayParticle();
        playParticle = false;
    }
}
