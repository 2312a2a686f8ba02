using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A cost in one resource worked out by a formula, paid by the empire which provides the term. The
/// formula reads the reference empire's properties, and the two sides' under $Provider and $Receiver
/// (e.g. "$Receiver.EmpireMoney * 0.1").
/// </summary>
public class DiplomaticCustomCost : IDiplomaticCost
{
	public static readonly StaticString ProviderContextName = new StaticString("$Provider");

	public static readonly StaticString ReceiverContextName = new StaticString("$Receiver");

	private string formula = string.Empty;

	private object[] formulaTokens = new object[0];

	[XmlIgnore]
	public StaticString ResourceName { get; set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return (object)this.ResourceName == null ? null : this.ResourceName.ToString();
		}

		set
		{
			this.ResourceName = value == null ? null : new StaticString(value);
		}
	}

	[XmlAttribute("Formula")]
	public string Formula
	{
		get
		{
			return this.formula;
		}

		set
		{
			this.formula = value;
			this.formulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	public float GetValueFor(Empire empire, DiplomaticTerm diplomaticTerm)
	{
		return this.GetValueFor(empire, empire, diplomaticTerm.EmpireWhichProposes, diplomaticTerm.EmpireWhichReceives);
	}

	/// <summary>
	/// A formula that fails is logged and costs nothing.
	/// </summary>
	public float GetValueFor(Empire reference, Empire evaluator, Empire provider, Empire receiver)
	{
		if (evaluator != provider || reference == null)
		{
			return 0f;
		}

		InterpreterContext context = new InterpreterContext();
		context.Register(InterpreterContext.ContextName, reference.SimulationObject);
		if (provider != null)
		{
			context.Register(DiplomaticCustomCost.ProviderContextName, provider.SimulationObject);
		}

		if (receiver != null)
		{
			context.Register(DiplomaticCustomCost.ReceiverContextName, receiver.SimulationObject);
		}

		try
		{
			return Interpreter.ToFloat(Interpreter.Execute(this.formulaTokens, context));
		}
		catch (Exception exception)
		{
			Cyrotor.Diagnostics.LogError("The diplomatic cost formula '{0}' failed.", this.formula);
			Cyrotor.Diagnostics.LogException(exception);
			return 0f;
		}
	}
}
