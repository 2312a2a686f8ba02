/*
 * An entity the view can focus on: its position, an empire check, and start and end hooks.
 */
using UnityEngine;

public interface IGalaxyEntityWithFocus
{
	Vector3 Position { get; }

	bool CanBeFocused(Empire empire);

	void OnFocusStart();

	void OnFocusEnd();
}
