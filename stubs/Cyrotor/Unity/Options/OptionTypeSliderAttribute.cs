// Stand-in for the Cyrotor framework: an option chosen on a range of numbers.
namespace Cyrotor.Unity.Options
{
	public class OptionTypeSliderAttribute : OptionTypeAttribute
	{
		public OptionTypeSliderAttribute(string name)
			: base(name)
		{
			this.MaxValue = 1f;
			this.Increment = 0.1f;
		}

		public float MinValue { get; set; }

		public float MaxValue { get; set; }

		public float Default { get; set; }

		public float Increment { get; set; }

		public bool HideDecimals { get; set; }
	}
}
