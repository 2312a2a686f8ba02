/// <summary>
/// Three troop types, whose int values 0 to 2 index per-type arrays.
/// </summary>
public enum GroundBattleTroopType
{
	Infantry,
	Tank,
	Plane
}
