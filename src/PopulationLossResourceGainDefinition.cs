/*
 * Data table entry pairing a resource name with a formula. Setting Formula during XML loading also
 * tokenizes it into reverse Polish notation for FormulaTokens.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PopulationLossResourceGainDefinition : DatatableElement
{
	private string formula;

	/// <summary>
	/// String view of the StaticString ResourceName, used for XML loading.
	/// </summary>
	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return ResourceName;
		}
		private set
		{
			ResourceName = value;
		}
	}

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlElement]
	public string Formula
	{
		get
		{
			return formula;
		}
		private set
		{
			formula = value;
			FormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	public object[] FormulaTokens { get; private set; }
}
