// Stand-in for the Cyrotor framework: an on/off option.
namespace Cyrotor.Unity.Options
{
	public class OptionTypeToggleAttribute : OptionTypeAttribute
	{
		public OptionTypeToggleAttribute(string name)
			: base(name)
		{
		}

		public bool Default { get; set; }
	}
}
