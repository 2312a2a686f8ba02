// Stand-in for the Cyrotor framework: a save job, which waits for each of its data providers.
using System;

namespace Cyrotor.Unity.Framework
{
	public class ArchiveJob
	{
		[Flags]
		public enum DataProviders
		{
			None = 0,
			AI = 1
		}
	}
}
