// Stand-in for the framework's StaticString: an interned string, compared by value through a shared handle.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cyrotor
{
	public sealed class StaticString : IComparable, IComparable<StaticString>, IEquatable<StaticString>, IXmlSerializable
	{
		public static readonly StaticString Empty;

		private static readonly object SyncRoot = new object();
		private static readonly Dictionary<string, int> HandlesByValue = new Dictionary<string, int>(StringComparer.Ordinal);
		private static readonly List<string> ValuesByHandle = new List<string>();

		static StaticString()
		{
			StaticString.ValuesByHandle.Add(string.Empty);
			StaticString.HandlesByValue.Add(string.Empty, 0);
			StaticString.Empty = new StaticString(string.Empty);
		}

		// For the XML reader, which then reads the text of the element.
		public StaticString()
			: this(string.Empty)
		{
		}

		public StaticString(string value)
		{
			this.Value = value ?? string.Empty;
			this.Handle = StaticString.Intern(this.Value);
		}

		public int Handle { get; private set; }

		public string Value { get; private set; }

		public int Length
		{
			get
			{
				return this.Value.Length;
			}
		}

		public static bool IsNullOrEmpty(StaticString value)
		{
			return value == null || value.Handle == 0;
		}

		public static bool Exists(string value)
		{
			if (value == null)
			{
				return false;
			}

			lock (StaticString.SyncRoot)
			{
				return StaticString.HandlesByValue.ContainsKey(value);
			}
		}

		public static string GetStringFromHandle(int handle)
		{
			lock (StaticString.SyncRoot)
			{
				if (handle < 0 || handle >= StaticString.ValuesByHandle.Count)
				{
					return null;
				}

				return StaticString.ValuesByHandle[handle];
			}
		}

		public static int Compare(StaticString left, StaticString right)
		{
			if (object.ReferenceEquals(left, right))
			{
				return 0;
			}

			if (left is null)
			{
				return -1;
			}

			if (right is null)
			{
				return 1;
			}

			return string.CompareOrdinal(left.Value, right.Value);
		}

		public static implicit operator StaticString(string value)
		{
			return value == null ? null : new StaticString(value);
		}

		public static implicit operator string(StaticString value)
		{
			return value?.Value;
		}

		public static bool operator ==(StaticString left, StaticString right)
		{
			if (object.ReferenceEquals(left, right))
			{
				return true;
			}

			if (left is null || right is null)
			{
				return false;
			}

			return left.Handle == right.Handle;
		}

		public static bool operator !=(StaticString left, StaticString right)
		{
			return !(left == right);
		}

		public int CompareHandleTo(int handle)
		{
			return this.Handle.CompareTo(handle);
		}

		public string ConvertToString()
		{
			return this.Value;
		}

		public int CompareTo(StaticString other)
		{
			return StaticString.Compare(this, other);
		}

		public int CompareTo(object obj)
		{
			return StaticString.Compare(this, obj as StaticString ?? (obj as string));
		}

		public bool Equals(StaticString other)
		{
			return !(other is null) && other.Handle == this.Handle;
		}

		public override bool Equals(object obj)
		{
			StaticString other = obj as StaticString;
			if (!(other is null))
			{
				return other.Handle == this.Handle;
			}

			string text = obj as string;
			return text != null && string.Equals(text, this.Value, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}

		public override string ToString()
		{
			return this.Value;
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			this.Value = reader.ReadElementContentAsString() ?? string.Empty;
			this.Handle = StaticString.Intern(this.Value);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteString(this.Value);
		}

		private static int Intern(string value)
		{
			lock (StaticString.SyncRoot)
			{
				int handle;
				if (!StaticString.HandlesByValue.TryGetValue(value, out handle))
				{
					handle = StaticString.ValuesByHandle.Count;
					StaticString.ValuesByHandle.Add(value);
					StaticString.HandlesByValue.Add(value, handle);
				}

				return handle;
			}
		}
	}
}
