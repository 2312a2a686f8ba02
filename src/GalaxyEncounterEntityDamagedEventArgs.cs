/*
 * Carries the entity that took damage and the damage amount passed to DamageReceived.
 */
#region

using System;

#endregion

public class GalaxyEncounterEntityDamagedEventArgs : EventArgs
{
	public GalaxyEncounterEntityDamagedEventArgs(GalaxyEncounterEntity entity, float damageValue)
	{
		this.Entity = entity;
		this.DamageValue = damageValue;
	}

	public GalaxyEncounterEntity Entity { get; private set; }

	public float DamageValue { get; private set; }
}
