/// <summary>
/// A lasting effect of a contextual diplomatic exchange, toward one empire, for some turns.
/// </summary>
public class ActiveContextualDiplomacyEffect
{
	public ActiveContextualDiplomacyEffect(Empire empire, ActiveContextualDiplomacyEffectType type, string description, int remainingTurns)
	{
		this.Empire = empire;
		this.Type = type;
		this.Description = description;
		this.RemainingTurns = remainingTurns;
	}

	/// <summary>
	/// The other empire the effect is about.
	/// </summary>
	public Empire Empire { get; private set; }

	public ActiveContextualDiplomacyEffectType Type { get; private set; }

	public string Description { get; private set; }

	public int RemainingTurns { get; set; }

	/// <summary>
	/// The description followed by the turns left, e.g. "Cannot attack (3)".
	/// </summary>
	public string GetLocalizedContent()
	{
		return string.Format("{0} ({1})", this.Description, this.RemainingTurns);
	}
}
