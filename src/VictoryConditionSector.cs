/*
 * Draws one victory condition as a sector of a circular screen. Bind places the icon, rank group
 * and objectives label along the sector's middle angle and applies disabled styling and tooltip
 * text. It also creates one performance hex per visible tracker, fanned around that angle. Refresh
 * updates checkpoint markers from progress, animates rank changes, rebuilds the tooltip text and
 * refreshes the hexes. firstRefresh, set by Bind and cleared at the end of Refresh, suppresses the
 * animations on the first refresh after a bind.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class VictoryConditionSector : GuiBehaviour
{
	public AgeTransform VictoryIconGroup;

	public AgePrimitiveImage VictoryActiveGlow;

	public AgePrimitiveImage VictoryTypeIcon;

	public AgeTransform VictoryCheckpointsContainer;

	public AgePrimitiveImage[] VictoryCheckPointMarkers;

	public AgePrimitiveLineRadial InnerLine;

	public AgeTransform VictoryRankGroup;

	public AgePrimitiveLabel VictoryRankValue;

	public AgeTransform RankCircle;

	public AgeTransform RankRibbon;

	public AgePrimitiveLabel VictoryObjectives;

	public AgeTransform EmpirePerformanceContainer;

	public Transform EmpirePerformanceHexPrefab;

	public Texture2D MarkerReachedTexture;

	public Texture2D MarkerPendingTexture;

	private float performanceRadius;

	private float performanceAngle;

	/// <summary>
	/// Angular gap in degrees between neighbouring performance hexes.
	/// </summary>
	private float performanceAngleSpread = 15f;

	public static readonly string RankFormat = "%EmpireVictoryRank{0}Title";

	private bool firstRefresh;

	/// <summary>
	/// Compared with the new rank to pick the direction of the rank animation.
	/// </summary>
	private int previousRank;

	/// <summary>
	/// Tooltip text shared by the icon group and the objectives label.
	/// </summary>
	private string content;

	private VictoryConditionDefinition victoryConditionDefinition;

	public void Bind(VictoryConditionDefinition victoryConditionDefinition, bool enabledVictoryCondition, float startAngle, float angleSpread, float victoryTypeRadius, float victoryRankRadius, float objectiveRadius, float performanceRadius)
	{
		// The sector's middle angle; a start of 30 with a spread of 60 gives 60.
		float angle = startAngle + 0.5f * angleSpread;
		this.performanceRadius = performanceRadius;
		this.victoryConditionDefinition = victoryConditionDefinition;
		VictoryConditionGuiElement victoryConditionGuiElement = Gui.GetGuiElement(victoryConditionDefinition.Name) as VictoryConditionGuiElement;
		this.VictoryTypeIcon.Image = Gui.GetTexture(victoryConditionGuiElement, Gui.ImageSize.Small, null);
		this.VictoryActiveGlow.Visible = enabledVictoryCondition;
		// Radii are given as fractions of half the sector's width, so 0.8 on a width of 400 places
		// the group 160 units out.
		this.PlaceItem(this.VictoryIconGroup, victoryTypeRadius * base.AgeTransform.Width * 0.5f, angle);
		this.VictoryCheckpointsContainer.Visible = enabledVictoryCondition;
		this.VictoryCheckpointsContainer.TiltAngle = angle;
		this.VictoryRankGroup.Visible = enabledVictoryCondition;
		this.PlaceItem(this.VictoryRankGroup, victoryRankRadius * base.AgeTransform.Width * 0.5f, angle);
		this.InnerLine.Angle = angle;
		this.PlaceItem(this.VictoryObjectives.AgeTransform, objectiveRadius * base.AgeTransform.Width * 0.5f, angle);
		if (!enabledVictoryCondition)
		{
			this.VictoryObjectives.AgeTransform.Alpha = 0.3f;
			this.VictoryObjectives.Text = victoryConditionGuiElement.Title;
			this.content = (Gui.Localize(victoryConditionGuiElement.Description) + "\n#E73C3C#" + Gui.Localize("%EmpireVictoryDisabledDescription"));
		}
		else
		{
			this.VictoryObjectives.AgeTransform.Alpha = 1f;
		}
		// When the condition is enabled, content still holds what an earlier Bind or Refresh
		// stored (null before any) until Refresh rebuilds it.
		this.VictoryIconGroup.AgeTooltip.Content = this.content;
		this.VictoryObjectives.AgeTransform.AgeTooltip.Content = this.content;
		this.EmpirePerformanceContainer.Visible = (victoryConditionDefinition.VisibleEmpirePerformanceTrackers != null && victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length > 0);
		if (this.EmpirePerformanceContainer.Visible)
		{
			// Centres the fan of hexes on the middle angle: with 3 trackers at angle 60 the first
			// hex sits at 45, and BindEmpirePerformanceHex adds 15 for each one, giving 45, 60 and
			// 75.
			this.performanceAngle = angle - this.performanceAngleSpread * 0.5f * (float)(victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length - 1);
			this.EmpirePerformanceContainer.ReserveChildren(victoryConditionDefinition.VisibleEmpirePerformanceTrackers.Length, this.EmpirePerformanceHexPrefab, "PerformanceHex");
			this.EmpirePerformanceContainer.RefreshChildrenIList(victoryConditionDefinition.VisibleEmpirePerformanceTrackers, this.BindEmpirePerformanceHex);
		}
		this.firstRefresh = true;
	}

	public void Refresh(VictoryCondition victoryCondition)
	{
		if (victoryCondition != null)
		{
			float progress = victoryCondition.Progress;
			this.VictoryCheckpointsContainer.StrictVisibility = true;
			for (int i = 0; i < this.VictoryCheckPointMarkers.Length; i++)
			{
				// With 4 markers the thresholds are 0, 0.25, 0.5 and 0.75; progress 0.5 marks the
				// first two as reached, since the test is strictly greater.
				float checkpointThreshold = (float)i * 1f / (float)this.VictoryCheckPointMarkers.Length;
				Texture2D markerTexture = (!(progress > checkpointThreshold)) ? this.MarkerPendingTexture : this.MarkerReachedTexture;
				// The marker animation plays only when its texture actually changes after the
				// first refresh.
				if (!this.firstRefresh && markerTexture != this.VictoryCheckPointMarkers[i].Image)
				{
					this.VictoryCheckPointMarkers[i].AgeTransform.StartAllModifiers(true, false);
				}
				this.VictoryCheckPointMarkers[i].Image = markerTexture;
			}
			if (!this.firstRefresh && this.previousRank != victoryCondition.Rank)
			{
				AgeModifierItem ageModifierItem = this.VictoryRankGroup.AgeFirstModifierSet.ModifierItems[0];
				// A larger rank number than before writes 0.7 into the first modifier, and a
				// smaller one writes 1.3.
				float newValue = (this.previousRank <= victoryCondition.Rank) ? 0.7f : 1.3f;
				ageModifierItem.SetValue(1, newValue);
				this.VictoryRankGroup.StartAllModifiers(true, false);
			}
			else
			{
				// When the rank is unchanged, or on the first refresh, the group's scale is put
				// back to 1.
				this.VictoryRankGroup.UniformScale = 1f;
			}
			this.previousRank = victoryCondition.Rank;
			this.VictoryRankValue.Text = string.Format(VictoryConditionSector.RankFormat, victoryCondition.Rank);
			// Rank 0 shows both the circle and the ribbon, rank 1 only the ribbon, and higher
			// ranks only the circle.
			this.RankCircle.Visible = (victoryCondition.Rank == 0 || victoryCondition.Rank > 1);
			this.RankRibbon.Visible = (victoryCondition.Rank == 0 || victoryCondition.Rank == 1);
			IVictoryManagementService service = Services.GetService<IVictoryManagementService>();
			Gui.AssertNotNull(service);
			IGameService gameService = Services.GetService<IGameService>();
			Gui.AssertNotNull(gameService);
			Game game = (gameService.Game as Game);
			Game.AssertNotNull(game);
			string localizedDescription = Gui.GetLocalizedDescription(this.victoryConditionDefinition.Name);
			// Turn values are shown one higher than stored, so turn 0 reads as 1.
			localizedDescription = localizedDescription.Replace("$(Turn)", (game.Turn + 1).ToString());
			localizedDescription = localizedDescription.Replace("$(LastTurn)", (service.GetPropertyValue("LastTurn") + 1f).ToString(0, false, false));
			localizedDescription = localizedDescription.Replace("$(Progress)", progress.ToString(0, true, false));
			localizedDescription = localizedDescription.Replace("$(Score)", victoryCondition.Score.ToString(0, false, false));
			localizedDescription = localizedDescription.Replace("$(Rank)", victoryCondition.Rank.ToString());
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = localizedDescription;
			this.VictoryIconGroup.AgeTooltip.Content = localizedDescription;
			VictoryConditionGuiElement victoryConditionGuiElement = Gui.GetGuiElement(this.victoryConditionDefinition.Name) as VictoryConditionGuiElement;
			this.VictoryObjectives.Text = victoryConditionGuiElement.Title;
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = victoryConditionGuiElement.Description;
			this.content = Gui.Localize(victoryConditionGuiElement.Description);
			// Conditions evaluated per alliance use the alliance progress wording.
			string text = (!victoryCondition.UseAllianceEvaluation) ? victoryConditionGuiElement.ProgressString : victoryConditionGuiElement.AllianceProgressString;
			if (!string.IsNullOrEmpty(text))
			{
				// The progress line is appended after a newline and left out when the chosen
				// string is null or empty.
				this.content = this.content + "\n" + string.Format(Gui.Localize(text, victoryCondition.DiscreteProgress, victoryCondition.DiscreteObjective));
			}
			this.VictoryIconGroup.AgeTooltip.Content = this.content;
			this.VictoryObjectives.AgeTransform.AgeTooltip.Content = this.content;
		}
		// Performances are refreshed and firstRefresh is cleared even when no condition is given.
		this.RefreshPerformances();
		this.firstRefresh = false;
	}

	public void RefreshPerformances()
	{
		// The container is visible only if Bind found at least one tracker.
		if (this.EmpirePerformanceContainer.Visible)
		{
			this.EmpirePerformanceContainer.RefreshChildrenIList(this.victoryConditionDefinition.VisibleEmpirePerformanceTrackers, this.RefreshEmpirePerformanceHex);
		}
	}

	private void BindEmpirePerformanceHex(AgeTransform tableItem, EmpirePerformanceTracker empirePerformance, int index)
	{
		// Each hex is placed at the current fan angle, which then advances for the next hex.
		this.PlaceItem(tableItem, this.performanceRadius, this.performanceAngle);
		EmpirePerformanceHex component = tableItem.GetComponent<EmpirePerformanceHex>();
		component.Bind(empirePerformance);
		this.performanceAngle += this.performanceAngleSpread;
	}

	private void RefreshEmpirePerformanceHex(AgeTransform tableItem, EmpirePerformanceTracker empirePerformance, int index)
	{
		EmpirePerformanceHex component = tableItem.GetComponent<EmpirePerformanceHex>();
		component.Refresh(empirePerformance);
	}

	/// <summary>
	/// Centres the item at the given radius and angle from the sector's centre, using the same
	/// angle convention as UnlockableItem: 0 is at centerY - radius and 90 at centerX + radius.
	/// </summary>
	private void PlaceItem(AgeTransform item, float radius, float angle)
	{
		float centerX = base.AgeTransform.CenterX;
		float centerY = base.AgeTransform.CenterY;
		item.X = centerX + radius * Mathf.Cos(0.0174532924f * (90f - angle)) - 0.5f * item.Width;
		item.Y = centerY - radius * Mathf.Sin(0.0174532924f * (90f - angle)) - 0.5f * item.Height;
	}
}
