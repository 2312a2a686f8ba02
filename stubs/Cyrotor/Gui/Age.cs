// Stand-in for the framework's GUI diagnostics: assertions and log lines of the GUI toolkit, written to the engine log.
using UnityEngine;

public static class Age
{
	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			Debug.LogError("[Age] Assertion failed: the reference is null.");
		}
	}

	public static void LogError(string format, params object[] args)
	{
		Debug.LogError("[Age] " + ((args == null || args.Length == 0) ? format : string.Format(format, args)));
	}
}
