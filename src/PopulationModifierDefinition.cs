using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Population modifier loaded from XML; its descriptors are applied through
/// IDescriptorEffectProvider.
/// </summary>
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
  /// Flattens the descriptors of every provider in order; a null array, null entry or null
  /// Descriptors contributes nothing.
  /// </summary>
  public static IEnumerable<SimulationDescriptor> GetDescriptors(PopulationModifierDefinition[] populationModifiersProviders)
  {
    if (populationModifiersProviders != null)
    {
      for (int index1 = 0; index1 < populationModifiersProviders.Length; ++index1)
      {
        if (populationModifiersProviders[index1] != null && populationModifiersProviders[index1].Descriptors != null)
        {
          for (int index2 = 0; index2 < populationModifiersProviders[index1].Descriptors.Length; ++index2)
          {
            SimulationDescriptor simulationDescriptor = populationModifiersProviders[index1].Descriptors[index2];
            yield return simulationDescriptor;
          }
        }
      }
    }
  }

  /// <summary>
  /// Unlike the static overload this does not guard against Descriptors being null.
  /// </summary>
  public IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    for (int index = 0; index < this.Descriptors.Length; ++index)
      yield return this.Descriptors[index];
  }
}
