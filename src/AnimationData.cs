// The game's animation event sent to a portrait: a named animator parameter and its kind.
public class AnimationData
{
	public string Name { get; set; }

	public AnimationEventType Type { get; set; }
}
