using Cyrotor.Unity.Game;

/// <summary>
/// The construction of a planet curiosity expedition; completing it has the empire discover the
/// curiosity, once.
/// </summary>
public class PlanetCuriosityExpeditionConstruction : Construction
{
	public PlanetCuriosityExpeditionConstruction(GameEntityGUID guid, PlanetCuriosityExpeditionDefinition definition, PlanetCuriosityExpeditionContext context) : base(guid, definition, context)
	{
	}

	protected PlanetCuriosityExpeditionConstruction()
	{
	}

	public PlanetCuriosityExpeditionContext PlanetCuriosityExpeditionContext
	{
		get
		{
			return this.ConstructionContext as PlanetCuriosityExpeditionContext;
		}
	}

	public bool IsAlreadyCompleted { get; set; }
}
