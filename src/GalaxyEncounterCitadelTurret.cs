/*
 * A component type that adds no members to the Behaviour it inherits.
 */
#region

using Cyrotor.Unity.Framework;

#endregion

public class GalaxyEncounterCitadelTurret : Behaviour
{
}
