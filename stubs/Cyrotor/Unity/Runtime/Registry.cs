// Stand-in for the Cyrotor framework: the settings registry, path -> value, read from an XML settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Cyrotor.Unity.Runtime
{
	public class Registry
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);

		public int Count
		{
			get { return this.values.Count; }
		}

		public static object ConvertValue(string text, Type type)
		{
			if (type == typeof(string))
			{
				return text;
			}

			if (type == typeof(StaticString))
			{
				return new StaticString(text);
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, text.Trim(), true);
			}

			if (type == typeof(bool))
			{
				string trimmed = text.Trim();
				if (trimmed == "1")
				{
					return true;
				}

				if (trimmed == "0")
				{
					return false;
				}

				return bool.Parse(trimmed);
			}

			return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
		}

		public static string FormatValue(object value)
		{
			if (value == null)
			{
				return null;
			}

			IFormattable formattable = value as IFormattable;
			if (formattable != null)
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}

			return value.ToString();
		}

		public bool ContainsKey(StaticString path)
		{
			return (object)path != null && this.values.ContainsKey(path.ToString());
		}

		/// <summary>
		/// The text stored at the path, or null when there is none.
		/// </summary>
		public string GetValue(StaticString path)
		{
			string text;
			return ((object)path != null && this.values.TryGetValue(path.ToString(), out text)) ? text : null;
		}

		public T GetValue<T>(StaticString path)
		{
			return this.GetValue<T>(path, default(T));
		}

		public T GetValue<T>(StaticString path, T defaultValue)
		{
			T value;
			return this.TryGetValue<T>(path, out value) ? value : defaultValue;
		}

		public bool TryGetValue<T>(StaticString path, out T value)
		{
			string text;
			if ((object)path != null && this.values.TryGetValue(path.ToString(), out text) && text != null)
			{
				try
				{
					value = (T)Registry.ConvertValue(text, typeof(T));
					return true;
				}
				catch (FormatException)
				{
				}
				catch (ArgumentException)
				{
				}
				catch (InvalidCastException)
				{
				}
				catch (OverflowException)
				{
				}
			}

			value = default(T);
			return false;
		}

		/// <summary>
		/// Reads a list written "a;b;c" (commas also separate). The default text is read the same way
		/// when the path has no value.
		/// </summary>
		public T[] GetArrayValue<T>(StaticString path, string defaultValue)
		{
			string text;
			if ((object)path == null || !this.values.TryGetValue(path.ToString(), out text) || string.IsNullOrEmpty(text))
			{
				text = defaultValue;
			}

			if (string.IsNullOrEmpty(text))
			{
				return new T[0];
			}

			string[] parts = text.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
			List<T> result = new List<T>(parts.Length);
			foreach (string part in parts)
			{
				result.Add((T)Registry.ConvertValue(part, typeof(T)));
			}

			return result.ToArray();
		}

		public void SetValue<T>(StaticString path, T value)
		{
			this.values[path.ToString()] = Registry.FormatValue(value);
		}

		public bool Remove(StaticString path)
		{
			return this.values.Remove(path.ToString());
		}

		public void Clear()
		{
			this.values.Clear();
		}

		/// <summary>
		/// Reads a settings file: nested elements give the path ("Gameplay/Empire/X"), the text of a
		/// leaf element its value. Attributes of an element are read as children of it.
		/// </summary>
		public void Load(TextReader reader)
		{
			XmlDocument document = new XmlDocument();
			document.Load(reader);
			foreach (XmlNode child in document.DocumentElement.ChildNodes)
			{
				this.Load(child, string.Empty);
			}
		}

		/// <summary>
		/// Writes the values whose path starts with one of the prefixes as a settings file Load reads
		/// back: each part of a path an element.
		/// </summary>
		public void SaveFile(string path, params string[] prefixes)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("Registry");
			document.AppendChild(root);
			foreach (KeyValuePair<string, string> pair in this.values)
			{
				if (!Array.Exists(prefixes, prefix => pair.Key.StartsWith(prefix, StringComparison.Ordinal)))
				{
					continue;
				}

				XmlElement element = root;
				foreach (string part in pair.Key.Split('/'))
				{
					XmlElement child = element[part];
					if (child == null)
					{
						child = document.CreateElement(part);
						element.AppendChild(child);
					}

					element = child;
				}

				element.InnerText = pair.Value;
			}

			document.Save(path);
		}

		public void LoadFile(string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				this.Load(reader);
			}
		}

		private void Load(XmlNode node, string prefix)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				return;
			}

			string path = prefix.Length == 0 ? element.LocalName : prefix + "/" + element.LocalName;
			foreach (XmlAttribute attribute in element.Attributes)
			{
				this.values[path + "/" + attribute.LocalName] = attribute.Value;
			}

			bool hasChildElements = false;
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child is XmlElement)
				{
					hasChildElements = true;
					this.Load(child, path);
				}
			}

			if (!hasChildElements)
			{
				this.values[path] = element.InnerText;
			}
		}
	}
}
