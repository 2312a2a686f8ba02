/*
 * Presents a quest as a deed tied to the technology stage that gates it. The stage is either
 * passed in or found lazily from the quest definition's tags on the first read of
 * RelatedTechnologyStage, then cached. Availability checks whether the quest owner's empire has
 * researched that stage, and visibility checks whether any major empire has. Wonder resolves the
 * quest's "$WonderName" variable through the constructible element database.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiDeed : GuiQuest, IWonderProvider
{
	private GuiTechnologyStage technologyStage;

	public GuiDeed(Quest quest, GuiTechnologyStage stage) : this(quest)
	{
		this.technologyStage = stage;
	}

	public GuiDeed(Quest quest) : base(quest)
	{
	}

	public override string Category
	{
		get
		{
			return "CategoryDeed";
		}
	}

	public override string SubCategory
	{
		get
		{
			return "CategoryDeed" + this.Quest.SubCategory;
		}
	}

	public override string TooltipClass
	{
		get
		{
			// An in-progress deed shows its description tooltip, and any other state shows the
			// outcome tooltip.
			return (this.Quest.State == QuestState.InProgress) ? "DeedDescription" : "DeedOutcome";
		}
	}

	public override bool IsObjectiveAvailable
	{
		get
		{
			return this.IsDeedAvailable();
		}
	}

	public GuiTechnologyStage RelatedTechnologyStage
	{
		get
		{
			// The lookup runs only while the field is null. If no tag matched, it stays null and
			// the lookup repeats on the next read.
			if (this.technologyStage == null)
			{
				this.technologyStage = this.FindRelatedTechnologyStage();
			}
			return this.technologyStage;
		}
	}

	GuiConstructibleElement IWonderProvider.Wonder
	{
		get
		{
			string name = string.Empty;
			// A missing variable or an unknown element name gives null.
			if (this.Quest.StringVariables.TryGetValue("$WonderName", out name))
			{
				ConstructibleElement constructibleElement = null;
				global::Cyrotor.Unity.Framework.IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
				if (database.TryGetValue(name, out constructibleElement))
				{
					return Gui.GuiWrapperProviderService.GetGuiUnlock(constructibleElement) as GuiConstructibleElement;
				}
			}
			return null;
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.QuestGuiElement, size, null);
	}

	// The tooltip is the current step's text for that objective set; empty when the GUI element has none.
	public string GetObjectiveTooltip(QuestObjectiveSet objectiveSet)
	{
		QuestGuiElement.StepGuiElement stepGuiElement = this.CurrentStepGuiElement;
		// A null set, a missing step or set array, or an index outside that array gives an empty
		// tooltip.
		if (objectiveSet == null || stepGuiElement == null || stepGuiElement.ObjectivesSets == null || objectiveSet.Index < 0 || objectiveSet.Index >= stepGuiElement.ObjectivesSets.Length)
		{
			return string.Empty;
		}
		string tooltipDescription = stepGuiElement.ObjectivesSets[objectiveSet.Index].TooltipDescription;
		return string.IsNullOrEmpty(tooltipDescription) ? string.Empty : Gui.Localize(tooltipDescription);
	}

	public bool IsDeedAvailable()
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Quest.EmpireIndex);
		DepartmentOfScience agency = guiEmpire.Empire.GetAgency<DepartmentOfScience>();
		// Gives false when the owner empire has no science department.
		return agency != null && agency.GetTechnologyState(this.RelatedTechnologyStage.TechnologyStageDefinition) == ScienceConstructibleElement.State.Researched;
	}

	public bool IsDeedVisible()
	{
		// Returns true at the first major empire that has researched the stage, and false if none
		// has.
		foreach (MajorEmpire my_empire in Gui.Game.EnumerableMajorEmpires)
		{
			DepartmentOfScience agency = my_empire.GetAgency<DepartmentOfScience>();
			if (agency != null && agency.GetTechnologyState(this.RelatedTechnologyStage.TechnologyStageDefinition) == ScienceConstructibleElement.State.Researched)
			{
				return true;
			}
		}
		return false;
	}

	private GuiTechnologyStage FindRelatedTechnologyStage()
	{
		global::Cyrotor.Unity.Framework.IDatabase<TechnologyStageDefinition> database = Databases.GetDatabase<TechnologyStageDefinition>(false);
		// Tags are tried in order, and the first one naming a technology stage definition wins.
		for (int i = 0; i < this.Quest.QuestDefinition.Tags.Length; i++)
		{
			TechnologyStageDefinition technologyStageDefinition = null;
			if (database.TryGetValue(this.Quest.QuestDefinition.Tags[i], out technologyStageDefinition))
			{
				return new GuiTechnologyStage(technologyStageDefinition);
			}
		}
		return null;
	}
}
