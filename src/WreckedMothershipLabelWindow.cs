/*
 * Shows the wrecked motherships at the focused game node as a list with fanned background
 * ornaments, and keeps the window centred over the node's wreck cursor target in GUI coordinates.
 * OnBeginShow binds the node and target, Refresh rebuilds items and backgrounds, and OnEndHide
 * clears them. The reclaim action definition is static, so every instance shares it; Load sets it
 * and Unload clears it. Docking changes, raised order tickets and treasury resource changes only
 * set Dirty.
 */
#region

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

#endregion

public class WreckedMothershipLabelWindow : GuiWindow
{
    #region Fields

	public static ReclaimMothershipFleetActionDefinition ReclaimMothershipActionDefinition { get; private set; }

    public AgeTransform TitleGroup;

    public AgePrimitiveLabel TitleLabel;

    public AgeTransform CuriositiesTable;

    public Transform CuriosityItemPrefab;

    public Transform OrbitalFeatureBackgroundPrefab;

    public AgeTransform OrbitalFeatureBackgrounds;

    public float FeatureStartAngle = 60f;

    public float FeatureAngleSpread = 30f;

    private ICameraService cameraService;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private GameNode gameNode;

    private WreckedMothershipCursorTarget wreckedMothershipCursorTarget;

    private int backgroundIndex;

    private float angle;

	#endregion Fields

	#region Properties

	public GameNode GameNode
	{
		get
		{
			return this.gameNode;
		}
		private set
		{
			// Swapping the handler keeps one subscription to the current node's docking changes;
			// OnEndHide's null detaches it.
			if (this.gameNode != null)
			{
				this.gameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
			}

			this.gameNode = value;
			if (this.gameNode != null)
			{
				this.gameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
			}
		}
	}

    public Fleet MothershipReclaimFleet { get; set; }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }

            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

	#endregion Properties

    #region Methods

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The focused node is read once at show time; Refresh and positioning use it until
		// OnEndHide clears it.
		this.GameNode = Gui.GuiGameWindowService.FocusedGameNode;
		GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(this.GameNode) as GalaxyNode;
		Gui.AssertNotNull(galaxyNode);
		this.wreckedMothershipCursorTarget = galaxyNode.WreckedMothershipCursorTarget;
		Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.GameNode = null;
    MothershipReclaimFleet = null;
		this.wreckedMothershipCursorTarget = null;
	}


    protected override IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssign<ICameraService>(service =>
        {
            this.cameraService = service;
        });

		ReclaimMothershipActionDefinition = EntityActionDefinition.GetEntityActionDefinition(ReclaimMothershipFleetActionDefinition.ActionDefinitionReference) as ReclaimMothershipFleetActionDefinition;
		Gui.AssertNotNull(ReclaimMothershipActionDefinition);
    }

    protected override void Unload()
    {
		this.cameraService = null;
		ReclaimMothershipActionDefinition = null;
		base.Unload();
    }

    protected override void Refresh()
    {
		base.Refresh();

		// The reclaim fleet is chosen again on each refresh; when none is found, items fall back
		// to a docked fleet of the player's empire.
		MothershipReclaimFleet = FleetsScreen.GetAnyInitiatorFleetForAction(ReclaimMothershipActionDefinition, this.GameNode);
		ReadOnlyCollection<WreckedMothership> wreckedMotherships = this.GameNode.WreckedMotherships;

        // No wrecks hide the title group; one wreck gets the singular title key and two or more
        // the plural one.
        this.TitleGroup.Visible = wreckedMotherships.Count > 0;


        this.CuriositiesTable.ReserveChildren(wreckedMotherships.Count, this.CuriosityItemPrefab, "WreckedMothershipItem");

        this.CuriositiesTable.RefreshChildrenIList(wreckedMotherships, this.RefreshCuriosityItem);

        this.TitleLabel.Text = wreckedMotherships.Count > 1
                                   ? "%WreckedMothershipMultipleTitle"
                                   : "%WreckedMothershipTitle";

        //start refreshing the background
        this.backgroundIndex = 0;
        // The angle restarts on each refresh; with the defaults the backgrounds sit at 60, 90, 120
        // degrees and so on, one FeatureAngleSpread step per bound background.
        this.angle = this.FeatureStartAngle;
        // Backgrounds are reserved to match the visible curiosity items, and each is tied to the
        // item with the same index.
        this.OrbitalFeatureBackgrounds.ReserveChildren(this.CuriositiesTable.GetVisibleChildrenCount(), this.OrbitalFeatureBackgroundPrefab, "OrbitalFeatureBackground");
        this.OrbitalFeatureBackgrounds.RefreshChildrenIList(wreckedMotherships, this.RefreshBackgroundItem);
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        // Runs on each update so the window follows the wreck as the camera moves.
        this.RefreshPositionAndSize(this.cameraService.Camera);
    }


    private void RefreshCuriosityItem(AgeTransform transform, WreckedMothership wreckedMothership, int index)
    {
        WreckedMothershipItem item = transform.GetComponent<WreckedMothershipItem>();
        if (item != null)
        {
          Fleet fleet = this.MothershipReclaimFleet != null ? this.MothershipReclaimFleet : this.GameNode.GetAnyDockedEntityOfEmpire(Gui.PlayerEmpire);
			item.Bind(wreckedMothership, this.gameObject, fleet);
            item.Refresh();
        }
    }

    private void RefreshBackgroundItem(AgeTransform transform, WreckedMothership wreckedMothership, int index)
    {
        // Holds because the curiosity table is refreshed before the backgrounds in Refresh.
        Gui.Assert(this.CuriositiesTable.Children.Count > index);
        AgeTransform curiosityItemTransform = this.CuriositiesTable.Children[index];
        PlanetOrbitalFeatureBackground item = transform.GetComponent<PlanetOrbitalFeatureBackground>();
        if (item != null)
        {
            item.Bind(0.3f, 0.8f, this.angle, curiosityItemTransform);
            this.angle += this.FeatureAngleSpread;
            this.backgroundIndex++;
        }
    }

    private void RefreshPositionAndSize(Camera camera)
	{
		// Covers the time before OnBeginShow and after OnEndHide, when the node and target are
		// cleared.
		if (this.GameNode == null || this.wreckedMothershipCursorTarget == null)
		{
			return;
		}

		Vector2 localPosition = camera.WorldToGuiPoint(this.wreckedMothershipCursorTarget.FeedbackTarget.position);
		base.AgeTransform.CenterX = localPosition.x;
		base.AgeTransform.CenterY = localPosition.y;
	}

    private void OnReclaimMothership(WreckedMothership wreckedMothership)
    {
      Gui.AssertNotNull(wreckedMothership);
      Gui.AssertNotNull(this.MothershipReclaimFleet);
		// The wreck is the single context argument; the order is posted under the fleet's empire
		// index, and a raised ticket sets Dirty.
		EntityActionContext entityActionContext = ReclaimMothershipActionDefinition.BuildEntityActionContext(this.MothershipReclaimFleet, new object[] { wreckedMothership });
    Game.AssertNotNull(entityActionContext);
      Order order = new OrderEntityAction(this.MothershipReclaimFleet.Empire.Index, (EntityActionDefinition)ReclaimMothershipActionDefinition, this.MothershipReclaimFleet, entityActionContext);
      Ticket ticket;
      Gui.GetActivePlayerController().PostOrder(order, out ticket, this.OrderEntityAction_TicketRaised);
    }

    private void OnPlayerEmpireChanged(Empire empire)
    {
        // A null empire detaches the treasury handler; otherwise the new empire's treasury sets
        // Dirty on resource changes.
        if (empire == null)
        {
            this.DepartmentOfTheTreasury = null;
            return;
        }

        this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
    }

    private void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
	{
        Dirty = true;
    }

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }

    #endregion Methods
}
