/*
 * Centres the host on this element by moving this element's centre from its parent's space into
 * the host parent's space, using the difference between the two parents' global positions.
 */
using UnityEngine;


public class PlanetOrbitalFeatureContainer : GuiBehaviour
{
    public void Bind(AgeTransform host)
	{
		Rect globalPosition = base.AgeTransform.Parent.GetGlobalPosition();
		Rect globalPosition2 = host.Parent.GetGlobalPosition();
		host.CenterX = globalPosition.x - globalPosition2.x + base.AgeTransform.CenterX;
		host.CenterY = globalPosition.y - globalPosition2.y + base.AgeTransform.CenterY;
	}
}
