// Stand-in for the framework's IAttributesSerializer: writes a value under a name, or reads it back and returns it.
namespace Cyrotor.Serialization
{
	public interface IAttributesSerializer
	{
		Serializer.SerializationMode Mode { get; }

		T SerializeAttribute<T>(string name, T value);
	}
}
