/*
 * Holds the attacking and defending sides of one war, answers which side and role an empire has,
 * and moves both sides' war exhaust by their capped war points lead. All side lookups share one
 * predicate search that tries attackers before defenders. The forced truce's dust tribute amount
 * and duration run registry formulas through statically cached tokens and one locked interpreter
 * context, with fixed fallbacks.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;

/// <summary>
/// A war between two groups of empires, with how long it has lasted and the forced truce under
/// way; saved with its groups, LoadGame finds their empires again.
/// </summary>
public class WarInstance : IGameEntity, IDisposable, ISerializable
{
	/// <summary>
	/// Bounds a side's war points trend, and with it the most ApplyWarPointsTrendsOnWarExhaust can
	/// move its war exhaust in one call.
	/// </summary>
	public const float WarExhaustTrendCap = 10f;

	/// <summary>
	/// Registry paths of the two tribute formulas; while a value is empty the fallback is returned
	/// and the path is read again on the next call.
	/// </summary>
	private const string DustTributeAmountKey = "Gameplay/Diplomacy/WarInstance/ForcedTruce/DustTributeAmount";

	private const string DustTributeDurationKey = "Gameplay/Diplomacy/WarInstance/ForcedTruce/DustTributeDuration";

	/// <summary>
	/// Shared by both formulas and used as their lock; variables registered for one call stay in it
	/// until the next call overwrites them.
	/// </summary>
	private static InterpreterContext dustTributeInterpreterContext;

	private static object[] dustTributeAmountTokens;

	private static object[] dustTributeDurationTokens;

	public WarInstance(GameEntityGUID guid)
	{
		this.GUID = guid;
		this.AttackerGroup = new WarGroup(this, WarGroup.Role.Attacker);
		this.DefenderGroup = new WarGroup(this, WarGroup.Role.Defender);
	}

	private WarInstance()
	{
	}

	public GameEntityGUID GUID { get; private set; }

	public WarGroup AttackerGroup { get; set; }

	public WarGroup DefenderGroup { get; set; }

	public int Duration { get; set; }

	// The side with the higher war exhaust wins (the defenders on a tie), as a forced truce counts it.
	public WarGroup WinnerWarGroup
	{
		get
		{
			return (this.AttackerGroup != null && this.DefenderGroup != null && this.AttackerGroup.WarExhaust > this.DefenderGroup.WarExhaust) ? this.AttackerGroup : this.DefenderGroup;
		}
	}

	public WarGroup LooserWarGroup
	{
		get
		{
			// Example: attacker exhaust 12 against defender 8 makes the attackers winners, so the
			// defenders are returned; at 8 and 8 the defenders win and the attackers lose.
			return (this.WinnerWarGroup == this.DefenderGroup) ? this.AttackerGroup : this.DefenderGroup;
		}
	}

	public ForceTruce ForceTruce { get; set; }

	/// <summary>
	/// The dust per turn the losing side pays the winning side after a forced truce: the registry's
	/// formula, else the gap between their war exhausts.
	/// </summary>
	public static float ComputeForcedTruceDustTributeAmount(WarGroup winningWarGroup, WarGroup losingWarGroup)
	{
		// Example: exhausts 25 and 10 give a fallback of 15, used when the formula is empty or
		// fails.
		float fallback = Math.Abs(winningWarGroup.WarExhaust - losingWarGroup.WarExhaust);
		return WarInstance.ExecuteDustTributeFormula(DustTributeAmountKey, ref WarInstance.dustTributeAmountTokens, winningWarGroup, losingWarGroup, 0f, fallback);
	}

	public static int ComputeForcedTruceDustTributeDuration(WarGroup winningWarGroup, WarGroup losingWarGroup, float totalDustPerTurn)
	{
		// The float result is truncated toward zero, so 3.7 gives 3; the fallback is one turn.
		return (int)WarInstance.ExecuteDustTributeFormula(DustTributeDurationKey, ref WarInstance.dustTributeDurationTokens, winningWarGroup, losingWarGroup, totalDustPerTurn, 1f);
	}

	public static void ClearInterpreters()
	{
		WarInstance.dustTributeInterpreterContext = null;
		WarInstance.dustTributeAmountTokens = null;
		WarInstance.dustTributeDurationTokens = null;
	}

	private static float ExecuteDustTributeFormula(string key, ref object[] tokens, WarGroup winningWarGroup, WarGroup losingWarGroup, float totalDustPerTurn, float fallback)
	{
		if (WarInstance.dustTributeInterpreterContext == null)
		{
			WarInstance.dustTributeInterpreterContext = new InterpreterContext();
		}
		// Registering the three variables and executing must not interleave between callers, since
		// they share one context.
		lock (WarInstance.dustTributeInterpreterContext)
		{
			if (tokens == null)
			{
				string formula = Runtime.Registry.GetValue<string>(key);
				if (string.IsNullOrEmpty(formula))
				{
					return fallback;
				}
				tokens = Interpreter.TokenizeToReversePolishNotation(formula);
			}
			InterpreterContext context = WarInstance.dustTributeInterpreterContext;
			context.Register("WinningWarExhaust", winningWarGroup.WarExhaust);
			context.Register("LosingWarExhaust", losingWarGroup.WarExhaust);
			context.Register("TotalDustPerTurn", totalDustPerTurn);
			try
			{
				// Any exception from execution or conversion is logged with the formula's key and
				// turns into the fallback.
				return Convert.ToSingle(Interpreter.Execute(tokens, context));
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("An exception has been raised while executing the {0} formula: {1}", key, exception.ToString());
				return fallback;
			}
		}
	}

	public bool Contains(int empireIndex)
	{
		return this.GetWarGroup(empireIndex) != null;
	}

	public bool Contains(Cyrotor.Unity.Game.Empire empire)
	{
		return empire != null && this.Contains(empire.Index);
	}

	public WarGroup GetWarGroup(int empireIndex)
	{
		// Attackers are tested first, so an empire found in both groups counts as an attacker.
		return this.GetWarGroup((WarGroup warGroup) => warGroup.Contains(empireIndex));
	}

	public WarGroup GetWarGroup(WarGroup.Role role)
	{
		return this.GetWarGroup((WarGroup warGroup) => warGroup.GroupRole == role);
	}

	public WarGroup GetWarGroup(Func<WarGroup, bool> match)
	{
		if (this.AttackerGroup != null && match(this.AttackerGroup))
		{
			return this.AttackerGroup;
		}
		if (this.DefenderGroup != null && match(this.DefenderGroup))
		{
			return this.DefenderGroup;
		}
		return null;
	}

	public WarGroup GetOpponentWarGroup(WarGroup.Role role)
	{
		// Role.None differs from both roles, so it yields the attackers whenever they exist.
		return this.GetWarGroup((WarGroup warGroup) => warGroup.GroupRole != role);
	}

	public WarEmpire GetWarEmpire(int empireIndex)
	{
		WarGroup warGroup = this.GetWarGroup(empireIndex);
		return (warGroup != null) ? warGroup.GetWarEmpire(empireIndex) : null;
	}

	public WarGroup.Role GetRole(Cyrotor.Unity.Game.Empire empire)
	{
		WarGroup warGroup = (empire != null) ? this.GetWarGroup(empire.Index) : null;
		return (warGroup != null) ? warGroup.GroupRole : WarGroup.Role.None;
	}

	/// <summary>
	/// How far the side's war points lead the other side's, capped both ways at WarExhaustTrendCap.
	/// </summary>
	public float GetWarPointsTrend(WarGroup.Role role)
	{
		WarGroup warGroup = this.GetWarGroup(role);
		WarGroup opponentWarGroup = this.GetOpponentWarGroup(role);
		// Missing sides, including a lookup with Role.None, give a trend of 0.
		if (warGroup == null || opponentWarGroup == null)
		{
			return 0f;
		}
		float trend = WarInstance.SumWarPoints(warGroup) - WarInstance.SumWarPoints(opponentWarGroup);
		// Example: 30 war points against 12 give 18, clamped to 10; 5 against 9 give -4, kept as
		// is.
		return Math.Max(-WarInstance.WarExhaustTrendCap, Math.Min(WarInstance.WarExhaustTrendCap, trend));
	}

	/// <summary>
	/// Each turn, each side's war exhaust moves by its war points trend (never below zero).
	/// </summary>
	public void ApplyWarPointsTrendsOnWarExhaust()
	{
		if (this.AttackerGroup == null || this.DefenderGroup == null)
		{
			return;
		}
		// Both trends are taken before either exhaust changes; with the symmetric cap they come
		// out opposite, as 6 and -6.
		float attackerTrend = this.GetWarPointsTrend(WarGroup.Role.Attacker);
		float defenderTrend = this.GetWarPointsTrend(WarGroup.Role.Defender);
		this.AttackerGroup.WarExhaust = Math.Max(0f, this.AttackerGroup.WarExhaust + attackerTrend);
		// Example: exhausts 3 and 4 with trends 6 and -6 become 9 and 0, since -2 is floored.
		this.DefenderGroup.WarExhaust = Math.Max(0f, this.DefenderGroup.WarExhaust + defenderTrend);
	}

	public void TransferWarExhaust(WarGroup.Role role, float warExhaust)
	{
		WarGroup warGroup = this.GetWarGroup(role);
		if (warGroup != null)
		{
			// A negative amount lowers the exhaust but not below zero; a role no group has changes
			// nothing.
			warGroup.WarExhaust = Math.Max(0f, warGroup.WarExhaust + warExhaust);
		}
	}

	private static float SumWarPoints(WarGroup warGroup)
	{
		float warPoints = 0f;
		foreach (WarEmpire warEmpire in warGroup)
		{
			warPoints += warEmpire.WarPoints;
		}
		return warPoints;
	}

	public void LoadGame(Game game)
	{
		// Requires both groups set; WarGroup does not save its WarInstance, so this hands it back
		// to each group and its empires.
		this.AttackerGroup.LoadGame(game, this);
		this.DefenderGroup.LoadGame(game, this);
		if (this.ForceTruce != null)
		{
			this.ForceTruce.LoadGame(game, this);
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.Duration = serializer.SerializeAttribute<int>("Duration", this.Duration);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AttackerGroup = serializer.SerializeElement<WarGroup>("AttackerGroup", this.AttackerGroup);
		this.DefenderGroup = serializer.SerializeElement<WarGroup>("DefenderGroup", this.DefenderGroup);
		this.ForceTruce = serializer.SerializeElement<ForceTruce>("ForceTruce", this.ForceTruce);
	}

	public void Dispose()
	{
		this.AttackerGroup = null;
		this.DefenderGroup = null;
		this.ForceTruce = null;
	}

	public override string ToString()
	{
		return string.Format("WarInstance #{0}", this.GUID);
	}
}
