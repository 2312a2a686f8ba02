/*
 * Fills one government entry for selection: its title and tooltip, image, happiness requirement,
 * cost, feature effects, and a read-only table of the election actions open to it. Bind takes all
 * of this from the Senate and GuiGovernment it is given and keeps the client GameObject, which
 * OnClickCb notifies by message when the entry is clicked. Bind calls the static
 * FilterElectionActionsOfGovernment to pick the actions, and SetupElectionAction fills each row.
 * Unbind drops the three stored references.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GovernmentItem : GuiBehaviour
{
	public GuiGovernment GuiGovernment
	{
		get;
		private set;
	}

	public Senate Senate
	{
		get;
		private set;
	}

	/// <summary>
	/// Keeps actions whose Category equals the government's Name. An action with no Prerequisites
	/// array passes. An action with an array passes only if at least one technology prerequisite is
	/// satisfied, so an empty array excludes it and null or non-technology entries count for
	/// nothing. A normal prerequisite is satisfied when the player's research tags contain its
	/// content; an inverted one is satisfied when they do not.
	/// </summary>
	public static List<ElectionActionDefinition> FilterElectionActionsOfGovernment(GovernmentDefinition governmentDefinition, ElectionActionDefinition[] electionActionDefinitions)
	{
		List<ElectionActionDefinition> list = new List<ElectionActionDefinition>();
		DepartmentOfScience agency = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
		foreach (ElectionActionDefinition electionActionDefinition in electionActionDefinitions)
		{
			if (electionActionDefinition.Category == governmentDefinition.Name)
			{
				bool prerequisitesMet = true;
				if (electionActionDefinition.Prerequisites != null)
				{
					prerequisitesMet = false;
					Prerequisite[] prerequisites = electionActionDefinition.Prerequisites;
					for (int j = 0; j < prerequisites.Length; j++)
					{
						Prerequisite prerequisite = prerequisites[j];
						if (prerequisite != null && prerequisite is TechnologyPrerequisite)
						{
							string prerequisiteContent = (prerequisite as TechnologyPrerequisite).PrerequisiteContent;
							if (!prerequisite.Inverted && agency.ResearchSimulationObjectWrapper.GetTags().Contains(prerequisiteContent))
							{
								prerequisitesMet = true;
							}
							else if (prerequisite.Inverted && !agency.ResearchSimulationObjectWrapper.GetTags().Contains(prerequisiteContent))
							{
								prerequisitesMet = true;
							}
						}
					}
				}
				if (prerequisitesMet)
				{
					list.Add(electionActionDefinition);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The references are stored first because SetupElectionAction, called from the table refresh
	/// below, reads this.Senate.
	/// </summary>
	public void Bind(Senate senate, GuiGovernment guiGovernment, GameObject client, ElectionActionDefinition[] electionActionDefinitions)
	{
		this.client = client;
		this.GuiGovernment = guiGovernment;
		this.Senate = senate;
		this.TitleLabel.Text = Gui.GetTitle(this.GuiGovernment.Name);
		AgeTooltip ageTooltip = this.TitleLabel.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiGovernment.TooltipClass;
		ageTooltip.Content = guiGovernment.Name;
		ageTooltip.Target = guiGovernment;
		ageTooltip.Context = this.Senate.Empire;
		this.GovernmentImage.Image = guiGovernment.GetImage(Gui.ImageSize.Large);
		this.GovernmentImage.AgeTransform.AgeTooltip.Copy(ageTooltip);
		if (this.HappinessValue != null && this.HappinessGroup != null)
		{
			// The happiness requirement is shown only for empires that cannot use honor; otherwise
			// the group is hidden. Both labels are optional and are checked for null.
			if (!this.Senate.Empire.CanUseHonor)
			{
				this.HappinessGroup.Visible = true;
				bool hasRequiredHappiness = this.Senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness) >= guiGovernment.Definition.GetRequiredHappiness(senate.Empire);
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Happiness);
				if (hasRequiredHappiness)
				{
					this.HappinessValue.Text = string.Format("{0} {1}{2}#REVERT#", this.GuiGovernment.Definition.GetRequiredHappiness(this.Senate.Empire).ToString(0, false, false), AgeUtils.ColorToHexaKey(extendedGuiElement.Color), extendedGuiElement.SymbolString);
				}
				else
				{
					// When the empire falls short, the required number is wrapped in the error
					// color and followed by the happiness symbol in its own color. Each #REVERT#
					// closes the color key before it.
					this.HappinessValue.Text = string.Format("{3}{0}#REVERT# {1}{2}#REVERT#", new object[]
					{
						this.GuiGovernment.Definition.GetRequiredHappiness(this.Senate.Empire).ToString(0, false, false),
						AgeUtils.ColorToHexaKey(extendedGuiElement.Color),
						extendedGuiElement.SymbolString,
						AgeUtils.ColorToHexaKey(Gui.GetColor("Error", false))
					});
				}
			}
			else
			{
				this.HappinessGroup.Visible = false;
			}
		}
		if (this.CostValue != null)
		{
			// Costs are computed for the player empire, while the happiness check uses the
			// Senate's empire.
			this.CostValue.Text = guiGovernment.GetFinalCostsString(Gui.PlayerEmpire);
		}
		this.PanelFeatureEffects.AgeTransform.Visible = true;
		this.PanelFeatureEffects.Bind(guiGovernment.Definition.Name, guiGovernment.Definition, this.Senate.Empire);
		// The table reserves exactly as many rows as there are filtered actions. With none, the
		// table is hidden and the "none" label is shown instead.
		this.filteredActions = GovernmentItem.FilterElectionActionsOfGovernment(guiGovernment.Definition, electionActionDefinitions);
		if (this.filteredActions.Count > 0)
		{
			this.ElectionActionsTable.Visible = true;
			this.ElectionActionsNoneLabel.Visible = false;
			this.ElectionActionsTable.ReserveChildren(this.filteredActions.Count, this.ElectionActionPrefab, "Item");
			this.ElectionActionsTable.RefreshChildrenIList(this.filteredActions, new AgeTransform.RefreshTableItem<ElectionActionDefinition>(this.SetupElectionAction));
			this.ElectionActionsTable.ArrangeChildren(false);
		}
		else
		{
			this.ElectionActionsTable.Visible = false;
			this.ElectionActionsNoneLabel.Visible = true;
		}
		this.ContentTable.ArrangeChildren(false);
	}

	public void Unbind()
	{
		this.Senate = null;
		this.client = null;
		this.GuiGovernment = null;
	}

	/// <summary>
	/// Rows only display actions: each toggle is bound to the Senate's empire with this entry as
	/// owner, then forced off and disabled so it cannot be picked.
	/// </summary>
	private void SetupElectionAction(AgeTransform tableItem, ElectionActionDefinition electionActionDefinition, int index)
	{
		ElectionActionToggle electionActionToggle = tableItem.GetComponent<ElectionActionToggle>();
		if (electionActionToggle != null)
		{
			electionActionToggle.Bind(electionActionDefinition, this.Senate.Empire, base.gameObject);
			electionActionToggle.Toggle.State = false;
			electionActionToggle.Toggle.Enable = false;
		}
	}

	/// <summary>
	/// The click reaches the client through SendMessage with this entry as the argument. With no
	/// bound client, as after Unbind, the click does nothing.
	/// </summary>
	private void OnClickCb(GameObject o = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnGovernmentSelectedCb", this);
		}
	}

	public AgeControlToggle Toggle;

	public AgeTransform ContentTable;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveImage GovernmentImage;

	public AgeTransform HappinessGroup;

	public AgePrimitiveLabel HappinessValue;

	public AgePrimitiveLabel CostValue;

	public PanelFeatureEffects PanelFeatureEffects;

	public AgePrimitiveLabel ElectionActionsNoneLabel;

	public AgeTransform ElectionActionsTable;

	public Transform ElectionActionPrefab;

	private GameObject client;

	private List<ElectionActionDefinition> filteredActions;
}
