/// <summary>
/// A galaxy-positioned game entity with visibility state, radius, active and dirty flags, and
/// anti-vision strength.
/// </summary>
public interface IVisibleEntity : IGameEntityWithGalaxyPosition, IGameEntity
{
	EntityVisibility Visibility { get; }

	bool VisibilityActive { get; }

	bool VisibilityDirty { get; set; }

	float VisibilityRadius { get; }

	float AntiVisionStrength { get; }
}
