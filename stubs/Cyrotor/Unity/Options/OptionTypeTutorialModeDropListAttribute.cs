// Stand-in for the Cyrotor framework: the option that picks the tutorial mode.
namespace Cyrotor.Unity.Options
{
	public class OptionTypeTutorialModeDropListAttribute : OptionTypeAttribute
	{
		public OptionTypeTutorialModeDropListAttribute(string name)
			: base(name)
		{
		}
	}
}
