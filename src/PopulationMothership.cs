/*
 * Star-system population whose count can be set directly: SetCount writes the count base value,
 * then refreshes the simulation.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class PopulationMothership : PopulationStarSystem
{
  public PopulationMothership(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition)
    : base(parentObject, populationDefinition)
  {
  }

  protected PopulationMothership()
  {
  }
  
  public void SetCount(int populationCount)
  {
    this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float) populationCount);
    this.Refresh(false);
  }
}
