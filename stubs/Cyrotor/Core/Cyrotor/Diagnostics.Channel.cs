// Stand-in for the framework's Diagnostics.Channel: named log channels, the same values as the flags.
namespace Cyrotor
{
	public static partial class Diagnostics
	{
		public static class Channel
		{
			public const Flags Server = Flags.Server;
		}
	}
}
