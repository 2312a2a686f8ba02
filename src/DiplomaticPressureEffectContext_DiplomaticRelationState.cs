/*
 * Pressure context that also names a diplomatic relation state, saved as an extra attribute
 * alongside the initiator and target indices from the base class.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticPressureEffectContext_DiplomaticRelationState : DiplomaticPressureEffectContext
{
	public StaticString DiplomaticRelationStateName { get; private set; }

	public DiplomaticPressureEffectContext_DiplomaticRelationState(Empire initiatorEmpire, Empire targetEmpire, StaticString diplomaticRelationStateName)
		: base(initiatorEmpire, targetEmpire)
	{
		DiplomaticRelationStateName = diplomaticRelationStateName;
	}

	/// <summary>
	/// Private parameterless form used when loading; all values come from the serializer and
	/// LoadGame afterwards.
	/// </summary>
	private DiplomaticPressureEffectContext_DiplomaticRelationState()
	{
		// Default
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The base call runs first so the empire indices are handled, then the state name is
		// written or read under the attribute DiplomaticRelationState.
		DiplomaticRelationStateName = serializer.SerializeAttribute<StaticString>("DiplomaticRelationState", DiplomaticRelationStateName);
	}
}
