// The game's receiver of animation data (the animator of a portrait model).
public interface IAnimationDataReceiver
{
}
