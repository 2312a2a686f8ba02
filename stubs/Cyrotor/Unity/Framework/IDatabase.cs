// Stand-in for the Cyrotor framework: a database of definitions reached by name.
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public interface IDatabase<T> : IEnumerable<T>
	{
		int Count { get; }

		bool ContainsKey(StaticString key);

		T GetValue(StaticString key);

		T GetValue(StaticString key, T defaultValue);

		T[] GetValues();

		bool TryGetValue(StaticString key, out T value);

		void Touch(T value);

		bool Remove(StaticString key);

		bool Remove(T value);
	}
}
