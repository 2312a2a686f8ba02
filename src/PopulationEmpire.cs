/*
 * Wraps an empire-wide population in its own simulation object. Construction binds it to the
 * empire. The base build then runs, after which the descriptor of each political trait in the
 * population definition is added. The simulation is refreshed once if any trait descriptor was
 * added, and active aspirations are always refreshed. Serialization and disposal go through the
 * base population.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

public class PopulationEmpire : Population
{
  private static readonly StaticString SimulationClass = new StaticString("ClassPopulationEmpire");
  private Empire empire;

  public PopulationEmpire(Empire empire, PopulationDefinition populationDefinition)
    : base((SimulationObjectWrapper) empire, populationDefinition, true)
  {
  }

  protected PopulationEmpire()
  {
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
  }

  public override StaticString DefaultSimulationClass
  {
    get
    {
      return SimulationClass;
    }
  }

  public Empire Empire
  {
    get
    {
      // The cast result is cached on first success; if the parent is not an Empire the field stays
      // null and the cast is retried on every read.
      if (this.empire == null)
        this.empire = this.ParentObject as Empire;
      return this.empire;
    }
  }

  protected override void Dispose(bool disposing)
  {
    // Returns before calling the base when already disposed or when called from a finalizer.
    if (this.disposed || !disposing)
      return;
    base.Dispose(disposing);
  }

  protected override void CreateSimulationObject()
  {
    // The simulation object name is the fixed prefix plus the affinity, so an affinity "Foo" gives
    // "PopulationEmpireFoo".
    this.SimulationObject = new SimulationObject(new StaticString("PopulationEmpire" + (string) this.Affinity));
  }

  protected override void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
  {
    base.BuildSimulationObject(parentObject, populationDefinition, doBind);
    // Records whether any descriptor was added, so one refresh covers all of them after the loop
    // instead of one per trait.
    bool addedTraitDescriptor = false;
    if (this.PopulationDefinition.PopulationPoliticalTraitDefinitions != null)
    {
      for (int index = 0; index < this.PopulationDefinition.PopulationPoliticalTraitDefinitions.Length; ++index)
      {
        PopulationPoliticalTraitDefinition traitDefinition = this.PopulationDefinition.PopulationPoliticalTraitDefinitions[index];
        // A null descriptor is logged and skipped, so the remaining traits are still applied.
        if (traitDefinition.Descriptor != null)
        {
          this.AddDescriptor(traitDefinition.Descriptor, false);
          addedTraitDescriptor = true;
        }
        else
          Diagnostics.LogWarning(Diagnostics.Flags.GameData, "Empire population '{0}' has an null political trait descriptor in '{1}'.", (object) this.PopulationDefinition.Name, (object) traitDefinition.Name);
      }
    }
    else
      Diagnostics.LogWarning(Diagnostics.Flags.GameData, "Empire population '{0}' has no political trait references.", (object) this.PopulationDefinition.Name);
    // Aspirations are refreshed even when no trait was added or the trait array is missing.
    if (addedTraitDescriptor)
      this.Refresh(true);
    this.RefreshActiveAspirations();
  }
}
