/*
 * Displays one diplomatic term as a selectable line with its type icon, name, cost, an AI opinion
 * hint and a tooltip. Bind must come first, because it stores the term and the client object that
 * receives selection messages, draws every part, and registers a tutorial key built from the
 * term's name; Unbind clears them again. A group of helpers appends consequence entries to a
 * shared list, each only for its own term type. RefreshConsequences runs the virtual builder on
 * that list, which here only empties it, and fills the consequences table from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class TermLine : GuiBehaviour
{
	public AgePrimitiveImage TypeIcon;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel AIPreviewLabel;

	public AgePrimitiveLabel CostLabel;

	public AgePrimitiveLabel CooldownLabel;

	public AgeTooltip Tooltip;

	public Transform ConsequencesItemPrefab;

	public AgeTransform ConsequencesTable;

	protected GameObject client;

	protected AgeTransform tooltipAnchor;

	protected AgeTooltipAnchorMode tooltipAnchorMode;

	/// <summary>
	/// This holds the tutorial key currently registered, so a later Bind or Unbind can remove it.
	/// </summary>
	private string tutorialKey;

	private bool showAIPreview;

	protected List<GuiDiplomaticConsequences> guiDiplomaticConsequences = new List<GuiDiplomaticConsequences>();

	public IGuiDiplomaticTerm GuiTerm
	{
		get;
		private set;
	}

	public virtual void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
	{
		this.client = client;
		GuiTerm = guiDiplomaticTerm;
		Gui.AssertNotNull(GuiTerm);
		this.showAIPreview = showAIPreview;
		AgeTransform.Visible = true;
		RefreshTypeIcon();
		RefreshNameLabel();
		CostLabel.Text = GetCostString();
		// A term that carries failure info is shown but disabled.
		AgeTransform.Enable = string.IsNullOrEmpty(GuiTerm.FailureInfos);
		RefreshAIFeedback();
		GenerateTooltip();
		ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
		if (service != null)
		{
			// On a rebind, the previous key is removed before the new "DiplomaticTermItem_<name>"
			// key is added, so only one key per line stays registered.
			if (!string.IsNullOrEmpty(tutorialKey))
			{
				service.RemoveKey(tutorialKey);
			}
			tutorialKey = string.Format("DiplomaticTermItem_{0}", GuiTerm.Name);
			service.AddKey(tutorialKey);
		}
	}

	public void Unbind()
	{
		GuiTerm = null;
		client = null;
		AgeTransform.Visible = false;
		// The key is cleared only when the service is found. Without the service it stays set, and
		// the next Bind removes it.
		if (!string.IsNullOrEmpty(tutorialKey))
		{
			ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
			if (service != null)
			{
				service.RemoveKey(tutorialKey);
				tutorialKey = null;
			}
		}
	}

	protected virtual void RefreshTypeIcon()
	{
		TypeIcon.Image = GuiTerm.GetImage(Gui.ImageSize.Small);
		TypeIcon.TintColor = GuiTerm.Color;
	}

	protected virtual void RefreshNameLabel()
	{
		NameLabel.Text = GuiTerm.Title;
		// Optional suffixes are added in order: the amount for quantified terms, then the
		// cooldown. A title "Peace" with cooldown 3 and no amount becomes "Peace (3[turn])".
		if (GuiTerm.IsQuantified)
		{
			NameLabel.Text += string.Format(" ({0})", Gui.FormatAmount(GuiTerm.ResourceStockValue, true, true, false));
		}
		if (GuiTerm.Cooldown > 0)
		{
			NameLabel.Text += string.Format(" ({0}[turn])", GuiTerm.Cooldown);
		}
	}

	protected virtual void BuildGuiDiplomaticConsequences()
	{
		guiDiplomaticConsequences.Clear();
	}

	/// <summary>
	/// Adds up to two entries for a war declaration. The first lists the allies of the receiver and
	/// then of the proposer, separated by a blank line. The second states the proposer's honor
	/// bonus when it can use honor.
	/// </summary>
	protected void BuildDeclareWarConsequences()
	{
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm != null && guiDiplomaticTerm.Term is DiplomaticTermDeclareWar)
		{
			string receiverAlliesNames = GetAlliesNames(guiDiplomaticTerm.Term.EmpireWhichReceives);
			string proposerAlliesNames = GetAlliesNames(guiDiplomaticTerm.Term.EmpireWhichProposes);
			string description = string.Empty;
			if (!string.IsNullOrEmpty(receiverAlliesNames))
			{
				description += Gui.Localize("%NegotiationModalWindowWarConsequencesReceiverDescription", new object[]
				{
					receiverAlliesNames
				});
			}
			if (!string.IsNullOrEmpty(proposerAlliesNames))
			{
				if (!string.IsNullOrEmpty(description))
				{
					description += "\r\n\n";
				}
				description += Gui.Localize("%NegotiationModalWindowWarConsequencesProposerDescription", new object[]
				{
					proposerAlliesNames
				});
			}
			if (!string.IsNullOrEmpty(description))
			{
				guiDiplomaticConsequences.Add(new GuiDiplomaticConsequences(DiplomaticTermDefinition.Names.DeclareWar, null, description));
			}
			if (guiDiplomaticTerm.Term.EmpireWhichProposes.CanUseHonor)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				SimulationDescriptor simulationDescriptor = null;
				// The bonus is read from the war-attacker descriptor. If several modifiers target
				// HonorGainMultiplier, the last one wins, and if none does the text shows 0. The
				// honor entry is added even when the term has no allies entry.
				if (database != null && database.TryGetValue(GuiDiplomaticConsequences.IsWarAttackerDescriptorName, out simulationDescriptor))
				{
					float honorGainMultiplier = 0f;
					for (int i = 0; i < simulationDescriptor.SimulationModifierDescriptors.Length; i++)
					{
						SimulationModifierDescriptors.SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[i] as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
						if (singleSimulationModifierDescriptor != null && singleSimulationModifierDescriptor.TargetPropertyName == SimulationProperties.DiplomaticEmpire.HonorGainMultiplier)
						{
							honorGainMultiplier = singleSimulationModifierDescriptor.ValueAsFloat;
						}
					}
					description = Gui.Localize("%WarHonorBonusAttacker", new object[]
					{
						Gui.HighlightText(honorGainMultiplier.ToString(0, true, true))
					});
					guiDiplomaticConsequences.Add(new GuiDiplomaticConsequences(GuiDiplomaticConsequences.DeclareWarHonorConsequencesName, null, description));
				}
			}
		}
	}

	protected virtual void BuildAllianceConsequences(Empire empire, string descriptionKey)
	{
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm != null && guiDiplomaticTerm.Term is DiplomaticTermAlliance)
		{
			IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
			string opposingLeaderNames = string.Empty;
			// Every war in which the empire takes part adds all members of the opposing group, so
			// an empire fighting on several fronts can be listed more than once.
			foreach (WarInstance warInstance in service)
			{
				WarGroup.Role role = warInstance.GetRole(empire);
				if (role != WarGroup.Role.None)
				{
					WarGroup warGroup = (role == WarGroup.Role.Attacker) ? warInstance.DefenderGroup : warInstance.AttackerGroup;
					foreach (WarEmpire warEmpire in warGroup)
					{
						GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(warEmpire.Empire);
						opposingLeaderNames = opposingLeaderNames + "\n- " + guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
					}
				}
			}
			if (!string.IsNullOrEmpty(opposingLeaderNames))
			{
				guiDiplomaticConsequences.Add(new GuiDiplomaticConsequences(DiplomaticTermDefinition.Names.AskAlliance, null, Gui.Localize(descriptionKey, new object[]
				{
					opposingLeaderNames
				})));
			}
		}
	}

	protected void BuildFactionPactConsequences()
	{
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm != null && guiDiplomaticTerm.Term is DiplomaticTermFactionPact)
		{
			// The pact's counterpart is whichever side is not the player: the receiver when the
			// player proposes, and otherwise the proposer.
			Empire empire = (Gui.PlayerEmpire.Index == guiDiplomaticTerm.Term.EmpireWhichProposes.Index) ? guiDiplomaticTerm.Term.EmpireWhichReceives : guiDiplomaticTerm.Term.EmpireWhichProposes;
			string factionPactUpkeepString = GetFactionPactUpkeepString();
			// No entry is added when the upkeep value cannot be found.
			if (!string.IsNullOrEmpty(factionPactUpkeepString))
			{
				string description = Gui.Localize("%NegotiationModalWindowFactionPactConsequencesDescription", new object[]
				{
					Gui.HighlightText(factionPactUpkeepString)
				});
				guiDiplomaticConsequences.Add(new GuiDiplomaticConsequences(DiplomaticTermDefinition.Names.FactionPact, empire, description));
			}
		}
	}

	protected void BuildStarSystemExchangeConsequences()
	{
		GuiDiplomaticTerm guiDiplomaticTerm = GuiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm != null && guiDiplomaticTerm.Term is DiplomaticTermStarSystemExchange)
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			Gui.AssertNotNull(service);
			DiplomaticTermStarSystemExchange diplomaticTermStarSystemExchange = (DiplomaticTermStarSystemExchange)guiDiplomaticTerm.Term;
			ColonizedStarSystem value = service.GetValue(diplomaticTermStarSystemExchange.ColonizedStarSystemGUID);
			// An exchanged system counts when any of its improvements is a trade company
			// headquarters or subsidiary. The entry then carries an empty description.
			if (value != null && Enumerable.Any<StarSystemImprovement>(value.StarSystemImprovements, delegate(StarSystemImprovement item)
			{
				if (item.StarSystemImprovementDefinition is TradeCompanyHeadquartersStarSystemImprovementDefinition)
				{
					return true;
				}
				if (item.StarSystemImprovementDefinition is TradeCompanySubsidiaryStarSystemImprovementDefinition)
				{
					return true;
				}
				return false;
			}))
			{
				guiDiplomaticConsequences.Add(new GuiDiplomaticConsequences(DiplomaticTermDefinition.Names.ColonizedStarSystemDeal, null, string.Empty));
			}
		}
	}

	protected void RefreshConsequences()
	{
		// Without both a table and a prefab nothing happens, and the table's visibility is left as
		// it was. With an empty list the table is hidden.
		if (ConsequencesTable != null && ConsequencesItemPrefab != null)
		{
			BuildGuiDiplomaticConsequences();
			if (guiDiplomaticConsequences.Count > 0)
			{
				ConsequencesTable.Visible = true;
				ConsequencesTable.ReserveChildren(guiDiplomaticConsequences.Count, ConsequencesItemPrefab, "DiplomaticConsequencesItem");
				ConsequencesTable.RefreshChildrenIList(guiDiplomaticConsequences, new AgeTransform.RefreshTableItem<GuiDiplomaticConsequences>(this.RefreshConsequencesItem));
			}
			else
			{
				ConsequencesTable.Visible = false;
			}
		}
	}

	protected void RefreshConsequencesItem(AgeTransform tableItem, GuiDiplomaticConsequences guiDiplomaticConsequences, int index)
	{
		DiplomaticConsequencesItem component = tableItem.GetComponent<DiplomaticConsequencesItem>();
		if (component != null)
		{
			component.Refresh(guiDiplomaticConsequences);
		}
	}

	protected virtual string GetCostString()
	{
		// The cost is rounded up, so 2.1 shows as 3. A cost of zero or below shows the free-cost
		// text.
		if (GuiTerm.EmpirePointCost > 0f)
		{
			return string.Format("{0} [prestigeColored]", Gui.FormatAmount(Mathf.Ceil(GuiTerm.EmpirePointCost), true, false, false));
		}
		return Gui.Localize("%NegotiationModalWindowTermFreeCostTitle");
	}

	private string GetFactionPactUpkeepString()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor simulationDescriptor = null;
		// Reads the base value of the FactionPactEmpirePointUpkeep property from the "FactionPact"
		// descriptor with format "0.#", so 3 gives "3" and 1.5 gives "1.5". It returns an empty
		// string when either lookup fails.
		if (database.TryGetValue("FactionPact", out simulationDescriptor))
		{
			for (int i = 0; i < simulationDescriptor.SimulationPropertyDescriptors.Length; i++)
			{
				SimulationPropertyDescriptor simulationPropertyDescriptor = simulationDescriptor.SimulationPropertyDescriptors[i];
				StaticString other = new StaticString("FactionPactEmpirePointUpkeep");
				if (simulationPropertyDescriptor != null && other.CompareHandleTo(simulationPropertyDescriptor.NameHandle) == 0)
				{
					return simulationPropertyDescriptor.BaseValue.ToString("0.#");
				}
			}
		}
		return string.Empty;
	}

	private string GetAlliesNames(Empire empire)
	{
		IAllianceRepositoryService service = Services.GetService<IAllianceRepositoryService>();
		Alliance alliance = service.FindAllianceOf(empire);
		// Only an alliance of two or more empires yields names. Each ally other than the given
		// empire adds a line starting with "\n- ".
		if (alliance != null && alliance.EmpireCount >= 2)
		{
			string allyLeaderNames = string.Empty;
			foreach (AllianceEmpire allianceEmpire in alliance)
			{
				if (allianceEmpire.Empire.Index != empire.Index)
				{
					GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire);
					allyLeaderNames = allyLeaderNames + "\n- " + guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
				}
			}
			return allyLeaderNames;
		}
		return string.Empty;
	}

	private void RefreshAIFeedback()
	{
		if (AIPreviewLabel != null)
		{
			AIPreviewLabel.Visible = false;
			float aipreviewFeedbackValue = GuiTerm.AIPreviewFeedbackValue;
			// The hint stays hidden unless previews are on and the value lies outside −0.7 to 0.7:
			// 0.8 shows a green "+", −0.9 shows a red "−", and 0.5 shows nothing.
			if (aipreviewFeedbackValue != 0f && showAIPreview)
			{
				if (aipreviewFeedbackValue > 0.7)
				{
					AIPreviewLabel.Visible = true;
					AIPreviewLabel.TintColor = Gui.GetColor("ColorGrowthPositive");
					AIPreviewLabel.Text = "+";
				}
				else if (aipreviewFeedbackValue < -0.7)
				{
					AIPreviewLabel.Visible = true;
					AIPreviewLabel.TintColor = Gui.GetColor("ColorGrowthNegative");
					AIPreviewLabel.Text = "-";
				}
			}
		}
	}

	private void GenerateTooltip()
	{
		Tooltip.Class = GuiTerm.TooltipClass;
		Tooltip.Target = GuiTerm.TooltipTarget;
		Tooltip.Context = GuiTerm.TooltipContext;
		// Simple and Advanced tooltips show the description, with the failure info on a new line
		// when there is any. Other classes receive only the failure info as content, which may be
		// empty.
		if (Tooltip.Class == "Simple" || Tooltip.Class == "Advanced")
		{
			if (string.IsNullOrEmpty(GuiTerm.FailureInfos))
			{
				Tooltip.Content = GuiTerm.Description;
			}
			else
			{
				Tooltip.Content = GuiTerm.Description + "\n" + GuiTerm.FailureInfos;
			}
		}
		else
		{
			Tooltip.Content = GuiTerm.FailureInfos;
		}
		// A client that has a NegotiationModalWindow supplies its own tooltip anchor. Any other
		// client falls back to the classic unanchored tooltip.
		if (client != null && client.GetComponent<NegotiationModalWindow>() != null)
		{
			NegotiationModalWindow component = client.GetComponent<NegotiationModalWindow>();
			Tooltip.Anchor = component.CustomTooltipAnchor;
			Tooltip.AnchorMode = component.CustomTooltipAnchorMode;
			return;
		}
		Tooltip.Anchor = null;
		Tooltip.AnchorMode = AgeTooltipAnchorMode.ClassicTooltip;
	}

	private void OnSelectTermCb(GameObject obj = null)
	{
		if (client != null)
		{
			// Selection is forwarded to the client with Unity's SendMessage, so the client needs
			// an OnSelectTerm method that accepts the term.
			client.SendMessage("OnSelectTerm", GuiTerm);
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (GuiTerm is GuiContextualDiplomaticTerm)
		{
			GuiContextualDiplomaticTerm guiContextualDiplomaticTerm = (GuiContextualDiplomaticTerm)GuiTerm;
			IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
			// The first hover over a contextual term marked new tells the diplomacy service it is
			// no longer new, then redraws the type icon. Later hovers skip this while IsNew is
			// false.
			if (service != null && guiContextualDiplomaticTerm != null && guiContextualDiplomaticTerm.IsNew)
			{
				service.NotifyTermNoLongerNewlyAvailable(guiContextualDiplomaticTerm.Name, guiContextualDiplomaticTerm.FirstEmpire, guiContextualDiplomaticTerm.SecondEmpire, guiContextualDiplomaticTerm.ContextGUID);
				this.RefreshTypeIcon();
			}
		}
	}
}
