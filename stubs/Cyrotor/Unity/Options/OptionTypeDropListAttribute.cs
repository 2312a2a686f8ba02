// Stand-in for the Cyrotor framework: an option chosen in a list of named values ("A,B,C").
namespace Cyrotor.Unity.Options
{
	public class OptionTypeDropListAttribute : OptionTypeAttribute
	{
		public OptionTypeDropListAttribute(string name, string values)
			: base(name)
		{
			this.Values = string.IsNullOrEmpty(values) ? new string[0] : values.Split(',');
		}

		public string[] Values { get; private set; }
	}
}
