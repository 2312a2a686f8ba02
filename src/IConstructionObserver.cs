using UnityEngine;

/// <summary>
/// Told of the constructions chosen in a constructible panel; the star system screen is one.
/// </summary>
public interface IConstructionObserver
{
	/// <summary>
	/// The chosen item (its place and image) was queued.
	/// </summary>
	void AcknowledgeConstruction(AgeTransform source, Texture2D image);
}
