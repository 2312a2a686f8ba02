/*
 * Abstract data definition for a minigame, read from XML. It holds the teams, each with balancing
 * fleets and a formula for their count, and the fleet mission name used for balancing fleets.
 * Subclasses implement StartMinigame to build the matching runtime minigame. PostDeserialization
 * logs data errors for missing teams or a missing mission name, then lets each team validate
 * itself and post-process its fleets.
 */
using System.Xml.Serialization;
using Cyrotor;

public abstract class MinigameDefinition : DatatableElement
{
    public abstract Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions);

    protected MinigameDefinition()
    {
    }

    [XmlElement("Team")]
    public Team[] Teams { get; private set; }

    /// <summary>
    /// StaticString view of the FleetMissionName XML element, used when balancing fleet missions
    /// are ordered.
    /// </summary>
    [XmlIgnore]
    public StaticString FleetMissionName
    {
        get { return this.XmlSerializableFleetMissionName; }
    }

    [XmlElement("FleetMissionName")]
    public string XmlSerializableFleetMissionName { get; private set; }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // A missing Teams array is only logged; Teams stays null.
        if (this.Teams == null)
        {
            Data.LogError("{0} {1} has an invalid set of teams", this.GetType(), this.Name);
        }
        else
        {
            for (int index = 0; index < this.Teams.Length; index++)
            {
                this.Teams[index].PostDeserialization();
            }
        }
        if (StaticString.IsNullOrEmpty(this.FleetMissionName))
        {
            Data.LogError("{0} {1} has an invalid FleetMissionName", this.GetType(), this.Name);
        }
    }

    public class Team
    {
        public Team()
        {
        }
        
        [XmlIgnore]
        public StaticString Name
        {
            get { return this.XmlSerializableName; }
        }

        [XmlAttribute("Name")]
        public string XmlSerializableName { get; private set; }

        [XmlElement("BalancingFleetCountFormula")]
        public string BalancingFleetCountFormula { get; private set; }

        [XmlElement("BalancingFleet")]
        public DroppableFleet[] BalancingFleets { get; private set; }

        /// <summary>
        /// Stops at the first problem, so a team without a name never has its fleets
        /// post-processed.
        /// </summary>
        public void PostDeserialization()
        {
            if (StaticString.IsNullOrEmpty(this.Name))
            {
                Data.LogError("A {0} has an invalid name", this.GetType());
                return;
            }
            if (this.BalancingFleets == null)
            {
                Data.LogError("{0} {1} has an invalid set of balancing fleets", this.GetType(), this.Name);
                return;
            }
            for (int i = 0; i < this.BalancingFleets.Length; i++)
            {
                DroppableFleet droppableFleet = this.BalancingFleets[i];
                // Each fleet receives the name of the team that owns it.
                droppableFleet.PostDeserialization(this.Name);
            }
        }
    }
}
