using System.Collections;

// Runs a coroutine of the game to its end, with the coroutines it yields, as the engine's loop would.
internal static class Steps
{
	internal static void Run(IEnumerator steps)
	{
		while (steps.MoveNext())
		{
			IEnumerator inner = steps.Current as IEnumerator;
			if (inner != null)
			{
				Steps.Run(inner);
			}
		}
	}
}
