// Stand-in for the planet renderer: keeps the look and lighting values set on it; draws nothing.
using UnityEngine;

public class PlanetoidRenderer : MonoBehaviour
{
	public float Radius = 1f;

	public Material Material;

	public PlanetoidAnomaly Anomaly;

	public float AnomalyStrength;

	public Color32 EncodedInfoColor;

	public bool Hidden;

	public float PopulationRatio;

	public int QualityLevel;

	public Vector3 SunPosition;

	// A real sun object to light from, when set.
	public GameObject Sun;

	public Color SunColor;

	public float SunIntensity;

	public float ScaledRadius
	{
		get
		{
			return this.Radius * this.transform.lossyScale.x;
		}
	}
}
