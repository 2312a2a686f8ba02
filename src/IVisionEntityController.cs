/// <summary>
/// Holds a settable vision range and fog of war radius.
/// </summary>
public interface IVisionEntityController
{
	float VisionRange { get; set; }

	float FogOfWarRadius { get; set; }
}
