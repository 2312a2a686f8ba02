/*
 * Tracks one aspiration active on a population and keeps the population's simulation descriptors
 * matched to whether it is fulfilled. A new instance starts unfulfilled; InitAspirationEffects
 * adds the unfulfilled effects, RefreshAspirationFulfillment re-checks the definition's
 * fulfillment conditions and, when the result changes, swaps one effect set for the other,
 * refreshes the population and raises StatusChanged, and RemoveAspirationEffects strips the set
 * matching the current state. Loading restores only the fulfilled flag and the definition, the
 * latter looked up in the definition database, so Load must supply the population.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class PopulationActiveAspiration : IDisposable, ISerializable
{
    private bool disposed;

    public PopulationActiveAspiration(Population population, PopulationAspirationDefinition aspiration)
    {
        this.AspirationDefinition = aspiration;
        this.Population = population;
        this.IsAspirationFulfilled = false;
    }

    protected PopulationActiveAspiration()
    {
    }

    public event EventHandler<PopulationActiveAspirationStatusChangedEventArgs> StatusChanged;
    public Population Population { get; private set; }
    public PopulationAspirationDefinition AspirationDefinition { get; private set; }
    public bool IsAspirationFulfilled { get; private set; }

    /// <summary>
    /// Only drops references; descriptors already added stay on the population unless
    /// RemoveAspirationEffects runs first.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.IsAspirationFulfilled = serializer.SerializeAttribute<bool>("IsAspirationFulfilled", this.IsAspirationFulfilled);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is written as a reference into the PopulationAspirationDefinition
        // database, and the returned element is cast back to the definition when loading.
        DatabaseElementSerializer<PopulationAspirationDefinition> databaseElementSerializer = new DatabaseElementSerializer<PopulationAspirationDefinition>(this.AspirationDefinition, Databases.GetDatabase<PopulationAspirationDefinition>(false));
        this.AspirationDefinition = (PopulationAspirationDefinition)serializer.SerializeElement<DatabaseElementSerializer<PopulationAspirationDefinition>>("Aspiration", databaseElementSerializer);
    }

    public void Load(Population population)
    {
        // A null population is rejected at once instead of failing later inside the effect
        // methods.
        if (population == null)
        {
            throw new NullReferenceException("population");
        }
        this.Population = population;
    }

    /// <summary>
    /// Adds the unfulfilled set whatever the flag says, matching the state a new instance starts
    /// in; autoRefresh false leaves the population refresh to the caller so several changes can
    /// share one refresh.
    /// </summary>
    public void InitAspirationEffects(bool autoRefresh = false)
    {
        this.ApplyAspirationEffects(this.AspirationDefinition.UnfulfilledEffects);
        if (autoRefresh)
        {
            this.Population.Refresh(false);
        }
    }

    /// <summary>
    /// Removes the set that matches the current state, since only that set is applied at any time.
    /// </summary>
    public void RemoveAspirationEffects(bool autoRefresh = false)
    {
        if (!this.IsAspirationFulfilled)
        {
            this.UnapplyAspirationEffects(this.AspirationDefinition.UnfulfilledEffects);
        }
        else
        {
            this.UnapplyAspirationEffects(this.AspirationDefinition.FulfilledEffects);
        }
        if (autoRefresh)
        {
            this.Population.Refresh(false);
        }
    }

    /// <summary>
    /// Both outcomes go through SetAspirationFulfilled, which does nothing if the state is
    /// unchanged.
    /// </summary>
    public void RefreshAspirationFulfillment(PrerequisiteContext context)
    {
        if (this.AspirationDefinition.CheckFulfillmentConditions(context))
        {
            this.SetAspirationFulfilled(true);
        }
        else
        {
            this.SetAspirationFulfilled(false);
        }
    }

    private void Dispose(bool disposing)
    {
        if (!this.disposed && disposing)
        {
            this.Population = null;
            this.AspirationDefinition = null;
        }
    }

    /// <summary>
    /// When the state is unchanged it returns early, so no descriptors change, no refresh runs and
    /// no event fires. Otherwise the old set is removed before the flag flips and the new set is
    /// added after: going from unfulfilled to fulfilled removes the unfulfilled descriptors, sets
    /// the flag, adds the fulfilled ones, refreshes and raises Fulfilled.
    /// </summary>
    private void SetAspirationFulfilled(bool fulfilled)
    {
        if (this.IsAspirationFulfilled == fulfilled)
        {
            return;
        }
        if (!this.IsAspirationFulfilled)
        {
            this.UnapplyAspirationEffects(this.AspirationDefinition.UnfulfilledEffects);
        }
        else
        {
            this.UnapplyAspirationEffects(this.AspirationDefinition.FulfilledEffects);
        }
        this.IsAspirationFulfilled = fulfilled;
        if (!this.IsAspirationFulfilled)
        {
            this.ApplyAspirationEffects(this.AspirationDefinition.UnfulfilledEffects);
        }
        else
        {
            this.ApplyAspirationEffects(this.AspirationDefinition.FulfilledEffects);
        }
        this.Population.Refresh(false);
        this.OnStatusChanged();
    }

    private void ApplyAspirationEffects(PopulationAspirationEffectDefinition[] aspirationEffects)
    {
        // A null effect array counts as having no effects.
        if (aspirationEffects == null)
        {
            return;
        }
        for (int i = 0; i < aspirationEffects.Length; i++)
        {
            PopulationAspirationEffectDefinition populationAspirationEffectDefinition = aspirationEffects[i];
            foreach (SimulationDescriptor simulationDescriptor in populationAspirationEffectDefinition.GetDescriptors())
            {
                this.Population.AddDescriptor(simulationDescriptor, false);
            }
        }
    }

    private void UnapplyAspirationEffects(PopulationAspirationEffectDefinition[] aspirationEffects)
    {
        if (aspirationEffects == null)
        {
            return;
        }
        for (int i = 0; i < aspirationEffects.Length; i++)
        {
            PopulationAspirationEffectDefinition populationAspirationEffectDefinition = aspirationEffects[i];
            foreach (SimulationDescriptor simulationDescriptor in populationAspirationEffectDefinition.GetDescriptors())
            {
                this.Population.RemoveDescriptor(simulationDescriptor);
            }
        }
    }

    /// <summary>
    /// Maps the current flag to the status reported to listeners.
    /// </summary>
    private void OnStatusChanged()
    {
        PopulationActiveAspirationStatusChangedEventArgs.StatusType status = PopulationActiveAspirationStatusChangedEventArgs.StatusType.Unfulfilled;
        if (this.IsAspirationFulfilled)
        {
            status = PopulationActiveAspirationStatusChangedEventArgs.StatusType.Fulfilled;
        }
        if (this.StatusChanged != null)
        {
            this.StatusChanged(this, new PopulationActiveAspirationStatusChangedEventArgs(this, status));
        }
    }
}
