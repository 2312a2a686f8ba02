// Stand-in for the Cyrotor framework: the named values a formula reads.
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public class InterpreterContext
	{
		/// <summary>
		/// Name under which the simulation object whose properties a formula reads is registered.
		/// </summary>
		public static readonly StaticString ContextName = new StaticString("$Context");

		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public InterpreterContext()
		{
		}

		// Lets name/value pairs stand for a context; it also makes a null argument pick the pairs
		// overload where a method takes either.
		public static implicit operator InterpreterContext(KeyValuePair<StaticString, object>[] variables)
		{
			if (variables == null)
			{
				return null;
			}
			InterpreterContext context = new InterpreterContext();
			for (int i = 0; i < variables.Length; i++)
			{
				context.Register(variables[i].Key, variables[i].Value);
			}
			return context;
		}

		public int Count
		{
			get { return this.values.Count; }
		}

		public void Register(StaticString name, object value)
		{
			this.values[name.ToString()] = value;
		}

		public bool Unregister(StaticString name)
		{
			return this.values.Remove(name.ToString());
		}

		public bool TryGetValue(string name, out object value)
		{
			return this.values.TryGetValue(name, out value);
		}

		public object GetValue(string name)
		{
			object value;
			this.values.TryGetValue(name, out value);
			return value;
		}

		public void Clear()
		{
			this.values.Clear();
		}
	}
}
