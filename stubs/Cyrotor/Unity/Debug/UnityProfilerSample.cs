// Stand-in for the Cyrotor framework: a named profiler scope; nothing is profiled here.
using System;

namespace Cyrotor.Unity.Debug
{
	public class UnityProfilerSample : IDisposable
	{
		public UnityProfilerSample(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }

		public void Dispose()
		{
		}
	}
}
