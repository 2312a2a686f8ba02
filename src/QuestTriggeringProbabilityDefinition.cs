using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// How likely a quest of a sub-category is to start for an empire: a base probability, and how
/// much of it comes back each turn after a quest of the sub-category has started. Both are
/// formulas read against the empire's simulation object.
/// </summary>
public class QuestTriggeringProbabilityDefinition : DatatableElement
{
	private object[] baseProbabilityTokens;

	private object[] refillPerTurnTokens;

	[XmlAttribute("BaseProbability")]
	public string BaseProbability { get; set; }

	[XmlAttribute("RefillPerTurn")]
	public string RefillPerTurn { get; set; }

	// Clamped to [0, 1].
	public float GetBaseProbability(InterpreterContext context, Empire empire)
	{
		if (this.baseProbabilityTokens == null)
		{
			this.baseProbabilityTokens = Interpreter.TokenizeToReversePolishNotation(this.BaseProbability);
		}
		return Math.Max(0f, Math.Min(1f, QuestTriggeringProbabilityDefinition.Evaluate(this.baseProbabilityTokens, context)));
	}

	public float GetRefillPerTurn(InterpreterContext context)
	{
		if (this.refillPerTurnTokens == null)
		{
			this.refillPerTurnTokens = Interpreter.TokenizeToReversePolishNotation(this.RefillPerTurn);
		}
		return QuestTriggeringProbabilityDefinition.Evaluate(this.refillPerTurnTokens, context);
	}

	private static float Evaluate(object[] tokens, InterpreterContext context)
	{
		if (tokens == null || tokens.Length == 0)
		{
			return 0f;
		}
		return Convert.ToSingle(Interpreter.Execute(tokens, context));
	}
}
