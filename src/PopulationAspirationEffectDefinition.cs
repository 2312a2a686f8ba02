/*
 * Aspiration effect whose simulation descriptors are listed in XML as references. Descriptors
 * resolves those references through SimulationDescriptorReference, passing the private descriptors
 * field by ref as the place to keep the result, and GetDescriptors yields each resolved descriptor
 * in turn.
 */
#pragma warning disable 0649
#pragma warning disable 0169


using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class PopulationAspirationEffectDefinition : IDescriptorEffectProvider
{
    private SimulationDescriptor[] descriptors;

    public PopulationAspirationEffectDefinition() { }

    public StaticString DefaultClass => (StaticString)"ClassPopulation";

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors => SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);

    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Reads the Descriptors property on every loop check and index, so each step passes through
    /// the resolving helper with the same ref field.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (int i = 0; i < this.Descriptors.Length; i++)
        {
            yield return this.Descriptors[i];
        }
        yield break;
    }
}
