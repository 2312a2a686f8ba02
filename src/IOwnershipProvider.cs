/// <summary>
/// One ownership entry: an owner name, a current ownership value and a per-turn ownership value.
/// </summary>
public interface IOwnershipProvider
{
	string Owner();

	float GetOwnership();

	float GetOwnershipPerTurn();
}
