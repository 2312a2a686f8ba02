/*
 * Presents a fleet's lifeforce transfer figures as a fleet-category entity action, reading both
 * values from the fleet each time they are accessed.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTransferResourcesFleetAction : GuiEntityAction, IShipResourceTransferInfoProvider
{
    public GuiTransferResourcesFleetAction(Fleet fleet, EntityActionDefinition entityActionDefinition)
        : base(entityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction)
    {
        this.Fleet = fleet;
    }

    public Fleet Fleet { get; private set; }

    public float MaximumLifeforceTransferPerTurn
    {
        get
        {
            return this.Fleet.GetMaximumLifeforcePerTurn();
        }
    }

    public float LifeforceTransferPerTurn
    {
        get
        {
            // Reads the fleet's current net lifeforce property instead of a stored value, so it
            // follows the simulation on every read.
            return this.Fleet.GetPropertyValue(SimulationProperties.Fleet.NetLifeforce);
        }
    }
}
