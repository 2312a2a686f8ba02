// Stand-in for the framework's XML serializer: writes values, serializable objects and collections as an XML tree and reads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Cyrotor.Serialization
{
	public class XmlTreeSerializer : Serializer, IAttributesSerializer, IElementsSerializer, IVersionProvider
	{
		private const string ItemName = "Item";
		private const string KeyName = "Key";
		private const string ValueName = "Value";
		private const string NullName = "Null";
		private const string TypeName = "Type";
		private const string VersionName = "Version";

		private uint version;

		private XmlTreeSerializer(XElement element, SerializationMode mode, uint version)
		{
			this.Element = element;
			this.Mode = mode;
			this.version = version;
		}

		public XElement Element { get; private set; }

		public SerializationMode Mode { get; private set; }

		public static XElement Write<T>(string name, T value)
		{
			XmlTreeSerializer serializer = new XmlTreeSerializer(new XElement("Root"), SerializationMode.Write, 0u);
			serializer.SerializeElement<T>(name, value);
			return serializer.Element.Elements().First();
		}

		public static T Read<T>(XElement element)
		{
			XElement root = new XElement("Root", element);
			XmlTreeSerializer serializer = new XmlTreeSerializer(root, SerializationMode.Read, 0u);
			return serializer.SerializeElement<T>(element.Name.LocalName, default(T));
		}

		// Reads the element into the object given (a new one when it is of another type).
		public static T Read<T>(XElement element, T existing)
		{
			XElement root = new XElement("Root", element);
			XmlTreeSerializer serializer = new XmlTreeSerializer(root, SerializationMode.Read, 0u);
			return serializer.SerializeElement<T>(element.Name.LocalName, existing);
		}

		public uint GetVersionNumber()
		{
			return this.version;
		}

		public T SerializeAttribute<T>(string name, T value)
		{
			if (this.Mode == SerializationMode.Write)
			{
				if (value != null)
				{
					this.Element.SetAttributeValue(name, XmlTreeSerializer.ToText(value, typeof(T)));
				}

				return value;
			}

			XAttribute attribute = this.Element.Attribute(name);
			return attribute == null ? value : (T)XmlTreeSerializer.FromText(attribute.Value, typeof(T));
		}

		public T SerializeElement<T>(string name, T value, params SerializationOption[] options)
		{
			if (this.Mode == SerializationMode.Write)
			{
				this.Element.Add(this.WriteValue(name, value, typeof(T)));
				return value;
			}

			XElement child = this.Element.Element(name);
			return child == null ? value : (T)this.ReadValue(child, typeof(T), value);
		}

		public T[] SerializeElement<T>(string name, T[] values, params SerializationOption[] options)
		{
			return this.SerializeElement<T>(name, values, XmlTreeSerializer.ItemName, options);
		}

		public T[] SerializeElement<T>(string name, T[] values, string itemName, params SerializationOption[] options)
		{
			List<T> list = this.SerializeElement<T>(name, values == null ? null : new List<T>(values), itemName, options);
			return list == null ? null : list.ToArray();
		}

		public List<T> SerializeElement<T>(string name, List<T> values, params SerializationOption[] options)
		{
			return this.SerializeElement<T>(name, values, XmlTreeSerializer.ItemName, options);
		}

		public List<T> SerializeElement<T>(string name, List<T> values, string itemName, params SerializationOption[] options)
		{
			if (this.Mode == SerializationMode.Write)
			{
				XElement element = new XElement(name);
				if (values == null)
				{
					element.SetAttributeValue(XmlTreeSerializer.NullName, true);
				}
				else
				{
					foreach (T item in values)
					{
						element.Add(this.WriteValue(itemName, item, typeof(T)));
					}
				}

				this.Element.Add(element);
				return values;
			}

			XElement child = this.Element.Element(name);
			if (child == null)
			{
				return values;
			}

			if (child.Attribute(XmlTreeSerializer.NullName) != null)
			{
				return null;
			}

			List<T> result = values ?? new List<T>();
			result.Clear();
			foreach (XElement item in child.Elements(itemName))
			{
				result.Add((T)this.ReadValue(item, typeof(T), null));
			}

			return result;
		}

		public Dictionary<TKey, TValue> SerializeElement<TKey, TValue>(string name, Dictionary<TKey, TValue> values, params SerializationOption[] options)
		{
			if (this.Mode == SerializationMode.Write)
			{
				XElement element = new XElement(name);
				if (values == null)
				{
					element.SetAttributeValue(XmlTreeSerializer.NullName, true);
				}
				else
				{
					foreach (KeyValuePair<TKey, TValue> pair in values)
					{
						element.Add(new XElement(XmlTreeSerializer.ItemName, this.WriteValue(XmlTreeSerializer.KeyName, pair.Key, typeof(TKey)), this.WriteValue(XmlTreeSerializer.ValueName, pair.Value, typeof(TValue))));
					}
				}

				this.Element.Add(element);
				return values;
			}

			XElement child = this.Element.Element(name);
			if (child == null)
			{
				return values;
			}

			if (child.Attribute(XmlTreeSerializer.NullName) != null)
			{
				return null;
			}

			Dictionary<TKey, TValue> result = values ?? new Dictionary<TKey, TValue>();
			result.Clear();
			foreach (XElement item in child.Elements(XmlTreeSerializer.ItemName))
			{
				TKey key = (TKey)this.ReadValue(item.Element(XmlTreeSerializer.KeyName), typeof(TKey), null);
				TValue value = (TValue)this.ReadValue(item.Element(XmlTreeSerializer.ValueName), typeof(TValue), null);
				result[key] = value;
			}

			return result;
		}

		public void Skip(string name)
		{
		}

		private static bool IsText(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(StaticString) || type == typeof(Guid) || XmlTreeSerializer.FindConversion(type, false) != null;
		}

		private static MethodInfo FindConversion(Type type, bool fromText)
		{
			foreach (Type primitive in new[] { typeof(ulong), typeof(long), typeof(uint), typeof(int), typeof(string) })
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if (method.Name != "op_Implicit" && method.Name != "op_Explicit")
					{
						continue;
					}

					ParameterInfo[] parameters = method.GetParameters();
					if (fromText && method.ReturnType == type && parameters[0].ParameterType == primitive)
					{
						return method;
					}

					if (!fromText && method.ReturnType == primitive && parameters[0].ParameterType == type)
					{
						return method;
					}
				}
			}

			return null;
		}

		private static string ToText(object value, Type declaredType)
		{
			if (value == null)
			{
				return null;
			}

			Type type = value.GetType();
			if (type == typeof(StaticString) || type == typeof(string) || type.IsEnum || type == typeof(Guid))
			{
				return value.ToString();
			}

			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			MethodInfo conversion = XmlTreeSerializer.FindConversion(type, false);
			if (conversion != null)
			{
				return Convert.ToString(conversion.Invoke(null, new[] { value }), CultureInfo.InvariantCulture);
			}

			if (value is Type)
			{
				return ((Type)value).AssemblyQualifiedName;
			}

			// Any other value (a struct such as a GalaxyPosition) is written as its element's XML.
			return new XmlTreeSerializer(null, SerializationMode.Write, 0u).WriteValue(XmlTreeSerializer.ValueName, value, declaredType).ToString(SaveOptions.DisableFormatting);
		}

		private static object FromText(string text, Type type)
		{
			Type underlying = Nullable.GetUnderlyingType(type) ?? type;
			if (underlying == typeof(string))
			{
				return text;
			}

			if (underlying == typeof(StaticString))
			{
				return new StaticString(text);
			}

			if (underlying.IsEnum)
			{
				return Enum.Parse(underlying, text);
			}

			if (underlying == typeof(Guid))
			{
				return Guid.Parse(text);
			}

			if (underlying.IsPrimitive || underlying == typeof(decimal))
			{
				return Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
			}

			MethodInfo conversion = XmlTreeSerializer.FindConversion(underlying, true);
			if (conversion != null)
			{
				Type source = conversion.GetParameters()[0].ParameterType;
				object primitive = source == typeof(string) ? text : Convert.ChangeType(text, source, CultureInfo.InvariantCulture);
				return conversion.Invoke(null, new[] { primitive });
			}

			if (underlying == typeof(Type))
			{
				return Type.GetType(text, true);
			}

			return new XmlTreeSerializer(null, SerializationMode.Read, 0u).ReadValue(XElement.Parse(text), type, null);
		}

		private XElement WriteValue(string name, object value, Type declaredType)
		{
			XElement element = new XElement(name);
			if (value == null)
			{
				element.SetAttributeValue(XmlTreeSerializer.NullName, true);
				return element;
			}

			Type type = value.GetType();
			if (type != declaredType && !declaredType.IsValueType && (Nullable.GetUnderlyingType(declaredType) == null))
			{
				element.SetAttributeValue(XmlTreeSerializer.TypeName, type.AssemblyQualifiedName);
			}

			if (XmlTreeSerializer.IsText(type))
			{
				element.Value = XmlTreeSerializer.ToText(value, type);
				return element;
			}

			ISerializable serializable = value as ISerializable;
			if (serializable != null)
			{
				SerializationVersionAttribute attribute = (SerializationVersionAttribute)Attribute.GetCustomAttribute(type, typeof(SerializationVersionAttribute), true);
				uint typeVersion = attribute == null ? 0u : attribute.Version;
				element.SetAttributeValue(XmlTreeSerializer.VersionName, typeVersion);
				XmlTreeSerializer nested = new XmlTreeSerializer(element, SerializationMode.Write, typeVersion);
				serializable.SerializeAttributes(nested, nested);
				serializable.SerializeElements(nested, nested);
				return element;
			}

			Type[] dictionaryArguments = XmlTreeSerializer.DictionaryArguments(type);
			if (dictionaryArguments != null)
			{
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					element.Add(new XElement(XmlTreeSerializer.ItemName, this.WriteValue(XmlTreeSerializer.KeyName, entry.Key, dictionaryArguments[0]), this.WriteValue(XmlTreeSerializer.ValueName, entry.Value, dictionaryArguments[1])));
				}

				return element;
			}

			IEnumerable sequence = value as IEnumerable;
			if (sequence != null && type.IsGenericType)
			{
				Type[] arguments = type.GetGenericArguments();
				foreach (object item in sequence)
				{
					element.Add(this.WriteValue(XmlTreeSerializer.ItemName, item, arguments.Length == 1 ? arguments[0] : typeof(object)));
				}

				return element;
			}

			foreach (MemberInfo member in XmlTreeSerializer.DataMembers(type))
			{
				element.Add(this.WriteValue(member.Name, XmlTreeSerializer.GetMember(member, value), XmlTreeSerializer.MemberType(member)));
			}

			return element;
		}

		private object ReadValue(XElement element, Type declaredType, object existing)
		{
			if (element == null || element.Attribute(XmlTreeSerializer.NullName) != null)
			{
				return declaredType.IsValueType && Nullable.GetUnderlyingType(declaredType) == null ? Activator.CreateInstance(declaredType) : null;
			}

			Type type = declaredType;
			XAttribute typeAttribute = element.Attribute(XmlTreeSerializer.TypeName);
			if (typeAttribute != null)
			{
				type = Type.GetType(typeAttribute.Value, false) ?? declaredType;
			}

			if (XmlTreeSerializer.IsText(type))
			{
				return XmlTreeSerializer.FromText(element.Value, type);
			}

			object instance = existing != null && type.IsInstanceOfType(existing) ? existing : Activator.CreateInstance(type, true);
			ISerializable serializable = instance as ISerializable;
			if (serializable != null)
			{
				XAttribute versionAttribute = element.Attribute(XmlTreeSerializer.VersionName);
				uint elementVersion = versionAttribute == null ? 0u : uint.Parse(versionAttribute.Value, CultureInfo.InvariantCulture);
				XmlTreeSerializer nested = new XmlTreeSerializer(element, SerializationMode.Read, elementVersion);
				serializable.SerializeAttributes(nested, nested);
				serializable.SerializeElements(nested, nested);
				return serializable;
			}

			Type[] dictionaryArguments = XmlTreeSerializer.DictionaryArguments(type);
			if (dictionaryArguments != null)
			{
				IDictionary dictionary = (IDictionary)instance;
				dictionary.Clear();
				foreach (XElement item in element.Elements(XmlTreeSerializer.ItemName))
				{
					dictionary[this.ReadValue(item.Element(XmlTreeSerializer.KeyName), dictionaryArguments[0], null)] = this.ReadValue(item.Element(XmlTreeSerializer.ValueName), dictionaryArguments[1], null);
				}

				return dictionary;
			}

			IList list = instance as IList;
			if (list != null && type.IsGenericType)
			{
				Type itemType = type.GetGenericArguments()[0];
				list.Clear();
				foreach (XElement item in element.Elements(XmlTreeSerializer.ItemName))
				{
					list.Add(this.ReadValue(item, itemType, null));
				}

				return list;
			}

			foreach (MemberInfo member in XmlTreeSerializer.DataMembers(type))
			{
				XElement child = element.Element(member.Name);
				if (child != null)
				{
					XmlTreeSerializer.SetMember(member, instance, this.ReadValue(child, XmlTreeSerializer.MemberType(member), XmlTreeSerializer.GetMember(member, instance)));
				}
			}

			return instance;
		}

		// The key and value types of a dictionary (a Dictionary<,> or a class deriving from one), else null.
		private static Type[] DictionaryArguments(Type type)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				if (current.IsGenericType && current.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					return current.GetGenericArguments();
				}
			}

			return null;
		}

		private static IEnumerable<MemberInfo> DataMembers(Type type)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!field.IsInitOnly)
				{
					yield return field;
				}
			}

			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
				{
					yield return property;
				}
			}
		}

		private static Type MemberType(MemberInfo member)
		{
			FieldInfo field = member as FieldInfo;
			return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static object GetMember(MemberInfo member, object instance)
		{
			FieldInfo field = member as FieldInfo;
			return field != null ? field.GetValue(instance) : ((PropertyInfo)member).GetValue(instance, null);
		}

		private static void SetMember(MemberInfo member, object instance, object value)
		{
			FieldInfo field = member as FieldInfo;
			if (field != null)
			{
				field.SetValue(instance, value);
			}
			else
			{
				((PropertyInfo)member).SetValue(instance, value, null);
			}
		}
	}
}
