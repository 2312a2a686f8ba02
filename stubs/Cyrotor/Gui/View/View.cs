// Stand-in for the framework's view diagnostics: assertions and log lines of the view layer, written to the engine log.
using System;
using UnityEngine;

public static class View
{
	public static void Assert(bool condition)
	{
		if (!condition)
		{
			Debug.LogError("[View] Assertion failed.");
		}
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			Debug.LogError("[View] Assertion failed: " + View.Format(format, args));
		}
	}

	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			Debug.LogError("[View] Assertion failed: the reference is null.");
		}
	}

	public static void AssertNotNull<T>(T objectReference) where T : class
	{
		View.AssertNotNull((object)objectReference);
	}

	public static void AssertNotNull(object objectReference, string format, params object[] args)
	{
		if (objectReference == null)
		{
			Debug.LogError("[View] Assertion failed: " + View.Format(format, args));
		}
	}

	public static void Log(string format, params object[] args)
	{
		Debug.Log("[View] " + View.Format(format, args));
	}

	public static void LogWarning(string format, params object[] args)
	{
		Debug.Log("[View] Warning: " + View.Format(format, args));
	}

	public static void LogError(string format, params object[] args)
	{
		Debug.LogError("[View] " + View.Format(format, args));
	}

	private static string Format(string format, object[] args)
	{
		if (format == null)
		{
			return string.Empty;
		}

		return (args == null || args.Length == 0) ? format : string.Format(format, args);
	}
}
