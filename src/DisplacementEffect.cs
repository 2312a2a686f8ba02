/*
 * Records a displacement effect: its definition, the turn it started and how many turns it lasts.
 * It is saved with the two integers as attributes and the definition as a database element
 * reference.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

public class DisplacementEffect : ISerializable
{
    /// <summary>
    /// The start turn is read from the end turn service at construction, so the effect begins on
    /// the current turn.
    /// </summary>
    public DisplacementEffect(DisplacementEffectDefinition definition, int duration)
    {
        var endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        this.Definition = definition;
        this.Duration = duration;
        this.StartTurn = endTurnService.Turn;
    }

    /// <summary>
    /// Leaves every property at its default until serialization fills it.
    /// </summary>
    protected DisplacementEffect() { }
    
    public DisplacementEffectDefinition Definition { get; private set; }
    public int StartTurn { get; private set; }
    public int Duration { get; private set; }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.StartTurn = serializer.SerializeAttribute("StartTurn", this.StartTurn);
        this.Duration = serializer.SerializeAttribute("Duration", this.Duration);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is written and read by its database entry, and Element returns the
        // resolved definition after loading.
        var definitionSerializer = new DatabaseElementSerializer<DisplacementEffectDefinition>(this.Definition, Databases.GetDatabase<DisplacementEffectDefinition>(false));
		definitionSerializer = serializer.SerializeElement("Definition", definitionSerializer);
		this.Definition = definitionSerializer.Element;

		Game.AssertNotNull(this.Definition);
    }
}
