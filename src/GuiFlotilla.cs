/*
 * Builds a GUI flotilla from encounter flotilla data. Each ship's data is wrapped in a
 * GuiBattleShip once, at construction, and the ships' command points are summed on request.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class GuiFlotilla : GuiWrapper
{
    private List<GuiBattleShip> guiBattleShips;

    public GuiFlotilla(IEncounterFlotillaRequestedData flotillaData, int flotillaIndex, int flotillaCount, EncounterEntityStatus groupStatus, bool handleCamouflage = true, bool failedRetreat = false)
        : base("Flotilla" + flotillaIndex.ToString())
    {
        this.FlotillaData = flotillaData;
        // The displayed index is one-based, so index 0 shows as 1.
        this.VisualFlotillaIndex = flotillaIndex + 1;
        this.guiBattleShips = new List<GuiBattleShip>();

        foreach (IEncounterShipRequestedData shipData in this.FlotillaData.ShipsData)
        {
            // The group status, camouflage and failed-retreat flags are passed to every ship.
            this.guiBattleShips.Add(new GuiBattleShip(shipData,groupStatus, handleCamouflage,failedRetreat));
        }
    }

    public IEncounterFlotillaRequestedData FlotillaData { get; private set; }

    public int VisualFlotillaIndex { get; private set; }

    public int CommandPoints
    {
        get
        {
            // Recomputed on each read; an empty flotilla gives 0.
            int commandPoints = 0;
            for (int i = 0; i < this.guiBattleShips.Count; i++)
            {
                commandPoints += this.guiBattleShips[i].CommandPoints;
            }

            return commandPoints;
        }
    }

    /// <summary>
    /// Yields the ships in data order without handing out the list itself.
    /// </summary>
    public IEnumerable<GuiBattleShip> GetGuiBattleShips()
    {
        for (int i = 0; i < this.guiBattleShips.Count; i++)
        {
            yield return this.guiBattleShips[i];
        }
    }
}
