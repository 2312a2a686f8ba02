/*
 * Shows one figure of a colonized star system as a label set around it in the galaxy: one of the
 * five net values listed in FidsiProperties, or, for any higher index, the population ratio. Bind
 * stores the system, lets BindValue fill the text and compute a polar offset, and turns that
 * offset into a world position on the galaxy's x–z plane. RefreshPositionAndSize hands that stored
 * position to the base class for placement each time. Unbind hides the label and clears the system
 * and position.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class ScanViewSystemOverviewFidsiLabel : BaseLabelWithPole
{
	public AgePrimitiveLabel ValueLabel;

	private ColonizedStarSystem colonizedStarSystem;

	public float HackyPopRadiusDelta = 0.3f;

	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	public static readonly StaticString[] FidsiProperties = new StaticString[]
	{
		SimulationProperties.StarSystem.NetSystemEmpirePoint,
		SimulationProperties.StarSystem.NetSystemResearch,
		SimulationProperties.StarSystem.NetSystemMoney,
		SimulationProperties.StarSystem.NetSystemProduction,
		SimulationProperties.StarSystem.NetSystemGrowth
	};

	public static readonly StaticString PopulationResource = "Population";

	private Vector3 worldPosition = Vector3.zero;

	public override bool IsBound
	{
		get
		{
			return this.colonizedStarSystem != null;
		}
	}

	/// <summary>
	/// A null system leaves IsBound false, so the call falls through to Unbind. The offset is added
	/// on x and z: radius 2 at angle 0 moves the label 2 units along x.
	/// </summary>
	public void Bind(ScanViewSystemOverviewFidsiLabelsPanel client, ColonizedStarSystem starSystem, int fidsiIndex, IFIDSIRendererService fidsiRenderer)
	{
		base.Bind(client, this.anchor);
		this.colonizedStarSystem = starSystem;
		if (this.IsBound)
		{
			float offsetRadius;
			float offsetAngleRad;
			this.BindValue(fidsiIndex, fidsiRenderer, out offsetRadius, out offsetAngleRad);
			this.worldPosition = starSystem.GalaxyPosition;
			this.worldPosition.x += offsetRadius * Mathf.Cos(offsetAngleRad);
			this.worldPosition.z += offsetRadius * Mathf.Sin(offsetAngleRad);
			base.Show();
		}
		else
		{
			this.Unbind();
		}
	}

	public override void Unbind()
	{
		base.Hide();
		this.colonizedStarSystem = null;
		this.worldPosition = Vector3.zero;
		base.Unbind();
	}

	public override void RefreshPositionAndSize()
	{
		base.RefreshPositionAndSize(this.worldPosition);
	}

	protected override string GetBoundGameObjectName()
	{
		return base.GetType().ToString();
	}

	private void BindValue(int fidsiIndex, IFIDSIRendererService fidsiRenderer, out float radius, out float angleRad)
	{
		radius = 0f;
		angleRad = 0f;
		// Indices 0 to 4 read a FIDSI property; index 0 gets angle 0.628 rad and index 1 gets
		// 1.885 rad, spacing the labels evenly, and the radius comes from the renderer for that
		// value.
		if (fidsiIndex < ScanViewSystemOverviewFidsiLabel.FidsiProperties.Length)
		{
			StaticString key = ScanViewSystemOverviewFidsiLabel.FidsiProperties[fidsiIndex];
			float propertyValue = this.colonizedStarSystem.GetPropertyValue(key);
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(key);
			Gui.AssertNotNull(key);
			this.ValueLabel.Text = FloatExtensions.ToString(propertyValue, 0, false, false) + " " + Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
			angleRad = 0.62831855f * (2f * (float)fidsiIndex + 1f);
			radius = fidsiRenderer.GetFIDSIRadius(propertyValue);
		}
		else
		{
			// Population shows count over maximum, so 3 of 6 gives 0.5. Its radius is the
			// renderer's radius for zero minus HackyPopRadiusDelta; with a zero-value radius of
			// 1.0 and the default delta this is 0.7.
			int populationCount = this.colonizedStarSystem.PopulationCount;
			int maximumPopulationCount = this.colonizedStarSystem.MaximumPopulationCount;
			float value = (float)populationCount / (float)maximumPopulationCount;
			ExtendedGuiElement populationGuiElement = Gui.GetExtendedGuiElement(ScanViewSystemOverviewFidsiLabel.PopulationResource);
			Gui.AssertNotNull(populationGuiElement);
			this.ValueLabel.Text = FloatExtensions.ToString(value, 0, true, false) + " " + Gui.ColorizeText(populationGuiElement.SymbolString, populationGuiElement.Color);
			radius = fidsiRenderer.GetFIDSIRadius(0f) - this.HackyPopRadiusDelta;
		}
		// A quarter turn is added to every angle, so the population label's angle of 0 becomes
		// 1.571 rad.
		angleRad += 1.5707964f;
		this.ValueLabel.AgeTransform.CenterOnParentHorizontally();
		this.ValueLabel.AgeTransform.CenterOnParentVertically();
	}
}
