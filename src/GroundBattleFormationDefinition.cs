/*
 * Describes one ground battle formation as read from XML: rectangular zones, each with a troop
 * type, grid settings and slot positions, plus a table giving the attack phase of each troop type.
 * After loading, PostDeserialization checks that the table covers every troop type, logging errors
 * rather than throwing.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;

[XmlRoot("GroundBattleFormationDefinition")]
[XmlType("GroundBattleFormationDefinition")]
public class GroundBattleFormationDefinition : DatatableElement
{
    /// <summary>
    /// Zones are written as repeated Zone elements directly under the formation, with no wrapper.
    /// </summary>
    [XmlElement("Zone", ElementName = "Zone", Type = typeof(ZoneDefinition))]
    [DefaultValue(null)]
    public ZoneDefinition[] FormationZones { get; set; }

    /// <summary>
    /// Unlike zones, phases sit inside an AttackPhases wrapper with one AttackPhase child each.
    /// </summary>
    [XmlArray("AttackPhases", ElementName = "AttackPhases")]
    [XmlArrayItem("AttackPhase", ElementName = "AttackPhase")]
    [DefaultValue(null)]
    public AttackPhase[] AttackPhases { get; set; }

    public struct AttackPhase
    {
        [XmlAttribute("TroopType", AttributeName = "TroopType", Type = typeof(GroundBattleTroopType))]
        public GroundBattleTroopType TroopType;

        /// <summary>
        /// The editor item reads 0, 1 and 2 as its First, Second and Third phases.
        /// </summary>
        [XmlAttribute("PhaseIndex", AttributeName = "PhaseIndex", Type = typeof(int))]
        public int phaseIndex;
    }
    public class ZoneDefinition
    {
        public enum GridType
        {
            Square,
            Quincunx
        }

        public enum SpawnMethod
        {
            Line,
            Block
        }

        [XmlAttribute("Name", AttributeName = "Name", Type = typeof(string))]
        [DefaultValue(null)]
        public string Name { get; set; }

        /// <summary>
        /// Zone bounds on the ground plane. The editor puts its base corner at the minimum and
        /// keeps its other corner no lower on either axis.
        /// </summary>
        [XmlAttribute("MinimumX", AttributeName = "MinimumX", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float MinimumX { get; set; }

        [XmlAttribute("MaximumX", AttributeName = "MaximumX", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float MaximumX { get; set; }

        [XmlAttribute("MinimumZ", AttributeName = "MinimumZ", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float MinimumZ { get; set; }

        [XmlAttribute("MaximumZ", AttributeName = "MaximumZ", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float MaximumZ { get; set; }

        [XmlAttribute("TroopType", AttributeName = "TroopType", Type = typeof(GroundBattleTroopType))]
        [DefaultValue(GroundBattleTroopType.Infantry)]
        public GroundBattleTroopType TroopType { get; set; }

        [XmlAttribute("GridSpacingX", AttributeName = "GridSpacingX", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float GridSpacingX { get; set; }

        [XmlAttribute("GridSpacingZ", AttributeName = "GridSpacingZ", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float GridSpacingZ { get; set; }

        [XmlAttribute("Noise", AttributeName = "Noise", Type = typeof(float))]
        [DefaultValue(0.0f)]
        public float Noise { get; set; }

        /// <summary>
        /// With Quincunx, the editor's slot generation shifts every odd-numbered column by half
        /// GridSpacingZ.
        /// </summary>
        [XmlAttribute("GridType", AttributeName = "GridType", Type = typeof(GridType))]
        [DefaultValue(GridType.Square)]
        public GridType Type { get; set; }

        /// <summary>
        /// Each slot is an offset from the (MinimumX, MinimumZ) corner.
        /// </summary>
        [XmlElement("Slot", ElementName = "Slot", Type = typeof(SerializableVector3))]
        [DefaultValue(null)]
        public SerializableVector3[] Slots { get; set; }

        /// <summary>
        /// Offset from the zone's center to the end of the attack movement.
        /// </summary>
        [XmlElement("AttackMovement", ElementName = "AttackMovement", Type = typeof(SerializableVector3))]
        [DefaultValue(null)]
        public SerializableVector3 AttackMovement { get; set; }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A missing or wrong-length table logs one error and skips the per-type check.
        if (AttackPhases == null || AttackPhases.Length != GroundBattle.TroopTypeCount)
        {
            Data.LogError("[GroundBattleFormation] formation {0} has incorrect attack ordering info.", this.Name);
        }
        else
        {
            // Each troop type value from 0 to TroopTypeCount - 1 must appear in some entry. For
            // example, with three types and entries of types 0, 0 and 2, the length check passes,
            // but type 1 is missing, so one error is logged.
            for (int indexTroopType = 0; indexTroopType < AttackPhases.Length; ++indexTroopType)
            {
                if(!Array.Exists(AttackPhases, delegate(AttackPhase attackPhase)
                {
                    return (int)attackPhase.TroopType == indexTroopType;
                }))
                {
                    Data.LogError("[GroundBattleFormation] formation {0} has incorrect attack ordering info (missing troop type).", this.Name);
                }
            }
        }
    }
}
