// Stand-in for the framework's keyboard-lighting palettes: a palette kept in its own database.
namespace Cyrotor.Unity.Gui
{
	public class PaletteChroma : Palette
	{
	}
}
