/*
 * Draws one team's row in a king-of-the-hill objective: a team icon with a tooltip, a gauge made
 * of one part per turn, and a tooltip describing the team's standing. Refresh reads the team's
 * current and net scores from the objective and caps the net gain. It then hands the same values
 * to RefreshDiscreetGauge and RefreshTooltip. The gauge is hidden when the definition's turn count
 * cannot be parsed, but the tooltip is refreshed either way.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class KingOfTheHillScoreLine : GuiBehaviour
{
        public AgePrimitiveImage TeamIcon;
        public AgeTransform GaugePartsTable;
        public Transform GaugePartPrefab;

        public void Refresh(KingOfTheHillMinigameObjective objective, StaticString team)
        {
                // update the icon
                this.TeamIcon.Image = Gui.GetTexture(team, Gui.ImageSize.Small);

                // update the tooltip
                GuiMinigameTeam guiMinigameTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(team);
                this.TeamIcon.AgeTransform.AgeTooltip.Class = guiMinigameTeam.TooltipClass;
                this.TeamIcon.AgeTransform.AgeTooltip.Content = guiMinigameTeam.Title;
                this.TeamIcon.AgeTransform.AgeTooltip.Target = guiMinigameTeam;
                this.TeamIcon.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;

                // update the scores
                Gui.Assert(objective.ScoreByTeam.ContainsKey(team));
                float score = objective.ScoreByTeam[team];
                float netScore;
                bool isFrozen;
                objective.GetNetScore(team, out netScore, out isFrozen);
                // For example, a score of 90 with a net gain of 25 is cut to a gain of 10.
                netScore = Math.Min(netScore, 100 - score); // prevents the team's score to go beyond 100

                // refresh the gauge
                float numberOfTurnsFloat;
                if (float.TryParse(objective.KingOfTheHillMinigameDefinition.GuiNumberOfTurns, out numberOfTurnsFloat))
                {
                        // The turn count is stored as text, then scaled by the empire's game speed
                        // and rounded, so "10" at a multiplier of 1.5 gives a 15-part gauge.
                        numberOfTurnsFloat *= Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
                        this.RefreshDiscreetGauge(objective, team, score, netScore, isFrozen, numberOfTurnsFloat.Round().ToInt());
                }
                else
                {
                        this.GaugePartsTable.Visible = false;
                }

                // refresh the tooltip
                this.RefreshTooltip(objective, team, score, netScore, isFrozen);
        }

        private void RefreshDiscreetGauge(KingOfTheHillMinigameObjective objective, StaticString team, float score, float netScore, bool isFrozen, int numberOfTurns)
        {
                this.GaugePartsTable.Visible = true;

                // resize the gauge parts
                this.GaugePartsTable.ReserveChildren(numberOfTurns, this.GaugePartPrefab, "GaugePart");
                // Scores are on a 0 to 100 scale. With 10 parts, a score of 40 fills parts 0 to 3,
                // a net gain of 20 puts parts 4 and 5 in the progress state, and parts 6 to 9 are
                // reset.
                int scoreTurnNumber = (score / 100 * numberOfTurns).ToInt();
                int netScoreTurnNumber = (netScore / 100 * numberOfTurns).ToInt();
                for (int i = 0; i < numberOfTurns; ++i)
                {
                        this.GaugePartsTable.Children[i].Visible = true;
                        // Each part takes the floored share of the table width, so a table 305
                        // wide with 10 parts gives parts 30 wide.
                        this.GaugePartsTable.Children[i].Width = Mathf.Floor(this.GaugePartsTable.Width / numberOfTurns);
                        if (i < scoreTurnNumber)
                        {
                                this.GaugePartsTable.Children[i].ResetAllModifiers();
                        }
                        else if (!isFrozen && i < scoreTurnNumber + netScoreTurnNumber)
                        {
                                this.GaugePartsTable.Children[i].StartAllModifiers(true);
                        }
                        else
                        {
                                this.GaugePartsTable.Children[i].ResetAllModifiers(true);
                        }
                }

                // hide the useless gauge parts
                for (int i = numberOfTurns; i < this.GaugePartsTable.Children.Count; ++i)
                {
                        this.GaugePartsTable.Children[i].Visible = false;
                }
        }

        private void RefreshTooltip(KingOfTheHillMinigameObjective objective, StaticString team, float score, float netScore, bool isFrozen)
        {
                // find the appropriate tooltip title
                string tooltipTitle;
                string finalScore = (score / 100).ToString(0, true);
                // Turns needed is the remaining gap divided by the net gain, rounded up: a score
                // of 40 with a gain of 25 gives ceil(2.4) = 3.
                string turnsNeeded = Math.Ceiling((100 - score) / netScore).ToString();
                if (netScore > 0)
                {
                        finalScore += string.Format(" ({0}[blue-gray]/[turn])", (netScore / 100).ToString(0, true, true));
                }
                // The title key is chosen in priority order: this team won, another team won, the
                // score is frozen, the score is growing, or it is not. The team name is placed
                // inside the key.
                if (objective.Winner == team)
                {
                        tooltipTitle = string.Format("%{0}GaugeWinnerDescription", team);
                }
                else if (!StaticString.IsNullOrEmpty(objective.Winner))
                {
                        tooltipTitle = string.Format("%{0}GaugeLoserDescription", team);
                }
                else if (isFrozen)
                {
                        tooltipTitle = string.Format("%{0}GaugeFrozenDescription", team);
                }
                else if (netScore > 0)
                {
                        tooltipTitle = string.Format("%{0}GaugeWithProgressDescription", team);
                }
                else
                {
                        tooltipTitle = string.Format("%{0}GaugeWithoutProgressDescription", team);
                }

                // set the tooltip
                this.AgeTransform.AgeTooltip.Content = Gui.Localize(tooltipTitle, finalScore, turnsNeeded);
        }
}
