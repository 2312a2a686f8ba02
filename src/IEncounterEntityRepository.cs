/// <summary>
/// Hands out new encounter entity GUIDs as raw ulong values and registers or unregisters entity
/// instances.
/// </summary>
public interface IEncounterEntityRepository
{
	ulong GenerateEncounterEntityGUID();

	void Register(EncounterEntity instance);

	void Unregister(EncounterEntity instance);
}
