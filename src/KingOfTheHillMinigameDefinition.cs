/*
 * Definition for king-of-the-hill minigames that scores a docked fleet by running the
 * FleetScoreFormula through the Interpreter. Tokens converts the formula to reverse Polish
 * notation once and caches it. GetScore evaluates those tokens in one static context shared by all
 * definitions, which is locked for the length of each evaluation.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class KingOfTheHillMinigameDefinition : MinigameDefinition
{
    private static InterpreterContext interpreterContext;

    private object[] tokens;

    public KingOfTheHillMinigameDefinition()
    {
    }

    [XmlIgnore]
    public object[] Tokens
    {
        get
        {
            // If tokenization fails, the error is logged and tokens stays null, so the next access
            // tries again.
            if (tokens == null)
            {
                try
                {
                    tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
                }
                catch (Exception exception)
                {
                    Game.LogException(exception);
                }
            }
            return this.tokens;
        }
    }
    
    [XmlElement("FleetScoreFormula")]
    public string Formula { get; private set; }
    
    [XmlElement("GuiNumberOfTurns")]
    public string GuiNumberOfTurns { get; private set; }
    
    public float GetScore(Fleet fleet)
    {
        if (KingOfTheHillMinigameDefinition.interpreterContext == null)
            KingOfTheHillMinigameDefinition.interpreterContext = new InterpreterContext();
        lock (KingOfTheHillMinigameDefinition.interpreterContext)
        {
            // The context is cleared first so that no variable from a previous fleet leaks into
            // this evaluation; the formula sees the fleet as Context.
            KingOfTheHillMinigameDefinition.interpreterContext.Clear();
            KingOfTheHillMinigameDefinition.interpreterContext.Register("Context", fleet.SimulationObject);
            try
            {
                return (float)Interpreter.Execute(this.Tokens, KingOfTheHillMinigameDefinition.interpreterContext);
            }
            catch (Exception exception)
            {
                // Any evaluation error is logged, and the fleet then scores 0.
                Game.LogException(exception);
            }
        }
        return 0;
    }

    public override Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions)
    {
        return new KingOfTheHillMinigame(guid, this, nodePositions);
    }
}
