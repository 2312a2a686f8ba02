/*
 * Activates a target GameObject only while the current quality level lies within an inclusive
 * range set in the inspector. Awake defaults the target to this object, subscribes to the video
 * options service's quality change event and applies the range. Each later change applies it
 * again, and OnDestroy unsubscribes.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameObjectQualitySettings : MonoBehaviour
{
    private enum QualityLevel
    {
        Fastest,
        Fast,
        Simple,
        Good,
        Beautiful,
        Fantastic
    }

    [SerializeField]
    private GameObject target;

    [SerializeField]
    private QualityLevel minQualityLevel;

    [SerializeField]
    private QualityLevel maxQualityLevel = QualityLevel.Fantastic;

    private void Awake()
    {
        if (this.target == null)
        {
            this.target = base.gameObject;
        }
        IVideoOptionsService service = Services.GetService<IVideoOptionsService>();
        service.QualityChange += new EventHandler<VideoQualityLevelChangeEventArgs>(this.QualityChanged);
        this.UpdateTarget();
    }

    private void OnDestroy()
    {
        IVideoOptionsService service = Services.GetService<IVideoOptionsService>();
        service.QualityChange -= new EventHandler<VideoQualityLevelChangeEventArgs>(this.QualityChanged);
    }

    private void QualityChanged(object sender, VideoQualityLevelChangeEventArgs e)
    {
        this.UpdateTarget();
    }

    private void UpdateTarget()
    {
        int qualityLevel = QualitySettings.GetQualityLevel();
        // Enum values compare by their indices 0 to 5, so if min is above max no level passes and
        // the target stays hidden.
        bool active = (int)this.minQualityLevel <= qualityLevel && qualityLevel <= (int)this.maxQualityLevel;
        this.target.SetActive(active);
    }
}
