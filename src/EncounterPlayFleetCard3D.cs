/*
 * A ship card that stands for a whole fleet by exposing every ship of every flotilla in an
 * encounter group. Bind only stores the group and whether to read the planned setup or the live
 * flotillas. FlotillasData and ShipsData are lazy and reread the group each time they are
 * enumerated, so they reflect changes made after Bind. The fighter bomber card and the flotilla
 * index markers are both fed from this sequence.
 */
#define ENABLE_DIAGNOSTICS
#pragma warning disable 168
#pragma warning disable 219
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EncounterPlayFleetCard3D : EncounterPlayShipCard3D
{
    public AgeTransform FlotillaIndexes;
    private bool useSetup;

    public EncounterGroup EncounterGroup { get; private set; }

    public IEnumerable<IEncounterFlotillaRequestedData> FlotillasData
    {
        get
        {
            // Because this is an iterator, the assert runs when enumeration starts, not when the
            // property is read.
            Gui.AssertNotNull(this.EncounterGroup);
            int index;
            if (this.useSetup)
            {
                index = 0;
                while (index < this.EncounterGroup.Setup.FlotillaSetups.Count)
                {
                    yield return this.EncounterGroup.Setup.FlotillaSetups[index];
                    index++;
                }
            }
            else
            {
                index = 0;
                while (index < this.EncounterGroup.Flotillas.Length)
                {
                    yield return this.EncounterGroup.Flotillas[index];
                    index++;
                }
            }
            yield break;
        }
    }

    public override IEnumerable<IEncounterShipRequestedData> ShipsData
    {
        get
        {
            // Flattens the flotillas in order, so all ships of the first flotilla come before
            // those of the second.
            foreach (IEncounterFlotillaRequestedData flotillaData in this.FlotillasData)
            {
                foreach (IEncounterShipRequestedData shipData in flotillaData.ShipsData)
                {
                    yield return shipData;
                }
            }
            yield break;
        }
    }

    public void Bind(EncounterGroup encounterGroup, bool useSetup)
    {
        this.EncounterGroup = encounterGroup;
        this.useSetup = useSetup;
    }

    /// <summary>
    /// Uses the caller's useSetup, not the flag stored by Bind.
    /// </summary>
    protected override void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup)
    {
        fighterBomberCard.Refresh(this.FlotillasData, useSetup);
    }

    protected override void RefreshInfo()
    {
        base.RefreshInfo();
        // All markers are unbound first, so markers beyond the current flotilla count stay
        // cleared.
        for (int i = 0; i < this.FlotillaIndexes.Children.Count; i++)
        {
            EncounterPlayFlotillaIndex3D flotillaIndex = this.FlotillaIndexes.Children[i].GetComponent<EncounterPlayFlotillaIndex3D>();
            if (flotillaIndex != null)
            {
                flotillaIndex.Unbind();
            }
        }
        int flotillaIndexNumber = 0;
        // Flotillas are numbered from 1 in enumeration order and are tinted with the card color
        // and flagged by validity. FlotillaIndexes needs at least as many children as there are
        // flotillas.
        foreach (var flotilla in this.FlotillasData)
        {
            EncounterPlayFlotillaIndex3D flotillaIndex = this.FlotillaIndexes.Children[flotillaIndexNumber].GetComponent<EncounterPlayFlotillaIndex3D>();
            if (flotillaIndex != null)
            {
                flotillaIndex.Bind(flotillaIndexNumber + 1, this.Color, flotilla.IsFlotillaValid);
            }
            flotillaIndexNumber++;
        }
    }

}
