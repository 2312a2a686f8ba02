/*
 * Base for auctions that score items with an expression taken from data. The ScoringFunction
 * setter tokenizes the text into reverse Polish notation once. Each ComputeSimulationScore call
 * then registers the item as the context entry in the shared interpreter context, runs those
 * tokens and expects a float back.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public abstract class BailiffSimulationAuction<T> : BailiffAuction<T> where T : IAuctionItem
{
    protected Cyrotor.Unity.Framework.InterpreterContext interpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();

    private object[] interpreterTokens;

    private string initialValue = string.Empty;

    [XmlElement]
    public string ScoringFunction
    {
        get
        {
            return this.initialValue;
        }
        set
        {
            this.initialValue = value;
            // The tokens are rebuilt each time the text is set, so they always match
            // ScoringFunction.
            this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    protected BailiffSimulationAuction()
    {
    }

    public override void PostDeserialization(BailiffDefinition bailiffDefinition)
    {
        base.PostDeserialization(bailiffDefinition);
        if (string.IsNullOrEmpty(this.ScoringFunction))
        {
            Data.LogError("The scoring function of {0} in {1} is invalid", new object[] { base.GetType(), bailiffDefinition.Name });
        }
    }

    protected virtual float ComputeSimulationScore(Cyrotor.Unity.Simulation.SimulationObject context)
    {
        // The registration replaces the previous item under the same context name, so scores have
        // to be computed one at a time.
        this.interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, context);
        object scoreResult = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
        Game.Assert(scoreResult is float, "Bailiff score calculation for '{0}' in {1} did not result in a float", new object[] {context, base.GetType()});
        return (float)scoreResult;
    }
}
