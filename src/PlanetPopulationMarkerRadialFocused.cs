/*
 * A radial marker that also rotates its content container to the marker's angle and places the
 * traitor group at the middle of its sector.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetPopulationMarkerRadialFocused : PlanetPopulationMarkerRadial
{
    // Fields
    public AgeTransform RotatingContainer;
    public float TraitorGroupRadius;

    // Methods
    public PlanetPopulationMarkerRadialFocused()
    {
        this.TraitorGroupRadius = 1.25f;
    }

    protected override void Awake()
    {
        base.Awake();
        // Base Awake runs first and assigns the plain drag area; this replaces it with the radial
        // variant.
        this.hoverDragArea = base.GetComponentInChildren<AgeControlDragAreaRadial>();
    }

    // Properties
    public override float MedianAngle
    {
        get
        {
            return base.MedianAngle;
        }
        set
        {
            base.MedianAngle = value;
            this.RotatingContainer.TiltAngle = value;
            // TraitorGroup visibility is set in Bind, which runs before the radial enumerator
            // assigns angles, so only visible groups are placed.
            if ((this.TraitorGroup != null) && this.TraitorGroup.Visible)
            {
                this.TraitorGroup.SetPolarCoordinates((this.Sector.MinAngle + this.Sector.MaxAngle) * 0.5f, this.TraitorGroupRadius, false);
                this.TraitorGroup.TiltAngle = value;
            }
        }
    }
}
