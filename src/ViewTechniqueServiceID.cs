// Stand-in for the rendering service contexts of the view techniques.
public enum ViewTechniqueServiceID
{
	None,
	StarSystem = 5,
}
