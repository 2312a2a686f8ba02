/// <summary>
/// A vision source with range, strength, sharing permission, and active and dirty flags.
/// </summary>
public interface IVisionEntity : IEmpireProvider
{
	bool VisionActive { get; set; }

	bool VisionDirty { get; set; }

	float VisionRange { get; }

	float VisionStrength { get; }

	bool CanShareVision { get; }
}
