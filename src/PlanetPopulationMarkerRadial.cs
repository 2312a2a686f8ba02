/*
 * A population marker drawn as an annular sector. Setting MedianAngle recomputes the sector, and
 * the optional larger sector, from WidthAngle, StartRadius and EndRadius, so those must be
 * assigned first.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetPopulationMarkerRadial : PopulationMarker
{
    // Fields
    private const float AngleJitter = 1f;
    private float medianAngle;
    public AgePrimitiveSector SuperPopulationSector;
    public AgePrimitiveSector Sector;

    // Properties
    public float MinAngle
    {
        get
        {
            return this.Sector.MinAngle;
        }
    }

    public float MaxAngle
    {
        get
        {
            return this.Sector.MaxAngle;
        }
    }

    public float WidthAngle { get; set; }
    public float StartRadius { get; set; }
    public float EndRadius { get; set; }

    public virtual float MedianAngle
    {
        get
        {
            return this.medianAngle;
        }
        set
        {
            this.medianAngle = value;
            // Each edge is pulled in by 0.5 degree, leaving a 1-degree gap between neighbors; a
            // median of 0 with a width of 24 gives -11.5 to 11.5.
            this.Sector.MinAngle = (this.medianAngle - (Mathf.Abs(this.WidthAngle) * 0.5f)) + 0.5f;
            this.Sector.MaxAngle = (this.medianAngle + (Mathf.Abs(this.WidthAngle) * 0.5f)) - 0.5f;
            this.Sector.MinRadius = this.StartRadius;
            this.Sector.MaxRadius = this.EndRadius;
            if (this.SuperPopulationSector != null)
            {
                // The super-population sector extends 1 degree and 0.01 radius past each edge,
                // framing the main sector.
                this.SuperPopulationSector.MinAngle = this.Sector.MinAngle - 1f;
                this.SuperPopulationSector.MaxAngle = this.Sector.MaxAngle + 1f;
                this.SuperPopulationSector.MinRadius = this.Sector.MinRadius - 0.01f;
                this.SuperPopulationSector.MaxRadius = this.Sector.MaxRadius + 0.01f;
            }
        }
    }
}
