// Stand-in for the Cyrotor framework: the option that picks the empire colour palette.
namespace Cyrotor.Unity.Options
{
	public class OptionTypeEmpireColorPaletteDropListAttribute : OptionTypeAttribute
	{
		public OptionTypeEmpireColorPaletteDropListAttribute(string name)
			: base(name)
		{
		}
	}
}
