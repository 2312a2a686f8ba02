using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;

/// <summary>
/// Abstract base for node discovery events that feed scoring and honor. Subclasses supply the score
/// provider reference name. ComputeHonorGain finds the matching provider list and evaluates its
/// Honor entry for a given empire, using a static interpreter context shared by every instance.
/// </summary>
public abstract class EventGameNodeDiscovered : EventOnGameNode, IScoreProviderEvent, IHonorProviderEvent, IHonorGainProvider
{
  public EventGameNodeDiscovered(Cyrotor.Unity.Game.Empire empire, GameNode node, EntityExploration.State previousState) : base(empire, node)
  {
    this.PreviousState = previousState;
  }

  public EntityExploration.State PreviousState { get; private set; }

  public abstract StaticString ScoreProviderReferenceName { get; }

  public float ComputeHonorGain(Empire empire)
  {
    ScoreProviderListDefinition scoreProviderList = ScoreProviderEvent.GetScoreProviderListDefinition(this);

    // A missing list or an empty provider array yields zero honor.
    if (scoreProviderList == null || scoreProviderList.ScoreProviders == null || scoreProviderList.ScoreProviders.Length <= 0)
    {
      return 0f;
    }

    for (int i = 0; i < scoreProviderList.ScoreProviders.Length; i++)
    {
      ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderList.ScoreProviders[i];
      // Only the first provider whose variable is Honor is evaluated. For example, providers
      // [Score, Honor, Honor] skip index 0, evaluate index 1 and return.
      if (scoreProvider.VariableName != EventGameNodeDiscovered.Honor)
      {
        continue;
      }

      // The context is static and shared, so the lock keeps concurrent calls from mixing their
      // registered Empire. Clear afterwards removes it for the next caller.
      lock (EventGameNodeDiscovered.InterpreterContext)
      {
        EventGameNodeDiscovered.InterpreterContext.Register("Empire", empire.SimulationObject);
        float value = 0f;
        try
        {
          // A failing script or a non-float result is logged and gives zero.
          value = (float)Interpreter.Execute(scoreProvider.Tokens, EventGameNodeDiscovered.InterpreterContext);
        }
        catch (Exception exception)
        {
          Game.LogException(exception);
        }
        EventGameNodeDiscovered.InterpreterContext.Clear();
        return value;
      }
    }

    return 0f;
  }

  private static readonly InterpreterContext InterpreterContext = new InterpreterContext();

  private static readonly StaticString Honor = "Honor";

  Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
  {
    get
    {
      return base.Empire;
    }
  }

  Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
  {
    get
    {
      return base.Instigator;
    }
  }

  Cyrotor.Unity.Game.Empire IHonorProviderEvent.Empire
  {
    get
    {
      return base.Empire;
    }
  }
}
