/*
 * Event data for an ability being added to or removed from one empire's relation with another,
 * with every value fixed at construction.
 */
using System;
using Cyrotor.Unity.Framework;

public class DiplomaticAbilityChangeEventArgs : EventArgs
{
	public enum ChangeAction
	{
		Add,
		Remove
	}

	public Empire Empire { get; private set; }

	/// <summary>
	/// The other side of the relation in which the ability changed, as opposed to Empire, which
	/// owns the change.
	/// </summary>
	public Empire EmpireWithWhichTheAbilityChanged { get; private set; }

	public DiplomaticAbilityDefinition DiplomaticAbilityDefinition { get; private set; }

	public ChangeAction Action { get; private set; }

	public DiplomaticAbilityChangeEventArgs(Empire empire, Empire empireWithWhichTheAbilityChanged, DiplomaticAbilityDefinition diplomaticAbilityDefinition, ChangeAction action)
	{
		Empire = empire;
		EmpireWithWhichTheAbilityChanged = empireWithWhichTheAbilityChanged;
		DiplomaticAbilityDefinition = diplomaticAbilityDefinition;
		Action = action;
	}
}
