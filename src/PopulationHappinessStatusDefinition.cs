/*
 * Definition of a happiness status band, loaded from XML. It holds MinValue and MaxValue bounds, a
 * class set through the Class attribute, and simulation descriptor references that are resolved on
 * demand.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class PopulationHappinessStatusDefinition : IDescriptorEffectProvider
{
  private SimulationDescriptor[] descriptors = (SimulationDescriptor[]) null;

  [XmlIgnore]
  public StaticString DefaultClass { get; private set; }

  [XmlIgnore]
  public SimulationDescriptor[] Descriptors { get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); } }

  [XmlIgnore]
  public int Index { get; set; }

  [XmlAttribute("MinValue")]
  public int MinValue { get; set; }

  [XmlAttribute("MaxValue")]
  public int MaxValue { get; set; }

  [XmlAttribute("Class")]
  public string XmlSerializableDefaultClass
  {
    get
    {
      return (string) this.DefaultClass;
    }
    set
    {
      this.DefaultClass = (StaticString) value;
    }
  }

  [XmlElement(Type = typeof (SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
  public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

  public IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    // Re-reads Descriptors on every step, so each iteration goes through the resolving helper.
    for (int index = 0; index < this.Descriptors.Length; ++index)
      yield return this.Descriptors[index];
  }
}
