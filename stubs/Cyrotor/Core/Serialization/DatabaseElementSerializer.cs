// Stand-in for the framework's DatabaseElementSerializer: writes a database element by its name and finds it again in its database on read.
using Cyrotor.Unity.Framework;

namespace Cyrotor.Serialization
{
	public class DatabaseElementSerializer<T> : ISerializable where T : class
	{
		private readonly IDatabase<T> database;

		public DatabaseElementSerializer()
		{
		}

		public DatabaseElementSerializer(T element, IDatabase<T> database)
		{
			this.Element = element;
			this.database = database;
		}

		public T Element { get; private set; }

		public static implicit operator T(DatabaseElementSerializer<T> serializer)
		{
			return serializer == null ? null : serializer.Element;
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			IDatatableElement datatableElement = this.Element as IDatatableElement;
			string name = datatableElement != null && datatableElement.Name != null ? datatableElement.Name.ToString() : null;
			name = serializer.SerializeAttribute<string>("Name", name);
			if (serializer.Mode == Serializer.SerializationMode.Read)
			{
				T element = null;
				if (!string.IsNullOrEmpty(name) && this.database != null)
				{
					this.database.TryGetValue(name, out element);
				}

				this.Element = element;
			}
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
