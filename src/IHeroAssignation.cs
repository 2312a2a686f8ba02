/*
 * A game entity with a single AssignedHero. Eligibility checks return a bool with one out
 * FailureInfo, and assign and unassign calls sit beside simulation bind and unbind calls. Its
 * position comes as a GameNode or a GalaxyPosition.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;

public interface IHeroAssignation : IGameEntity
{

	event EventHandler AssignedHeroChanged;

	StaticString AssignmentName { get; }

	StaticString AssignmentGuiElementName { get; }

	Hero AssignedHero { get; }

	bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo);

	bool CanBeUnassignedFrom(out FailureInfo failureInfo);

	void AssignHero(Hero hero);

	void UnassignHero(Hero hero);

	void BindHeroSimulation(Hero hero);

	void UnbindHeroSimulation(Hero hero);

	void OnAssignedHeroChanged();

	GameNode GetGameNode();

	GalaxyPosition GetGalaxyPosition();
}
