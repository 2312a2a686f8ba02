// Stand-in for the framework's Coroutine: runs an enumerator step by step (nested enumerators first) when its owner calls Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Cyrotor
{
	public class Coroutine
	{
		private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
		private readonly EventHandler<CoroutineExceptionEventArgs> exceptionHandler;

		private Coroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler)
		{
			if (enumerator != null)
			{
				this.enumerators.Push(enumerator);
			}

			this.exceptionHandler = exceptionHandler;
		}

		public bool IsFinished
		{
			get
			{
				return this.enumerators.Count == 0;
			}
		}

		public bool IsSuspended { get; set; }

		public Exception LastException { get; private set; }

		public static Coroutine StartCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
		{
			return new Coroutine(enumerator, exceptionHandler);
		}

		public static IEnumerator WaitForSeconds(float seconds)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (stopwatch.Elapsed.TotalSeconds < seconds)
			{
				yield return null;
			}
		}

		public static IEnumerator WaitForNumberOfFrames(uint frames)
		{
			for (uint frame = 0; frame < frames; frame++)
			{
				yield return null;
			}
		}

		public void Run()
		{
			if (this.IsSuspended)
			{
				return;
			}

			while (this.enumerators.Count > 0)
			{
				IEnumerator current = this.enumerators.Peek();
				bool moved;
				try
				{
					moved = current.MoveNext();
				}
				catch (Exception exception)
				{
					this.enumerators.Clear();
					this.LastException = exception;
					if (this.exceptionHandler != null)
					{
						this.exceptionHandler(this, new CoroutineExceptionEventArgs(exception));
					}
					else
					{
						Diagnostics.LogException(exception);
					}

					return;
				}

				if (!moved)
				{
					this.enumerators.Pop();
					continue;
				}

				IEnumerator nested = current.Current as IEnumerator;
				if (nested != null)
				{
					this.enumerators.Push(nested);
					continue;
				}

				Coroutine other = current.Current as Coroutine;
				if (other != null && !other.IsFinished)
				{
					this.enumerators.Push(Coroutine.WaitFor(other));
				}

				return;
			}
		}

		public void RunUntilIsFinished()
		{
			while (!this.IsFinished && !this.IsSuspended)
			{
				this.Run();
			}
		}

		private static IEnumerator WaitFor(Coroutine other)
		{
			while (!other.IsFinished)
			{
				other.Run();
				if (!other.IsFinished)
				{
					yield return null;
				}
			}
		}
	}
}
