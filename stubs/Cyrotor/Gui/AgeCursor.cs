// Stand-in for the framework's GUI cursor: keeps the screen point the cursor was last set to.
using UnityEngine;

public class AgeCursor
{
	public Vector2 ScreenPoint { get; set; }
}
