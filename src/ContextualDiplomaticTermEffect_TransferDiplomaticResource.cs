/*
 * Implements an effect that moves a configured amount of a named resource through empires'
 * treasuries into their diplomatic objects, chosen by Target. It adds no description text.
 * EmpireWithChoice runs only the second block, OtherEmpire runs only the first, and Both runs the
 * two blocks in order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ContextualDiplomaticTermEffect_TransferDiplomaticResource : ContextualDiplomaticTermEffect
{
    /// <summary>
    /// Selects whose treasury pays: the choosing empire, the other empire, or each of them.
    /// </summary>
    public enum TargetType
    {
        EmpireWithChoice,
        OtherEmpire,
        Both
    };

    [XmlAttribute]
    public TargetType Target { get; private set; }

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get { return this.ResourceName; }
        private set { this.ResourceName = value; }
    }

    [XmlAttribute]
    public float Amount { get; private set; }

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice,
       Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        // Runs for OtherEmpire and Both. The other empire's treasury transfers to its diplomatic
        // object for the choosing empire.
        if (this.Target != TargetType.EmpireWithChoice)
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);

            SimulationObjectWrapper simulationObjectWrapper = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empireWithChoice.Index);
            Game.AssertNotNull(simulationObjectWrapper);

            DepartmentOfTheTreasury treasury = otherEmpire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(treasury);

            // The result is not checked, so a failed transfer here does not stop the second block.
            treasury.TryTransferResources(simulationObjectWrapper, this.ResourceName, this.Amount);
        }

        // Runs for EmpireWithChoice and Both. This mirrors the block above from the choosing
        // empire's side.
        if (this.Target != TargetType.OtherEmpire)
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);

            SimulationObjectWrapper simulationObjectWrapper = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
            Game.AssertNotNull(simulationObjectWrapper);

            DepartmentOfTheTreasury treasury = empireWithChoice.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(treasury);

            treasury.TryTransferResources(simulationObjectWrapper, this.ResourceName, this.Amount);
        }
    }
}
