// Stand-in for the framework's IElementsSerializer: writes an element (value, object or collection) under a name, or reads it back and returns it.
using System.Collections.Generic;

namespace Cyrotor.Serialization
{
	public interface IElementsSerializer
	{
		Serializer.SerializationMode Mode { get; }

		T SerializeElement<T>(string name, T value, params SerializationOption[] options);

		T[] SerializeElement<T>(string name, T[] values, params SerializationOption[] options);

		T[] SerializeElement<T>(string name, T[] values, string itemName, params SerializationOption[] options);

		List<T> SerializeElement<T>(string name, List<T> values, params SerializationOption[] options);

		List<T> SerializeElement<T>(string name, List<T> values, string itemName, params SerializationOption[] options);

		Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string name, Dictionary<TKey, TValue> values, params SerializationOption[] options);

		void Skip(string name);
	}
}
