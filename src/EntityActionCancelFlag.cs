/*
 * Holds the XML settings for cancelling entity actions: three boolean scope options and a list of
 * flag names that XML stores as one delimited string. The Flags attribute setter splits that
 * string into the list, and its getter joins the list back together with single spaces.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor;

public class EntityActionCancelFlag
{
	/// <summary>
	/// Separators accepted when parsing. The first entry, a space, is also the one used when
	/// joining.
	/// </summary>
	private static readonly char[] FlagSeparators = new char[] { ' ', ',', ';', '\t', '\r', '\n' };

	[XmlAttribute("SameContext")]
	public bool SameContext { get; private set; }

	[XmlAttribute("SameInitiator")]
	public bool SameEntity { get; private set; }

	[DefaultValue(false)]
	[XmlAttribute("SameNodeAndOnAllEmpires")]
	public bool SameNodeOnAllEmpires { get; private set; }

	[XmlIgnore]
	public List<StaticString> Flags { get; private set; }

	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			if (this.Flags == null || this.Flags.Count == 0)
			{
				return string.Empty;
			}

			// A single flag is returned as it is, through StaticString's conversion to string,
			// with no separator added.
			if (this.Flags.Count == 1)
			{
				return this.Flags[0];
			}

			StringBuilder stringBuilder = new StringBuilder();

			for (int i = 0; i < this.Flags.Count; i++)
			{
				stringBuilder.Append((string)this.Flags[i]);
				if (i < this.Flags.Count - 1)
					stringBuilder.Append(EntityActionCancelFlag.FlagSeparators[0]);
			}

			return stringBuilder.ToString();
		}
		set
		{
			// Split keeps empty entries, so "A, B" yields "A", an empty name, then "B". Null or
			// empty input gives an empty list instead.
			string[] values = string.IsNullOrEmpty(value) ? new string[0] : value.Split(EntityActionCancelFlag.FlagSeparators);
			Flags = new List<StaticString>();
			for (int i = 0; i < values.Length; i++)
			{
				Flags.Add(values[i]);
			}
		}
	}


	public override string ToString()
	{
		string result = string.Empty;

		if (this.Flags != null)
		{
			for (int i = 0; i < this.Flags.Count; i++)
			{
				// Each flag is followed by a space, so two flags give "A B " with a trailing
				// space.
				result += (string)this.Flags[i] + " ";
			}
		}

		return result;
	}
}
