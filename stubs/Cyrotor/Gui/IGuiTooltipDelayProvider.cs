// Stand-in for the framework's GUI: a GUI service that tells how long a tooltip waits before it shows.
namespace Cyrotor.Unity.Gui
{
	public interface IGuiTooltipDelayProvider
	{
		float TooltipDelay
		{
			get;
		}
	}
}
