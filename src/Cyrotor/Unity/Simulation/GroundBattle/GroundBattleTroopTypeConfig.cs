/*
 * Data table entry holding one float for a troop type, read from the AttackAdditionalDelay XML
 * attribute.
 */
namespace Cyrotor.Unity.Simulation.GroundBattle
{
    using System.Xml.Serialization;

    public class GroundBattleTroopTypeConfig : DatatableElement
    {
        public GroundBattleTroopTypeConfig()
        { }

        [XmlAttribute("AttackAdditionalDelay")]
        public float AttackAdditionalDelay { get; set; }
    }
}
