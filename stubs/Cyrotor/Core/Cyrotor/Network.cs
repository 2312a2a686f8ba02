// Stand-in for the framework's Network log: Diagnostics messages on the network channel.
namespace Cyrotor
{
	public static class Network
	{
		public static void Log(string format, params object[] args)
		{
			Diagnostics.Log(Diagnostics.Flags.Network, format, args);
		}

		public static void LogWarning(string format, params object[] args)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Network, format, args);
		}

		public static void LogError(string format, params object[] args)
		{
			Diagnostics.LogError(Diagnostics.Flags.Network, format, args);
		}

		public static void LogException(System.Exception exception)
		{
			Diagnostics.LogException(Diagnostics.Flags.Network, exception);
		}

		public static void Assert(bool condition)
		{
			Diagnostics.Assert(condition);
		}
	}
}
