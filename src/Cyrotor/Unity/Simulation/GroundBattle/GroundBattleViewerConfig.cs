/*
 * Data table entry holding timing and placement values for the ground battle viewer, each read by
 * XmlSerializer from the XML attribute of the same name. It holds no logic. An attribute absent
 * from the data leaves its property at the default value of 0.
 */
namespace Cyrotor.Unity.Simulation.GroundBattle
{
    using System.Xml.Serialization;

    public class GroundBattleViewerConfig : DatatableElement
    {
        public GroundBattleViewerConfig()
        { }

        /// <summary>
        /// Naming the type as float explicitly maps the value the same way as the shorter attribute
        /// form used further down.
        /// </summary>
        [XmlAttribute(AttributeName = "BombardmentStartDelay", Type = typeof(float))]
        public float BombardmentStartDelay { get; set; }
        [XmlAttribute(AttributeName = "BombardmentOpponentPhaseDuration", Type = typeof(float))]
        public float BombardmentOpponentPhaseDuration { get; set; }
        [XmlAttribute(AttributeName = "BombardmentOpponentPhasesTransitionTime", Type = typeof(float))]
        public float BombardmentOpponentPhasesTransitionTime { get; set; }
        [XmlAttribute(AttributeName = "BombardmentToAttackTransitionTime", Type = typeof(float))]
        public float BombardmentToAttackTransitionTime { get; set; }

        /// <summary>
        /// Min and Max attributes come in pairs that give the two ends of a range for each
        /// quantity.
        /// </summary>
        [XmlAttribute("BombardmentExplosionDelayMin")]
        public float BombardmentExplosionDelayMin { get; set; }
        [XmlAttribute("BombardmentExplosionDelayMax")]
        public float BombardmentExplosionDelayMax { get; set; }

        [XmlAttribute("BombardmentTargetDelayMin")]
        public float BombardmentTargetDelayMin { get; set; }
        [XmlAttribute("BombardmentTargetDelayMax")]
        public float BombardmentTargetDelayMax { get; set; }

        [XmlAttribute("BombardmentOffsetXMin")]
        public float BombardmentOffsetXMin { get; set; }
        [XmlAttribute("BombardmentOffsetXMax")]
        public float BombardmentOffsetXMax { get; set; }

        [XmlAttribute("RandomBombardmentXMin")]
        public float RandomBombardmentXMin { get; set; }
        [XmlAttribute("RandomBombardmentXMax")]
        public float RandomBombardmentXMax { get; set; }

        [XmlAttribute("RandomBombardmentZMin")]
        public float RandomBombardmentZMin { get; set; }
        [XmlAttribute("RandomBombardmentZMax")]
        public float RandomBombardmentZMax { get; set; }

        /// <summary>
        /// Unlike the other pairs, the bombardment count bounds are whole numbers.
        /// </summary>
        [XmlAttribute("RandomBombardmentCountMin")]
        public int RandomBombardmentCountMin { get; set; }
        [XmlAttribute("RandomBombardmentCountMax")]
        public int RandomBombardmentCountMax { get; set; }

        [XmlAttribute(AttributeName = "AttackApproachDuration", Type = typeof(float))]
        public float AttackApproachDuration { get; set; }
        [XmlAttribute(AttributeName = "ApproachToShootTransitionTime", Type = typeof(float))]
        public float ApproachToShootTransitionTime { get; set; }
        [XmlAttribute(AttributeName = "AttackShootDuration", Type = typeof(float))]
        public float AttackShootDuration { get; set; }
        [XmlAttribute(AttributeName = "TransitionTimeBetweenOpponentAttackPhases", Type = typeof(float))]
        public float TransitionTimeBetweenOpponentAttackPhases { get; set; }
        [XmlAttribute(AttributeName = "TransitionTimeBetweenAttackPhases", Type = typeof(float))]
        public float TransitionTimeBetweenAttackPhases { get; set; }

        [XmlAttribute(AttributeName = "MissedImpactXMin", Type = typeof(float))]
        public float MissedImpactXMin { get; set; }
        /// <summary>
        /// XML attribute names are case-sensitive, so the data must spell this one MissedImpactXmax
        /// with a lowercase m, unlike MissedImpactXMin.
        /// </summary>
        [XmlAttribute(AttributeName = "MissedImpactXmax", Type = typeof(float))]
        public float MissedImpactXmax { get; set; }
        [XmlAttribute(AttributeName = "DamageDuration", Type = typeof(float))]
        public float DamageDuration { get; set; }

        [XmlAttribute("NextRoundDelay")]
        public float NextRoundDelay { get; set; }

        [XmlAttribute("ExitBattleDelay")]
        public float ExitBattleDelay { get; set; }
    }
}
