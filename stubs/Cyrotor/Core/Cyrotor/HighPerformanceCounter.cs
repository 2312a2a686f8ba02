// Stand-in for the framework's high-resolution timer, over the system stopwatch.
using System.Diagnostics;

namespace Cyrotor
{
	public class HighPerformanceCounter
	{
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public void Stop()
		{
			this.stopwatch.Stop();
		}
	}
}
