/*
 * Pressure context that also names a diplomatic ability, saved as an extra attribute after the
 * base class's empire indices.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticPressureEffectContext_DiplomaticAbility : DiplomaticPressureEffectContext
{
	public StaticString DiplomaticAbilityName { get; private set; }

	public DiplomaticPressureEffectContext_DiplomaticAbility(Empire initiatorEmpire, Empire targetEmpire, StaticString diplomaticAbilityName)
		: base(initiatorEmpire, targetEmpire)
	{
		DiplomaticAbilityName = diplomaticAbilityName;
	}

	/// <summary>
	/// Private parameterless form used when loading; the name is then filled in by
	/// SerializeAttributes.
	/// </summary>
	private DiplomaticPressureEffectContext_DiplomaticAbility()
	{
		// Default
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Round-trips the name under the attribute DiplomaticAbility, after the base has handled
		// both empire indices.
		DiplomaticAbilityName = serializer.SerializeAttribute<StaticString>("DiplomaticAbility", DiplomaticAbilityName);
	}
}
