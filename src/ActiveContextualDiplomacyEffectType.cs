/// <summary>
/// The kinds of lasting effects a contextual diplomatic exchange leaves on an empire.
/// </summary>
public enum ActiveContextualDiplomacyEffectType
{
	TemporaryEffect,
	InteractionRestriction
}
