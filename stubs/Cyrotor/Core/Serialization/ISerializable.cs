// Stand-in for the framework's ISerializable: an object that writes and reads its attributes and elements.
namespace Cyrotor.Serialization
{
	public interface ISerializable
	{
		void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);

		void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);
	}
}
