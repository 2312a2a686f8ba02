/*
 * Tracks, per empire index, how far each empire has explored one entity, as an ordered State value
 * that only rises. SetState ignores any state that is not above the current one. On a rise it
 * raises OnStateChanged with the old and new states and the entity attached by Load; before Load
 * or after Release that entity is null. The states array is sized by empire count at construction
 * and replaced wholesale on deserialization.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using System;
using System.Linq;

public class EntityExploration : ISerializable
{
    /// <summary>
    /// Member order matters: SetState compares states numerically, so later members count as
    /// further progress.
    /// </summary>
    public enum State : byte
    {
        Unrevealed,
        Localized,
        Identified,
        PartiallyRevealed,
        Revealed,
        Owned,
    }

    private IExplorableEntity gameEntity;

    private State[] states;

    public event EventHandler<EntityExplorationStateChangedEventArgs> OnStateChanged;

    public EntityExploration(int empireCount)
    {
        this.states = new State[empireCount];
    }

    /// <summary>
    /// With four or more slots, the last two empire indices start at the given state; with three or
    /// fewer, every slot starts Unrevealed. For four empires, indices 2 and 3 get it.
    /// </summary>
    public EntityExploration(int empireCount, State lesserAndPirateState) : this(empireCount)
    {
        if (states.Length > 3)
        {
            this.states[states.Length - 1] = lesserAndPirateState;
            this.states[states.Length - 2] = lesserAndPirateState;
        }
    }

    protected EntityExploration()
    {
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.states = serializer.SerializeElement<State>("States", this.states, "State");
        serializer.Skip("Undiscoverables"); // kept for backward compatibility
    }

    /// <summary>
    /// Asserts only the upper bound; the array access itself rejects negative indices.
    /// </summary>
    public State this[int empireIndex] { get { Game.Assert(empireIndex < states.Length); return this.states[empireIndex]; } }

    public State this[Empire empire] { get { return this.GetState(empire); } }

    public void Load(IExplorableEntity gameEntity)
    {
        this.gameEntity = gameEntity;
    }

    public void Release()
    {
        this.gameEntity = null;
    }

    public State GetState(Cyrotor.Unity.Game.Empire empire)
    {
        Game.AssertNotNull(empire);
        return this.GetState(empire.Index);
    }

    public State GetState(int empireIndex)
    {
        Game.AssertNotNull(this.states);
        Game.Assert(empireIndex < this.states.Length);
        return this.states[empireIndex];
    }

    public void SetState(Empire empire, State state)
    {
        Game.AssertNotNull(this.states);
        Game.AssertNotNull(empire);
        Game.Assert(empire.Index < this.states.Length);

        var previousState = this.states[empire.Index];
        // A lower or equal state returns with no change and no event; for example, Revealed
        // followed by Localized stays Revealed.
        if (state <= previousState)
            return;

        this.states[empire.Index] = state;

        if (this.OnStateChanged != null)
            this.OnStateChanged(this, new EntityExplorationStateChangedEventArgs(this.gameEntity, empire, state, previousState));
    }

    // Returns the states as an array based on empires index.
    public State[] GetCurrentStates()
    {
        // Returns the live array, not a copy, so writes through it bypass SetState's rising rule
        // and its event.
        return this.states;
    }

    public override string ToString()
    {
        // One character per empire, taken from the first letter of each state name; for example,
        // Unrevealed, Revealed, Owned gives URO.
        return this.states.Aggregate(string.Empty, (current, t) => current + t.ToString()[0]);
    }
}

/// <summary>
/// Describes one rise in exploration state: the entity, the empire, the new state and the prior
/// state.
/// </summary>
public class EntityExplorationStateChangedEventArgs : EventArgs
{
    public EntityExplorationStateChangedEventArgs(IExplorableEntity gameEntity, Empire empire, EntityExploration.State state, EntityExploration.State previousState)
    {
        this.GameEntity = gameEntity;
        this.Empire = empire;
        this.State = state;
        this.PreviousState = previousState;
    }

    public IExplorableEntity GameEntity { get; private set; }

    public Empire Empire { get; private set; }

    public EntityExploration.State State { get; private set; }

    public EntityExploration.State PreviousState { get; private set; }
}
