/*
 * Supplies a slider card's title, description, tooltip class, and an image picked by size.
 */
using Cyrotor;
using UnityEngine;

public interface IAccordionSliderCardData
{
	string Title { get; }

	string Description { get; }

	string TooltipClass { get; }

	Texture2D GetImage(StaticString size);
}
