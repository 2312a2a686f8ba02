/*
 * Holds a single fleet card for an encounter group, plus one fighter bomber summary card that is
 * filled with the same setup flag.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFleetCardContainer : EncounterPlayShipCardContainer
{
    public EncounterPlayFleetCard3D FleetCard3D;
    public Transform FighterBomber2DCardPrefab;
    public AgeTransform FighterBomber2DCardGroup;

    public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition= null, string tutorialKeyPrefix = null)
    {
        base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);
        // The card list is reset to just the fleet card, which is enabled at index 0 before it is
        // bound to the group.
        this.shipCards.Clear();
        this.shipCards.Add(this.FleetCard3D);
        this.EnableShipCardAt(0, true);
        this.FleetCard3D.ResetContent();
        this.FleetCard3D.Bind(this.EncounterGroup, useSetup);
        // The player's own leader shows its real empire color; any other leader shows the color of
        // its displayed empire.
        Empire empire = (this.EncounterGroup.Leader.Empire == Gui.PlayerEmpire) ? this.EncounterGroup.Leader.Empire : this.EncounterGroup.Leader.DisplayedEmpire;
        this.FleetCard3D.Color = empire.Color;
        this.FleetCard3D.RefreshShipItemList();
        this.RefreshShipCards3D();
        // Makes sure one fighter bomber card child exists before it is fetched and refreshed.
        this.FighterBomber2DCardGroup.ReserveChildren(1, this.FighterBomber2DCardPrefab, "EncounterFighterBomber2DCard_Right");
        EncounterFighterBomberCard2D component = this.FighterBomber2DCardGroup.Children[0].GetComponent<EncounterFighterBomberCard2D>();
        this.FleetCard3D.RefreshFighterBombers(component, useSetup);
    }
}
