// Stand-in for the framework's tooltip: marks the window that shows tooltips.
namespace Cyrotor.Unity.Gui
{
	public interface IGuiTooltipWindow
	{
	}
}
