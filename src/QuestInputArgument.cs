/*
 * Holds a variable name read from data and, after the owning node's Initialize, the QuestVariable
 * of that name; only the name is saved. Values are read through TryConvert or
 * TryGetEnumerableValue. Both treat a missing variable, a null object and QuestVariable.Null
 * alike, as no value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A quest node input: the name of a quest variable, bound to that variable when the node is
/// initialized.
/// </summary>
public class QuestInputArgument : ISerializable
{
	public QuestInputArgument()
	{
	}

	public QuestInputArgument(StaticString varName, QuestVariable variable)
	{
		this.VarName = varName;
		this.Variable = variable;
	}

	public StaticString VarName { get; set; }

	public QuestVariable Variable { get; private set; }

	public bool IsValid
	{
		get
		{
			return this.Variable != null;
		}
	}

	public bool TryGetValue<T>(out T value)
	{
		return QuestInputArgument.TryConvert<T>(this.Variable, out value);
	}

	// Two unset variables count as equal.
	public bool HasSameValue(QuestInputArgument other)
	{
		object value = (this.Variable != null) ? this.Variable.Object : null;
		object otherValue = (other != null && other.Variable != null) ? other.Variable.Object : null;
		if (value == QuestVariable.Null)
		{
			value = null;
		}
		if (otherValue == QuestVariable.Null)
		{
			otherValue = null;
		}
		return object.Equals(value, otherValue);
	}

	// A variable holding one T counts as a sequence of one.
	public bool TryGetEnumerableValue<T>(out IEnumerable<T> values)
	{
		values = null;
		if (this.Variable == null || this.Variable.Object == null || this.Variable.Object == QuestVariable.Null)
		{
			return false;
		}
		if (this.Variable.Object is IEnumerable<T>)
		{
			values = (IEnumerable<T>)this.Variable.Object;
			return true;
		}
		if (this.Variable.Object is T)
		{
			values = new T[] { (T)this.Variable.Object };
			return true;
		}
		IEnumerable enumerable = this.Variable.Object as IEnumerable;
		// When T is char, a string is already caught above as IEnumerable<char>. For any other T,
		// a string is refused rather than walked character by character.
		if (enumerable == null || this.Variable.Object is string)
		{
			return false;
		}
		List<T> list = new List<T>();
		foreach (object item in enumerable)
		{
			// A single element of another type fails the whole read, and no partial list is
			// returned.
			if (!(item is T))
			{
				return false;
			}
			list.Add((T)item);
		}
		values = list;
		return true;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.VarName = serializer.SerializeAttribute<StaticString>("VarName", this.VarName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	internal static bool TryConvert<T>(QuestVariable variable, out T value)
	{
		value = default(T);
		if (variable == null || variable.Object == null || variable.Object == QuestVariable.Null)
		{
			return false;
		}
		if (variable.Object is T)
		{
			value = (T)variable.Object;
			return true;
		}
		// ChangeType is tried only when both the value and T are IConvertible. For example, an int
		// variable holding 3, read as float, gives 3.0. A format or cast failure gives false.
		if (variable.Object is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
		{
			try
			{
				value = (T)Convert.ChangeType(variable.Object, typeof(T));
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (InvalidCastException)
			{
				return false;
			}
		}
		// The last resort for strings: any other object gives its ToString text.
		if (typeof(T) == typeof(string))
		{
			value = (T)(object)variable.Object.ToString();
			return true;
		}
		return false;
	}
}
