// Stand-in for the Cyrotor framework: definitions kept by name in memory, filled by hand or from XML data files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class Database<T> : IDatabase<T>
	{
		private readonly Dictionary<string, T> values = new Dictionary<string, T>();
		private readonly List<string> order = new List<string>();

		public int Count
		{
			get { return this.values.Count; }
		}

		/// <summary>
		/// The name an element is kept under: IDatatableElement.Name, else its public Name property.
		/// </summary>
		public static StaticString NameOf(T value)
		{
			IDatatableElement element = value as IDatatableElement;
			if (element != null)
			{
				return element.Name;
			}

			PropertyInfo property = value == null ? null : value.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
			if (property != null && (property.PropertyType == typeof(StaticString) || property.PropertyType == typeof(string)))
			{
				object name = property.GetValue(value, null);
				return name as StaticString ?? (name == null ? null : new StaticString((string)name));
			}

			throw new ArgumentException("A database element must have a name (" + typeof(T).Name + ").");
		}

		public bool ContainsKey(StaticString key)
		{
			return (object)key != null && this.values.ContainsKey(key.ToString());
		}

		public T GetValue(StaticString key)
		{
			T value;
			this.TryGetValue(key, out value);
			return value;
		}

		public T GetValue(StaticString key, T defaultValue)
		{
			T value;
			return this.TryGetValue(key, out value) ? value : defaultValue;
		}

		public T[] GetValues()
		{
			return this.order.Select(key => this.values[key]).ToArray();
		}

		public bool TryGetValue(StaticString key, out T value)
		{
			if ((object)key == null)
			{
				value = default(T);
				return false;
			}

			return this.values.TryGetValue(key.ToString(), out value);
		}

		public void Add(T value)
		{
			string key = Database<T>.NameOf(value).ToString();
			if (this.values.ContainsKey(key))
			{
				throw new ArgumentException("The database of " + typeof(T).Name + " already holds '" + key + "'.");
			}

			this.Touch(value);
		}

		public void Touch(T value)
		{
			string key = Database<T>.NameOf(value).ToString();
			if (!this.values.ContainsKey(key))
			{
				this.order.Add(key);
			}

			this.values[key] = value;
		}

		public bool Remove(StaticString key)
		{
			if ((object)key == null || !this.values.Remove(key.ToString()))
			{
				return false;
			}

			this.order.Remove(key.ToString());
			return true;
		}

		public bool Remove(T value)
		{
			return this.Remove(Database<T>.NameOf(value));
		}

		public void Clear()
		{
			this.values.Clear();
			this.order.Clear();
		}

		/// <summary>
		/// Reads a data file whose root holds one element per definition. An element named after one of
		/// the given types (or T) is read as that type.
		/// </summary>
		public int LoadXml(TextReader reader, params Type[] elementTypes)
		{
			Dictionary<string, Type> types = new Dictionary<string, Type>();
			types[typeof(T).Name] = typeof(T);
			foreach (Type type in elementTypes)
			{
				types[type.Name] = type;
				foreach (XmlTypeAttribute attribute in type.GetCustomAttributes(typeof(XmlTypeAttribute), false))
				{
					if (!string.IsNullOrEmpty(attribute.TypeName))
					{
						types[attribute.TypeName] = type;
					}
				}
			}

			XmlDocument document = new XmlDocument();
			document.Load(reader);
			int count = 0;
			foreach (XmlNode node in document.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}

				Type type;
				if (!types.TryGetValue(element.LocalName, out type))
				{
					type = typeof(T);
				}

				XmlSerializer serializer = new XmlSerializer(type, new XmlRootAttribute(element.LocalName));
				using (XmlNodeReader nodeReader = new XmlNodeReader(element))
				{
					T value = (T)serializer.Deserialize(nodeReader);
					DatatableElement datatableElement = value as DatatableElement;
					if (datatableElement != null)
					{
						datatableElement.PostDeserialization();
					}

					this.Touch(value);
					count++;
				}
			}

			return count;
		}

		public int LoadXmlFile(string path, params Type[] elementTypes)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				return this.LoadXml(reader, elementTypes);
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)this.GetValues()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
