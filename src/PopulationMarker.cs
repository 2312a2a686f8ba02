/*
 * One slot of a population enumerator. Bind styles the slot as holding population, empty or
 * locked: tint, icon, tooltip, traitor mark and super-population border, with IsDetailed switching
 * to the icon and tooltip variant. Unbind releases the highlight, tooltip data and cursor key. The
 * input callbacks forward events to the parent enumerator by SendMessage; most of them forward
 * only while the marker holds a population.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PopulationMarker : GuiBehaviour
{
    // Fields
    protected AgeControlDragArea hoverDragArea;
    protected PopulationEnumerator parent;
    public UnityEngine.Texture2D LockedIconTexture;
    public GuiHighlightBaseTarget Highlight;
    public AgeTransform TraitorGroup;
    public AgeTransform SuperPopulationBorder;
    public bool IsDetailed;
    public AgePrimitiveImage PopulationIcon;
    public AgePrimitiveImage UnmovableIcon;
    public AgePrimitive ColoredPrimitive;
    public AgeTooltip Tooltip;

    // Methods
    public virtual void Bind(GuiPopulation guiPopulation, int rank, bool locked, PopulationEnumerator parent)
    {
        this.GuiPopulation = guiPopulation;
        this.Rank = rank;
        this.Locked = locked;
        this.parent = parent;
        if (this.IsDetailed)
        {
            // Detailed markers start each Bind with a free-floating tooltip; the locked case
            // re-anchors it to the icon.
            this.Tooltip.Anchor = null;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.Free;
        }
        if (this.GuiPopulation == null)
        {
            // Empty and locked slots are not interactive.
            base.AgeTransform.Enable = false;
            if (locked)
            {
                this.ColoredPrimitive.TintColor = this.parent.PopulationLockedColor;
                if (this.IsDetailed)
                {
                    this.PopulationIcon.Image = this.LockedIconTexture;
                    this.PopulationIcon.TintColor = UnityEngine.Color.white;
                    this.Tooltip.Anchor = this.PopulationIcon.AgeTransform;
                    this.Tooltip.AnchorMode = AgeTooltipAnchorMode.RightOuter;
                    this.Tooltip.Class = "Simple";
                    this.Tooltip.Content = "%PopulationEnumeratorLockedDescription";
                }
            }
            else
            {
                this.ColoredPrimitive.TintColor = this.parent.PopulationEmptyColor;
                if (this.IsDetailed)
                {
                    this.PopulationIcon.Image = null;
                    this.Tooltip.Class = "Population";
                    this.Tooltip.Content = string.Empty;
                    this.Tooltip.Target = null;
                }
            }
        }
        else
        {
            // A marker holding population is disabled only when it is detailed and its population
            // is unmovable.
            base.AgeTransform.Enable = ((this.GuiPopulation.Population == null) || !this.IsDetailed) || !this.GuiPopulation.Population.IsUnmovable;
            if (this.IsDetailed)
            {
                this.PopulationIcon.Image = this.GuiPopulation.GetImage(Gui.ImageSize.Small);
                this.PopulationIcon.TintColor = this.GuiPopulation.IsSuperPopulation ? Gui.GetColor("SuperPopulation") : UnityEngine.Color.white;
                this.Tooltip.Class = "Population";
                this.Tooltip.Content = this.GuiPopulation.Title;
                this.Tooltip.Target = this.GuiPopulation;
                this.Tooltip.Context = this.GuiPopulation.EmpirePopulationSimulationObject;
            }
            // Tint priority: parasiting first, then super-population in the non-detailed view (the
            // detailed view tints the icon instead), then normal.
            if (this.GuiPopulation.IsParasiting)
            {
                this.ColoredPrimitive.TintColor = this.parent.PopulationParasiteColor;
            }
            else if (this.GuiPopulation.IsSuperPopulation && !this.IsDetailed)
            {
                this.ColoredPrimitive.TintColor = Gui.GetColor("SuperPopulation");
            }
            else
            {
                this.ColoredPrimitive.TintColor = this.parent.PopulationNormalColor;
            }
        }
        if (this.UnmovableIcon != null)
        {
            this.UnmovableIcon.Visible = (this.GuiPopulation != null) && this.GuiPopulation.Population.IsUnmovable;
        }
        // When a population is bound while the pointer is already over the drag area, the cursor
        // key is added; Unbind removes it under the same condition.
        if (((this.GuiPopulation != null) && (this.hoverDragArea != null)) && this.hoverDragArea.Hovered)
        {
            Gui.AddMouseCursorKey("DragDroppable");
        }
        if (this.Highlight != null)
        {
            this.Highlight.Specify(rank.ToString());
        }
        if (this.TraitorGroup != null)
        {
            this.TraitorGroup.Visible = false;
            if (guiPopulation != null)
            {
                PopulationPlanet planet = guiPopulation.Population as PopulationPlanet;
                // Rank serves as a 1-based index into the traitor list, so the marker of rank r
                // shows entry r - 1 if it exists.
                if ((planet != null) && (planet.TraitorPopulations.Count >= rank))
                {
                    TraitorPopulation population = planet.TraitorPopulations[rank - 1];
                    // The mark appears for the player's own known traitors, or when the player's
                    // empire is listed on the traitor.
                    if (((guiPopulation.Empire == Gui.PlayerEmpire) && population.IsKnown) || population.Empires.Contains(Gui.PlayerEmpire))
                    {
                        this.TraitorGroup.Visible = true;
                    }
                }
            }
        }
        if (this.SuperPopulationBorder != null)
        {
            this.SuperPopulationBorder.Visible = (this.GuiPopulation != null) && this.GuiPopulation.IsSuperPopulation;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.hoverDragArea = base.GetComponentInChildren<AgeControlDragArea>();
    }

    public virtual void RenameGameObject(ICappedPopulationOwner<Population> populationOwner)
    {
    }

    private void OnDragStartedCb(UnityEngine.GameObject obj = null)
    {
        if ((this.GuiPopulation != null) && (this.parent != null))
        {
            this.parent.SendMessage("OnPopulationMarkerDragStarted", this);
        }
    }

    // The marker may be emptied while its population is dragged; its release still ends the drag.
    private void OnDragCompletedCb(UnityEngine.GameObject obj = null)
    {
        if (this.parent != null)
        {
            this.parent.SendMessage("OnPopulationMarkerDragCompleted", this);
        }
    }

    private void OnMouseEnterCb(UnityEngine.GameObject obj = null)
    {
        if ((this.GuiPopulation != null) && (this.parent != null))
        {
            this.parent.SendMessage("OnPopulationMarkerMouseEnter", this);
        }
    }

    private void OnMouseLeaveCb(UnityEngine.GameObject obj = null)
    {
        if ((this.GuiPopulation != null) && (this.parent != null))
        {
            this.parent.SendMessage("OnPopulationMarkerMouseLeave", this);
        }
    }

    public virtual void Unbind()
    {
		if (this.Highlight != null)
		{
			this.Highlight.Unregister();
		}
		if (this.IsDetailed)
        {
            this.Tooltip.ReleaseData();
        }
        // This must run before GuiPopulation is cleared, because the condition depends on it.
        if (((this.GuiPopulation != null) && (this.hoverDragArea != null)) && this.hoverDragArea.Hovered)
        {
            Gui.RemoveMouseCursorKey("DragDroppable");
        }
        this.GuiPopulation = null;
        this.Rank = -1;
        this.parent = null;
    }

    // Properties
    public GuiPopulation GuiPopulation { get; protected set; }

    public int Rank { get; protected set; }

    public bool Locked { get; protected set; }
}
