// Stand-in for the Unity engine: Debug writes log messages to the console.
namespace UnityEngine
{
	using System;

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Console.Error.WriteLine("Error: " + string.Format(format, args));
		}
	}
}
