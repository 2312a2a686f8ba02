/*
 * Records the outcome of one ground battle between two sides and lets it be saved, restored and
 * classified. The per-opponent arrays are read by the Attacker properties at index 0 and by the
 * Defender properties at index 1. The report round-trips two ways: through the Cyrotor serializer,
 * where elements added in later versions are read only when the stored version is high enough
 * (version 5 is current), and through a fixed binary layout in Pack and Unpack that must read
 * fields back in exactly the order they were written. GetStateFromReport and GetOpponentResult
 * derive the outcome from surrender and manpower figures. Lazily built lists merge destroyed and
 * converted populations by affinity.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor;
using System.IO;

/// <summary>
/// Contains the final result of a ground battle. This class must be kept
/// updated with the evolution of ground battle mechanics.
/// </summary>
[SerializationVersion(5)]
[Serializable]
public class GroundBattleBattleReport : Cyrotor.Serialization.ISerializable
{
    /// <summary>
    /// Troop-type arrays are read with index 0 for infantry, 1 for tanks and 2 for planes, as in
    /// this and the sibling getters. Each getter throws if the underlying report arrays were never
    /// filled.
    /// </summary>
    public int AttackerInfantryInitCount
    {
        get { return this.AttackerTroopTypeInitCounts[0]; }
    }

    /// <summary>
    /// Initial manpower is read from OpponentInitManPowers at index 0 for the attacker; the
    /// defender counterpart reads index 1.
    /// </summary>
    public float AttackerInitManPower
    {
        get { return this.OpponentInitManPowers[0]; }
    }

    public int AttackerPlaneInitCount
    {
        get { return this.AttackerTroopTypeInitCounts[2]; }
    }

    public int AttackerTankInitCount
    {
        get { return this.AttackerTroopTypeInitCounts[1]; }
    }

    /// <summary>
    /// Entry 0 of OpponentTroopTypeInitCounts holds the attacker's initial counts per troop type,
    /// indexed infantry, tank, plane.
    /// </summary>
    public int[] AttackerTroopTypeInitCounts
    {
        get { return this.OpponentTroopTypeInitCounts[0].Array; }
    }

    public int DefenderInfantryInitCount
    {
        get { return this.DefenderTroopTypeInitCounts[0]; }
    }

    public float DefenderInitManPower
    {
        get { return this.OpponentInitManPowers[1]; }
    }

    public int DefenderPlaneInitCount
    {
        get { return this.DefenderTroopTypeInitCounts[2]; }
    }

    public int DefenderTankInitCount
    {
        get { return this.DefenderTroopTypeInitCounts[1]; }
    }

    public int[] DefenderTroopTypeInitCounts
    {
        get { return this.OpponentTroopTypeInitCounts[1].Array; }
    }

    public float AttackerFinalManPower
    {
        get { return this.OpponentFinalManPowers[0]; }
    }

    public int AttackerInfantryBombardmentCasualties
    {
        get { return this.AttackerTroopTypeBombardmentCasualties[0]; }
    }

    public int AttackerPlaneBombardmentCasualties
    {
        get { return this.AttackerTroopTypeBombardmentCasualties[2]; }
    }

    public int AttackerTankBombardmentCasualties
    {
        get { return this.AttackerTroopTypeBombardmentCasualties[1]; }
    }

    /// <summary>
    /// Returns null when bombardment casualties were never set. The per-type casualty getters index
    /// into this result without a check, so they throw in that case rather than returning zero.
    /// </summary>
    public int[] AttackerTroopTypeBombardmentCasualties
    {
        get
        {
            if (this.OpponentTroopTypeBombardmentCasualties == null)
                return null;
            return this.OpponentTroopTypeBombardmentCasualties[0].Array;
        }
    }

    /// <summary>
    /// Final counts come from the snapshot of the last round. With RoundsCount 3 this reads
    /// Rounds[2]. Only a null Rounds is guarded: a RoundsCount of 0 makes the index -1 and throws,
    /// and the result relies on RoundsCount matching the length of Rounds.
    /// </summary>
    public int[] AttackerTroopTypeFinalCounts
    {
        get
        {
            if (this.Rounds == null)
                return null;
            return this.Rounds[this.RoundsCount - 1].OpponentTroopTypeFinalCounts[0].Array;
        }
    }

    public float DefenderFinalManPower
    {
        get { return this.OpponentFinalManPowers[1]; }
    }

    public int DefenderInfantryBombardmentCasualties
    {
        get { return this.DefenderTroopTypeBombardmentCasualties[0]; }
    }

    public int DefenderPlaneBombardmentCasualties
    {
        get { return this.DefenderTroopTypeBombardmentCasualties[2]; }
    }

    public int DefenderTankBombardmentCasualties
    {
        get { return this.DefenderTroopTypeBombardmentCasualties[1]; }
    }

    public int[] DefenderTroopTypeBombardmentCasualties
    {
        get
        {
            if (this.OpponentTroopTypeBombardmentCasualties == null)
                return null;
            return this.OpponentTroopTypeBombardmentCasualties[1].Array;
        }
    }

    public int[] DefenderTroopTypeFinalCounts
    {
        get
        {
            if (this.Rounds == null)
                return null;
            return this.Rounds[this.RoundsCount - 1].OpponentTroopTypeFinalCounts[1].Array;
        }
    }

    /// <summary>
    /// Reads entry 0 of OpponentManpowerLimitsFromGhosts. This is zero for data stored before
    /// serialization version 5, because SerializeElements zero-fills the array in that case.
    /// </summary>
    public float AttackerManpowerLimitFromGhosts
    {
        get { return this.OpponentManpowerLimitsFromGhosts[0]; }
    }

    public float DefenderManpowerLimitFromGhosts
    {
        get { return this.OpponentManpowerLimitsFromGhosts[1]; }
    }
    
    /// <summary>
    /// Unpack sizes these per-opponent arrays to GroundBattle.OpponentCount. Pack indexes every one
    /// of them up to that count, so each must be non-null and at least that long before packing.
    /// </summary>
    public float[] OpponentInitManPowers;
    /// <summary>
    /// GetStateFromReport and GetOpponentResult read this array. A value of zero or less means that
    /// side has no manpower left. For version 0 data it is copied from OpponentInitManPowers.
    /// </summary>
    public float[] OpponentTotalManPowers;
    public float[] OpponentManPowerLimits;
    public float[] OpponentManpowerLimitsFromGhosts;
    public float[] OpponentInitFleetManPowers;
    public float[] OpponentInitPopulationManPowers;
    /// <summary>
    /// Holds one entry per opponent, and each entry's Array holds GroundBattle.TroopTypeCount
    /// counts.
    /// </summary>
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeInitCounts;
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeBombardmentCasualties;
    /// <summary>
    /// Kept separately from Rounds. Pack writes exactly this many rounds, and Unpack rebuilds
    /// Rounds with exactly this length, so Rounds must contain at least RoundsCount entries when
    /// packing.
    /// </summary>
    public int RoundsCount;
    public GroundBattleBattleReportRound[] Rounds;
    public float[] OpponentFinalManPowers;
    public float[] OpponentFinalFleetManPowers;
    public float[] OpponentFinalPopulationManPowers;
    public bool IsFinished;
    public bool DefenderSurrendered;
    public float AttackerWarPointReward;
    public float DefenderWarPointReward;
    /// <summary>
    /// Outer index is the opponent and inner index is the troop type. Pack writes OpponentCount ×
    /// TroopTypeCount values, so every inner array must have at least TroopTypeCount entries.
    /// </summary>
    public float[][] OpponentTotalTroopDamage;
    public float[][] OpponentTotalTroopBonusDamage;
    public float[] OpponentBombardmentDamageDealt;

    /// <summary>
    /// Each cache is built on the first read of its property and is never cleared. Entries added to
    /// the source lists afterwards do not appear in the cached result.
    /// </summary>
    private List<GroundBattleBattleReportPopulationCount> cachedDestroyedPopulations = null;
    private List<GroundBattleBattleReportPopulationCount> cachedConvertedPopulations = null;
    private List<StaticString> cachedDestroyedImprovements = null;

    /// <summary>
    /// These lists start empty. Unpack appends to them instead of replacing them, so unpacking into
    /// a report that already holds entries keeps the old ones ahead of the new.
    /// </summary>
    public List<GroundBattleBattleReportPopulationCount> AttackerPopulations = new List<GroundBattleBattleReportPopulationCount>();
    public List<GroundBattleBattleReportPopulationCount> DefenderPopulations = new List<GroundBattleBattleReportPopulationCount>();
    public List<GroundBattleBattleReportPopulationCount> PermanentlyConvertedPopulations = new List<GroundBattleBattleReportPopulationCount>();
    public List<GroundBattleBattleReportPopulationCount> TemporaryConvertedPopulations = new List<GroundBattleBattleReportPopulationCount>();
    /// <summary>
    /// This list runs parallel to BombardmentDestroyedImprovementsName, with the GUID and name of
    /// one improvement at the same index. Pack asserts that both lists have equal counts.
    /// </summary>
    public List<GameEntityGUID> BombardmentDestroyedImprovementsGUID = new List<GameEntityGUID>();
    public List<StaticString> BombardmentDestroyedImprovementsName = new List<StaticString>();
    public List<GroundBattleBattleReportPopulationCount> BombardmentDestroyedPopulations = new List<GroundBattleBattleReportPopulationCount>();
    
    //Loot
    public Dictionary<StaticString, float> AttackerLoot = new Dictionary<StaticString, float>();

    /// <summary>
    /// GetOpponentResult compares these thresholds against the change in a side's share of total
    /// manpower: a shift of at least 0.05 counts as minor and at least 0.2 counts as major.
    /// </summary>
    private const float MinorVictoryRelativeManPowerDifferenceThreshold = 0.05f;
    private const float MajorVictoryRelativeManPowerDifferenceThreshold = 0.2f;

    /// <summary>
    /// Builds a fresh list from BombardmentDestroyedPopulations, with entries of the same affinity
    /// summed into one. For example, [(A,3),(B,2),(A,4)] becomes [(A,7),(B,2)]. The source list
    /// itself is left unchanged.
    /// </summary>
    public List<GroundBattleBattleReportPopulationCount> DestroyedPopulations
    {
        get
        {
            if (this.cachedDestroyedPopulations == null)
            {
                this.cachedDestroyedPopulations = new List<GroundBattleBattleReportPopulationCount>();
                this.AddDestroyedPopulation(ref this.cachedDestroyedPopulations, this.BombardmentDestroyedPopulations);
            }
            return this.cachedDestroyedPopulations;
        }
    }

    /// <summary>
    /// Merges only PermanentlyConvertedPopulations by affinity, using the same summing as
    /// DestroyedPopulations. TemporaryConvertedPopulations is not included.
    /// </summary>
    public List<GroundBattleBattleReportPopulationCount> ConvertedPopulations
    {
        get
        {
            if (this.cachedConvertedPopulations == null)
            {
                this.cachedConvertedPopulations = new List<GroundBattleBattleReportPopulationCount>();
                this.AddDestroyedPopulation(ref this.cachedConvertedPopulations, this.PermanentlyConvertedPopulations);
            }
            return this.cachedConvertedPopulations;
        }
    }

    /// <summary>
    /// Returns a cached copy of the destroyed improvement names in their stored order. The copy is
    /// not refreshed if the name list changes later.
    /// </summary>
    public List<StaticString> DestroyedImprovements
    {
        get
        {
            if (this.cachedDestroyedImprovements == null)
            {
                this.cachedDestroyedImprovements = new List<StaticString>();
                for (int i = 0; i < this.BombardmentDestroyedImprovementsName.Count; i++)
                {
                    this.cachedDestroyedImprovements.Add(this.BombardmentDestroyedImprovementsName[i]);
                }
            }
            return this.cachedDestroyedImprovements;
        }
    }

    /// <summary>
    /// Checks the conditions in priority order. A surrender wins outright. Next, the attacker's
    /// total being zero or less gives DefenderVictory, checked before the defender's total, so when
    /// both totals are zero or less the result is DefenderVictory. With none of these true, the
    /// battle stays Ongoing. Throws if OpponentTotalManPowers is null.
    /// </summary>
    public GroundBattleState GetStateFromReport()
    {
        GroundBattleState result = GroundBattleState.Ongoing;

        if (DefenderSurrendered)
        {
            result = GroundBattleState.AttackerVictory;
        }
        else if (this.OpponentTotalManPowers[0] <= 0f) // attacker ejected
        {
            result = GroundBattleState.DefenderVictory;
        }
        else if (this.OpponentTotalManPowers[1] <= 0f) // defender ejected
        {
            result = GroundBattleState.AttackerVictory;
        }

        return result;
    }

    /// <summary>
    /// For each incoming entry, searches the target list linearly for the same affinity and adds
    /// its count there. An unmatched entry is appended as-is. Affinities are compared after casting
    /// to StaticString. Order of first appearance is kept.
    /// </summary>
    private void AddDestroyedPopulation(ref List<GroundBattleBattleReportPopulationCount> populations, List<GroundBattleBattleReportPopulationCount> additionalPopulations)
    {
        for (int i = 0; i < additionalPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount additionalPopulation = additionalPopulations[i];
            StaticString additionalAffinity = (StaticString)additionalPopulation.Affinity;
            int additionalCount = additionalPopulation.Count;
            

            bool create = true;
            for (int pi = 0; pi < populations.Count; pi++)
            {
                GroundBattleBattleReportPopulationCount population = populations[pi];
                if ((StaticString)population.Affinity == additionalAffinity)
                {
                    population.Count += additionalCount;
                    // The element is a struct copy, so the updated Count must be written back into
                    // the list, or the sum is lost.
                    populations[pi] = population;
                    create = false;
                    break;
                }
            }

            if (create)
            {
                populations.Add(additionalPopulation);
            }
        }
    }

    /// <summary>
    /// Only these four scalars go through the attribute pass. Each serializer result is assigned
    /// back to its field, so whatever the serializer returns replaces the current value.
    /// </summary>
    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.RoundsCount = serializer.SerializeAttribute<int>("RoundsCount", this.RoundsCount);
        this.IsFinished = serializer.SerializeAttribute<bool>("IsFinished", this.IsFinished);
        this.DefenderSurrendered = serializer.SerializeAttribute<bool>("DefenderSurrendered", this.DefenderSurrendered);
        this.AttackerWarPointReward = serializer.SerializeAttribute<float>("AttackerWarPointReward", this.AttackerWarPointReward);
    }

    /// <summary>
    /// Elements present since version 0 come first. Later additions are gated on the stored version
    /// number, so data written by older versions still loads, with defaults filled in for what it
    /// lacks.
    /// </summary>
    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.AttackerPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("AttackerPopulations", this.AttackerPopulations);
        this.DefenderPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("DefenderPopulations", this.DefenderPopulations);
        this.PermanentlyConvertedPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("PermanentlyConvertedPopulations", this.PermanentlyConvertedPopulations);
        this.TemporaryConvertedPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("TemporaryConvertedPopulations", this.TemporaryConvertedPopulations);
        this.OpponentInitManPowers = serializer.SerializeElement<float>("OpponentInitManPowers", this.OpponentInitManPowers);
        this.OpponentTroopTypeInitCounts = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeInitCounts", this.OpponentTroopTypeInitCounts);
        this.OpponentTroopTypeBombardmentCasualties = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeBombardmentCasualties", this.OpponentTroopTypeBombardmentCasualties);
        this.BombardmentDestroyedPopulations = serializer.SerializeElement<GroundBattleBattleReportPopulationCount>("BombardmentDestroyedPopulations", this.BombardmentDestroyedPopulations);
        this.Rounds = serializer.SerializeElement<GroundBattleBattleReportRound>("Rounds", this.Rounds);
        this.OpponentFinalManPowers = serializer.SerializeElement<float>("OpponentFinalManPowers", this.OpponentFinalManPowers);
        this.OpponentInitFleetManPowers = serializer.SerializeElement<float>("OpponentInitFleetManPowers", this.OpponentInitFleetManPowers);
        this.OpponentFinalFleetManPowers = serializer.SerializeElement<float>("OpponentFinalFleetManPowers", this.OpponentFinalFleetManPowers);

        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            // Only data of version 1 or later carries these four arrays.
            this.OpponentInitPopulationManPowers = serializer.SerializeElement<float>("OpponentInitPopulationManPowers", this.OpponentInitPopulationManPowers);
            this.OpponentFinalPopulationManPowers = serializer.SerializeElement<float>("OpponentFinalPopulationManPowers", this.OpponentFinalPopulationManPowers);
            this.OpponentManPowerLimits = serializer.SerializeElement<float>("OpponentManPowerLimits", this.OpponentManPowerLimits);
            this.OpponentTotalManPowers = serializer.SerializeElement<float>("OpponentTotalManPowers", this.OpponentTotalManPowers);
        }
        else
        {
            // Version 0 data has no population manpower, limits or totals. Population manpowers
            // default to zero, while limits and totals are copied from OpponentInitManPowers. This
            // depends on that array having been serialized earlier in this method, with at least
            // OpponentCount entries.
            this.OpponentInitPopulationManPowers = new float[GroundBattle.OpponentCount];
            for (int i = 0; i < GroundBattle.OpponentCount; i++)
            {
                this.OpponentInitPopulationManPowers[i] = 0;
            }
            this.OpponentFinalPopulationManPowers = new float[GroundBattle.OpponentCount];
            for (int i = 0; i < GroundBattle.OpponentCount; i++)
            {
                this.OpponentFinalPopulationManPowers[i] = 0;
            }
            this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
            for (int i = 0; i < this.OpponentManPowerLimits.Length; i++)
            {
                this.OpponentManPowerLimits[i] = this.OpponentInitManPowers[i];
            }
            this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
            for (int i = 0; i < this.OpponentTotalManPowers.Length; i++)
            {
                this.OpponentTotalManPowers[i] = this.OpponentInitManPowers[i];
            }
        }

        if (versionNumber >= 2)
        {
            // Loot exists only from version 2. For older data, AttackerLoot keeps whatever it
            // already holds, which is an empty dictionary on a new instance.
            this.AttackerLoot = serializer.SerializeElement<StaticString, float>("AttackerLoot", this.AttackerLoot);
        }

        if (versionNumber >= 3)
        {
            // The GUID and name lists are read as a pair from version 3. They must stay parallel
            // by index, because Pack asserts that their counts are equal.
            this.BombardmentDestroyedImprovementsGUID = serializer.SerializeElement<GameEntityGUID>("BombardmentDestroyedImprovementGUID", this.BombardmentDestroyedImprovementsGUID);
            this.BombardmentDestroyedImprovementsName = serializer.SerializeElement<StaticString>("BombardmentDestroyedImprovementName", this.BombardmentDestroyedImprovementsName);
        }
        if (versionNumber >= 4)
        {
            // Before version 4 these damage arrays keep their current value, which is null on a
            // new instance. IsValid does not check them.
            this.OpponentTotalTroopDamage = serializer.SerializeElement<float[]>("OpponentTotalTroopDamage", this.OpponentTotalTroopDamage);
            this.OpponentTotalTroopBonusDamage = serializer.SerializeElement<float[]>("OpponentTotalTroopBonusDamage", this.OpponentTotalTroopBonusDamage);
            this.OpponentBombardmentDamageDealt = serializer.SerializeElement<float>("OpponentBombardmentDamageDealt", this.OpponentBombardmentDamageDealt);
        }
        if (versionNumber >= 5)
        {
            this.OpponentManpowerLimitsFromGhosts = serializer.SerializeElement<float>("OpponentManpowerLimitsFromGhosts", this.OpponentManpowerLimitsFromGhosts);
        }
        else
        {
            // Data older than version 5 has no ghost-derived limits, so each opponent gets 0.
            this.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];

            for (int i = 0; i < this.OpponentManpowerLimitsFromGhosts.Length; i++)
            {
                this.OpponentManpowerLimitsFromGhosts[i] = 0f;
            }
        }
    }
    
    /// <summary>
    /// True only when all twelve core arrays are non-null. Array lengths, the per-entry Array
    /// fields, the loot dictionary and the damage arrays are not checked.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return
                this.OpponentInitManPowers != null &&
                this.OpponentTotalManPowers != null &&
                this.OpponentManPowerLimits != null &&
                this.OpponentManpowerLimitsFromGhosts != null &&
                this.OpponentInitFleetManPowers != null &&
                this.OpponentInitPopulationManPowers != null &&
                this.OpponentTroopTypeInitCounts != null &&
                this.OpponentTroopTypeBombardmentCasualties != null &&
                this.Rounds != null &&
                this.OpponentFinalManPowers != null &&
                this.OpponentFinalFleetManPowers != null &&
                this.OpponentFinalPopulationManPowers != null;
        }
    }
    
    /// <summary>
    /// Classifies the result from the given side's point of view. A surrender decides it outright.
    /// If either total manpower is zero or less, the final manpowers decide it: both gone gives a
    /// draw, otherwise the side left with none loses decisively. Otherwise the result comes from
    /// how the side's share of manpower moved between start and end of the battle.
    /// </summary>
    public GroundBattleResult GetOpponentResult(GroundBattleOpponent opponent)
    {
        if (this.DefenderSurrendered)
        {
            return opponent == GroundBattleOpponent.Attacker ? GroundBattleResult.DecisiveVictory : GroundBattleResult.DecisiveDefeat;
        }

        // Final manpower of the requested side; the next line picks the other side's value.
        float manpower = opponent == GroundBattleOpponent.Attacker ? this.AttackerFinalManPower : this.DefenderFinalManPower;
        float opponentManpower = opponent == GroundBattleOpponent.Attacker ? this.DefenderFinalManPower : this.AttackerFinalManPower;
        bool isAttackerAlive = this.OpponentTotalManPowers[1] > 0;
        bool isDefenderAlive = this.OpponentTotalManPowers[0] > 0;

        // This block runs when either entry of OpponentTotalManPowers is zero or less. If both
        // final manpowers are still positive, no return happens here and the share comparison
        // below decides.
        if (!isAttackerAlive || !isDefenderAlive)
        {
            if (manpower <= 0 && opponentManpower <= 0)
            {
                return GroundBattleResult.Draw;
            }

            if (manpower <= 0)
            {
                return GroundBattleResult.DecisiveDefeat;
            }

            if (opponentManpower <= 0)
            {
                return GroundBattleResult.DecisiveVictory;
            }
        }
        
        // Initial values for the requested side and its opponent, used to compute the starting
        // share.
        float initManpower = opponent == GroundBattleOpponent.Attacker ? this.AttackerInitManPower : this.DefenderInitManPower;
        float initOpponentManpower = opponent == GroundBattleOpponent.Attacker ? this.DefenderInitManPower : this.AttackerInitManPower;
        // Side's share of total manpower at start; for example 600 against 400 gives 0.6. If both
        // values are 0 the share is NaN, every threshold comparison below is false, and the method
        // returns Draw.
        float initRelativeDifference = initManpower / (initManpower + initOpponentManpower);
        float opponentRelativeDifference = manpower / (manpower + opponentManpower);
        // Continuing the example with final 300 against 100: share 0.75, change +0.15. That is at
        // least 0.05 but under 0.2, so the result is MinorVictory. Seen from the other side, 0.25
        // − 0.4 = −0.15 gives MinorDefeat.
        float relativeManPowerDifference = opponentRelativeDifference - initRelativeDifference;
        // Defeats are checked first. Both bounds are inclusive, so a change of exactly −0.2 is a
        // MajorDefeat.
        if (relativeManPowerDifference <= -MajorVictoryRelativeManPowerDifferenceThreshold)
        {
            return GroundBattleResult.MajorDefeat;
        }
        else if (relativeManPowerDifference <= -MinorVictoryRelativeManPowerDifferenceThreshold)
        {
            return GroundBattleResult.MinorDefeat;
        }

        if (relativeManPowerDifference >= MajorVictoryRelativeManPowerDifferenceThreshold)
        {
            return GroundBattleResult.MajorVictory;
        }
        else if (relativeManPowerDifference >= MinorVictoryRelativeManPowerDifferenceThreshold)
        {
            return GroundBattleResult.MinorVictory;
        }

        // A change strictly between −0.05 and +0.05 counts as a draw.
        return GroundBattleResult.Draw;
    }

    /// <summary>
    /// Writes the report in a fixed binary order that Unpack reads back step for step, so any field
    /// added, removed or reordered here must change there too. Manpower arrays are widened to
    /// double, while loot, rewards and damage are written as single floats.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.DefenderSurrendered);

        // Each population list is written as an Int32 count followed by pairs of an affinity
        // string and an Int32 count. BinaryWriter throws ArgumentNullException on a null affinity
        // string.
        writer.Write(this.AttackerPopulations.Count);
        for (int i = 0; i < this.AttackerPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount population = this.AttackerPopulations[i];
            writer.Write(population.Affinity);
            writer.Write(population.Count);
        }

        writer.Write(this.DefenderPopulations.Count);
        for (int i = 0; i < this.DefenderPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount population = this.DefenderPopulations[i];
            writer.Write(population.Affinity);
            writer.Write(population.Count);
        }

        writer.Write(this.PermanentlyConvertedPopulations.Count);
        for (int i = 0; i < this.PermanentlyConvertedPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount population = this.PermanentlyConvertedPopulations[i];
            writer.Write(population.Affinity);
            writer.Write(population.Count);
        }

        writer.Write(this.TemporaryConvertedPopulations.Count);
        for (int i = 0; i < this.TemporaryConvertedPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount population = this.TemporaryConvertedPopulations[i];
            writer.Write(population.Affinity);
            writer.Write(population.Count);
        }

        // Each per-opponent float is written as a double; Unpack narrows it back to float.
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentInitManPowers[i]);
        }
        
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentTotalManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentManPowerLimits[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentManpowerLimitsFromGhosts[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentInitFleetManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentInitPopulationManPowers[i]);
        }

        // Writes the troop counts opponent by opponent, with TroopTypeCount Int32 values each.
        // Every entry's Array must have at least that many elements.
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                writer.Write(this.OpponentTroopTypeInitCounts[i].Array[j]);
            }
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                writer.Write(this.OpponentTroopTypeBombardmentCasualties[i].Array[j]);
            }
        }

        // Improvements are written as GUID and name pairs, so the two lists must have the same
        // count.
        Game.Assert(this.BombardmentDestroyedImprovementsGUID.Count == this.BombardmentDestroyedImprovementsName.Count);
        writer.Write(this.BombardmentDestroyedImprovementsGUID.Count);
        for (int i = 0; i < this.BombardmentDestroyedImprovementsGUID.Count; i++)
        {
            // Writes the GUID as a ulong and the name as a length-prefixed string. Unpack rebuilds
            // both with the reverse casts.
            writer.Write((ulong)this.BombardmentDestroyedImprovementsGUID[i]);
            writer.Write((string)this.BombardmentDestroyedImprovementsName[i]);
        }

        writer.Write(this.BombardmentDestroyedPopulations.Count);
        for (int i = 0; i < this.BombardmentDestroyedPopulations.Count; i++)
        {
            GroundBattleBattleReportPopulationCount population = this.BombardmentDestroyedPopulations[i];
            writer.Write(population.Affinity);
            writer.Write(population.Count);
        }

        // Writes the count first so that Unpack knows how many rounds to read. Each round then
        // packs itself in sequence.
        writer.Write(this.RoundsCount);

        for (int i = 0; i < this.RoundsCount; i++)
        {
            this.Rounds[i].Pack(writer);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentFinalManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentFinalFleetManPowers[i]);
        }

        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write((double)this.OpponentFinalPopulationManPowers[i]);
        }

        writer.Write(this.IsFinished);

        // Loot is written as a count, then pairs of a key string and a single-precision value, in
        // the dictionary's enumeration order.
        writer.Write(AttackerLoot.Count);
        foreach(KeyValuePair<StaticString, float> loot in AttackerLoot)
        {
            writer.Write((string)loot.Key);
            writer.Write(loot.Value);
        }
        writer.Write(AttackerWarPointReward);
        writer.Write(DefenderWarPointReward);

        // Writes both damage matrices as OpponentCount × TroopTypeCount singles each, followed by
        // one single per opponent for bombardment damage. These arrays must be non-null here, even
        // though IsValid does not check them.
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                writer.Write(this.OpponentTotalTroopDamage[i][j]);
            }
        }
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                writer.Write(this.OpponentTotalTroopBonusDamage[i][j]);
            }
        }
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            writer.Write(this.OpponentBombardmentDamageDealt[i]);
        }
    }

    /// <summary>
    /// Reads fields in exactly the order Pack wrote them. Arrays and the loot dictionary are
    /// replaced with fresh instances, but the population and improvement lists are appended to. A
    /// truncated stream makes the reader throw EndOfStreamException partway, leaving the report
    /// partly filled.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        this.DefenderSurrendered = reader.ReadBoolean();

        // A negative population count is not rejected: the loop simply reads no entries. Only the
        // rounds and loot counts are validated.
        int numberOfAttackerPopulation = reader.ReadInt32(); 
        for (int i = 0; i < numberOfAttackerPopulation; i++ )
        {
            // The affinity goes through StaticString and back to string before being stored.
            StaticString affinity = (StaticString)reader.ReadString();
            int count = reader.ReadInt32();
            this.AttackerPopulations.Add(new GroundBattleBattleReportPopulationCount() { Affinity = (string)affinity, Count = count });
        }

        int numberOfDefenderPopulation = reader.ReadInt32();
        for (int i = 0; i < numberOfDefenderPopulation; i++)
        {
            StaticString affinity = (StaticString)reader.ReadString();
            int count = reader.ReadInt32();
            this.DefenderPopulations.Add(new GroundBattleBattleReportPopulationCount() { Affinity = (string)affinity, Count = count });
        }

        int numberOfPermanentlyConvertedPopulation = reader.ReadInt32();
        for (int i = 0; i < numberOfPermanentlyConvertedPopulation; i++)
        {
            StaticString affinity = (StaticString)reader.ReadString();
            int count = reader.ReadInt32();
            this.PermanentlyConvertedPopulations.Add(new GroundBattleBattleReportPopulationCount() { Affinity = (string)affinity, Count = count });
        }

        int numberOfTemporaryConvertedPopulation = reader.ReadInt32();
        for (int i = 0; i < numberOfTemporaryConvertedPopulation; i++)
        {
            StaticString affinity = (StaticString)reader.ReadString();
            int count = reader.ReadInt32();
            this.TemporaryConvertedPopulations.Add(new GroundBattleBattleReportPopulationCount() { Affinity = (string)affinity, Count = count });
        }


        // Manpower values were written as doubles and are narrowed to float here.
        this.OpponentInitManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentInitManPowers[i] = (float)reader.ReadDouble();
        }

        this.OpponentTotalManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentTotalManPowers[i] = (float)reader.ReadDouble();
        }

        this.OpponentManPowerLimits = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentManPowerLimits[i] = (float)reader.ReadDouble();
        }
        
        this.OpponentManpowerLimitsFromGhosts = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentManpowerLimitsFromGhosts[i] = (float)reader.ReadDouble();
        }

        this.OpponentInitFleetManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentInitFleetManPowers[i] = (float)reader.ReadDouble();
        }

        this.OpponentInitPopulationManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentInitPopulationManPowers[i] = (float)reader.ReadDouble();
        }

        // Allocates one entry per opponent, then gives each entry a new Array of TroopTypeCount
        // ints before filling it in Pack's opponent-major order.
        this.OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentTroopTypeInitCounts[i].Array = new int[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                this.OpponentTroopTypeInitCounts[i].Array[j] = reader.ReadInt32();
            }
        }

        this.OpponentTroopTypeBombardmentCasualties = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentTroopTypeBombardmentCasualties[i].Array = new int[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                this.OpponentTroopTypeBombardmentCasualties[i].Array[j] = reader.ReadInt32();
            }
        }

        // GUIDs and names are read in pairs, so both lists grow by the same count.
        int numberOfDestroyedImprovement = reader.ReadInt32();
        for (int i = 0; i < numberOfDestroyedImprovement; i++)
        {
            this.BombardmentDestroyedImprovementsGUID.Add((GameEntityGUID)reader.ReadUInt64());
            this.BombardmentDestroyedImprovementsName.Add((StaticString)reader.ReadString());
        }

        int numberOfDestroyedPopulation = reader.ReadInt32();
        for (int i = 0; i < numberOfDestroyedPopulation; i++)
        {
            StaticString affinity = (StaticString)reader.ReadString();
            int count = reader.ReadInt32();
            this.BombardmentDestroyedPopulations.Add(new GroundBattleBattleReportPopulationCount() { Affinity = (string)affinity, Count = count });
        }

        this.RoundsCount = reader.ReadInt32();
        // A negative rounds count is rejected before any round is read.
        if (this.RoundsCount < 0)
        {
            throw new InvalidDataException("Invalid rounds count.");
        }

        // Rounds are collected in a list and then turned into an array, so Rounds.Length equals
        // RoundsCount afterwards.
        List<GroundBattleBattleReportRound> rounds = new List<GroundBattleBattleReportRound>();

        for (int i = 0; i < this.RoundsCount; i++)
        {
            GroundBattleBattleReportRound round = new GroundBattleBattleReportRound();
            round.Unpack(reader);
            rounds.Add(round);
        }

        this.Rounds = rounds.ToArray();

        this.OpponentFinalManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentFinalManPowers[i] = (float)reader.ReadDouble();
        }

        this.OpponentFinalFleetManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentFinalFleetManPowers[i] = (float)reader.ReadDouble();
        }

        this.OpponentFinalPopulationManPowers = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentFinalPopulationManPowers[i] = (float)reader.ReadDouble();
        }

        this.IsFinished = reader.ReadBoolean();

        int lootSize = reader.ReadInt32();
        // A negative loot count is rejected, like the rounds count.
        if (lootSize < 0)
        {
            throw new InvalidDataException("Invalid loot count.");
        }

        this.AttackerLoot = new Dictionary<StaticString, float>();
        for (int i = 0; i < lootSize; i++)
        {
            // Dictionary.Add throws ArgumentException if a key is equal to one already read.
            this.AttackerLoot.Add((StaticString)reader.ReadString(), reader.ReadSingle());
        }
        this.AttackerWarPointReward = reader.ReadSingle();
        this.DefenderWarPointReward = reader.ReadSingle();

        // Rebuilds each damage matrix as OpponentCount rows of TroopTypeCount singles, matching
        // the order Pack wrote them.
        this.OpponentTotalTroopDamage = new float[GroundBattle.OpponentCount][];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentTotalTroopDamage[i] = new float[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                this.OpponentTotalTroopDamage[i][j] = reader.ReadSingle();
            }
        }
        this.OpponentTotalTroopBonusDamage = new float[GroundBattle.OpponentCount][];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentTotalTroopBonusDamage[i] = new float[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                this.OpponentTotalTroopBonusDamage[i][j] = reader.ReadSingle();
            }
        }
        this.OpponentBombardmentDamageDealt = new float[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            this.OpponentBombardmentDamageDealt[i] = reader.ReadSingle();
        }
    }
}

/// <summary>
/// Pairs an affinity with a number of people. Pack writes Affinity then Count, and Unpack reads
/// them back in that order.
/// </summary>
[Serializable]
public struct GroundBattleBattleReportPopulationCount : Cyrotor.Serialization.ISerializable
{
    public string Affinity;
    public int Count;

    /// <summary>
    /// Both fields travel as attributes, so SerializeElements below has nothing to do.
    /// </summary>
    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Affinity = serializer.SerializeAttribute<string>("Affinity", this.Affinity);
        this.Count = serializer.SerializeAttribute<int>("Count", this.Count);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
