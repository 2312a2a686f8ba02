using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// War points won for a war event (a round won, a system captured...), given by a formula of the
/// interpreter over the named context values.
/// </summary>
public class WarPointsRewardDefinition : DatatableElement
{
	private object[] tokens;

	[XmlElement("Formula")]
	public string Formula { get; set; }

	/// <summary>
	/// The pairs are names followed by their values, e.g. "ColonizedStarSystem", its simulation
	/// object. An empty formula is worth nothing.
	/// </summary>
	public float ComputeValue(params object[] contextPairs)
	{
		if (string.IsNullOrEmpty(this.Formula))
		{
			return 0f;
		}

		if (this.tokens == null)
		{
			this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
		}

		InterpreterContext context = new InterpreterContext();
		if (contextPairs != null)
		{
			for (int i = 0; i + 1 < contextPairs.Length; i += 2)
			{
				context.Register(new StaticString(contextPairs[i].ToString()), contextPairs[i + 1]);
			}
		}

		return Interpreter.ToFloat(Interpreter.Execute(this.tokens, context));
	}
}
