/*
 * Supplies a color and whether the main image should be tinted with it.
 */
using UnityEngine;

public interface IColorProvider
{
	Color Color { get; }

	bool TintMainImage { get; }
}
