/*
 * Holds a set of fleet action tags as shared StaticString values. Each is built once, when the
 * class is first used, by converting a string literal that matches the field's own name. Callers
 * read these fields instead of converting the same literals themselves.
 */
using Cyrotor;

public static class EntityActionTags
{
	public static StaticString FleetActionGoTo = (StaticString)"FleetActionGoTo";

	public static StaticString FleetActionMoveTo = (StaticString)"FleetActionMoveTo";

	public static StaticString FleetActionBusy = (StaticString)"FleetActionBusy";

	public static StaticString FleetActionColonize = (StaticString)"FleetActionColonize";

	public static StaticString FleetActionGuarding = (StaticString)"FleetActionGuarding";

	public static StaticString FleetActionHeroLocked = (StaticString)"FleetActionHeroLocked";

	public static StaticString FleetActionGroundBattle = (StaticString)"FleetActionGroundBattle";

	public static StaticString FleetActionPrivateer = (StaticString)"FleetActionPrivateer";

	public static StaticString FleetActionPrivateerCamouflage = (StaticString)"FleetActionPrivateerCamouflage";

	public static StaticString FleetActionMothershipAttached = (StaticString)"FleetActionMothershipAttached";

	public static StaticString FleetActionLogistics = (StaticString)"FleetActionLogistics";

	public static StaticString FleetActionRooting = (StaticString)"FleetActionRooting";

	public static StaticString FleetActionTerraforming = (StaticString)"FleetActionTerraforming";

	public static StaticString FleetActionAttack = (StaticString)"FleetActionAttack";

	/// <summary>
	/// Unlike every other tag here, this one's text ends with FleetAction instead of starting with
	/// it, so a check by that leading prefix would not match it.
	/// </summary>
	public static StaticString InvisibilityFleetAction = (StaticString)"InvisibilityFleetAction";
}
