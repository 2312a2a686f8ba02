/*
 * Wraps a technology stage definition for display: the constructor stores the definition and at
 * once builds a sorted list of its visible unlocks. Titles, descriptions and political impact are
 * worked out on each read from the player empire's science agency and the definition's population
 * events. Count queries and unlock checks are handed straight to the definition, and GetDeed
 * searches an empire's quest journal for a matching deed. The list of child technologies starts
 * empty.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiTechnologyStage : GuiWrapper, ITechnologyUnlocksProvider, IPoliticalImpactProvider
{
	private string title;

	/// <summary>
	/// Shared by every instance and created on first use in BuildListOfUnlockedGuiUnlocks, so all
	/// stages sort their unlocks with the same comparer object.
	/// </summary>
	static GuiTechnology2.TechnologyUnlockComparer technologyUnlockComparer = null;

	public GuiTechnologyStage(TechnologyStageDefinition technologyStageDefinition) : base(technologyStageDefinition.Name)
	{
		// Must be set before BuildListOfUnlockedGuiUnlocks runs, because that method reads the
		// definition to fetch its unlockables.
		this.TechnologyStageDefinition = technologyStageDefinition;
		this.BuildListOfUnlockedGuiUnlocks();
		this.GuiTechnologies = new List<GuiTechnology2>();
	}

	public List<GuiTechnology2> GuiTechnologies
	{
		get;
		private set;
	}

	public override string Title
	{
		get
		{
			// Caches the localized title on first read; if localization returns an empty string,
			// the lookup runs again on the next read.
			if (string.IsNullOrEmpty(this.title))
			{
				this.title = Gui.Localize(this.guiElement.Title);
			}

			return this.title;
		}
	}

	public override string Description
	{
		get
		{
			DepartmentOfScience agency = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			bool isResearchedByState = agency.GetTechnologyState(this.TechnologyStageDefinition.Name) == ScienceConstructibleElement.State.Researched;
			bool isStageResearched = this.TechnologyStageDefinition.IsResearched(Gui.PlayerEmpire);
			bool unlocksSatisfied = this.TechnologyStageDefinition.CheckUnlocks(agency.ResearchSimulationObjectWrapper);
			// Special case: the science agency reports the stage as researched, but the
			// definition's own unlock check and researched check both fail, so the text names the
			// advanced research law instead.
			if (isResearchedByState && !unlocksSatisfied && !isStageResearched)
			{
				GuiLaw guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(DepartmentOfScience.AdvancedResearchLaw);
				return string.Format(Gui.Localize("%TechnologyStageUnlockedSpecialDescription"), guiLaw.Title);
			}

			// Otherwise a raw localization key is returned, chosen only by the agency's research
			// state.
			return isResearchedByState ? "%TechnologyStageUnlockedDescription" : "%TechnologyStageLockedDescription";
		}
	}

	public override string TooltipClass
	{
		get { return "TechnologyStage"; }
	}

	public override string Category
	{
		get { return TechnologyStageDefinition.ReadOnlyCategory; }
	}

	public TechnologyStageDefinition TechnologyStageDefinition
	{
		get;
		private set;
	}

	public TechnologyQuadrantDefinition TechnologyQuadrantDefinition
	{
		get { return this.TechnologyStageDefinition.TechnologyQuadrant; }
	}

	public int StageNumber
	{
		get { return this.TechnologyStageDefinition.StageNumber; }
	}

	public List<GuiUnlock> TechnologyUnlocks
	{
		get;
		private set;
	}

	public int PositionX
	{
		get;
		private set;
	}

	public int PositionY
	{
		get;
		private set;
	}

	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString result = StaticString.Empty;
			// Starts at zero with an empty name, so only political events with positive power can
			// be picked, and a stage without any yields Empty.
			float highestPower = 0f;

			foreach (PopulationEventDefinition populationEventDefinition in this.TechnologyStageDefinition.PopulationEventDefinitions)
			{
				PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
				if (populationPoliticalEventDefinition == null)
					continue;

				// The strict comparison keeps the first of tied events: powers 2, 5, 5 select the
				// second event.
				if (populationPoliticalEventDefinition.Power > highestPower)
				{
					highestPower = populationPoliticalEventDefinition.Power;
					result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
				}
			}

			return result;
		}
	}

	public override string ToString()
	{
		return string.Format("GuiTechnologyStage - {0}", Name);
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		string fullTitle;
		if (wordWrap)
		{
			// The quadrant title key is built as % + quadrant name + Title and is followed by the
			// stage as a Roman numeral, e.g. stage 3 ends in III.
			fullTitle = string.Format("{0} {1}", Gui.Localize("%" + this.TechnologyQuadrantDefinition.Name + "Title"), AgeUtils.ToRoman(this.StageNumber));
		}
		else
		{
			// Without word wrap, the localized title is shortened to fit the label while the
			// numeral suffix is kept.
			AgeUtils.TruncateStringWithSuffix(Gui.Localize("%" + this.TechnologyQuadrantDefinition.Name + "Title"), " " + AgeUtils.ToRoman(this.StageNumber), label, out fullTitle);
		}

		return fullTitle;
	}

	public Quest GetDeed(Empire empire)
	{
		Quest result = null;
		StaticString name = TechnologyStageDefinition.Name;
		DepartmentOfInternalAffairs agency = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (agency != null)
		{
			foreach (Quest deedQuest in agency.QuestJournal.GetQuestByCategory(QuestDefinition.CategoryDeed))
			{
				// Returns the first deed quest that is not blocked and whose tags include this
				// stage's name; null when the agency is missing or nothing matches.
				if (deedQuest.State != QuestState.Blocked && deedQuest.QuestDefinition.Tags.Contains(name))
				{
					result = deedQuest;
					break;
				}
			}
		}

		return result;
	}

	public void FillCurrentTechnologyCount(Empire empire, List<int> unlocks)
	{
		this.TechnologyStageDefinition.FillCurrentTechnologyCount(empire, unlocks);
	}

	public void FillUnlockTechnologyCount(List<int> unlocks)
	{
		this.TechnologyStageDefinition.FillUnlockTechnologyCount(unlocks);
	}

	public void FillMaxUnlockTechnologyCount(List<int> unlocks)
	{
		this.TechnologyStageDefinition.FillMaxUnlockTechnologyCount(unlocks);
	}

	public bool CheckUnlocks(Empire empire)
	{
		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		Gui.AssertNotNull(agency);
		return this.TechnologyStageDefinition.CheckUnlocks(agency.ResearchSimulationObjectWrapper);
	}

	private void BuildListOfUnlockedGuiUnlocks()
	{
		this.TechnologyUnlocks = new List<GuiUnlock>();
		List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = this.TechnologyStageDefinition.GetUnlocksByTechnology();

		// A null unlockable list returns early and leaves TechnologyUnlocks empty but not null.
		if (unlocksByTechnology == null)
			return;
		for (int i = 0; i < unlocksByTechnology.Count; i++)
		{
			if (unlocksByTechnology[i].Hidden)
			{
				continue;
			}

			GuiUnlock guiUnlock = Gui.GuiWrapperProviderService.GetGuiUnlock(unlocksByTechnology[i].Element);
			if (guiUnlock != null)
			{
				this.TechnologyUnlocks.Add(guiUnlock);
			}
			else
			{
				// Unlockables without a GUI wrapper are skipped and logged by their type rather
				// than stopping the build.
				Gui.LogWarning("[TechnologyUnlocks_Stage] Could not generate GuiUnlock for {0}", new object[]
				{
					unlocksByTechnology[i].GetType()
				});
			}
		}

		if (technologyUnlockComparer == null)
			technologyUnlockComparer = new GuiTechnology2.TechnologyUnlockComparer();
		this.TechnologyUnlocks.Sort(technologyUnlockComparer);
	}
}
