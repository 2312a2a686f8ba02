/*
 * Records an election survey for display in its own notification window. When score normalization
 * failed, Bind marks the survey as failed. Otherwise it stores each candidate's support per
 * politics and tracks the politics with the highest support. The description names that strongest
 * politics in its own color, and the per-politics scores are exposed for the window and serialized
 * as elements.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationElectionSurvey : GuiNotification
{
	#region *** Fields ***

	private Dictionary<StaticString, float> scorePerPolitics = new Dictionary<StaticString, float>();
	private StaticString strongestPolitics;

	#endregion

	#region *** Properties ***

	public bool SurveyFailed { get; private set; }

	#endregion

	public NotificationElectionSurvey()
		: base()
	{
		// ----- window ------
		this.NotificationWindow = Gui.GuiService.GetWindow<ElectionSurveyNotificationWindow>(creates: true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
	#region *** Bind ***
	public override bool Bind(GameEvent gameEvent)
	{
		// The base result is not checked, and the direct cast throws InvalidCastException for any
		// other event type.
		base.Bind(gameEvent);
		EventElectionSurvey electionEvent = (EventElectionSurvey)gameEvent;
		ElectionResult result = electionEvent.ElectionResult;
		if (result.ScoreNormalizeFailed == true)
		{
			this.SurveyFailed = true;
			this.strongestPolitics = StaticString.Empty;
		}
		else
		{
			Gui.Assert(result.CandidatesCount > 0);
			this.strongestPolitics = StaticString.Empty;
			// Uses a strict comparison, so on a tie the earlier candidate wins. For example,
			// supports 0.4, 0.4, 0.2 select the first. If every support is 0, strongestPolitics
			// stays empty.
			float strong = 0;
			for (int i = 0; i < result.Candidates.Count; i++)
			{
				ElectionResult.CandidateData candidate = result.Candidates[i];
				// Dictionary.Add throws if two candidates share a politics name or if Bind runs
				// twice on the same instance.
				this.scorePerPolitics.Add(candidate.Politics.Name, candidate.Support);
				if (candidate.Support > strong)
				{
					strong = candidate.Support;
					this.strongestPolitics = candidate.Politics.Name;
				}
			}
			Gui.Assert(StaticString.IsNullOrEmpty(this.strongestPolitics) == false);
		}
		return true;
	}
	public override string GetDescription()
	{
		if (this.SurveyFailed)
		{
			return "%NotificationFailedSurveyDescription";
		}
		// The base description is a format that receives the localized title of the strongest
		// politics, colorized with that politics' color.
		return Gui.Localize(base.GetDescription(), Gui.ColorizeText(Gui.Localize(Gui.GetTitle(strongestPolitics)), Gui.GetColor(strongestPolitics, false)));
	}
	#endregion
	#region *** Properties ***
	public IEnumerable<KeyValuePair<StaticString, float>> EnumerateScoresPerPolitics()
	{
		return this.scorePerPolitics;
	}
	#endregion
	#region *** Serialization ***
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// ----- Base -----
		base.SerializeAttributes(serializer, versionProvider);

		// ----- Election survey -----
		this.SurveyFailed = serializer.SerializeAttribute<bool>("SurveyFailed", this.SurveyFailed);
		// The failure flag and the strongest politics are attributes, while the score table is
		// written as an element in SerializeElements.
		this.strongestPolitics = serializer.SerializeAttribute<StaticString>("StrongestPolitics", this.strongestPolitics);
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// ----- Base -----
		base.SerializeElements(serializer, versionProvider);

		// ----- Election survey -----
		this.scorePerPolitics = serializer.SerializeElement<StaticString, float>("ScorePerPolitics", this.scorePerPolitics);
	}
	#endregion
}
