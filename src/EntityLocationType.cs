/// <summary>
/// Which entities an entity filter of an action looks at, seen from the initiator.
/// </summary>
public enum EntityLocationType
{
	Self,
	OrbitEntities,
	DockedEntities
}
