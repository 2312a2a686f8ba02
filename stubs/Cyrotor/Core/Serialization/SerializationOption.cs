// Stand-in for the framework's SerializationOption: hints on how an element is written.
namespace Cyrotor.Serialization
{
	public enum SerializationOption
	{
		None,
		CanBeNull,
		DefaultList,
		Inline,
		Optional,
		Parallel,
		Polymorphic,
		Shared,
		Local,
		KeysInElements,
		UnitySerializable,
		Asynchronous_WithSpecificThread_MainThread,
	}
}
