/*
 * Evaluates the formula held as element text into a float for one named resource. GetAmount turns
 * the formula into reverse Polish notation tokens on its first call and keeps them, so later calls
 * only execute those tokens against the given context. GetAmounts does this for a whole array and
 * keeps the input order.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// An amount of one resource given by a formula (the element text), worked out in a context.
/// </summary>
public class ResourceProviderDefinition
{
	private object[] formulaTokens;

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}

		set
		{
			this.Name = value;
		}
	}

	[XmlText]
	public string Formula { get; set; }

	/// <summary>
	/// A null array gives null, not an empty array; otherwise there is one name and amount pair per
	/// provider, at the same index.
	/// </summary>
	public static Pair<StaticString, float>[] GetAmounts(ResourceProviderDefinition[] resources, InterpreterContext context)
	{
		if (resources == null)
		{
			return null;
		}

		Pair<StaticString, float>[] amounts = new Pair<StaticString, float>[resources.Length];
		for (int index = 0; index < resources.Length; index++)
		{
			amounts[index] = new Pair<StaticString, float>(resources[index].Name, resources[index].GetAmount(context));
		}

		return amounts;
	}

	public float GetAmount(InterpreterContext context)
	{
		if (this.formulaTokens == null)
		{
			this.formulaTokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
		}

		return Interpreter.ToFloat(Interpreter.Execute(this.formulaTokens, context));
	}
}
