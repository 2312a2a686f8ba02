// Stand-in for the framework's Diagnostics.LogFormat: the layout of the log output.
namespace Cyrotor
{
	public static partial class Diagnostics
	{
		public enum LogFormat
		{
			Undefined,
			Text,
			Json,
		}
	}
}
