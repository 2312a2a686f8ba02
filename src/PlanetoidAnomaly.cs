// Stand-in for the planet renderer's surface anomaly asset (a terraformation look); nothing is drawn.
using UnityEngine;

public class PlanetoidAnomaly : ScriptableObject
{
}
