/// <summary>
/// The kinds of entities an encounter holds.
/// </summary>
public enum EncounterEntityType
{
	Undefined,
	Group,
	Flotilla,
	Salvo,
	EffectArea,
	Citadel,
	CitadelModule,
	CitadelSalvo
}
