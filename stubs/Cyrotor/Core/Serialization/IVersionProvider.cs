// Stand-in for the framework's IVersionProvider: tells a serialized object the version its data was written with.
namespace Cyrotor.Serialization
{
	public interface IVersionProvider
	{
		uint GetVersionNumber();
	}
}
