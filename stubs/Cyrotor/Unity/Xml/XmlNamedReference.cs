// Stand-in for the Cyrotor framework: a reference by name, in a data file, to an element of a database.
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Xml
{
	public class XmlNamedReference
	{
		public XmlNamedReference()
		{
		}

		public XmlNamedReference(StaticString name)
		{
			this.Name = name;
		}

		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return (object)this.Name == null ? null : this.Name.ToString(); }
			set { this.Name = value == null ? null : new StaticString(value); }
		}

		public static implicit operator StaticString(XmlNamedReference reference)
		{
			return reference == null ? null : reference.Name;
		}

		public static implicit operator string(XmlNamedReference reference)
		{
			return reference == null ? null : reference.XmlSerializableName;
		}

		public static implicit operator XmlNamedReference(StaticString name)
		{
			return (object)name == null ? null : new XmlNamedReference(name);
		}

		/// <summary>
		/// The element named by the reference, from the database of T; read once into the cache.
		/// </summary>
		public static T GetInstanceFromXmlReference<T>(XmlNamedReference reference, ref T cache) where T : class
		{
			if (cache == null && reference != null && (object)reference.Name != null)
			{
				IDatabase<T> database = Databases.GetDatabase<T>(false);
				if (database != null)
				{
					database.TryGetValue(reference.Name, out cache);
				}
			}

			return cache;
		}

		/// <summary>
		/// The elements named by the references that the database of T holds, in order; read once into the cache.
		/// </summary>
		public static T[] GetInstancesFromXmlReferences<T>(XmlNamedReference[] references, ref T[] cache) where T : class
		{
			if (cache == null)
			{
				System.Collections.Generic.List<T> values = new System.Collections.Generic.List<T>();
				IDatabase<T> database = Databases.GetDatabase<T>(false);
				if (references != null && database != null)
				{
					foreach (XmlNamedReference reference in references)
					{
						T value;
						if (reference != null && (object)reference.Name != null && database.TryGetValue(reference.Name, out value))
						{
							values.Add(value);
						}
					}
				}

				cache = values.ToArray();
			}

			return cache;
		}

		public override string ToString()
		{
			return this.XmlSerializableName;
		}
	}
}
