// Stand-in for the rendering service contexts of the game's views (numbered after the renderer contexts None and Battle).
public enum GameServiceID
{
	None,
	GalaxyView = 2,
}
