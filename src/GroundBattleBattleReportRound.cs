/*
 * Holds one round of a ground battle report as three per-opponent tables: troop counts at the
 * start, the damage each troop type dealt to each troop type, and troop counts at the end.
 * SerializeElements reads or writes the tables as named elements through the Cyrotor serializer.
 * Pack and Unpack move the same numbers as a flat binary stream in one fixed order. The many
 * read-only properties only index into these tables. They read opponent slot 0 as attacker and
 * slot 1 as defender, and troop slot 0 as infantry, 1 as tank and 2 as plane.
 */
using System;
using System.IO;
using Cyrotor.Serialization;

[Serializable]
public class GroundBattleBattleReportRound : ISerializable
{
    /// <summary>
    /// Indexed by opponent, and each entry's Array holds one count per troop type. It is null until
    /// SerializeElements or Unpack fills it, and every count property below throws while it is
    /// null.
    /// </summary>
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeInitCounts;

    /// <summary>
    /// Three levels deep: [opponent].Array[dealing troop type].Array[receiving troop type]. So
    /// OpponentTroopTypeInflictedDamages[1].Array[2].Array[0] is the damage the defender's planes
    /// dealt to infantry.
    /// </summary>
    public GroundBattleBattleReportUnitToUnitDamages[] OpponentTroopTypeInflictedDamages;

    /// <summary>
    /// Same shape as OpponentTroopTypeInitCounts, holding the counts after the round.
    /// </summary>
    public GroundBattleBattleReportUnitCounts[] OpponentTroopTypeFinalCounts;

    /// <summary>
    /// Attacker per-type getters go through the AttackerTroopType* properties below, which read
    /// opponent slot 0. Infantry is troop slot 0 here and in every other getter.
    /// </summary>
    public int AttackerInfantryFinalCount
    {
        get
        {
            return AttackerTroopTypeFinalCounts[0];
        }
    }

    public float[] AttackerInfantryInflictedDamages
    {
        get
        {
            return AttackerTroopTypeInflictedDamages[0].Array;
        }
    }

    public int AttackerInfantryInitCount
    {
        get
        {
            return AttackerTroopTypeInitCounts[0];
        }
    }

    /// <summary>
    /// The second index of a damage row is the receiving troop type, using the same slots (0
    /// infantry, 1 tank, 2 plane), so this reads row 0, column 0.
    /// </summary>
    public float AttackerInfantryToInfantryInflictedDamages
    {
        get
        {
            return AttackerInfantryInflictedDamages[0];
        }
    }

    public float AttackerInfantryToPlaneInflictedDamages
    {
        get
        {
            return AttackerInfantryInflictedDamages[2];
        }
    }

    /// <summary>
    /// Tank is slot 1, so this reads column 1 even though it is declared after the plane getter.
    /// </summary>
    public float AttackerInfantryToTankInflictedDamages
    {
        get
        {
            return AttackerInfantryInflictedDamages[1];
        }
    }

    /// <summary>
    /// Plane is troop slot 2 both in the count arrays and in the damage rows.
    /// </summary>
    public int AttackerPlaneFinalCount
    {
        get
        {
            return AttackerTroopTypeFinalCounts[2];
        }
    }

    public float[] AttackerPlaneInflictedDamages
    {
        get
        {
            return AttackerTroopTypeInflictedDamages[2].Array;
        }
    }

    public int AttackerPlaneInitCount
    {
        get
        {
            return AttackerTroopTypeInitCounts[2];
        }
    }

    public float AttackerPlaneToInfantryInflictedDamages
    {
        get
        {
            return AttackerPlaneInflictedDamages[0];
        }
    }

    public float AttackerPlaneToPlaneInflictedDamages
    {
        get
        {
            return AttackerPlaneInflictedDamages[2];
        }
    }

    public float AttackerPlaneToTankInflictedDamages
    {
        get
        {
            return AttackerPlaneInflictedDamages[1];
        }
    }

    public int AttackerTankFinalCount
    {
        get
        {
            return AttackerTroopTypeFinalCounts[1];
        }
    }

    public float[] AttackerTankInflictedDamages
    {
        get
        {
            return AttackerTroopTypeInflictedDamages[1].Array;
        }
    }

    public int AttackerTankInitCount
    {
        get
        {
            return AttackerTroopTypeInitCounts[1];
        }
    }

    public float AttackerTankToInfantryInflictedDamages
    {
        get
        {
            return AttackerTankInflictedDamages[0];
        }
    }

    public float AttackerTankToPlaneInflictedDamages
    {
        get
        {
            return AttackerTankInflictedDamages[2];
        }
    }

    public float AttackerTankToTankInflictedDamages
    {
        get
        {
            return AttackerTankInflictedDamages[1];
        }
    }

    /// <summary>
    /// Opponent slot 0 is the attacker. The stored int array itself is returned, not a copy, so
    /// writing into it changes the report.
    /// </summary>
    public int[] AttackerTroopTypeFinalCounts
    {
        get
        {
            return OpponentTroopTypeFinalCounts[0].Array;
        }
    }

    /// <summary>
    /// Returns the attacker's rows, one per dealing troop type; the per-type getters above pick a
    /// row, then a column.
    /// </summary>
    public GroundBattleBattleReportUnitDamages[] AttackerTroopTypeInflictedDamages
    {
        get
        {
            return OpponentTroopTypeInflictedDamages[0].Array;
        }
    }

    public int[] AttackerTroopTypeInitCounts
    {
        get
        {
            return OpponentTroopTypeInitCounts[0].Array;
        }
    }

    /// <summary>
    /// Defender getters mirror the attacker ones but reach the tables through opponent slot 1.
    /// </summary>
    public int DefenderInfantryFinalCount
    {
        get
        {
            return DefenderTroopTypeFinalCounts[0];
        }
    }

    public float[] DefenderInfantryInflictedDamages
    {
        get
        {
            return DefenderTroopTypeInflictedDamages[0].Array;
        }
    }

    public int DefenderInfantryInitCount
    {
        get
        {
            return DefenderTroopTypeInitCounts[0];
        }
    }

    public float DefenderInfantryToInfantryInflictedDamages
    {
        get
        {
            return DefenderInfantryInflictedDamages[0];
        }
    }

    public float DefenderInfantryToPlaneInflictedDamages
    {
        get
        {
            return DefenderInfantryInflictedDamages[2];
        }
    }

    public float DefenderInfantryToTankInflictedDamages
    {
        get
        {
            return DefenderInfantryInflictedDamages[1];
        }
    }

    public int DefenderPlaneFinalCount
    {
        get
        {
            return DefenderTroopTypeFinalCounts[2];
        }
    }

    public float[] DefenderPlaneInflictedDamages
    {
        get
        {
            return DefenderTroopTypeInflictedDamages[2].Array;
        }
    }

    public int DefenderPlaneInitCount
    {
        get
        {
            return DefenderTroopTypeInitCounts[2];
        }
    }

    public float DefenderPlaneToInfantryInflictedDamages
    {
        get
        {
            return DefenderPlaneInflictedDamages[0];
        }
    }

    public float DefenderPlaneToPlaneInflictedDamages
    {
        get
        {
            return DefenderPlaneInflictedDamages[2];
        }
    }

    public float DefenderPlaneToTankInflictedDamages
    {
        get
        {
            return DefenderPlaneInflictedDamages[1];
        }
    }

    public int DefenderTankFinalCount
    {
        get
        {
            return DefenderTroopTypeFinalCounts[1];
        }
    }

    public float[] DefenderTankInflictedDamages
    {
        get
        {
            return DefenderTroopTypeInflictedDamages[1].Array;
        }
    }

    public int DefenderTankInitCount
    {
        get
        {
            return DefenderTroopTypeInitCounts[1];
        }
    }

    public float DefenderTankToInfantryInflictedDamages
    {
        get
        {
            return DefenderTankInflictedDamages[0];
        }
    }

    public float DefenderTankToPlaneInflictedDamages
    {
        get
        {
            return DefenderTankInflictedDamages[2];
        }
    }

    public float DefenderTankToTankInflictedDamages
    {
        get
        {
            return DefenderTankInflictedDamages[1];
        }
    }

    /// <summary>
    /// Opponent slot 1 is the defender, so these getters need at least two opponent entries or they
    /// throw IndexOutOfRangeException.
    /// </summary>
    public int[] DefenderTroopTypeFinalCounts
    {
        get
        {
            return OpponentTroopTypeFinalCounts[1].Array;
        }
    }

    public GroundBattleBattleReportUnitDamages[] DefenderTroopTypeInflictedDamages
    {
        get
        {
            return OpponentTroopTypeInflictedDamages[1].Array;
        }
    }

    public int[] DefenderTroopTypeInitCounts
    {
        get
        {
            return OpponentTroopTypeInitCounts[1].Array;
        }
    }

    public GroundBattleBattleReportRound()
    {
    }

    /// <summary>
    /// Nothing of this class is stored as attributes; all its data goes through SerializeElements.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Each field is assigned whatever the serializer returns for its element name, so these names
    /// must match the names in stored data.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        OpponentTroopTypeInitCounts = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeInitCounts", OpponentTroopTypeInitCounts);
        OpponentTroopTypeInflictedDamages = serializer.SerializeElement<GroundBattleBattleReportUnitToUnitDamages>("OpponentTroopTypeInflictedDamages", OpponentTroopTypeInflictedDamages);
        OpponentTroopTypeFinalCounts = serializer.SerializeElement<GroundBattleBattleReportUnitCounts>("OpponentTroopTypeFinalCounts", OpponentTroopTypeFinalCounts);
        // After the three tables, an element named DestroyedPopulations is passed to Skip, so no
        // field of this class keeps its content.
        serializer.Skip("DestroyedPopulations");
    }

    /// <summary>
    /// Writes init counts, then damages, then final counts, each opponent by opponent; Unpack reads
    /// in exactly this order, so the two must change together. Every array must hold at least
    /// GroundBattle.OpponentCount opponents and TroopTypeCount types, or this throws. With two
    /// opponents and three troop types it writes 6 ints (24 bytes), 18 doubles (144 bytes) and 6
    /// ints (24 bytes), 192 bytes in all.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                writer.Write(OpponentTroopTypeInitCounts[i].Array[j]);
            }
        }

        for (int k = 0; k < GroundBattle.OpponentCount; k++)
        {
            for (int l = 0; l < GroundBattle.TroopTypeCount; l++)
            {
                for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
                {
                    // Damages are widened to double in the stream, and Unpack narrows them back to
                    // float. A float widened to double and narrowed again keeps its value.
                    writer.Write((double)OpponentTroopTypeInflictedDamages[k].Array[l].Array[m]);
                }
            }
        }

        for (int n = 0; n < GroundBattle.OpponentCount; n++)
        {
            for (int troopTypeIndex = 0; troopTypeIndex < GroundBattle.TroopTypeCount; troopTypeIndex++)
            {
                writer.Write(OpponentTroopTypeFinalCounts[n].Array[troopTypeIndex]);
            }
        }
    }

    /// <summary>
    /// Replaces every array with new ones sized by GroundBattle.OpponentCount and TroopTypeCount,
    /// whatever the fields held before. A stream that ends early makes BinaryReader throw
    /// EndOfStreamException partway through.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int i = 0; i < GroundBattle.OpponentCount; i++)
        {
            // The element type is a struct, so the new array starts with default entries whose
            // Array is null. Assigning through the array indexer changes the element in place,
            // which a copied local would not.
            OpponentTroopTypeInitCounts[i].Array = new int[GroundBattle.TroopTypeCount];
            for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
            {
                OpponentTroopTypeInitCounts[i].Array[j] = reader.ReadInt32();
            }
        }

        OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[GroundBattle.OpponentCount];
        for (int k = 0; k < GroundBattle.OpponentCount; k++)
        {
            OpponentTroopTypeInflictedDamages[k].Array = new GroundBattleBattleReportUnitDamages[GroundBattle.TroopTypeCount];
            for (int l = 0; l < GroundBattle.TroopTypeCount; l++)
            {
                // Each dealing-type row gets its own receiving-type array, so rows and columns
                // both have TroopTypeCount entries.
                OpponentTroopTypeInflictedDamages[k].Array[l].Array = new float[GroundBattle.TroopTypeCount];
                for (int m = 0; m < GroundBattle.TroopTypeCount; m++)
                {
                    // Read as double because Pack writes doubles; the cast matches the float
                    // field.
                    OpponentTroopTypeInflictedDamages[k].Array[l].Array[m] = (float)reader.ReadDouble();
                }
            }
        }

        OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[GroundBattle.OpponentCount];
        for (int n = 0; n < GroundBattle.OpponentCount; n++)
        {
            OpponentTroopTypeFinalCounts[n].Array = new int[GroundBattle.TroopTypeCount];
            for (int troopTypeIndex = 0; troopTypeIndex < GroundBattle.TroopTypeCount; troopTypeIndex++)
            {
                OpponentTroopTypeFinalCounts[n].Array[troopTypeIndex] = reader.ReadInt32();
            }
        }
    }
}

/// <summary>
/// Wraps an int array so the serializer can store one per-troop-type count list as an element.
/// Being a struct, it is copied by value, but a copy still shares the same Array.
/// </summary>
[Serializable]
public struct GroundBattleBattleReportUnitCounts : ISerializable
{
    public int[] Array;

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Array = serializer.SerializeElement<int>("Array", Array);
    }
}

/// <summary>
/// One damage row, with one float per receiving troop type.
/// </summary>
[Serializable]
public struct GroundBattleBattleReportUnitDamages : ISerializable
{
    public float[] Array;

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Array = serializer.SerializeElement<float>("Array", Array);
    }
}

/// <summary>
/// One opponent's damage table, with one GroundBattleBattleReportUnitDamages row per dealing troop
/// type.
/// </summary>
[Serializable]
public struct GroundBattleBattleReportUnitToUnitDamages : ISerializable
{
    public GroundBattleBattleReportUnitDamages[] Array;

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Array = serializer.SerializeElement<GroundBattleBattleReportUnitDamages>("Array", Array);
    }
}
