/// <summary>
/// The kinds of entities an encounter holds.
/// </summary>
public enum EncounterEntityType
{
	Undefined,
	Group,
	Flotilla,
	Ship,
	Module,
	Salvo,
	EffectArea,
	Citadel,
	CitadelModule,
	CitadelSalvo
}
