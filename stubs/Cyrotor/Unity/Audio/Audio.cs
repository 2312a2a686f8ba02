// Stand-in for the Cyrotor framework: log helpers of the audio layer and the names of the audio module events.
using System;
using System.Globalization;

namespace Cyrotor.Unity.Audio
{
	public static class Audio
	{
		public static void LogWarning(string format, params object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			Console.Error.WriteLine("[Audio warning] " + message);
		}

		public static class ModuleEvents
		{
			public static readonly StaticString ElectionStart = new StaticString("ElectionStart");
			public static readonly StaticString ElectionStop = new StaticString("ElectionStop");
		}
	}
}
