// The game's line of one player's loading status in the loading window.
public class PlayerLoadStatus : GuiBehaviour
{
	public AgePrimitiveLabel PlayerTitle;

	public AgePrimitiveLabel PlayerStatus;
}
