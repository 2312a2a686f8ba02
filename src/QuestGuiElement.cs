/*
 * Describes a quest's GUI text as nested XML: a Steps list of named steps, each holding objective
 * sets. Each set holds objectives plus completed and failed outcome texts keyed by name. The
 * lookup methods walk this tree in document order: a step by name, a set by step name and index,
 * an objective by name across the whole tree, or the first objective of the first step. The name
 * lookups return null when nothing matches or an array is missing.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestGuiElement : GuiElement
{
	public class StepGuiElement
	{
		[XmlIgnore]
		public StaticString Name
		{
			get;
			set;
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlElement(ElementName = "ObjectiveSet", Type = typeof(QuestGuiElement.ObjectiveSetGuiElement))]
		public QuestGuiElement.ObjectiveSetGuiElement[] ObjectivesSets
		{
			get;
			set;
		}
	}

	public class ObjectiveSetGuiElement : GuiElement
	{
		[XmlElement("TooltipDescription")]
		public string TooltipDescription
		{
			get;
			set;
		}

		/// <summary>
		/// The Politics, OnlyChoiceTooltipKey and Team attributes default to null and are left out
		/// when null.
		/// </summary>
		[XmlAttribute(AttributeName = "Politics", Type = typeof(string))]
		[DefaultValue(null)]
		public string PoliticsName
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "OnlyChoiceTooltipKey", Type = typeof(string))]
		[DefaultValue(null)]
		public string OnlyChoiceTooltipKey
		{
			get;
			set;
		}

		[XmlElement("OutcomeCompleted", Type = typeof(QuestGuiElement.OutcomeGuiElement))]
		public QuestGuiElement.OutcomeGuiElement[] OutcomeCompleted
		{
			get;
			set;
		}

		[XmlElement("OutcomeFailed", Type = typeof(QuestGuiElement.OutcomeGuiElement))]
		[DefaultValue(null)]
		public QuestGuiElement.OutcomeGuiElement[] OutcomeFailed
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Objective", Type = typeof(QuestGuiElement.ObjectiveGuiElement))]
		public QuestGuiElement.ObjectiveGuiElement[] Objectives
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "Team", Type = typeof(string))]
		[DefaultValue(null)]
		public string TeamName
		{
			get;
			set;
		}

		/// <summary>
		/// Picks the failed or completed outcomes by the flag, then returns the Text of the first
		/// outcome whose name equals chosenOutcome. When chosenOutcome is null or empty, an outcome
		/// with an empty name also matches. With no match it falls back to the first outcome's
		/// text, and with a null or empty array it returns an empty string. Example: outcomes named
		/// "" and "Peace" with chosenOutcome "War" return the first text.
		/// </summary>
		public string GetOutcomeText(StaticString chosenOutcome, bool failed = false)
		{
			string text = string.Empty;
			QuestGuiElement.OutcomeGuiElement[] outcomes = (!failed) ? this.OutcomeCompleted : this.OutcomeFailed;
			if (outcomes != null)
			{
				for (int i = 0; i < outcomes.Length; i++)
				{
					QuestGuiElement.OutcomeGuiElement outcomeGuiElement = outcomes[i];
					string name = outcomeGuiElement.Name;
					if ((StaticString.IsNullOrEmpty(chosenOutcome) && string.IsNullOrEmpty(name)) || chosenOutcome == name)
					{
						return outcomeGuiElement.Text;
					}
				}
				if (outcomes.Length > 0)
				{
					return outcomes[0].Text;
				}
			}
			return string.Empty;
		}
	}

	public class OutcomeGuiElement
	{
		[XmlIgnore]
		public StaticString Name
		{
			get;
			set;
		}

		/// <summary>
		/// An empty name is left out when written; GetOutcomeText treats an empty name as the match
		/// for no chosen outcome.
		/// </summary>
		[XmlAttribute("Name")]
		[DefaultValue("")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlText]
		public string Text
		{
			get;
			set;
		}
	}

	public class ObjectiveGuiElement
	{
		[XmlIgnore]
		public StaticString Name
		{
			get;
			set;
		}

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		/// <summary>
		/// Derived, not serialized: true when the XML flag is set or the feedback type is
		/// CompetitiveRank. A CompetitiveRank objective therefore hides feedback whatever the flag
		/// says.
		/// </summary>
		public bool HideProgressionFeedback
		{
			get
			{
				return this.XmlSerializableHideProgressionFeedback || this.ProgressionFeedbackType == QuestProgressionFeedbackType.CompetitiveRank;
			}
		}

		[XmlAttribute("HideProgressionFeedback")]
		[DefaultValue(false)]
		public bool XmlSerializableHideProgressionFeedback
		{
			get;
			set;
		}

		[XmlText]
		public string Text
		{
			get;
			set;
		}

		[XmlAttribute("ProgressionFeedback")]
		[DefaultValue(QuestProgressionFeedbackType.Default)]
		public QuestProgressionFeedbackType ProgressionFeedbackType
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Serialized as a Steps wrapper element holding Step elements.
	/// </summary>
	[XmlArrayItem(ElementName = "Step", Type = typeof(QuestGuiElement.StepGuiElement)), XmlArray("Steps")]
	public QuestGuiElement.StepGuiElement[] Steps
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the first step, in array order, whose name equals stepName.
	/// </summary>
	public QuestGuiElement.StepGuiElement GetStepGuiElementByName(StaticString stepName)
	{
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepName.Equals(stepGuiElement.Name))
				{
					return stepGuiElement;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null when the step is missing, has no ObjectivesSets array, or the index is out of
	/// range.
	/// </summary>
	public QuestGuiElement.ObjectiveSetGuiElement GetObjectiveSetGuiElement(StaticString stepName, int objectiveSetIndex)
	{
		// A matching step whose index is out of range does not end the search, so a later step
		// with the same name can still supply the set.
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepName.Equals(stepGuiElement.Name))
				{
					if (stepGuiElement.ObjectivesSets != null && objectiveSetIndex >= 0 && objectiveSetIndex < stepGuiElement.ObjectivesSets.Length)
					{
						return stepGuiElement.ObjectivesSets[objectiveSetIndex];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Searches every step and set and returns the first objective with that name. Sets with no
	/// Objectives array are skipped.
	/// </summary>
	public QuestGuiElement.ObjectiveGuiElement GetObjectiveGuiElementByName(StaticString objectiveName)
	{
		// The first match in step, then set, then objective order wins.
		if (this.Steps != null)
		{
			for (int i = 0; i < this.Steps.Length; i++)
			{
				QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[i];
				if (stepGuiElement.ObjectivesSets != null)
				{
					for (int j = 0; j < stepGuiElement.ObjectivesSets.Length; j++)
					{
						QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = stepGuiElement.ObjectivesSets[j];
						for (int k = 0; objectiveSetGuiElement.Objectives != null && k < objectiveSetGuiElement.Objectives.Length; k++)
						{
							QuestGuiElement.ObjectiveGuiElement objectiveGuiElement = objectiveSetGuiElement.Objectives[k];
							if (objectiveGuiElement.Name.Equals(objectiveName))
							{
								return objectiveGuiElement;
							}
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Always reads the first step and the first objective of the chosen set. Callers must ensure
	/// those exist and the index is in range: only null arrays are checked, so an empty array or an
	/// out-of-range objectiveSetIndex throws IndexOutOfRangeException.
	/// </summary>
	public QuestGuiElement.ObjectiveGuiElement GetFirstObjectiveGuiElement(int objectiveSetIndex = 0)
	{
		if (this.Steps != null)
		{
			QuestGuiElement.StepGuiElement stepGuiElement = this.Steps[0];
			if (stepGuiElement.ObjectivesSets != null)
			{
				QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = stepGuiElement.ObjectivesSets[objectiveSetIndex];
				if (objectiveSetGuiElement.Objectives != null)
				{
					QuestGuiElement.ObjectiveGuiElement result = objectiveSetGuiElement.Objectives[0];
					return result;
				}
			}
		}
		return null;
	}
}
