/*
 * Wraps an end-of-game summary record for display, turning its stored empire, victory, setting and
 * date data into localized text and values. The score and winner texts are built on first read and
 * cached in private fields. The date is decoded once into a nullable field, and the remaining
 * properties recompute on each read. The winners text consumes WinnerEmpires, which tests each
 * empire against the achieved victory.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiEndGameSummary : GuiWrapper
{
	/// <summary>
	/// Key of the overall score in an empire's victory status table; ScoreDescription gives that
	/// entry a dedicated title instead of a looked-up one.
	/// </summary>
	public static readonly StaticString VictoryScore = (StaticString)"VictoryScore";

	/// <summary>
	/// Element name used for titles, descriptions and symbols whenever an empire has no faction.
	/// </summary>
	public static readonly StaticString FactionUnknown = (StaticString)"FactionUnknown";

	/// <summary>
	/// Caches for the built descriptions; an empty value counts as not built, so an empty result is
	/// rebuilt on every read.
	/// </summary>
	private string privateScoreDescription = string.Empty;

	private string privateWinnerEmpiresDescription = string.Empty;

	private DateTime? dateTime;

	public GuiEndGameSummary(EndGameSummary endGameSummary) : base(endGameSummary.Name)
	{
		this.EndGameSummary = endGameSummary;
	}

	public EndGameSummary EndGameSummary { get; private set; }

	public OfflineEmpire.VictoryStatus ScoreVictoryStatus
	{
		get
		{
			// Null when the player's table has no overall score entry, since TryGetValue leaves
			// the out value at its default.
			OfflineEmpire.VictoryStatus result = null;
			EndGameSummary.PlayerEmpire.VictoryStatusTable.TryGetValue(GuiEndGameSummary.VictoryScore, out result);
			return result;
		}
	}

	public string ScoreDescription
	{
		get
		{
			if (string.IsNullOrEmpty(this.privateScoreDescription))
			{
				// One line per table entry, filled in the table's enumeration order and joined
				// with newlines below.
				string[] scoreLines = new string[this.EndGameSummary.PlayerEmpire.VictoryStatusTable.Count];
				int lineIndex = 0;
				foreach (KeyValuePair<StaticString, OfflineEmpire.VictoryStatus> keyValuePair in this.EndGameSummary.PlayerEmpire.VictoryStatusTable)
				{
					string victoryTitle = (!(keyValuePair.Key == GuiEndGameSummary.VictoryScore)) ? Gui.GetTitle(keyValuePair.Key) : "%EndGameSummaryOverallScoreTitle";
					// The score is floored before display, so 1234.7 shows as 1234; the rank is
					// passed through RankFormat and then localized.
					scoreLines[lineIndex] = Gui.Localize("%EndGameSummaryScoreLineTitle", new object[]
					{
						Gui.Localize(victoryTitle),
						Gui.HighlightText(UnityEngine.Mathf.Floor(keyValuePair.Value.Score).ToString()),
						Gui.Localize(string.Format(VictoryConditionSector.RankFormat, keyValuePair.Value.Rank))
					});
					lineIndex++;
				}
				this.privateScoreDescription = string.Join("\n", scoreLines);
			}
			return this.privateScoreDescription;
		}
	}

	public bool HasWon
	{
		get
		{
			return PlayerEmpire.HasWon(this.EndGameSummary.AchievedVictory.Name);
		}
	}

	public string AchievedVictoryTitle
	{
		get
		{
			return Gui.GetTitle(this.EndGameSummary.AchievedVictory.Name);
		}
	}

	public OfflineEmpire PlayerEmpire
	{
		get
		{
			return this.EndGameSummary.PlayerEmpire;
		}
	}

	public string PlayerFactionName
	{
		get
		{
			Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement((this.PlayerEmpire.Faction == null) ? GuiEndGameSummary.FactionUnknown : this.PlayerEmpire.Faction.Name);
			if (guiElement != null)
			{
				return guiElement.Title;
			}
			return "%FactionCustomTitle";
		}
	}

	public string FactionDescription
	{
		get
		{
			return (this.EndGameSummary.PlayerEmpire.Faction != null) ? this.EndGameSummary.PlayerEmpire.Faction.Description : Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown, false);
		}
	}

	public IEnumerable<OfflineEmpire> WinnerEmpires
	{
		get
		{
			// Lazy iterator: the empires are tested again, in array order, on every enumeration.
			for (int i = 0; i < this.EndGameSummary.Empires.Length; i++)
			{
				OfflineEmpire empire = this.EndGameSummary.Empires[i];
				if (empire.HasWon(this.EndGameSummary.AchievedVictory.Name))
				{
					yield return empire;
				}
			}
			yield break;
		}
	}

	public string WinnerEmpiresDescription
	{
		get
		{
			if (string.IsNullOrEmpty(this.privateWinnerEmpiresDescription))
			{
				List<string> winnerLines = new List<string>();
				foreach (OfflineEmpire offlineEmpire in this.WinnerEmpires)
				{
					string symbolString = (offlineEmpire.Faction != null) ? offlineEmpire.Faction.GetSymbolString(false) : Gui.GetSymbolString(GuiEndGameSummary.FactionUnknown, false, false);
					string factionName = (offlineEmpire.Faction != null) ? offlineEmpire.Faction.LocalizedName : Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown, false);
					winnerLines.Add(Gui.ColorizeText(string.Format("{0} {1} ({2})", symbolString, offlineEmpire.LocalizedName, factionName), offlineEmpire.Color));
				}
				// One winner uses the singular text, several are joined one per line into the
				// plural text, and none leaves the description empty.
				if (winnerLines.Count == 1)
				{
					this.privateWinnerEmpiresDescription = Gui.Localize("%EndGameSummaryWinnerDescription", new object[]
					{
						winnerLines[0]
					});
				}
				else if (winnerLines.Count > 1)
				{
					this.privateWinnerEmpiresDescription = Gui.Localize("%EndGameSummaryWinnersDescription", new object[]
					{
						string.Join("\n", winnerLines.ToArray())
					});
				}
				else
				{
					this.privateWinnerEmpiresDescription = string.Empty;
				}
			}
			return this.privateWinnerEmpiresDescription;
		}
	}

	public string GameDifficulty
	{
		get
		{
			// Builds the element name by appending the stored difficulty to a fixed prefix; the
			// speed properties below do the same with their own prefix.
			return Gui.GetTitle((StaticString)("SettingGameDifficulty" + (string)this.EndGameSummary.GameDifficulty));
		}
	}

	public string GameDifficultyDescription
	{
		get
		{
			return Gui.GetLocalizedDescription((StaticString)("SettingGameDifficulty" + (string)this.EndGameSummary.GameDifficulty));
		}
	}

	public string GameSpeed
	{
		get
		{
			return Gui.GetTitle((StaticString)("SettingGameSpeed" + (string)this.EndGameSummary.GameSpeed));
		}
	}

	public string GameSpeedDescription
	{
		get
		{
			return Gui.GetLocalizedDescription((StaticString)("SettingGameSpeed" + (string)this.EndGameSummary.GameSpeed));
		}
	}

	public string SessionMode
	{
		get
		{
			// Returns an unlocalized key made from the prefix and the mode's string form.
			return "%SessionMode" + this.EndGameSummary.GameSessionMode;
		}
	}

	public DateTime Date
	{
		get
		{
			if (this.dateTime == null)
			{
				// The summary stores the date as a binary long, which DateTime.FromBinary decodes.
				this.dateTime = new DateTime?(DateTime.FromBinary(this.EndGameSummary.Date));
			}
			return this.dateTime.Value;
		}
	}

	public int TurnPlusOne
	{
		get
		{
			// Adds one to the stored turn number for display, so a TurnNb of 0 shows as 1.
			return this.EndGameSummary.TurnNb + 1;
		}
	}
}
