/*
 * Attaches a mothership to the star system where the fleet stands, and detaches it when toggled
 * again. Load subscribes to the fleets screen's highlight request and Unload removes that
 * subscription. When no action exists, OnToggle starts one and remembers the node. OnTicketRaised
 * then subscribes to that node's colonization change, whose handler opens the system management
 * view once and unsubscribes. When an action exists, detaching first asks for confirmation if any
 * hacking operation of the empire starts at the fleet's node. DoCancelAction then posts the
 * hangar's ships as new fleets before cancelling the action.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class FleetActionToggleAttachMothership : FleetActionToggle
{
	/// <summary>
	/// Node where the attach action was started. It is set in OnToggle and read once by
	/// OnTicketRaised, which subscribes to it only on a processed order and clears it in every
	/// case.
	/// </summary>
	private StarSystemNode focusedNode;

	private FleetsScreen fleetsScreen;
	public override void Load(StaticString actionDefinitionName)
	{
		base.Load(actionDefinitionName);
		fleetsScreen = ((IGuiService)Gui.GuiService).GetWindow<FleetsScreen>(true);
		Gui.AssertNotNull(fleetsScreen);
		// This subscription is removed in Unload, but only while fleetsScreen is still set.
		fleetsScreen.AttachMothershipHighlightRequested += FleetsScreen_AttachMothershipHighlightRequested;
	}
	public override void Unload()
	{
		base.Unload();
		if (fleetsScreen != null)
		{
			fleetsScreen.AttachMothershipHighlightRequested -= FleetsScreen_AttachMothershipHighlightRequested;
			fleetsScreen = null;
		}
	}
	protected override void DoRefresh()
	{
		base.DoRefresh();
		EntityAction entityAction = GetEntityAction();
		if (entityAction != null)
		{
			AttachMothershipFleetAction attachMothershipFleetAction = entityAction as AttachMothershipFleetAction;
			Gui.AssertNotNull(attachMothershipFleetAction);
			Mothership mothership = attachMothershipFleetAction.GetMothership();
			// The button is enabled only if the mothership can detach. CanDetach fills
			// failureInfos, which RefreshTooltip then formats.
			fleetActionItem.SetEnable(mothership.CanDetach(failureInfos));
			RefreshTooltip();
		}
	}
	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		// The fleet's node index selects the galaxy node. The `as` cast gives null when that node
		// is not a StarSystemNode, and the result is passed as the context's only argument.
		StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[(int)base.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		return EntityActionDefinition.BuildEntityActionContext(Fleet, new object[] { starSystemNode });
	}
	protected override void OnToggle()
	{
		IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(service);
		EntityAction entityAction = GetEntityAction();
		if (entityAction == null)
		{
			StartEntityAction();
			StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[(int)base.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
			// Must be set before the order's ticket is handled, because OnTicketRaised subscribes
			// to this node.
			focusedNode = starSystemNode;
			Gui.PlaySound(3409835777u);
			return;
		}
		IHackingService hackingService = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		System.Collections.ObjectModel.ReadOnlyCollection<HackingOperation> empireHackingOperations = hackingService.GetEmpireHackingOperations(base.Fleet.Empire);
		Game.AssertNotNull(empireHackingOperations);
		for (int i = 0; i < empireHackingOperations.Count; i++)
		{
			HackingOperation hackingOperation = empireHackingOperations[i];
			// Only the operation's start node is compared. The first match shows the confirmation
			// and returns, so the box appears at most once and DoCancelAction waits for the
			// answer.
			if (hackingOperation.Start.NodePosition == base.Fleet.NodePosition)
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%DetachMothershipWillCancelOperationsConfirmation"), MessageBoxType.IMPORTANT, OnConfirmCancelAction, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle");
				return;
			}
		}
		DoCancelAction();
	}
	protected override void RefreshTooltip()
	{
		base.RefreshTooltip();
		if (base.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		string tooltipText = Gui.GetLocalizedDescription(EntityActionDefinition.Name);
		int overColonizationThreshold = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		int systemCount = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		int overColonizationPenalty = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
		// Example: with a threshold of 5 and 5 systems the warning is added. The penalty constant
		// is negated for display, so -10 shows as 10.
		if (systemCount >= overColonizationThreshold)
		{
			tooltipText += "\n";
			tooltipText += Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(overColonizationPenalty.ToString()));
		}
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(tooltipText, failureInfos, Gui.Rounding.None);
	}
	private void OnConfirmCancelAction(object sender, MessageBoxResultEventArgs e)
	{
		EntityAction entityAction = GetEntityAction();
		// The action is fetched again, since it may no longer exist when the box is answered.
		// Cancel or a missing action does nothing.
		if (entityAction != null && e.Result == MessageBoxResult.Ok)
		{
			DoCancelAction();
		}
	}
	private void DoCancelAction()
	{
		DepartmentOfDefense agency = base.Fleet.Empire.GetAgency<DepartmentOfDefense>();
		Hangar hangar = agency.GetHangar(base.Fleet.NodePosition);
		// The ships in the hangar at the fleet's node are posted as new fleets from the garrison
		// before the action is cancelled. A missing or empty hangar skips this order.
		if (hangar != null && hangar.Ships != null && hangar.Ships.Count > 0)
		{
			Order order = new OrderCreateFleetsFromGarrison(base.Fleet.Empire.Index, hangar.GUID, hangar.Ships.Select((Ship match) => match.GUID).ToArray(), base.Fleet.NodePosition);
			base.Fleet.Empire.PlayerControllers.Client.PostOrder(order);
		}
		CancelEntityAction(GetEntityAction());
	}
	protected override void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed)
		{
			focusedNode.OnColonizationChanged += StarSystemNode_OnColonizationChanged;
		}
		focusedNode = null;
	}
	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		StarSystemNode starSystemNode = sender as StarSystemNode;
		Gui.AssertNotNull(starSystemNode);
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(starSystemNode.GUID);
		// The handler removes itself, so the management view is requested only once per successful
		// attach.
		starSystemNode.OnColonizationChanged -= StarSystemNode_OnColonizationChanged;
	}
	private void FleetsScreen_AttachMothershipHighlightRequested()
	{
		fleetActionItem.Highlight();
	}
}
