/*
 * Shows a bound empire's juggernaut count against its current cap, as a gauge and a count label.
 * The tooltip explains progress toward the next cap raise and, when special types exist, gives a
 * count for each type. All figures are simulation properties read in Refresh, which only warns and
 * returns if no empire is bound.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MilitaryJuggernautStatusSidePanel : SidePanel
{
	public AgeTransform JuggernautCountGauge;

	public AgePrimitiveLabel JuggernautCountValue;

	public Color UnderColor;

	public Color CappedColor;

	private Empire privateMajorEmpire;

	public Empire MajorEmpire
	{
		get
		{
			return this.privateMajorEmpire;
		}
		set
		{
			this.privateMajorEmpire = value;
		}
	}

	public void Bind(Empire majorEmpire)
	{
		Gui.AssertNotNull(majorEmpire);
		this.MajorEmpire = majorEmpire;
	}

	public void Unbind()
	{
		this.MajorEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.MajorEmpire == null)
		{
			Gui.LogWarning("Trying to refresh MilitaryJuggernautStatusSidePanel without any MajorEmpire");
			return;
		}
		int maximumJuggernauts = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumJuggernauts);
		int juggernautCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.JuggernautCount);
		float technologyIncrement = this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumJuggernautsTechnologyIncrement);
		int technologiesResearched = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.JuggernautTechnologiesResearched);
		// The number of technologies needed per extra juggernaut comes from the per-technology
		// increment, rounded up: 0.25 gives 4 and 0.3 gives 4. A zero or negative increment falls
		// back to 1, so the modulo below never divides by zero.
		int technologiesPerJuggernaut = (technologyIncrement <= 0f) ? 1 : Mathf.CeilToInt(1f / technologyIncrement);
		// The absolute cap, the base total plus the galaxy size bonus rounded up, decides whether
		// the tooltip says the count is maxed; the current cap, maximumJuggernauts, drives the
		// label and the gauge.
		int maximumJuggernautsTotal = Mathf.CeilToInt(this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumJuggernautsTotal) + this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumJuggernautsBonusFromGalaxySize));
		this.JuggernautCountValue.Text = string.Format("{0}/{1}", juggernautCount.ToString(), maximumJuggernauts.ToString());
		int obliteratorCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.ObliteratorCount);
		int battleshipCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.BattleshipCount);
		int citadelCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.CitadelCount);
		// Juggernauts not counted as obliterator, battleship or citadel are counted as basic.
		int basicJuggernautCount = juggernautCount - citadelCount - obliteratorCount - battleshipCount;
		if (juggernautCount >= maximumJuggernautsTotal)
		{
			this.ContentGroup.AgeTooltip.Content = Gui.Localize("%MilitarySideJuggernautCountMaxedDescription");
		}
		else
		{
			// The progress text shows the technologies needed per juggernaut and the remainder
			// already researched, so 10 researched at 4 per juggernaut shows 4 and 2.
			this.ContentGroup.AgeTooltip.Content = Gui.Localize("%MilitarySideJuggernautCountDescription", new object[]
			{
				Gui.HighlightText(technologiesPerJuggernaut.ToString()),
				Gui.HighlightText((technologiesResearched % technologiesPerJuggernaut).ToString())
			});
		}
		// The per-type breakdown is added only when at least one special type exists, one
		// localized line per nonzero type, each preceded by a newline.
		if (basicJuggernautCount < juggernautCount)
		{
			if (basicJuggernautCount > 0)
			{
				AgeTooltip basicTooltip = this.ContentGroup.AgeTooltip;
				basicTooltip.Content = basicTooltip.Content + "\n" + Gui.Localize("%MilitarySideBasicJuggernautCountDescription", new object[]
				{
					basicJuggernautCount
				});
			}
			if (obliteratorCount > 0)
			{
				AgeTooltip obliteratorTooltip = this.ContentGroup.AgeTooltip;
				obliteratorTooltip.Content = obliteratorTooltip.Content + "\n" + Gui.Localize("%MilitarySideObliteratorCountDescription", new object[]
				{
					obliteratorCount
				});
			}
			if (battleshipCount > 0)
			{
				AgeTooltip battleshipTooltip = this.ContentGroup.AgeTooltip;
				battleshipTooltip.Content = battleshipTooltip.Content + "\n" + Gui.Localize("%MilitarySideBattleshipCountDescription", new object[]
				{
					battleshipCount
				});
			}
			if (citadelCount > 0)
			{
				AgeTooltip citadelTooltip = this.ContentGroup.AgeTooltip;
				citadelTooltip.Content = citadelTooltip.Content + "\n" + Gui.Localize("%MilitarySideCitadelCountDescription", new object[]
				{
					citadelCount
				});
			}
		}
		// Gauge fill: empty at zero; full and in the capped color when the count is at or above
		// the current cap; otherwise the ratio, so 2 of 5 gives PercentRight 40. A cap of 0 with
		// any juggernaut takes the capped branch, so the division never gets a zero divisor.
		float gaugeRatio = 0f;
		this.JuggernautCountGauge.AgePrimitive.TintColor = this.UnderColor;
		if (juggernautCount > 0)
		{
			if (juggernautCount >= maximumJuggernauts)
			{
				gaugeRatio = 1f;
				this.JuggernautCountGauge.AgePrimitive.TintColor = this.CappedColor;
			}
			else
			{
				gaugeRatio = (float)juggernautCount / (float)maximumJuggernauts;
			}
		}
		this.JuggernautCountGauge.PercentRight = 100f * gaugeRatio;
		this.ContentGroup.ArrangeChildren(false);
		// The height counts the content's top offset twice, as padding above and below.
		base.AgeTransform.Height = this.ContentGroup.PixelOffsetTop * 2f + this.ContentGroup.Height;
	}
}
