using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// A variable a quest definition gives its execution tree: a whole number, a number or a text.
/// </summary>
public class QuestVariableDefinition
{
	[XmlAttribute("Name")]
	public string Name { get; set; }

	[XmlAttribute("Value")]
	public string Value { get; set; }

	public object GetValue()
	{
		int integer;
		if (int.TryParse(this.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
		{
			return integer;
		}
		float number;
		if (float.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
		{
			return number;
		}
		return this.Value;
	}
}
