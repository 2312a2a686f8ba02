/*
 * Makes a minor empire hand over population to a major empire in the form of ships. On the server,
 * it asks IMinorManagementService for a fleet mission for the minor empire, counts the mission's
 * needed ship designs by name, and posts an order creating that fleet for the major empire at the
 * minor home system. It also posts an order removing PopulationCount population of the minor
 * faction's affinity from the minor home system. When the fleet order's ticket is raised,
 * OnFleetCreated tags the new ships with the mercenary ship descriptor through the server player
 * controller.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class EmpireDiplomaticGivePopulationAsShipAction : EmpireDiplomaticAction
{
    public EmpireDiplomaticGivePopulationAsShipAction()
    {
    }

    public EmpireDiplomaticGivePopulationAsShipAction(ulong entityActionID, EmpireDiplomaticGivePopulationAsShipActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context) : base(entityActionID, definition, empire, context)
    {
    }

    public override bool ServerInitialize()
    {
        // If base initialization fails, nothing is posted and the failure is passed on.
        if (!base.ServerInitialize())
        {
            return false;
        }

        EmpireDiplomaticGivePopulationAsShipActionDefinition definition = this.Definition as EmpireDiplomaticGivePopulationAsShipActionDefinition;

        DepartmentOfTheInterior departmentOfTheInterior = base.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        IMinorManagementService minorManagementService = global::Cyrotor.Unity.Framework.Services.GetService<IMinorManagementService>();
        MinorFleetMissionData minorFleetMissionData = minorManagementService.PickMission(base.Context_Empire.MinorEmpire);
        Dictionary<StaticString, int> amountsByShipDesignName = this.GetAmountsByShipDesignName(minorFleetMissionData);
        // The fleet is created under the major empire's index but placed at the minor empire's
        // home system node.
        OrderCreateFleetFromShipDesignName orderCreateFleetFromShipDesignName = new OrderCreateFleetFromShipDesignName(base.Context_Empire.MajorEmpire.Index, departmentOfTheInterior.HomeSystemNode.NodePosition, amountsByShipDesignName);
        Ticket ticket;
        // OnFleetCreated reads the created ship GUIDs from this order when the ticket is raised.
        base.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(orderCreateFleetFromShipDesignName, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnFleetCreated));
        // A negative amount removes population; for example, PopulationCount 2 is posted as -2.
        // This order is posted straight after the fleet order, without waiting for its ticket.
        OrderTransferPopulationOnSystem orderTransferPopulationOnSystem = new OrderTransferPopulationOnSystem(base.Context_Empire.MinorEmpire.Index, departmentOfTheInterior.HomeSystem.GUID, base.Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, -definition.PopulationCount);
        base.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(orderTransferPopulationOnSystem);
        return true;
    }

    private void OnFleetCreated(object sender, TicketRaisedEventArgs e)
    {
        OrderCreateFleetFromShipDesignName createFleetOrder = e.Order as OrderCreateFleetFromShipDesignName;
        // The mercenary tag goes on every ship GUID that the fleet order reports.
        OrderApplyDescriptor order = new OrderApplyDescriptor(TradableShip.MercenaryShipTag, createFleetOrder.ShipGUIDs, false);
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = global::Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
        playerControllerById.PostOrder(order);
    }

    /// <summary>
    /// Counts each design name: NeededShips [A, A, B] gives {A: 2, B: 1}, and an empty array gives
    /// an empty dictionary.
    /// </summary>
    private Dictionary<StaticString, int> GetAmountsByShipDesignName(MinorFleetMissionData data)
    {
        Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
        for (int i = 0; i < data.NeededShips.Length; i++)
        {
            ShipDesignDefinition shipDesignDefinition = data.NeededShips[i];
            if (!dictionary.ContainsKey(shipDesignDefinition.Name))
            {
                dictionary.Add(shipDesignDefinition.Name, 1);
            }
            else
            {
                dictionary[shipDesignDefinition.Name]++;
            }
        }
        return dictionary;
    }
}
