using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// What changing a play of the deck costs: one resource, by a formula from the runtime registry.
/// </summary>
public class EncounterPlayDeckCost : ICost
{
	private object[] formulaTokens;

	public EncounterPlayDeckCost(StaticString resourceName, string formula)
	{
		this.ResourceName = resourceName;
		this.Formula = formula;
		this.formulaTokens = string.IsNullOrEmpty(formula) ? null : Interpreter.TokenizeToReversePolishNotation(formula);
	}

	public string Formula { get; private set; }

	public bool Instant
	{
		get
		{
			return true;
		}
	}

	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	public StaticString ResourceName { get; private set; }

	public float GetValue(InterpreterContext context = null)
	{
		if (this.formulaTokens == null)
		{
			return 0f;
		}

		return Interpreter.ToFloat(Interpreter.Execute(this.formulaTokens, context));
	}
}
