using UnityEngine;

/// <summary>
/// The resource outputs (food, industry, dust, science, influence) of a star system to draw around it.
/// </summary>
public struct FIDSIToRender
{
	public FIDSIToRender(Vector3 position, ColonizedStarSystem colonizedStarSystem)
	{
		this.Position = position;
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public Vector3 Position { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
