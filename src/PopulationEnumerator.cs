/*
 * A GUI panel that shows a capped population owner's slots as a row of pooled markers and drives
 * drag-and-drop of population. Refresh returns every marker to the pool, then rebuilds a flat list
 * with one GuiPopulation entry per population unit, grouped by affinity and followed by null
 * entries for empty and locked slots. It then binds one marker per entry. Drag state is kept in
 * the static DragInfo, so a target enumerator can see the source's drag. Markers report input by
 * SendMessage to this panel's private handlers.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PopulationEnumerator : GuiPanel
{
    // Fields
    protected UnityEngine.GameObject client;
    protected int populationCount;
    protected int populationMaxCount;
    protected int populationBaseMaxCount;
    protected Dictionary<StaticString, Population> populationMap;
    protected ICappedPopulationOwner<Population> populationOwner;
    private IPopulationsManagementService populationsManagementService;
    protected List<PopulationMarker> populationMarkers = new List<PopulationMarker>();
    protected Stack<PopulationMarker> populationMarkersPool = new Stack<PopulationMarker>();
    protected List<GuiPopulation> guiPopulations = new List<GuiPopulation>();
    public Transform PopMarkerPrefab;
    public AgeTransform PopMarkersContainer;
    public UnityEngine.Color PopulationEmptyColor;
    public UnityEngine.Color PopulationNormalColor;
    public UnityEngine.Color PopulationParasiteColor;
    public UnityEngine.Color PopulationLockedColor;
    public bool HideUncolonized = true;
    // Nested Types
    public class PopulationDragInfo
    {
        // Fields
        public bool DragInProgress;
        public ICappedPopulationOwner<Population> SourcePopulationOwner;
        public GuiPopulation GuiPopulation;
        public int Quantity;
        public TransitingPopulation TransitingPopulation;
        public StaticString ReplacedPopulationAffinity;
    }

    // Fields
    public static PopulationDragInfo DragInfo = new PopulationDragInfo();
    public bool IsDragDroppable;
    public bool IsGhostPopulation;
    public const float DefaultAlpha = 0.5f;
    public const float HoveredAlpha = 1f;

    // Properties
    public bool HasPopulationHovered { get; private set; }

    // Methods
    public virtual void Bind(ICappedPopulationOwner<Population> populationOwner, GameObject client)
    {
        this.populationOwner = populationOwner;
        this.client = client;
        if (this.populationsManagementService == null)
        {
            // The service is looked up once per binding; Unbind clears it and the next Bind
            // fetches it again.
            this.populationsManagementService = Services.GetService<IPopulationsManagementService>();
            Game.AssertNotNull(this.populationsManagementService);
		}
    }

    public virtual void Unbind()
    {
        this.client = null;
        this.populationsManagementService = null;
        this.Dirty = false;
    }

    public void ResetDragDropInteraction()
    {
        foreach (AgeTransform transform in this.PopMarkersContainer.Children)
        {
            if (transform.AgeControl != null)
            {
                transform.AgeControl.OnResetInteraction();
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.Dirty = true;
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        base.AgeTransform.Enable = this.IsAvailable();
    }

    protected override void OnEndHide()
    {
        // Markers go back to the pool, so a later show reuses them.
        this.HideAllPopulationMarkers();
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        // Hiding first refills the pool that ShowPopulationMarkers draws from.
        this.HideAllPopulationMarkers();
        this.BuildListOfGuiPopulations();
        this.ShowPopulationMarkers();
        base.AgeTransform.Enable = this.IsAvailable();
        if (this.IsDragDroppable)
        {
            for (int i = 0; i < this.populationMarkers.Count; i++)
            {
                // Drag-droppable markers rest at DefaultAlpha; the hover handlers raise and
                // restore it.
                this.populationMarkers[i].AgeTransform.Alpha = 0.5f;
            }
        }
    }

    protected void BuildListOfGuiPopulations()
    {
        this.guiPopulations.Clear();
        this.GetPopulationOwnerData();
        DepartmentOfTheInterior agency = null;
        if (this.populationOwner != null)
        {
            agency = this.populationOwner.Empire.GetAgency<DepartmentOfTheInterior>();
            Gui.AssertNotNull(agency);
        }
        this.guiPopulations.Clear();
        foreach (Population population in this.populationMap.Values)
        {
            // While this group's population is being dragged, the dragged units are left out; for
            // example, 5 units with 2 dragged show 3 entries.
            int shownCount = (DragInfo.DragInProgress && DragInfo.GuiPopulation.Population == population) ? (population.Count - DragInfo.Quantity) : population.Count;
            PopulationEmpire empire = null;
            if (agency != null)
            {
                empire = agency.GetPopulationByAffinity(population.Affinity) as PopulationEmpire;
                Gui.AssertNotNull(empire);
            }
            // One GuiPopulation object is repeated for the whole group; later code detects group
            // boundaries by that shared reference.
            GuiPopulation groupGuiPopulation = new GuiPopulation(population, empire, (this.populationOwner != null) ? this.populationOwner.Empire : null);
            for (int i = 0; i < shownCount; i++)
            {
                this.guiPopulations.Add(groupGuiPopulation);
            }
        }
        // Remaining slots are filled with null entries for empty markers, reduced by any
        // quantity dragged from this owner.
        int occupiedSlotCount = this.populationCount;
        if (DragInfo.DragInProgress && (DragInfo.SourcePopulationOwner == this.populationOwner))
        {
            occupiedSlotCount -= DragInfo.Quantity;
        }
        // Slots beyond the maximum, up to the base maximum, are the locked ones.
        for (int j = occupiedSlotCount; j < Mathf.Max(this.populationMaxCount, this.populationBaseMaxCount); j++)
        {
            this.guiPopulations.Add(null);
        }
    }

    protected virtual void GetPopulationOwnerData()
    {
        this.populationCount = this.populationOwner.PopulationCount;
        this.populationMaxCount = this.populationOwner.MaxPopulation;
        this.populationBaseMaxCount = this.populationOwner.BaseMaxPopulation;
        this.populationMap = this.populationOwner.PopulationsByAffinity;
    }

    protected PopulationMarker FindPopulationMarker(int index)
    {
        // Out-of-range indexes give null rather than throwing.
        if (((this.populationMarkers != null) && (0 <= index)) && (index < this.populationMarkers.Count))
        {
            return this.populationMarkers[index];
        }
        return null;
    }

    protected virtual bool IsAvailable()
    {
        return ((this.populationOwner != null) && Gui.GuiGameWindowService.IsCurrentClientStateReady());
    }

    private void OnPopulationMarkerDragStarted(PopulationMarker populationMarker)
    {
        // Without a client there is nothing to notify, so no drag starts.
        if (this.client == null)
        {
            return;
        }
        if (this.populationOwner != null)
        {
            if (this.populationOwner.Empire != Gui.PlayerEmpire)
            {
                return;
            }
            // Both the owner and the service must allow this affinity to move. With no owner,
            // these checks are skipped.
            if (!this.populationOwner.CanMovePopulation || !this.populationsManagementService.CanMovePopulation(populationMarker.GuiPopulation.AffinityName))
            {
                return;
            }
        }
        DragInfo.DragInProgress = true;
        DragInfo.SourcePopulationOwner = this.populationOwner;
        DragInfo.GuiPopulation = populationMarker.GuiPopulation;
        // Ranks count down within a group, so a marker's rank is the number of units it drags; in
        // a group ranked 4, 3, 2, 1, the second marker drags 3.
        DragInfo.Quantity = populationMarker.Rank;
        DragInfo.TransitingPopulation = new TransitingPopulation(populationMarker.GuiPopulation.AffinityName, populationMarker.Rank, false);
        DragInfo.ReplacedPopulationAffinity = StaticString.Empty;
        this.client.SendMessage("StartDrag", this.IsGhostPopulation);
        this.Dirty = true;
    }

    private void OnPopulationMarkerDragCompleted(PopulationMarker populationMarker)
    {
        // Only the enumerator that started the drag completes it.
        if (!DragInfo.DragInProgress || DragInfo.SourcePopulationOwner != this.populationOwner)
        {
            return;
        }
        Gui.GuiService.GetWindow<DragDropWindow>().Drop();
        this.Dirty = true;
    }

    private void OnPopulationMarkerMouseEnter(PopulationMarker populationMarker)
    {
        if ((this.populationOwner != null) && (this.populationOwner.Empire != Gui.PlayerEmpire))
        {
            return;
        }
        Gui.AddMouseCursorKey("DragDroppable");
        HasPopulationHovered = true;
        if (!DragInfo.DragInProgress)
        {
            for (int i = 0; i < this.populationMarkers.Count; i++)
            {
                // This lights the hovered marker and the lower-ranked markers of its group, which
                // are the units a drag from it would take.
                if ((this.populationMarkers[i].GuiPopulation == populationMarker.GuiPopulation) && (this.populationMarkers[i].Rank <= populationMarker.Rank))
                {
                    this.populationMarkers[i].AgeTransform.Alpha = 1f;
                }
            }
        }
        else
        {
            // During a drag, hovering records the affinity that the drop would replace.
            DragInfo.ReplacedPopulationAffinity = populationMarker.GuiPopulation.AffinityName;
        }
    }

    private void OnPopulationMarkerMouseLeave(PopulationMarker populationMarker)
    {
        if ((this.populationOwner != null) && (this.populationOwner.Empire != Gui.PlayerEmpire))
        {
            return;
        }
        Gui.RemoveMouseCursorKey("DragDroppable");
        HasPopulationHovered = false;
        if (!DragInfo.DragInProgress)
        {
            for (int i = 0; i < this.populationMarkers.Count; i++)
            {
                if ((this.populationMarkers[i].GuiPopulation == populationMarker.GuiPopulation) && (this.populationMarkers[i].Rank <= populationMarker.Rank))
                {
                    this.populationMarkers[i].AgeTransform.Alpha = 0.5f;
                }
            }
        }
    }

    protected virtual void ShowPopulationMarkers()
    {
        int markerRank = 1;
        GuiPopulation previousGuiPopulation = null;
        for (int i = 0; i < this.guiPopulations.Count; i++)
        {
            if (this.guiPopulations[i] != previousGuiPopulation)
            {
                previousGuiPopulation = this.guiPopulations[i];
                // Each group's first entry gets the group's count as its rank, and later entries
                // count down. A run of null entries starts at 1 and then goes to 0, -1 and so on.
                markerRank = (previousGuiPopulation != null) ? previousGuiPopulation.GetCount() : 1;
            }
            else
            {
                markerRank--;
            }
            PopulationMarker component = this.RetrievePopulationMarker(this.guiPopulations[i], markerRank, i);
            // The sibling order is set to the list order before the container sorts its children.
            component.transform.SetSiblingIndex(i);
        }
        this.PopMarkersContainer.Sort();
    }

    protected PopulationMarker RetrievePopulationMarker(GuiPopulation guiPopulation, int rank, int index)
    {
        PopulationMarker marker;
        if (this.populationMarkersPool.Count > 0)
        {
            marker = this.populationMarkersPool.Pop();
        }
        else
        {
            marker = this.PopMarkersContainer.InstantiateChild<PopulationMarker>(this.PopMarkerPrefab, "PlanetPopulationMarker");
        }
        this.populationMarkers.Add(marker);
        // Slots at or past the current maximum are bound as locked with no population.
        if (index >= this.populationMaxCount)
        {
            marker.Bind(null, rank, true, this);
        }
        else
        {
            marker.Bind(guiPopulation, rank, false, this);
        }
        marker.RenameGameObject(this.populationOwner);
        marker.AgeTransform.Visible = true;
        return marker;
    }

    protected void HideAllPopulationMarkers()
    {
        for (int i = 0; i < this.populationMarkers.Count; i++)
        {
            this.populationMarkers[i].AgeTransform.Visible = false;
            this.populationMarkers[i].Unbind();
            // Unbound markers are pushed for reuse by RetrievePopulationMarker.
            this.populationMarkersPool.Push(this.populationMarkers[i]);
        }
        this.populationMarkers.Clear();
    }
}
