// The game's kinds of animation event sent to a portrait animator.
public enum AnimationEventType
{
	Trigger
}
