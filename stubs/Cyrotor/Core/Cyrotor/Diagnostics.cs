// Stand-in for the framework's Diagnostics: logging and assertions written to the console; a failed assertion logs, never throws.
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;

namespace Cyrotor
{
	public static partial class Diagnostics
	{
		private static readonly object SyncRoot = new object();

		public static event Action<LogType, Flags, string> MessageLogged;

		public static int ErrorCount { get; private set; }

		public static int WarningCount { get; private set; }

		public static int FailedAssertionCount { get; private set; }

		public static void Log(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Log, Flags.None, Diagnostics.Format(format, args), null);
		}

		public static void Log(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Log, flags, Diagnostics.Format(format, args), null);
		}

		public static void LogWarning(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Warning, Flags.None, Diagnostics.Format(format, args), null);
		}

		public static void LogWarning(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Warning, flags, Diagnostics.Format(format, args), null);
		}

		public static void LogError(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Error, Flags.None, Diagnostics.Format(format, args), null);
		}

		public static void LogError(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Error, flags, Diagnostics.Format(format, args), null);
		}

		public static void LogException(System.Exception exception)
		{
			Diagnostics.LogException(Flags.None, exception);
		}

		public static void LogException(Flags flags, System.Exception exception)
		{
			Diagnostics.LogInternal(LogType.Exception, flags, exception == null ? "(null exception)" : exception.ToString(), null);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Diagnostics.AssertionFailed("Assertion failed.");
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Diagnostics.AssertionFailed("Assertion failed: " + Diagnostics.Format(format, args));
			}
		}

		public static void AssertNotNull(object value)
		{
			if (value == null)
			{
				Diagnostics.AssertionFailed("Assertion failed: value is null.");
			}
		}

		public static void AssertNotNull(object value, string format, params object[] args)
		{
			if (value == null)
			{
				Diagnostics.AssertionFailed("Assertion failed (value is null): " + Diagnostics.Format(format, args));
			}
		}

		public static void LogInternal(LogType logType, Flags flags, string message, StackFrame[] stackFrames)
		{
			StringBuilder text = new StringBuilder();
			text.Append('[').Append(logType).Append(']');
			if (flags != Flags.None)
			{
				text.Append('[').Append(flags).Append(']');
			}

			text.Append(' ').Append(message);
			if (stackFrames != null && stackFrames.Length > 0 && stackFrames[0].GetMethod() != null)
			{
				System.Reflection.MethodBase method = stackFrames[0].GetMethod();
				text.Append(" (at ").Append(method.DeclaringType != null ? method.DeclaringType.Name + "." : string.Empty).Append(method.Name).Append(')');
			}

			lock (Diagnostics.SyncRoot)
			{
				switch (logType)
				{
					case LogType.Error:
					case LogType.Exception:
					case LogType.Assert:
						Diagnostics.ErrorCount++;
						Console.Error.WriteLine(text.ToString());
						break;
					case LogType.Warning:
						Diagnostics.WarningCount++;
						Console.Error.WriteLine(text.ToString());
						break;
					default:
						Console.WriteLine(text.ToString());
						break;
				}
			}

			Action<LogType, Flags, string> handler = Diagnostics.MessageLogged;
			if (handler != null)
			{
				handler(logType, flags, message);
			}
		}

		private static void AssertionFailed(string message)
		{
			lock (Diagnostics.SyncRoot)
			{
				Diagnostics.FailedAssertionCount++;
			}

			Diagnostics.LogInternal(LogType.Assert, Flags.None, message, new StackTrace(2, false).GetFrames());
		}

		private static string Format(string format, object[] args)
		{
			if (format == null)
			{
				return string.Empty;
			}

			if (args == null || args.Length == 0)
			{
				return format;
			}

			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}
	}
}
