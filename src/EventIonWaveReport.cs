/*
 * Damage report event whose typed accessors assume DamageReport holds an IonWaveReport. Otherwise
 * IonWaveReport is null and InvolvesOnlyPrivateers throws.
 */
using Cyrotor.Unity.Game;

public class EventIonWaveReport : EventDamageReport
{
	public IonWaveReport IonWaveReport { get { return this.DamageReport as IonWaveReport; } }
	public bool InvolvesOnlyPrivateers { get { return this.IonWaveReport.InvolvesOnlyPrivateers; } }
	public EventIonWaveReport(Empire empire, Empire instigator, IonWaveReport report) : base(empire, instigator, report) { }
}
