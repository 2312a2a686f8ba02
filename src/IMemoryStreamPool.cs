/*
 * Lends memory streams tagged with a user object; they are released one at a time or all at once
 * by user.
 */
using System.IO;

public interface IMemoryStreamPool
{
	int NumberOfStreamPooled { get; }

	MemoryStream GetStream(object user);

	bool ReleaseStream(MemoryStream stream);

	int ReleaseStreams(object user);
}
