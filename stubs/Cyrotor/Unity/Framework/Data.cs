// Stand-in for the Cyrotor framework: log and assert helpers for the data layer; they write to the error output.
using System;
using System.Globalization;

namespace Cyrotor.Unity.Framework
{
	public static class Data
	{
		public static int ErrorCount { get; private set; }

		public static void Log(string format, params object[] args)
		{
			Data.Write("Data", format, args);
		}

		public static void LogWarning(string format, params object[] args)
		{
			Data.Write("Data warning", format, args);
		}

		public static void LogError(string format, params object[] args)
		{
			Data.ErrorCount++;
			Data.Write("Data error", format, args);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Data.LogError("Assertion failed.");
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Data.LogError(format, args);
			}
		}

		public static void AssertNotNull(object value)
		{
			if (value == null)
			{
				Data.LogError("A value is null.");
			}
		}

		private static void Write(string category, string format, object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			Console.Error.WriteLine("[" + category + "] " + message);
		}
	}
}
