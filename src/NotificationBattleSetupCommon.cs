/*
 * Base for battle setup notifications: they always have a location and cannot be delayed.
 * Subclasses set the setup timer state that GetTimeLeftRatio reads. The watch-battle choice is
 * stored in the application registry and defaults to true.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Localization;
using Cyrotor.Serialization;
using UnityEngine;
using Prophet;

public abstract class NotificationBattleSetupCommon : GuiNotification
{
    protected NotificationBattleSetupCommon()
    {
        this.CanBeDelayed = false;
    }

    public override bool HasLocation
    {
        get { return true; }
    }

    public bool IsTimeLimited { get; protected set; }
    public float TimerDuration { get; protected set; }
    public double TimerStart { get; protected set; }

    public virtual bool WatchBattle
    {
        get { return Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, true); }
        set { Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, value); }
    }

    public float GetTimeLeftRatio()
    {
        if (!this.IsTimeLimited)
        {
            return 0f;
        }

        // A negative duration reports 0, the same as an untimed setup.
        if (this.TimerDuration < 0f)
        {
            return 0f;
        }

        // Elapsed time is clamped at zero; with a duration of 20 and 5 seconds elapsed the ratio
        // is 0.75, and it goes negative after the end.
        double t = Math.Max(0d, Game.Time - this.TimerStart);
        return 1 - (float)t / this.TimerDuration;
    }
}
