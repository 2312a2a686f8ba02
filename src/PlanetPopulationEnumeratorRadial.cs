/*
 * Lays the planet's population markers out on an arc, draws radial separators between groups, and
 * places a tinted overpopulation band with an icon outside the marker ring. Refresh runs the base
 * refresh first; that calls ShowPopulationMarkers, which assigns each marker its angle. Refresh
 * then recycles the previous separators, redraws them if enabled, and finally sizes the
 * overpopulation band from the positioned markers. Separators use the same pool pattern as
 * markers: hidden ones go onto a stack, and RetrievePopulationSeparator pops one or instantiates a
 * new one from the prefab.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetPopulationEnumeratorRadial : PlanetPopulationEnumerator
{
    // Fields
    private static readonly StaticString OverPopulationDesc = "%PlanetLabelOverPopulationDescription";
    private static readonly StaticString OverPopulationDescPlural = "%PlanetLabelOverPopulationDescriptionPlural";
    public Transform PopSeparatorPrefab;
    public AgeTransform PopSeparatorContainer;
    public AgePrimitiveSector OverPopulationSector;
    public AgePrimitiveImage OverPopulationIcon;
    public bool ShowSeparators;
    public float OverPopulationIconAngleDelta;
    public float OverPopulationSectorRadiusDelta;
    public float OverPopulationSectorWidth;
    public float OverPopulationMinAlpha;
    public float OverPopulationMaxAlpha;
    public float PopMarkerStartRadius;
    public float PopMarkerEndRadius;
    protected List<AgePrimitiveLineRadial> populationSeparators = new List<AgePrimitiveLineRadial>();
    protected Stack<AgePrimitiveLineRadial> populationSeparatorsPool = new Stack<AgePrimitiveLineRadial>();
    /// <summary>
    /// Fallback tint; Awake replaces it with the database color when the GUI element database
    /// exists.
    /// </summary>
    private Color overpopulationColor = new Color(224,98,54,255);

    // Methods
    public PlanetPopulationEnumeratorRadial()
    {
        this.OverPopulationIconAngleDelta = 7f;
        this.OverPopulationSectorRadiusDelta = 0.02f;
        this.OverPopulationSectorWidth = 0.04f;
        this.OverPopulationMinAlpha = 100f;
        this.OverPopulationMaxAlpha = 220f;
        this.PopMarkerStartRadius = 1.32f;
        this.PopMarkerEndRadius = 1.4f;
    }
    
    protected override void Awake()
    {
        base.Awake();
        if (Gui.GuiElementsDatabase != null)
        {
            overpopulationColor = Gui.GetColor((StaticString)"PlanetOverPopulation");
        }
    }
    
    protected override void Refresh()
    {
        base.Refresh();
        // Hiding must come first, because ShowSeparatorAt appends to populationSeparators and the
        // list would otherwise keep growing on each refresh.
        this.HideAllPopulationSeparators();
        if (this.ShowSeparators)
        {
            this.ShowPopulationSeparators();
        }
        // This runs after the markers are laid out, since the band's angles are read from them.
        this.RefreshOverpopulation();
    }

    protected override void ShowPopulationMarkers()
    {
        base.ShowPopulationMarkers();
        // Marker i is centered at -120 + 24i degrees and spans 24 degrees; eleven markers reach
        // centers from -120 to 120. WidthAngle and the radii are set before MedianAngle, because
        // its setter builds the sector from them.
        float angle = -120f;
        for (int i = 0; i < this.populationMarkers.Count; i++)
        {
            PlanetPopulationMarkerRadial radial = (PlanetPopulationMarkerRadial)this.populationMarkers[i];
            radial.WidthAngle = 24f;
            radial.StartRadius = this.PopMarkerStartRadius;
            radial.EndRadius = this.PopMarkerEndRadius;
            radial.MedianAngle = angle;
            angle += 24f;
        }
    }

    private void RefreshOverpopulation()
    {
        bool isExploitedSystem = (this.ColonizedPlanet != null) && (this.ColonizedPlanet.ColonizedStarSystem is ExploitedStarSystem);
        bool isSystemNotLost = (this.ColonizedPlanet != null) && (this.ColonizedPlanet.ColonizedStarSystem.State != StarSystemState.Lost);
        if (this.OverPopulationSector != null)
        {
            // The band shows only for a colonized planet in a system that is not lost, not
            // exploited, and whose empire cannot use honor.
            this.OverPopulationSector.AgeTransform.Visible = ((this.ColonizedPlanet != null) && isSystemNotLost) && (!isExploitedSystem && !this.ColonizedPlanet.Empire.CanUseHonor);
            if (this.OverPopulationIcon != null)
            {
                this.OverPopulationIcon.AgeTransform.Visible = this.OverPopulationSector.AgeTransform.Visible;
            }

            if (this.OverPopulationSector.AgeTransform.Visible)
            {
                int maxPopulationUnderOverPopulation = this.ColonizedPlanet.MaxPopulationUnderOverPopulation;
                int maxPopulation = this.ColonizedPlanet.MaxPopulation;
                // The band runs from the first slot past the overpopulation threshold to the last
                // allowed slot; for example, a threshold of 6 and a maximum of 8 give markers 6
                // and 7. If either index is out of range, the band keeps its previous geometry.
                PlanetPopulationMarkerRadial firstOverPopulationMarker = this.FindPopulationMarker(maxPopulationUnderOverPopulation) as PlanetPopulationMarkerRadial;
                PlanetPopulationMarkerRadial lastPopulationMarker = this.FindPopulationMarker(maxPopulation - 1) as PlanetPopulationMarkerRadial;
                if ((firstOverPopulationMarker != null) && (lastPopulationMarker != null))
                {
                    this.OverPopulationSector.MinAngle = firstOverPopulationMarker.MinAngle;
                    this.OverPopulationSector.MaxAngle = lastPopulationMarker.MaxAngle;
                    // With the default values, the band sits just outside the markers, from 1.4 +
                    // 0.02 = 1.42 to 1.46.
                    this.OverPopulationSector.MinRadius = firstOverPopulationMarker.EndRadius + this.OverPopulationSectorRadiusDelta;
                    this.OverPopulationSector.MaxRadius = this.OverPopulationSector.MinRadius + this.OverPopulationSectorWidth;
                    this.OverPopulationSector.TintColor = this.overpopulationColor;

                    float overPopulationBandSize = maxPopulation - maxPopulationUnderOverPopulation;
                    float overPopulationCount = this.ColonizedPlanet.PopulationCount - maxPopulationUnderOverPopulation;
                    // For example, a band of 2 with a population of 7 over a threshold of 6 gives
                    // a ratio of 0.5 and an alpha of (100 + 0.5 × 120) / 255 = 160/255. A
                    // population below the threshold is clamped to the minimum alpha by the next
                    // line.
                    float overPopulationRatio = !Mathf.Approximately(overPopulationBandSize, 0f) ? (((float)overPopulationCount) / overPopulationBandSize) : 0f;
                    overPopulationRatio = Mathf.Max(0f, overPopulationRatio);
                    this.OverPopulationSector.AgeTransform.Alpha = (this.OverPopulationMinAlpha + (overPopulationRatio * (this.OverPopulationMaxAlpha - this.OverPopulationMinAlpha))) / 255f;
                    if (this.OverPopulationIcon != null)
                    {
                        // The icon uses only the two extremes: fully lit as soon as any population
                        // is past the threshold.
                        this.OverPopulationIcon.AgeTransform.Alpha = ((overPopulationCount > float.Epsilon) ? this.OverPopulationMaxAlpha : this.OverPopulationMinAlpha) / 255f;
                        // The singular text is chosen only when the band is exactly one slot wide.
                        StaticString tooltipKey = (overPopulationBandSize == 1f) ? OverPopulationDesc : OverPopulationDescPlural;
                        this.OverPopulationIcon.AgeTransform.AgeTooltip.Content = Gui.Localize(tooltipKey);
                        float angle = this.OverPopulationSector.MaxAngle + this.OverPopulationIconAngleDelta;
                        // This converts degrees to radians (π / 180).
                        float angleRadians = angle * 0.01745329f;
                        // The radii are treated as fractions of half the sector height; averaging
                        // them puts the icon in the middle of the band.
                        float iconRadius = ((this.OverPopulationSector.AgeTransform.Height * 0.5f) * (this.OverPopulationSector.MinRadius + this.OverPopulationSector.MaxRadius)) * 0.5f;
                        float iconOffsetY = iconRadius * Mathf.Cos(-angleRadians);
                        float iconOffsetX = iconRadius * Mathf.Sin(-angleRadians);
                        // The polar offset is measured from the sector's center; subtracting half
                        // the size converts it to the corner-based X/Y, and the next lines also
                        // center the icon on that point.
                        iconOffsetY -= this.OverPopulationSector.AgeTransform.Height * 0.5f;
                        iconOffsetX -= this.OverPopulationSector.AgeTransform.Width * 0.5f;
                        this.OverPopulationIcon.AgeTransform.X = -iconOffsetX - (this.OverPopulationIcon.AgeTransform.Width * 0.5f);
                        this.OverPopulationIcon.AgeTransform.Y = -iconOffsetY - (this.OverPopulationIcon.AgeTransform.Height * 0.5f);
                        this.OverPopulationIcon.TintColor = this.overpopulationColor;
                    }
                }
            }
        }
    }

    protected void ShowPopulationSeparators()
    {
        // With no markers, no separator is drawn.
        if (this.populationMarkers.Count != 0)
        {
            PlanetPopulationMarkerRadial groupFirstMarker = (PlanetPopulationMarkerRadial)this.populationMarkers[0];
            this.ShowSeparatorAt(groupFirstMarker.Sector.MinAngle);
            for (int i = 1; i < this.populationMarkers.Count; i++)
            {
                // A new group starts wherever the GuiPopulation reference changes, so a run of
                // empty slots counts as one group with a separator at its start.
                if (this.populationMarkers[i].GuiPopulation != groupFirstMarker.GuiPopulation)
                {
                    groupFirstMarker = (PlanetPopulationMarkerRadial)this.populationMarkers[i];
                    this.ShowSeparatorAt(groupFirstMarker.Sector.MinAngle);
                }
            }
            // A closing separator is added only when the last slot holds population.
            if (this.populationMarkers[this.populationMarkers.Count - 1].GuiPopulation != null)
            {
                PlanetPopulationMarkerRadial lastMarker = (PlanetPopulationMarkerRadial)this.populationMarkers[this.populationMarkers.Count - 1];
                this.ShowSeparatorAt(lastMarker.Sector.MaxAngle);
            }
        }
    }

    protected void HideAllPopulationSeparators()
    {
        for (int i = 0; i < this.populationSeparators.Count; i++)
        {
            this.populationSeparators[i].AgeTransform.Visible = false;
            this.populationSeparatorsPool.Push(this.populationSeparators[i]);
        }
        this.populationSeparators.Clear();
    }

    protected AgePrimitiveLineRadial RetrievePopulationSeparator()
    {
        AgePrimitiveLineRadial populationSeparator;
        if (this.populationSeparatorsPool.Count > 0)
        {
            populationSeparator = this.populationSeparatorsPool.Pop();
        }
        else
        {
            populationSeparator = this.PopSeparatorContainer.InstantiateChild<AgePrimitiveLineRadial>(this.PopSeparatorPrefab, "PlanetPopulationSeparator");
        }
        // Each separator handed out is tracked, so HideAllPopulationSeparators can return it to
        // the pool.
        this.populationSeparators.Add(populationSeparator);
        return populationSeparator;
    }

    protected void ShowSeparatorAt(float angle)
    {
        AgePrimitiveLineRadial radial = this.RetrievePopulationSeparator();
        radial.AgeTransform.Visible = true;
        radial.Angle = angle;
    }
}
