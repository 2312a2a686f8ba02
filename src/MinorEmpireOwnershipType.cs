/// <summary>
/// How a minor empire is held: by itself, under suzerainty, slavery or integration, or dead.
/// </summary>
public enum MinorEmpireOwnershipType
{
	Self,
	Suzerainty,
	Slavery,
	Integration,
	Dead
}
