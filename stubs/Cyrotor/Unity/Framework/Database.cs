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

				T value = (T)Database<T>.ReadElement(type, element);
				DatatableElement datatableElement = value as DatatableElement;
				if (datatableElement != null)
				{
					datatableElement.PostDeserialization();
				}

				this.Touch(value);
				count++;
			}

			return count;
		}

		// Reads an element as the given type: its attributes and child elements set the members of the same
		// name (or named by XmlAttribute/XmlElement/XmlArray); only what the file holds is read.
		private static object ReadElement(Type type, XmlElement element)
		{
			if (Database<T>.IsText(type))
			{
				return Database<T>.ReadText(type, element.InnerText);
			}

			// An abstract item names its class as XmlSerializer does, in xsi:type.
			string typeName = element.GetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance");
			if ((type.IsAbstract || type.IsInterface) && !string.IsNullOrEmpty(typeName))
			{
				Type derived = type.Assembly.GetType(typeName);
				if (derived != null && type.IsAssignableFrom(derived))
				{
					type = derived;
				}
			}

			object value = Activator.CreateInstance(type, true);
			foreach (XmlAttribute attribute in element.Attributes)
			{
				MemberInfo member = Database<T>.FindMember(type, attribute.LocalName, true);
				if (member != null)
				{
					Database<T>.SetMember(value, member, Database<T>.ReadText(Database<T>.MemberType(member), attribute.Value));
				}
			}

			MemberInfo textMember = Database<T>.FindTextMember(type);
			if (textMember != null && Database<T>.IsText(Database<T>.MemberType(textMember)))
			{
				string text = string.Empty;
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node is XmlText || node is XmlCDataSection)
					{
						text += node.Value;
					}
				}

				if (text.Trim().Length > 0)
				{
					Database<T>.SetMember(value, textMember, Database<T>.ReadText(Database<T>.MemberType(textMember), text));
				}
			}

			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				MemberInfo member = child == null ? null : Database<T>.FindMember(type, child.LocalName, false);
				if (member == null)
				{
					continue;
				}

				Type memberType = Database<T>.MemberType(member);
				Type itemType = Database<T>.ItemType(memberType);
				if (itemType == null)
				{
					Database<T>.SetMember(value, member, Database<T>.ReadElement(memberType, child));
					continue;
				}

				// [XmlElement] on a list: each element is an item; otherwise the element holds the items.
				List<object> items = new List<object>();
				if (member.IsDefined(typeof(XmlElementAttribute), false))
				{
					items.Add(Database<T>.ReadElement(Database<T>.ItemTypeOf(member, child.LocalName, itemType), child));
				}
				else
				{
					foreach (XmlNode itemNode in child.ChildNodes)
					{
						XmlElement itemElement = itemNode as XmlElement;
						if (itemElement != null)
						{
							items.Add(Database<T>.ReadElement(Database<T>.ItemTypeOf(member, itemElement.LocalName, itemType), itemElement));
						}
					}
				}

				Database<T>.AddItems(value, member, memberType, itemType, items);
			}

			return value;
		}

		private static bool IsText(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(StaticString) || type == typeof(decimal) || type == typeof(Tags);
		}

		private static object ReadText(Type type, string text)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			text = text == null ? string.Empty : text.Trim();
			if (type == typeof(string))
			{
				return text;
			}

			if (type == typeof(StaticString))
			{
				return new StaticString(text);
			}

			if (type == typeof(Tags))
			{
				return new Tags(text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, text.Replace(' ', ','), true);
			}

			if (type == typeof(bool))
			{
				return XmlConvert.ToBoolean(text.ToLowerInvariant());
			}

			if (!Database<T>.IsText(type))
			{
				return null;
			}

			return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static MemberInfo FindMember(Type type, string name, bool attribute)
		{
			MemberInfo byName = null;
			foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				PropertyInfo property = member as PropertyInfo;
				if (property == null ? !(member is FieldInfo) : property.GetIndexParameters().Length > 0)
				{
					continue;
				}

				if (member.IsDefined(typeof(XmlIgnoreAttribute), true))
				{
					continue;
				}

				if (attribute)
				{
					XmlAttributeAttribute named = (XmlAttributeAttribute)Attribute.GetCustomAttribute(member, typeof(XmlAttributeAttribute));
					if (named != null && (named.AttributeName == name || (string.IsNullOrEmpty(named.AttributeName) && member.Name == name)))
					{
						return member;
					}
				}
				else
				{
					foreach (XmlElementAttribute named in member.GetCustomAttributes(typeof(XmlElementAttribute), true))
					{
						if (named.ElementName == name)
						{
							return member;
						}
					}

					XmlArrayAttribute array = (XmlArrayAttribute)Attribute.GetCustomAttribute(member, typeof(XmlArrayAttribute));
					if (array != null && array.ElementName == name)
					{
						return member;
					}
				}

				if (member.Name == name && byName == null)
				{
					byName = member;
				}
			}

			return byName;
		}

		// The member that [XmlText] marks takes the element's own text.
		private static MemberInfo FindTextMember(Type type)
		{
			foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				if ((member is PropertyInfo || member is FieldInfo) && Attribute.IsDefined(member, typeof(XmlTextAttribute), true))
				{
					return member;
				}
			}

			return null;
		}

		private static Type MemberType(MemberInfo member)
		{
			PropertyInfo property = member as PropertyInfo;
			return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
		}

		// The item type of an array or list, null for anything else.
		private static Type ItemType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}

			return null;
		}

		private static Type ItemTypeOf(MemberInfo member, string elementName, Type itemType)
		{
			foreach (XmlElementAttribute named in member.GetCustomAttributes(typeof(XmlElementAttribute), true))
			{
				if (named.ElementName == elementName && named.Type != null)
				{
					return named.Type;
				}
			}

			foreach (XmlArrayItemAttribute named in member.GetCustomAttributes(typeof(XmlArrayItemAttribute), true))
			{
				if (named.ElementName == elementName && named.Type != null)
				{
					return named.Type;
				}
			}

			return itemType;
		}

		private static void AddItems(object owner, MemberInfo member, Type memberType, Type itemType, List<object> items)
		{
			object current = member is PropertyInfo ? ((PropertyInfo)member).GetValue(owner, null) : ((FieldInfo)member).GetValue(owner);
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			if (current != null)
			{
				foreach (object item in (IEnumerable)current)
				{
					list.Add(item);
				}
			}

			foreach (object item in items)
			{
				list.Add(item);
			}

			object result = list;
			if (memberType.IsArray)
			{
				Array array = Array.CreateInstance(itemType, list.Count);
				list.CopyTo(array, 0);
				result = array;
			}

			Database<T>.SetMember(owner, member, result);
		}

		private static void SetMember(object owner, MemberInfo member, object value)
		{
			PropertyInfo property = member as PropertyInfo;
			if (property != null && !property.CanWrite && property.DeclaringType != property.ReflectedType)
			{
				// A private setter is only seen from the class that declares the property.
				property = property.DeclaringType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) ?? property;
			}

			if (property == null)
			{
				((FieldInfo)member).SetValue(owner, value);
			}
			else if (property.CanWrite)
			{
				property.SetValue(owner, value, null);
			}
			else
			{
				IList list = property.GetValue(owner, null) as IList;
				if (list != null && value is IList && !object.ReferenceEquals(list, value))
				{
					list.Clear();
					foreach (object item in (IList)value)
					{
						list.Add(item);
					}
				}
			}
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
