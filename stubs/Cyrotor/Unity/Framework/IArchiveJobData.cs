// Stand-in for the Cyrotor framework: what a save job hands to each provider (streams to fill, files to add).
using System.IO;

namespace Cyrotor.Unity.Framework
{
	public interface IArchiveJobData
	{
		MemoryStream GetStream();

		void AddOperation(string fileName, MemoryStream stream);

		void UpdateProcessedProviders(ArchiveJob.DataProviders provider);
	}
}
