/*
 * For a colonized star system, tells whether it provides a colonization ship and which resource
 * name and amount pairs it gives.
 */
using Cyrotor;
using Cyrotor.Collections;

public interface IDecolonizationEffectsProvider
{
	bool ProvidesColonizationShip(ColonizedStarSystem colonizedStarSystem);

	Pair<StaticString, float>[] GetResources(ColonizedStarSystem colonizedStarSystem);
}
