/*
 * Keeps the Planet a galaxy view shows, taken from the entity it is ignited with and cleared on
 * Release after the base release. Setting GalaxyStarSystem stores the system first, then calls
 * OnGalaxyStarSystemSetted, so an override reads the new value. The quality and culling setters
 * only record what they are given; the alignment, focus and orbit hooks do nothing here and are
 * left to subclasses.
 */
using System.Collections;
using Cyrotor.Unity.Game;

/// <summary>
/// Base of the galaxy view of a planet: the planet shown, its star system and its orbit.
/// </summary>
public abstract class AbstractGalaxyPlanet : GalaxyEntity
{
	private GalaxyStarSystem galaxyStarSystem;

	public Planet Planet { get; private set; }

	public virtual GalaxyStarSystem GalaxyStarSystem
	{
		get
		{
			return this.galaxyStarSystem;
		}
		set
		{
			this.galaxyStarSystem = value;
			this.OnGalaxyStarSystemSetted();
		}
	}

	public abstract float OrbitDistance { get; set; }

	public float InitialOrbitDistance { get; set; }

	public int StarSystemQualityLevel { get; private set; }

	public int InternalQualityLevel { get; private set; }

	public bool StarSystemCullingVisibility { get; private set; }

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		// The as cast leaves Planet null when the entity is not a Planet, and Planet is assigned
		// only once the routine resumes past the yield above.
		this.Planet = gameEntity as Planet;
	}

	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		base.Release(unbindType);
		this.Planet = null;
	}

	public virtual void StartAlignment(float duration)
	{
	}

	public virtual void StopAlignment(float duration)
	{
	}

	public virtual void SpreadAlignment(float duration)
	{
	}

	public virtual void OnPlanetFocused(bool focused)
	{
	}

	public virtual void RefreshOrbit()
	{
	}

	public virtual void SetStarSystemQualityLevel(int qualityLevel)
	{
		this.StarSystemQualityLevel = qualityLevel;
	}

	public virtual void SetInternalQualityLevel(int qualityLevel)
	{
		this.InternalQualityLevel = qualityLevel;
	}

	public virtual void SetStarSystemCullingVisibility(bool visibility)
	{
		this.StarSystemCullingVisibility = visibility;
	}

	protected virtual void OnGalaxyStarSystemSetted()
	{
	}
}
