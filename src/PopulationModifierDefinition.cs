/*
 * Definition of a population modifier, loaded from XML. It holds a class from the Class attribute,
 * two boolean flags that default to false, and descriptor references resolved on demand into
 * simulation descriptors. A static helper flattens the descriptors of several definitions into a
 * single lazy sequence.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.ComponentModel;
using System.Xml.Serialization;

public class PopulationModifierDefinition : IDescriptorEffectProvider
{
  private SimulationDescriptor[] descriptors = (SimulationDescriptor[]) null;

  [XmlIgnore]
  public StaticString DefaultClass { get; private set; }

  [XmlIgnore]
  public SimulationDescriptor[] Descriptors { get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); } }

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

  [XmlAttribute]
  [DefaultValue(false)]
  public bool DisplayWhenBoostedOnly { get; private set; }

  [XmlAttribute]
  [DefaultValue(false)]
  public bool SuperPopulationOnly { get; private set; }

  [XmlElement(Type = typeof (SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
  public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

  /// <summary>
  /// Lazily yields every descriptor of every definition in order. A null array yields nothing, and
  /// null definitions or definitions whose Descriptors is null are skipped. For example,
  /// definitions with 2 and 1 descriptors yield 3 items.
  /// </summary>
  public static IEnumerable<SimulationDescriptor> GetDescriptors(PopulationModifierDefinition[] populationModifiersProviders)
  {
    if (populationModifiersProviders != null)
    {
      for (int providerIndex = 0; providerIndex < populationModifiersProviders.Length; ++providerIndex)
      {
        if (populationModifiersProviders[providerIndex] != null && populationModifiersProviders[providerIndex].Descriptors != null)
        {
          for (int descriptorIndex = 0; descriptorIndex < populationModifiersProviders[providerIndex].Descriptors.Length; ++descriptorIndex)
          {
            SimulationDescriptor simulationDescriptor = populationModifiersProviders[providerIndex].Descriptors[descriptorIndex];
            yield return simulationDescriptor;
          }
        }
      }
    }
  }

  /// <summary>
  /// Re-reads Descriptors on each step.
  /// </summary>
  public IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    for (int index = 0; index < this.Descriptors.Length; ++index)
      yield return this.Descriptors[index];
  }
}
