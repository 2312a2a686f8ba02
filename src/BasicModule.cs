/*
 * Wraps a simulation object for one module instance built from a BasicModuleDefinition. The public
 * constructor names the object after the definition name and index. It adds the generic module
 * class descriptor and then the definition's own descriptors, refreshes, and fills sealed
 * properties such as health. A prerequisite context that registers the object as "Module" is built
 * lazily. Serialization stores the index as an attribute and the definition as a database
 * reference, and disposal clears the definition and detaches the context.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BasicModule : SimulationObjectWrapper, ISerializable
{
  #region Constants
  /// <summary>
  /// This key is looked up in the SimulationDescriptor database. If it is absent, an error is
  /// logged and only the definition's descriptors are added.
  /// </summary>
  private static StaticString basicModuleGenericSimulationClass = new StaticString("ClassBasicModule");
  #endregion

  #region Fields
  protected PrerequisiteContext prerequisiteContext;
  #endregion

  #region Constructors
  public BasicModule(BasicModuleDefinition definition, int index)
      : base(string.Concat(definition.Name, "#", index))
  {
    if (definition == null)
    {
      throw new ArgumentNullException("definition");
    }

    this.Definition = definition;
    this.Index = index;

    this.BuildSimulationObject();
  }

  /// <summary>
  /// BuildPrerequisiteContext does nothing while SimulationObject is still null, which leaves the
  /// lazy getter to build the context later.
  /// </summary>
  protected BasicModule()
  {
    this.BuildPrerequisiteContext();
  }
  #endregion

  #region Properties
  public int Index { get; private set; }

  /// <summary>
  /// False once disposal has cleared the definition, or when no definition was set or read back.
  /// </summary>
  public bool HasBeenProperlyLoaded { get { return this.Definition != null; } }

  public BasicModuleDefinition Definition { get; private set; }

  public bool Disposed { get { return disposed; } }

  public PrerequisiteContext PrerequisiteContext
  {
    get
    {
      // Built on first access, so a module created through the parameterless path still gets a
      // context. It stays null as long as SimulationObject is null.
      if (this.prerequisiteContext == null)
      {
        this.BuildPrerequisiteContext();
      }
      return this.prerequisiteContext;
    }
  }
  #endregion

  #region Methods
  public void ResetHealth(float healthRatio)
  {
    // The ratio is clamped to [0,1] and scaled by MaximumHealth. For example, 0.5 with a maximum
    // of 200 sets base Health to 100, and 1.5 counts as 1.
    healthRatio = Mathf.Clamp01(healthRatio);
    // autoRefresh is false here, and ResetSealedProperties refreshes once afterwards.
    this.ResetSealedProperty(SimulationProperties.ShipModule.Health, healthRatio * this.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth), false);
  }

  public void ResetSealedProperties()
  {
    this.ResetHealth(1.0f);
    this.Refresh();
  }

  /// <summary>
  /// Writes only the base values of sealed properties. It returns false and changes nothing when
  /// the property is missing or not sealed.
  /// </summary>
  public bool ResetSealedProperty(StaticString propertyName, float value, bool autoRefresh = true)
  {
    var propertyWrapper = this.SimulationObject.GetProperty(propertyName);
    if (propertyWrapper != null && propertyWrapper.PropertyDescriptor.IsSealed)
    {
      this.SetPropertyBaseValue(propertyName, value);
      if (autoRefresh)
      {
        this.Refresh();
      }

      return true;
    }

    return false;
  }
  #endregion

  #region SimulationObjectWrapper
  protected override void Dispose(bool disposing)
  {
    // Repeat calls return early. disposed is set only when disposing is true.
    if (disposed)
    {
      return;
    }

    base.Dispose(disposing);

    if (disposing)
    {
      this.Definition = null;
      if (this.prerequisiteContext != null)
      {
        // Clears the registered interpreter entries, including "Module", and unlinks the
        // simulation object from the context.
        this.prerequisiteContext.InterpreterContext.Clear();
        this.prerequisiteContext.SimulationObject = null;
      }

      disposed = true;
    }
  }
  #endregion
  
  #region ISerializable
  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);

    this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);

    // The definition is written as a reference into the BasicModuleDefinition database and is
    // resolved from that database on load.
    this.Definition = (BasicModuleDefinition)serializer.SerializeElement<DatabaseElementSerializer<BasicModuleDefinition>>("ModuleReference", new DatabaseElementSerializer<BasicModuleDefinition>(this.Definition, Databases.GetDatabase<BasicModuleDefinition>()));
  }
  #endregion

  #region Private methods
  private void BuildSimulationObject()
  {
    var simulationDescriptors = Databases.GetDatabase<SimulationDescriptor>();
    SimulationDescriptor descriptor = null;
    if (simulationDescriptors.TryGetValue(basicModuleGenericSimulationClass, out descriptor))
    {
      this.SimulationObject.AddDescriptor(descriptor);
    }
    else
    {
      Diagnostics.LogError(Diagnostics.Flags.Simulation, "The descriptor '{0}' cannot be found in the database", basicModuleGenericSimulationClass);
    }

    // Module descriptors go on after the generic class. Refresh(true) runs before sealed values
    // are reset, so MaximumHealth is computed before Health is derived from it.
    foreach (SimulationDescriptor moduleDescriptor in this.Definition.GetDescriptors())
    {
      this.SimulationObject.AddDescriptor(moduleDescriptor);
    }

    this.Refresh(true);
    this.ResetSealedProperties();
  }

  private void BuildPrerequisiteContext()
  {
    if (this.SimulationObject == null)
    {
      return;
    }

    this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);
    this.prerequisiteContext.InterpreterContext.Register(new StaticString("Module"), this.SimulationObject);
  }
  #endregion
}
