/// <summary>
/// The battle view's salvo effects: each salvo entity gets a slot id, and the changes to salvos
/// (hits, health) are queued as alterations.
/// </summary>
public interface IGalaxyEncounterSalvoAlterationService
{
	int GetSalvoId(GameEntityGUID salvoEncounterGUID);

	void AddAlteration(GalaxyEncounterSalvoAlteration alteration);

	void RemoveSalvo(int salvoId);
}
