/*
 * Definition of the fleet's invisibility action: an over-time action that needs no target context
 * and cannot search for one. It only builds an InvisibilityFleetAction bound to the initiating
 * fleet. The suspendable descriptors named in XML are resolved into simulation descriptors the
 * first time they are read.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor;

[XmlRoot("InvisibilityFleetAction")]
[XmlType("InvisibilityFleetAction")]
public class InvisibilityFleetActionDefinition : FleetActionDefinition
{
    private SimulationDescriptor[] suspendableDescriptors;

    public static readonly StaticString ActionDefinitionReference = "InvisibilityFleetAction";

    public override bool ActionOverTime
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool IsContextNeeded
    {
        get { return false; }
    }

    [XmlElement(ElementName = "SuspendableDescriptor", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] XmlSerializableSuspendableDescriptors { get; private set; }

    [XmlIgnore]
    public SimulationDescriptor[] SuspendableDescriptors
    {
        get
        {
            if (this.suspendableDescriptors == null)
            {
                // Resolved lazily from the XML references and cached in suspendableDescriptors on
                // first read.
                this.suspendableDescriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSuspendableDescriptors, ref this.suspendableDescriptors);
            }
            return this.suspendableDescriptors;
        }
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        EntityAction entityAction = new InvisibilityFleetAction(entityActionID, this, fleet);
        return entityAction;
    }

    /// <summary>
    /// The action takes no target, so no context is ever built, in line with IsContextNeeded being
    /// false.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        return null;
    }
}
