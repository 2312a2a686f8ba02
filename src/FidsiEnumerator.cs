/*
 * Shows a set of simulation property values as a row of value duplets and, in the circular
 * variant, as a ring of arc sectors sized by each value's share. A Load call must come first: it
 * fills six property slots once through Init, binds them to the chosen property set, sets how many
 * are displayed, stores the tooltip anchor, applies icons and colours, and marks the next refresh
 * as the first. Refresh then reads each displayed property from a simulation object, writes values
 * and tooltips, and hides unused slots. The circular override lays out its arcs after the base
 * pass.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FidsiCircularEnumerator : FidsiEnumerator
{
    /// <summary>
    /// Angle where the first sector begins; each later sector follows on from here toward EndAngle.
    /// </summary>
    public float StartAngle;

    /// <summary>
    /// With the default start of 0 this gives a negative sweep, so sectors are laid out in
    /// decreasing angle.
    /// </summary>
    public float EndAngle = -180f;

    /// <summary>
    /// Angle in degrees that small values are padded toward, so a tiny or zero value still gets a
    /// visible sector.
    /// </summary>
    public float MinSectorAngle = 30f;

    /// <summary>
    /// Scales how far each duplet's label group sits from the center along its sector's midline, in
    /// units of the duplet's width and height.
    /// </summary>
    public float DupletGroupDistance = 1f;

    /// <summary>
    /// Runs the base pass for values and tooltips first, then sizes each displayed sector by its
    /// share of the padded total and places its line and label group at the sector's middle.
    /// </summary>
    public override void Refresh(SimulationObject location, float valueMultiplier = 1f)
    {
        base.Refresh(location, valueMultiplier);
        // Signed sweep; -180 with the default fields, and its sign carries into every sector
        // angle.
        float sweepAngle = this.EndAngle - this.StartAngle;
        float valueTotal = 0f;
        // The chart covers only the displayed properties.
        float[] sectorValues = new float[this.DisplayedProperties];
        // Starts below zero so any non-negative value replaces it; on ties the earlier index
        // stays, since the test is strictly greater.
        float largestValue = -1f;
        float largestValueIndex = 0f;
        for (int i = 0; i < this.DisplayedProperties; i++)
        {
            // Each displayed property must exist on the object; the message names the property and
            // the object.
            Game.Assert(location.ContainsProperty(this.fidsiProperties[i].Name), string.Format("Could not retrieve property '{0}' on '{1}'", this.fidsiProperties[i], location));
            sectorValues[i] = location.GetPropertyValue(this.fidsiProperties[i].Name);
            valueTotal += sectorValues[i];
            if (sectorValues[i] > largestValue)
            {
                largestValue = sectorValues[i];
                largestValueIndex = (float)i;
            }
        }
        // Value that maps to MinSectorAngle at the current total; e.g. values 10, 0, 50 with a
        // 180-degree sweep and a 30-degree minimum give 60 * 30 / 180 = 10.
        float minimumSectorValue = valueTotal * this.MinSectorAngle / Mathf.Abs(sweepAngle);
        for (int j = 0; j < this.DisplayedProperties; j++)
        {
            // Smaller values are raised to that minimum and the total grows with them; in the
            // example the 0 becomes 10 and the total 70, so that sector later gets 10 / 70 * 180,
            // about 25.7 degrees, near but under MinSectorAngle.
            if (sectorValues[j] < minimumSectorValue)
            {
                float padding = minimumSectorValue - sectorValues[j];
                valueTotal += padding;
                sectorValues[j] += padding;
            }
        }
        float sectorStartAngle = this.StartAngle;
        for (int k = 0; k < this.DisplayedProperties; k++)
        {
            FidsiCircularDuplet circularDuplet = FidsiGroup.Children[k].GetComponent<FidsiCircularDuplet>();
            Game.AssertNotNull(circularDuplet);
            // A zero or negative total splits the sweep evenly; otherwise the angle is the value's
            // share of the sweep and keeps the sweep's sign.
            float sectorAngle = (valueTotal <= 0f) ? (sweepAngle / (float)this.DisplayedProperties) : (sectorValues[k] / valueTotal * sweepAngle);
            // Min and max are ordered so MinAngle is the smaller bound whichever sign the sector
            // angle has.
            circularDuplet.Arc.MinAngle = ((sectorAngle <= 0f) ? (sectorStartAngle + sectorAngle) : sectorStartAngle);
            circularDuplet.Arc.MaxAngle = ((sectorAngle > 0f) ? (sectorStartAngle + sectorAngle) : sectorStartAngle);
            // The sector holding the largest value is drawn thicker than the others.
            circularDuplet.Arc.Thickness = ((k != (int)largestValueIndex) ? 1.5f : 2f);
            // The line points at the sector's midpoint, and that angle also places the label group
            // below.
            circularDuplet.Line.Angle = (circularDuplet.Arc.MaxAngle + circularDuplet.Arc.MinAngle) / 2f;
            circularDuplet.Arc.Thickness = ((k != (int)largestValueIndex) ? 1.5f : 2f);
            // Converts the midline to radians after shifting it by -90 degrees; a midline of 90
            // gives 0 radians, so the group sits at (0.5 + DupletGroupDistance) times the width
            // and at half the height.
            double lineAngleRadians = ((double)circularDuplet.Line.Angle - 90.0) / 180.0 * 3.1415926535897931;
            circularDuplet.DupletGroup.CenterX = (0.5f + (float)Math.Cos(lineAngleRadians) * this.DupletGroupDistance) * circularDuplet.AgeTransform.Width;
            circularDuplet.DupletGroup.CenterY = (0.5f + (float)Math.Sin(lineAngleRadians) * this.DupletGroupDistance) * circularDuplet.AgeTransform.Height;
            // Each sector starts where the previous one ended; since the shares sum to one, the
            // sectors together end at EndAngle.
            sectorStartAngle += sectorAngle;
        }
    }

    /// <summary>
    /// Sets symbols through the base, then tints the line and arc of all six slots with their
    /// property colour, not only the displayed ones.
    /// </summary>
    protected override void RegisterSymbols()
    {
        base.RegisterSymbols();
        for (int i = 0; i < this.fidsiProperties.Count; i++)
        {
            FidsiCircularDuplet circularDuplet = FidsiGroup.Children[i].GetComponent<FidsiCircularDuplet>();
            UnityEngine.Color color = Gui.GetColor(this.fidsiProperties[i].Name, false);
            circularDuplet.Line.TintColor = color;
            circularDuplet.Arc.TintColor = color;
        }
    }
}

/// <summary>
/// Owns the property slots and their duplet children; slot i in fidsiProperties drives child i of
/// FidsiGroup in every method here.
/// </summary>
public class FidsiEnumerator : GuiBehaviour
{
    public AgeTransform FidsiGroup;

    public Transform FidsiDupletPrefab;

    public bool ColorizeValues;

    private AgeTransform tooltipAnchor;

    private AgeTooltipAnchorMode tooltipAnchorMode;

    /// <summary>
    /// Set only once Init has reserved at least one child, so Init repeats on later loads until
    /// children exist.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Six slots created by Init and rebound in place by each Load call; a slot no Load call binds
    /// keeps its placeholder property.
    /// </summary>
    protected List<GuiSimulationProperty> fidsiProperties = new List<GuiSimulationProperty>();

    /// <summary>
    /// True from a Load call until the next Refresh finishes; that refresh sets value fields static
    /// and specifies highlights.
    /// </summary>
    private bool firstRefresh;

    /// <summary>
    /// Number of leading slots shown; the remaining slots are hidden by Refresh.
    /// </summary>
    private int displayedProperties;

    public List<GuiSimulationProperty> FidsiProperties
    {
        get
        {
            return this.fidsiProperties;
        }
    }

    public int DisplayedProperties
    {
        get
        {
            return this.displayedProperties;
        }
    }

    /// <summary>
    /// Colonized means the planet has a colonized planet; outpost means that planet's star system
    /// is in the Outpost state.
    /// </summary>
    public void LoadPlanet(Planet planet, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.BestMatch)
    {
        ColonizedPlanet colonizedPlanet = planet.ColonizedPlanet;
        bool isOutpost = colonizedPlanet != null && colonizedPlanet.ColonizedStarSystem != null && colonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost;
        LoadPlanet(colonizedPlanet != null, isOutpost, tooltipAnchor, tooltipAnchorMode);
    }

    public void LoadPlanet(bool colonized, bool isOutpost, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.BestMatch)
    {
        this.Init();
        this.displayedProperties = 5;
        // Outpost takes precedence over colonized; a planet that is neither shows its raw values.
        if (isOutpost)
        {
            this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetOutpostFood);
            this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetOutpostIndustry);
            this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetOutpostDust);
            this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetOutpostScience);
            this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetOutpostPrestige);
        }
        else if (colonized)
        {
            this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetFood);
            this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetIndustry);
            this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetDust);
            this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetScience);
            this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetPrestige);
        }
        else
        {
            this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetRawFood);
            this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetRawIndustry);
            this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetRawDust);
            this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetRawScience);
            this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetRawPrestige);
        }
        // Kept for Refresh, which copies anchor and mode onto each duplet's tooltip.
        this.tooltipAnchor = tooltipAnchor;
        this.tooltipAnchorMode = tooltipAnchorMode;
        this.RegisterSymbols();
        this.firstRefresh = true;
    }

    public void LoadStarSystem(AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.BestMatch)
    {
        this.Init();
        this.displayedProperties = 5;
        this.fidsiProperties[0].Bind(SimulationProperties.StarSystem.NetSystemGrowth);
        this.fidsiProperties[1].Bind(SimulationProperties.StarSystem.NetSystemProduction);
        this.fidsiProperties[2].Bind(SimulationProperties.StarSystem.NetSystemMoney);
        this.fidsiProperties[3].Bind(SimulationProperties.StarSystem.NetSystemResearch);
        this.fidsiProperties[4].Bind(SimulationProperties.StarSystem.NetSystemEmpirePoint);
        this.tooltipAnchor = tooltipAnchor;
        this.tooltipAnchorMode = tooltipAnchorMode;
        this.RegisterSymbols();
        this.firstRefresh = true;
    }

    public void LoadTerraformation(AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.BestMatch)
    {
        this.Init();
        bool canUseHonor = Gui.PlayerEmpire != null && Gui.PlayerEmpire.CanUseHonor;
        // The sixth slot, raw happiness, is shown only when the player empire cannot use honor or
        // there is no player empire.
        this.displayedProperties = ((!canUseHonor) ? 6 : 5);
        this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetInitialFood);
        this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetInitialIndustry);
        this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetInitialDust);
        this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetInitialScience);
        this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetInitialPrestige);
        this.fidsiProperties[5].Bind(SimulationProperties.Planet.HappinessRaw);
        this.tooltipAnchor = tooltipAnchor;
        this.tooltipAnchorMode = tooltipAnchorMode;
        // Visibility is set here so slots past the count are already hidden before any refresh.
        for (int i = 0; i < this.fidsiProperties.Count; i++)
        {
            this.FidsiGroup.Children[i].Visible = (i < this.displayedProperties);
        }
        this.RegisterSymbols();
        this.firstRefresh = true;
    }

    public void LoadMiningProbePlanet(AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode tooltipAnchorMode = AgeTooltipAnchorMode.BestMatch)
    {
        this.Init();
        this.displayedProperties = 5;
        this.fidsiProperties[0].Bind(SimulationProperties.Planet.PlanetRawFoodFromMiningProbes);
        this.fidsiProperties[1].Bind(SimulationProperties.Planet.PlanetRawIndustryFromMiningProbes);
        this.fidsiProperties[2].Bind(SimulationProperties.Planet.PlanetRawDustFromMiningProbes);
        this.fidsiProperties[3].Bind(SimulationProperties.Planet.PlanetRawScienceFromMiningProbes);
        this.fidsiProperties[4].Bind(SimulationProperties.Planet.PlanetRawPrestigeFromMiningProbes);
        this.tooltipAnchor = tooltipAnchor;
        this.tooltipAnchorMode = tooltipAnchorMode;
        for (int i = 0; i < this.fidsiProperties.Count; i++)
        {
            this.FidsiGroup.Children[i].Visible = (i < this.displayedProperties);
        }
        this.RegisterSymbols();
        this.firstRefresh = true;
    }

    public void Unload()
    {
        this.ReleaseTooltips();
    }

    /// <summary>
    /// Unwraps the simulation object and forwards to the virtual overload, so a subclass overriding
    /// that overload also handles wrapped calls.
    /// </summary>
    public virtual void Refresh(SimulationObjectWrapper location, float valueMultiplier = 1f)
    {
        this.Refresh(location.SimulationObject, valueMultiplier);
    }

    public virtual void Refresh(SimulationObject simulationObject, float valueMultiplier = 1f)
    {
        for (int i = 0; i < this.displayedProperties; i++)
        {
            AgeTransform ageTransform = this.FidsiGroup.Children[i];
            ageTransform.Visible = true;
            ValueDuplet valueDuplet = ageTransform.GetComponent<ValueDuplet>();
            // Every shown value is scaled by valueMultiplier before it reaches the field or the
            // text.
            float propertyValue = simulationObject.GetPropertyValue(this.fidsiProperties[i].Name) * valueMultiplier;
            GuiValueField valueField = valueDuplet.Value.GetComponent<GuiValueField>();
            if (valueField != null)
            {
                // Static mode is requested only on the first refresh after a Load; later refreshes
                // just set the new target value.
                valueField.SetStaticMode(this.firstRefresh);
                valueField.TargetValue = propertyValue;
            }
            else
            {
                // Without a value field the text is formatted directly, with no decimals from 10
                // up and one below; e.g. 12.4 shows none and 7.25 one.
                valueDuplet.Value.Text = Gui.FormatAmount(propertyValue, true, Gui.Rounding.None, false, (propertyValue >= 10f) ? 0 : 1);
            }
            AgeTooltip componentInChildren = valueDuplet.GetComponentInChildren<AgeTooltip>();
            if (componentInChildren != null)
            {
                componentInChildren.Class = this.fidsiProperties[i].TooltipClass;
                componentInChildren.Anchor = this.tooltipAnchor;
                componentInChildren.AnchorMode = this.tooltipAnchorMode;
                componentInChildren.Context = simulationObject;
                componentInChildren.Target = this.fidsiProperties[i];
            }
            // Highlights receive the property name only on the first refresh after a Load, when
            // the bindings were last set.
            if (this.firstRefresh)
            {
                GuiHighlightBaseTarget highlight = valueDuplet.Highlight;
                if (highlight != null)
                {
                    highlight.Specify(this.fidsiProperties[i].Name);
                }
            }
            if (valueDuplet.AgeTransform.IsTable)
            {
                valueDuplet.AgeTransform.ArrangeChildren(false);
            }
        }
        // Slots past the displayed count are hidden, which covers a switch from six displayed
        // slots down to five.
        for (int j = this.displayedProperties; j < this.fidsiProperties.Count; j++)
        {
            this.FidsiGroup.Children[j].Visible = false;
        }
        this.firstRefresh = false;
    }

    /// <summary>
    /// Releases the data held by the tooltip of every duplet under the group; Unload runs this.
    /// </summary>
    public void ReleaseTooltips()
    {
        ValueDuplet[] componentsInChildren = this.FidsiGroup.GetComponentsInChildren<ValueDuplet>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            AgeTooltip componentInChildren = componentsInChildren[i].GetComponentInChildren<AgeTooltip>();
            componentInChildren.ReleaseData();
        }
    }

    /// <summary>
    /// Applies each displayed property's icon and colour to its duplet symbol, copies the colour to
    /// the value text when ColorizeValues is set, then re-arranges the group.
    /// </summary>
    protected virtual void RegisterSymbols()
    {
        for (int i = 0; i < this.displayedProperties; i++)
        {
            ValueDuplet valueDuplet = this.FidsiGroup.Children[i].GetComponent<ValueDuplet>();
            Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(this.fidsiProperties[i].Name);
            valueDuplet.Symbol.TintColor = extendedGuiElement.Color;
            valueDuplet.Symbol.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
            if (this.ColorizeValues)
            {
                valueDuplet.Value.TintColor = valueDuplet.Symbol.TintColor;
            }
        }
        this.FidsiGroup.ArrangeChildren(false);
    }

    /// <summary>
    /// Creates six children and six placeholder slots; Clear keeps the list at six if Init runs
    /// again before children exist, and each Load indexes slots up to 5 right after.
    /// </summary>
    private void Init()
    {
        if (!this.initialized)
        {
            this.FidsiGroup.ReserveChildren(6, this.FidsiDupletPrefab, "FidsiDupletItem");
            this.fidsiProperties.Clear();
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemGrowth));
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemProduction));
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemMoney));
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemResearch));
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemEmpirePoint));
            this.fidsiProperties.Add(new GuiSimulationProperty(SimulationProperties.StarSystem.Happiness));
            if (this.FidsiGroup.Children != null && this.FidsiGroup.Children.Count > 0)
            {
                this.initialized = true;
            }
        }
    }
}
