/*
 * Abstract module definition read from an XML data table. Descriptor and battle action references
 * are kept as XML reference arrays and resolved into cached arrays when their properties are read.
 * GetDescriptors and GetBattleActions iterate those resolved arrays, and subclasses name the
 * simulation class they request.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

[XmlRoot("Module")]
[XmlType("Module")]
public abstract class BasicModuleDefinition : DatatableElement, IDescriptorEffectProvider, IBattleActionProvider
{
  #region Constants
  /// <summary>
  /// The same class name that BasicModule adds to every module's simulation object. DefaultClass
  /// returns it for every subclass.
  /// </summary>
  public static StaticString SimulationDefaultClass = new StaticString("ClassBasicModule");
  #endregion

  #region Fields
  private SimulationDescriptor[] descriptors;
  private BattleActionDefinition[] battleActions;
  #endregion

  #region Constructors
  protected BasicModuleDefinition()
  {
  }
  #endregion

  #region Properties
  [XmlIgnore]
  public StaticString DefaultClass { get { return SimulationDefaultClass; } }

  [XmlIgnore]
  public abstract StaticString RequestedSimulationClass { get; }

  [XmlIgnore]
  public SimulationDescriptor[] Descriptors
  {
    get
    {
      // The cache field is passed by ref so the helper can put the resolved descriptors in it.
      return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
    }
  }

  [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
  public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

  [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
  public XmlNamedReference[] XmlSerializableBattleActionReferences { get; private set; }

  [XmlIgnore]
  public BattleActionDefinition[] BattleActions
  {
    get
    {
      // Like Descriptors, this resolves the references into the battleActions field, which is
      // passed by ref and then returned.
      XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableBattleActionReferences, ref this.battleActions);
      return this.battleActions;
    }
  }
  #endregion

  #region Methods
  public IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    // Descriptors is read again on every step, so the resolving getter runs each iteration.
    // Nothing runs until the caller starts enumerating.
    for (int i = 0; i < this.Descriptors.Length; i++)
      yield return this.Descriptors[i];
  }

  public IEnumerable<BattleActionDefinition> GetBattleActions()
  {
    for (int i = 0; i < this.BattleActions.Length; i++)
      yield return this.BattleActions[i];
  }
  #endregion
}
