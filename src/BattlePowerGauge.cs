using Cyrotor;
using UnityEngine;

/// <summary>
/// A two-colour bar showing how two sides compare: the left part's share of the whole.
/// </summary>
public class BattlePowerGauge : GuiBehaviour
{
	public float LeftRatio { get; private set; }

	public float LeftValue { get; private set; }

	public Color LeftColor { get; private set; }

	public float RightValue { get; private set; }

	public Color RightColor { get; private set; }

	/// <summary>
	/// With nothing on either side the bar shows defaultRatio.
	/// </summary>
	public void Refresh(float leftValue, Color leftColor, float rightValue, Color rightColor, float defaultRatio, bool refreshInstantly = true)
	{
		this.LeftValue = leftValue;
		this.LeftColor = leftColor;
		this.RightValue = rightValue;
		this.RightColor = rightColor;
		float total = leftValue + rightValue;
		this.LeftRatio = (total > float.Epsilon) ? (leftValue / total) : defaultRatio;
	}

	/// <summary>
	/// Compares the military power of the ships each group's setup brings, in each leader's colour.
	/// </summary>
	public void Refresh(EncounterGroup leftGroup, EncounterGroup rightGroup, bool useFinalSetup = false, bool refreshInstantly = false)
	{
		this.Refresh(BattlePowerGauge.GetMilitaryPower(leftGroup, useFinalSetup), BattlePowerGauge.GetLeaderColor(leftGroup), BattlePowerGauge.GetMilitaryPower(rightGroup, useFinalSetup), BattlePowerGauge.GetLeaderColor(rightGroup), 0.5f, refreshInstantly);
	}

	private static Color GetLeaderColor(EncounterGroup group)
	{
		return (group != null && group.Leader != null && group.Leader.Empire != null) ? group.Leader.Empire.Color : Color.white;
	}

	private static float GetMilitaryPower(EncounterGroup group, bool useFinalSetup)
	{
		EncounterGroupSetup setup = (group == null) ? null : ((useFinalSetup && group.FinalSetup != null) ? group.FinalSetup : group.Setup);
		if (setup == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (IEncounterShipRequestedData shipData in setup.GetShipsData())
		{
			militaryPower += shipData.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
		}

		return militaryPower;
	}
}
