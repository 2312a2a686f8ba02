/*
 * Empire event carrying the created recipe; the base receives an empty argument array.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventRecipeCreated : EmpireEvent
{
	public EventRecipeCreated(Cyrotor.Unity.Game.Empire empire, Recipe recipe) : base(empire, new object[0])
	{
		this.Recipe = recipe;
	}

	public Recipe Recipe { get; private set; }
}
