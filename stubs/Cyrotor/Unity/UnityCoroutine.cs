// Stand-in for the Cyrotor framework: runs a coroutine on a component and hands an exception it throws to a callback.
using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity
{
	public static class UnityCoroutine
	{
		public static UnityEngine.Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionCallback = null)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			return owner.StartCoroutine(UnityCoroutine.Guard(owner, routine, exceptionCallback));
		}

		private static IEnumerator Guard(MonoBehaviour owner, IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionCallback)
		{
			while (true)
			{
				object current;
				try
				{
					if (!routine.MoveNext())
					{
						yield break;
					}

					current = routine.Current;
				}
				catch (Exception exception)
				{
					if (exceptionCallback == null)
					{
						throw;
					}

					exceptionCallback(owner, new CoroutineExceptionEventArgs(exception));
					yield break;
				}

				yield return current;
			}
		}
	}
}
