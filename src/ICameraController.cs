/// <summary>
/// A controller that moves the camera of a view level.
/// </summary>
public interface ICameraController
{
	float FieldOfView { get; set; }
}
