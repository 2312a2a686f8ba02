/*
 * Wraps the encounter data of one garrison and builds a GuiBattleShip for each ship in it at
 * construction. Aggregate values are recomputed from that ship list on every read: command points
 * and maximum health count all ships, while military power and relative military power skip
 * destroyed ones. Other members read straight from the garrison data, and the empire is looked up
 * by index in the current game's empires. GetGuiBattleShips leaves out the hero ship unless asked
 * to include it.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Custom version of the GuiWrapper that houses the data informations of a Battle Garrison group, and houses a list of GuiBattleShip elements with defined methods for access to these data
/// </summary>
public class GuiBattleGarrison : GuiWrapper
{
    /// <summary>
    /// Filled once in the constructor in the order of GarrisonData.ShipsData; no other shown member
    /// adds or removes entries.
    /// </summary>
    private List<GuiBattleShip> guiBattleShips;

    public GuiBattleGarrison(IEncounterGarrisonRequestedData garrisonData, EncounterEntityStatus groupStatus, bool handleCamouflage = true, bool hasRetreated = false) : base(garrisonData.GarrisonLocalizedName)
    {
        this.GarrisonData = garrisonData;
        this.guiBattleShips = new List<GuiBattleShip>();

        // Ships count as retreated here only when the garrison retreated and has no estimated
        // escape node; with an escape node each ship gets false.
        bool hasRetreatedHere = hasRetreated && this.GarrisonData.EstimatedEscapeNode == null;
        foreach (IEncounterShipRequestedData componentShipData in this.GarrisonData.ShipsData)
        {
            this.guiBattleShips.Add(new GuiBattleShip(componentShipData, groupStatus, handleCamouflage, hasRetreatedHere));
        }
    }

    public IEncounterGarrisonRequestedData GarrisonData { get; private set; }

    public GameEntityGUID GUID
    {
        get
        {
            return this.GarrisonData.GarrisonGUID;
        }
    }

    public Empire Empire
    {
        get
        {
            // Indexes the game's empire collection directly with the garrison's empire index.
            return Gui.Game.Empires[this.GarrisonData.EmpireIndex];
        }
    }

    public Hero AssignedHero
    {
        get
        {
            return this.GarrisonData.Hero;
        }
    }

    public int CommandPoints
    {
        get
        {
            // Summed over every ship, destroyed ones included.
            int commandPoints = 0;
            for (int i = 0; i < this.guiBattleShips.Count; i++)
            {
                commandPoints += this.guiBattleShips[i].CommandPoints;
            }
            return commandPoints;
        }
    }

    public float MaximumHealth
    {
        get
        {
            float totalHealthPoints = 0f;
            for (int i = 0; i < this.guiBattleShips.Count; i++)
            {
                totalHealthPoints += this.guiBattleShips[i].MaximumHealth;
            }
            return totalHealthPoints;
        }
    }

    public float MilitaryPower
    {
        get
        {
            float totalMilitaryPower = 0f;
            for (int i = 0; i < this.guiBattleShips.Count; i++)
            {
                // Destroyed ships contribute nothing, so ships of power 10 and 20 plus a destroyed
                // one of 30 give 30.
                if (!this.guiBattleShips[i].IsDestroyed)
                {
                    totalMilitaryPower += this.guiBattleShips[i].MilitaryPower;
                }
            }
            return totalMilitaryPower;
        }
    }

    public float RelativeMilitaryPower
    {
        get
        {
            float totalRelativeMilitaryPower = 0f;
            for (int i = 0; i < this.guiBattleShips.Count; i++)
            {
                if (!this.guiBattleShips[i].IsDestroyed)
                {
                    totalRelativeMilitaryPower += this.guiBattleShips[i].RelativeMilitaryPower;
                }
            }
            return totalRelativeMilitaryPower;
        }
    }

    public GameEntityGUID HeroShipGUID
    {
        get
        {
            return this.GarrisonData.HeroShipGUID;
        }
    }

    public bool IsReinforcement
    {
        get
        {
            return this.GarrisonData.Reinforcement;
        }
    }

    public bool IsInvolved
    {
        get
        {
            return this.GarrisonData.FullyInvolvedInEncounter;
        }
    }

    public int Ranking
    {
        get
        {
            return this.GarrisonData.Ranking;
        }
    }

    public override string Title
    {
        get
        {
            return this.GarrisonData.GarrisonLocalizedName;
        }
    }

    public IEnumerable<GuiBattleShip> GetGuiBattleShips(bool includeHero = false)
    {
        int i = 0;
        while (i < this.guiBattleShips.Count)
        {
            // Compares each ship's GUID to HeroShipGUID; with includeHero false the hero's ship is
            // skipped and every other ship is yielded in list order.
            if (includeHero || this.guiBattleShips[i].GUID != this.HeroShipGUID)
            {
                yield return this.guiBattleShips[i];
            }
            i++;
        }

        yield break;
    }

}
