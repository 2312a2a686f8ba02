/*
 * Gives a modifier value for a sorting criterion and a score modifier, both named.
 */
using Cyrotor;

public interface IWeaponTargetSortingCriterionHolder
{
	float GetTargetSortingCriterionModifierValue(StaticString criterionName, StaticString scoreModifierName);
}
