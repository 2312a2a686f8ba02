/*
 * Notifies, in the information window, that an empire received a free super colonization, and lets
 * the player jump to the ship that carries it. Bind keeps the empire, but only its index is
 * serialized, and the EmpireFreeSuperColonization getter rebuilds the reference from the game's
 * empire list. ShowLocation asks GetSuperColonizerFleet for the first garrison holding a super
 * colonizer ship, searching fleets before hangars. ZoomOnSuperColonizerFleet then centers the
 * galaxy overview on the fleet position or on the hangar's game node, and a sound is played.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationEmpireFreeSuperColonization : GuiNotification
{
    private Empire privateEmpireFreeSuperColonization;
    /// <summary>
    /// Index in the game's empire list, the serialized form of the empire.
    /// </summary>
    private int empireFreeSuperColonizationIndex;

    #region Constructors

    public NotificationEmpireFreeSuperColonization()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion

    #region GuiNotification implementation

    public Empire EmpireFreeSuperColonization
    {
        get
        {
            // Lazily resolved on the first read after loading.
            if (this.privateEmpireFreeSuperColonization == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game game = gameService.Game as Game;
                this.privateEmpireFreeSuperColonization = game.Empires[this.empireFreeSuperColonizationIndex] as Empire;
            }
            return this.privateEmpireFreeSuperColonization;
        }
        private set
        {
            this.privateEmpireFreeSuperColonization = value;
            if (value != null)
            {
                this.empireFreeSuperColonizationIndex = value.Index;
            }
        }
    }

    /// <summary>
    /// Always true, so the location action is offered even when no super colonizer is found. In
    /// that case ShowLocation only plays the sound.
    /// </summary>
    public override bool HasLocation
    {
        get
        {
            return true;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireFreeSuperColonization empireFreeSuperColonizationEvent = gameEvent as EventEmpireFreeSuperColonization;

        if (empireFreeSuperColonizationEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            this.EmpireFreeSuperColonization = empireFreeSuperColonizationEvent.Empire as Empire;

            return true;
        }
    }

    public override void ShowLocation()
    {
        // Zooms first, then plays the sound, which plays whether or not a garrison was found.
        this.ZoomOnSuperColonizerFleet(this.GetSuperColonizerFleet());
        
        Gui.PlaySound(4244732026u);
    }
    
    private void ZoomOnSuperColonizerFleet(Garrison superColonizerGarrison)
    {
        // A null garrison means no super colonizer was found, and the view stays as it is.
        if (superColonizerGarrison != null)
        {
            Fleet fleet = superColonizerGarrison as Fleet;
            Hangar hangar = superColonizerGarrison as Hangar;
            // A garrison can be a fleet or a hangar, and each one is framed differently.
            if (fleet != null)
            {
                Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(fleet.GalaxyPosition);
            }
            else if (hangar != null)
            {
                GameNode gameNode = superColonizerGarrison.GetGameNode();
                // A hangar has no galaxy position of its own, so the view moves to its game node,
                // and the zoom is skipped when the hangar has no node.
                if (gameNode != null)
                {
                    Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(hangar.GetGameNode() as IGameEntityWithGalaxyPosition);
                }
            }
        }
    }

    private Garrison GetSuperColonizerFleet()
    {
        // The empire-level flag is checked first so the search is skipped when there is nothing to
        // find.
        if (!this.EmpireFreeSuperColonization.HasSuperColonizer)
        {
            return null;
        }
        DepartmentOfDefense agency = this.EmpireFreeSuperColonization.GetAgency<DepartmentOfDefense>();
        Gui.AssertNotNull(agency);
        // Returns the first fleet, in list order, that contains any super colonizer ship.
        for (int i = 0; i < agency.Fleets.Count; i++)
        {
            Fleet fleet = agency.Fleets[i];
            for (int j = 0; j < fleet.Ships.Count; j++)
            {
                Ship ship = fleet.Ships[j];
                if (ship.IsSuperColonizer)
                {
                    return fleet;
                }
            }
        }
        // Hangars are searched only when no fleet holds one, and the dictionary's enumeration
        // order decides which hangar is returned if several qualify.
        foreach (KeyValuePair<GameEntityGUID, Hangar> hangar in agency.HangarsByGameEntityGUID)
        {
            for (int j = 0; j < hangar.Value.Ships.Count; j++)
            {
                Ship ship = hangar.Value.Ships[j];
                if (ship.IsSuperColonizer)
                {
                    return hangar.Value;
                }
            }
        }
        // Reached when the flag is set but no fleet or hangar holds such a ship.
        return null;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.empireFreeSuperColonizationIndex = serializer.SerializeElement<int>("EmpireFreeSuperColonizationIndex", this.empireFreeSuperColonizationIndex);
    }
    #endregion
}
