/*
 * One selectable pirate diplomatic action. Bind stores the definition, both empires and a client
 * object. RefreshContent checks prerequisites, hides the item on a Discard failure, and otherwise
 * fills the title, description, image, cost, political impact, tooltip and button state. A click
 * asks for confirmation when the action's GUI element defines a message, then StartEntityAction
 * posts the order. A processed ticket notifies the client through "OnEntityActionStartedCb", and
 * an activated hint sends "OnCloseCb".
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PirateDiplomacyActionItem : GuiBehaviour
{
	public static readonly StaticString FreeCostLocalization = "%NegotiationModalWindowTermFreeCostTitle";

	public AgeTransform EnableGroup;

	public AgeControlButton Button;

	public AgeControlButton HintButton;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel DescriptionLabel;

	public AgePrimitiveImage ActionImage;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostLabel;

	public PanelFeaturePoliticalImpact PoliticalImpact;

	public AgeTransform NoPoliticalImpactGroup;

	public AgeTooltip Tooltip;

	/// <summary>
	/// Shared failure list. CheckPrerequisites refills it and RefreshContent reads it for
	/// visibility, tooltip, hint and button state.
	/// </summary>
	private readonly List<FailureInfo> failureInfos = new List<FailureInfo>();

	public StaticString EntityActionDefinitionName
	{
		get
		{
			return PirateDiplomaticActionDefinition.Name;
		}
	}
	public Empire PlayerEmpire
	{
		get;
		set;
	}
	public PirateEmpire PirateEmpire
	{
		get;
		set;
	}
	public PirateDiplomaticActionDefinition PirateDiplomaticActionDefinition
	{
		get;
		private set;
	}
	/// <summary>
	/// Object that receives SendMessage callbacks. When it is null, those callbacks are skipped.
	/// </summary>
	private GameObject Client
	{
		get;
		set;
	}
	public void Bind(PirateDiplomaticActionDefinition pirateActionDefinition, PirateEmpire pirateEmpire, Empire playerEmpire, GameObject client)
	{
		PirateDiplomaticActionDefinition = pirateActionDefinition;
		PirateEmpire = pirateEmpire;
		PlayerEmpire = playerEmpire;
		Client = client;
		// Modifiers are reset on both Bind and Unbind, so a reused item starts from its rest
		// state.
		base.AgeTransform.ResetAllModifiers(true, false, true);
	}
	public void Unbind()
	{
		base.AgeTransform.ResetAllModifiers(true, false, true);
		PirateDiplomaticActionDefinition = null;
		PirateEmpire = null;
		PlayerEmpire = null;
		Client = null;
		Tooltip.ReleaseData();
	}
	public void RefreshContent()
	{
		bool prerequisitesMet = this.CheckPrerequisites();
		// This must follow CheckPrerequisites, which has just refilled the list that is tested
		// here.
		if (FailureInfo.ContainsFlag("Discard", this.failureInfos))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		this.TitleLabel.Text = Gui.GetTitle(this.EntityActionDefinitionName);
		this.DescriptionLabel.Text = Gui.Localize(Gui.GetDescription(this.EntityActionDefinitionName));
		this.ActionImage.Image = Gui.GetTexture(this.EntityActionDefinitionName, Gui.ImageSize.Large, null);
		var costVariables = this.PirateDiplomaticActionDefinition.BuildCostInterpreterVariables(this.PlayerEmpire, null);
		this.CostLabel.Text = Gui.FormatCosts(this.PirateDiplomaticActionDefinition, this.PlayerEmpire, costVariables, null, 1f, null, Gui.Rounding.None);
		// An empty formatted cost is shown as the localized free-cost text.
		if (this.CostLabel.Text == string.Empty)
		{
			this.CostLabel.Text = Gui.Localize(PirateDiplomacyActionItem.FreeCostLocalization);
		}
		this.CostGroup.ArrangeChildren(false);
		this.PoliticalImpact.Bind(string.Empty, new GuiEntityAction(this.PirateDiplomaticActionDefinition, GuiEntityAction.ActionCategory.CategoryEmpireAction));
		this.PoliticalImpact.AgeTransform.ArrangeChildren(false);
		// The no-impact group is visible exactly when the impact panel ended up hidden after
		// binding.
		this.NoPoliticalImpactGroup.Visible = !this.PoliticalImpact.AgeTransform.Visible;
		this.NoPoliticalImpactGroup.ArrangeChildren(false);
		this.Tooltip.Content = ((this.failureInfos.Count != 0) ? Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None) : string.Empty);
		Gui.FormatButtonHint(this.Button.AgeTransform, this.failureInfos, false, null);
		this.Button.Enable = prerequisitesMet;
		this.HintButton.Visible = !prerequisitesMet;
		// Interaction of the enable group is reset when the button is disabled.
		if (!prerequisitesMet)
		{
			this.EnableGroup.OnResetInteraction();
		}
	}
	protected virtual void StartEntityAction()
	{
		// The context is rebuilt and checked again at start, without a failure list. If it fails,
		// the enable group is disabled instead of posting an order.
		EntityActionContext entityActionContext = this.PirateDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
		{
			this.PirateEmpire
		});
		if (this.PirateDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, entityActionContext, null, null))
		{
			IPlayerControllerRepositoryService playerControllerService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
			Game.AssertNotNull(playerControllerService);
			Order order = new OrderEntityAction(this.PlayerEmpire.Index, this.PirateDiplomaticActionDefinition, this.PlayerEmpire, entityActionContext);
			Ticket ticket;
			playerControllerService.ActivePlayerController.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderEntityActionProcessed));
			Gui.PlaySound(3860319225u);
		}
		else
		{
			this.EnableGroup.Enable = false;
		}
	}
	private bool CheckPrerequisites()
	{
		// The list is cleared on each call, so failures do not pile up across refreshes.
		this.failureInfos.Clear();
		if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
		{
			FailureInfo.Add(FailureFlags.NotInStateTurnMain, this.failureInfos);
		}
		DepartmentOfTheInterior departmentOfTheInterior = this.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(departmentOfTheInterior);
		if (departmentOfTheInterior.HomeSystemNode == null)
		{
			FailureInfo.Add(FailureFlags.NoHomeSystemForAction, this.failureInfos);
		}
		EntityActionContext context = this.PirateDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
		{
			this.PirateEmpire
		});
		// CanBeExecuted appends its reasons to the same list. Any entry, including the state and
		// home-system checks above, makes the result false.
		this.PirateDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, context, this.failureInfos, null);
		return this.failureInfos.Count <= 0;
	}
	private void OnClickCb(GameObject obj = null)
	{
		// Modifiers start on every click, before any confirmation is answered.
		base.AgeTransform.StartAllModifiers(true, false);
		EmpireActionGuiElement empireActionGuiElement = Gui.GetGuiElement(this.EntityActionDefinitionName) as EmpireActionGuiElement;
		if (empireActionGuiElement != null && !string.IsNullOrEmpty(empireActionGuiElement.ConfirmationMessage))
		{
			Gui.GuiService.ShowMessage(Gui.Localize(empireActionGuiElement.ConfirmationMessage), MessageBoxType.IMPORTANT, this.OnConfirmClick, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
		else
		{
			this.StartEntityAction();
		}
	}
	private void OnHintCb(GameObject obj = null)
	{
		if (!Gui.IsHintActive(this.Button.AgeTransform))
		{
			return;
		}
		// The client is told to close only when the hint actually activates.
		if (Gui.ActivateHint(this.Button.AgeTransform) && this.Client != null)
		{
			this.Client.SendMessage("OnCloseCb");
		}
	}
	private void OnConfirmClick(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			this.StartEntityAction();
		}
	}
	private void OnOrderEntityActionProcessed(object sender, TicketRaisedEventArgs e)
	{
		// The client is notified only for processed orders and while it is still bound.
		if (e.Result == PostOrderResponse.Processed && this.Client != null)
		{
			this.Client.SendMessage("OnEntityActionStartedCb", this);
		}
	}
}
