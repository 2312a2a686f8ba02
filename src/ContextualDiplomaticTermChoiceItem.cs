/*
 * One selectable diplomatic term choice. Bind fills the icon, title, description and tooltip from
 * the choice's extended GUI element, and falls back to the raw name and a transparent icon when
 * there is no element. It then builds a prerequisite context from the choosing empire and its
 * diplomatic relation with the other empire, and asks the choice whether it is available. The
 * answer decides whether the row is enabled, hidden or disabled with the failure reasons. The
 * overload that takes a client and rank stores them for the toggle and double-click callbacks,
 * which relay to that client. Unbind drops the choice and client and clears the interpreter
 * context.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContextualDiplomaticTermChoiceItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Description;
	public AgeControlToggle Toggle;
	public AgeModifierSet FadeModifier;
	public AgeModifierSet TranslateModifier;
	public AgeTooltip Tooltip;

	private int rank;
	private GameObject client;
	/// <summary>
	/// The context and the failure list are reused across binds. Bind clears both before use.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public ContextualDiplomaticTermChoice Choice { get; private set; }

	public void Bind(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		this.Choice = choice;

		StaticString choiceElementName = choice.Name;
		ExtendedGuiElement element = Gui.GetExtendedGuiElement(choiceElementName);
		if (element != null)
		{
			this.Icon.Texture = Gui.GetTexture(element, Gui.ImageSize.Medium, null);
			// A null texture is replaced by the transparent texture, the same as when there is no
			// element.
			if (this.Icon.Texture == null)
				this.Icon.Texture = Gui.GetTransparentTexture();

			this.Icon.TintColor = element.Color;
			this.Title.Text = element.Title;
			this.Tooltip.Content = element.Description;
		}
		else
		{
			this.Icon.Texture = Gui.GetTransparentTexture();

			this.Title.Text = choice.Name;
			// The tooltip is emptied so that any failure text added later starts from an empty
			// base.
			this.Tooltip.Content = string.Empty;
		}

		this.Description.Text = this.Choice.GetEffectDescriptions(exchange, empireWithChoice, otherEmpire, context);

		failureInfos.Clear();

		// Create a prerequisite context to check for agreement prerequisites
		prerequisiteContext.SimulationObject = empireWithChoice.SimulationObject;
		// The context is cleared before registering, so entries from a previous bind do not
		// remain. The context name and "StockLocation" both map to the choosing empire's
		// simulation object, and "Relation" maps to its diplomatic object for the other empire.
		this.prerequisiteContext.InterpreterContext.Clear();
		this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empireWithChoice.SimulationObject);
		this.prerequisiteContext.InterpreterContext.Register("StockLocation", empireWithChoice.SimulationObject);

		DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
		Game.AssertNotNull(diplomaticEmpireSimulationObject);
		this.prerequisiteContext.InterpreterContext.Register("Relation", diplomaticEmpireSimulationObject.SimulationObject);

		// An available choice enables the row. A failure carrying the Discard flag hides it. Any
		// other failure disables it and adds the formatted failures to the element's description
		// in the tooltip.
		if (choice.IsAvailable(exchange, empireWithChoice, otherEmpire, context, this.prerequisiteContext, failureInfos))
		{
			this.AgeTransform.Enable = true;
		}
		else if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, failureInfos))
		{
			this.AgeTransform.Visible = false;
		}
		else
		{
			this.AgeTransform.Enable = false;
			this.Tooltip.Content = Gui.FormatFailureInfos(this.Tooltip.Content, failureInfos, Gui.Rounding.None);
		}

		// Warnings are added only to rows that are still visible.
		if (this.AgeTransform.Visible)
		{
			this.AddWarningsIfRelevant(empireWithChoice, otherEmpire);
		}
	}

	public void Bind(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, GameObject client, int rank)
	{
		// The base Bind runs first, and then the client and rank are stored.
		this.Bind(exchange, choice, empireWithChoice, otherEmpire, context);
		this.client = client;
		this.rank = rank;
	}

	public void Unbind()
	{
		this.Choice = null;
		this.client = null;
		this.prerequisiteContext.InterpreterContext.Clear();
	}

	/// <summary>
	/// This applies only when the player refuses a fleet removal. It looks for the first player
	/// fleet that is not automated or privateering and is invisible, yet is visible to the other
	/// empire. The fleet must also be influenced by a system that empire owns, with no player star
	/// system at its next valid node. For such a fleet it adds one warning and stops.
	/// </summary>
	private void AddWarningsIfRelevant(Empire empireWithChoice, Empire otherEmpire)
	{
		if (this.Choice.Name == ContextualDiplomaticTermChoice.ContextualFleetRemovalRefuse && empireWithChoice == Gui.PlayerEmpire)
		{
			DepartmentOfDefense departmentOfDefense = empireWithChoice.GetAgency<DepartmentOfDefense>();
			Game.AssertNotNull(departmentOfDefense);
			DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(departmentOfTheInterior);
			for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
			{
				Fleet fleet = departmentOfDefense.Fleets[i];
				if (!fleet.IsAutomated && !fleet.IsPrivateering && fleet.IsInvisible)
				{
					if (fleet.Visibility[otherEmpire] >= EntityVisibility.Layer.Visible)
					{
						ColonizedStarSystem starSystemWhichInfluences = departmentOfDefense.Fleets[i].SystemWhichInfluences;
						// Casting to object makes this a plain reference comparison with null,
						// bypassing any == operator the type defines.
						if (!((object)starSystemWhichInfluences == null) && starSystemWhichInfluences.Empire == otherEmpire)
						{
							if (departmentOfTheInterior.GetStarSystem(fleet.Position.NextValidNodePosition, false) == null)
							{
								this.Tooltip.Content = Gui.FormatFailure(this.Tooltip.Content, FailureFlags.WarningDiscoveredFleetsCannotMove, null, null, null, Gui.Rounding.None);
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Both callbacks send to client, which is set only by the seven-argument Bind.
	/// </summary>
	private void OnSwitchCb(GameObject obj = null)
	{
		this.client.SendMessage("OnChoiceSelected", this);
		Gui.PlaySound(4244732026u);
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		this.client.SendMessage("OnChoiceDoubleClick", this);
		Gui.PlaySound(4186688846u);
	}
}
