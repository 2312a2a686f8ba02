/*
 * Reports the growth of a colonized star system in one of two modes. When some population types
 * should grow, the values come from the system's growth stock measured against its growth limits.
 * When none should, the system production stock, maximum and net properties are used instead. A
 * ghost system reads as zero stock and zero net, and its turn count comes from the
 * DepartmentOfTheInterior agency.
 */
using System;
using UnityEngine;

public class GuiSystemGrowth : GuiWrapper, ISystemGrowthProvider
{
	public GuiSystemGrowth(ColonizedStarSystem colonizedStarSystem) : base(colonizedStarSystem.Name)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public override string Title
	{
		get
		{
			return "%PanelFeatureSystemGrowthTitle";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "SystemGrowth";
		}
	}

	public float RelativeSystemGrowthStock
	{
		get
		{
			if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
			{
				return 0f;
			}
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount <= 0)
			{
				return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
			}
			float minGrowth;
			float maxGrowth;
			this.ColonizedStarSystem.GetGrowthLimits(out minGrowth, out maxGrowth);
			// The stock is shifted by the lower growth limit so the bar starts at zero. With
			// limits of 100 and 160 and a stock of 130, this gives 30 out of the 60 that
			// RelativeSystemGrowthMax reports.
			return this.ColonizedStarSystem.SystemGrowthStock - minGrowth;
		}
	}

	public float RelativeSystemGrowthMax
	{
		get
		{
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount <= 0)
			{
				return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
			}
			float minGrowth;
			float maxGrowth;
			this.ColonizedStarSystem.GetGrowthLimits(out minGrowth, out maxGrowth);
			return maxGrowth - minGrowth;
		}
	}

	public float NetSystemGrowth
	{
		get
		{
			if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
			{
				return 0f;
			}
			float netGrowth;
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				netGrowth = this.ColonizedStarSystem.NetSystemGrowth;
			}
			else
			{
				netGrowth = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
			}
			// If the system is already at maximum population and cannot create population on
			// ghosts, positive growth is clipped to zero, but losses still show.
			if (this.ColonizedStarSystem.PopulationCount >= this.ColonizedStarSystem.MaximumPopulationCount && !this.ColonizedStarSystem.CanCreatePopulationOnGhosts())
			{
				netGrowth = Math.Min(netGrowth, 0f);
			}
			return netGrowth;
		}
	}

	public int PopulationCount
	{
		get
		{
			return this.ColonizedStarSystem.PopulationCount;
		}
	}

	public int TurnsBeforeChange
	{
		get
		{
			if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
			{
				DepartmentOfTheInterior agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(agency);
				return agency.GetTurnsBeforeGhostPopulationChange(this.ColonizedStarSystem);
			}
			if (this.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				return this.ColonizedStarSystem.GetTurnsBeforePopulationChange(false);
			}
			float systemProductionStock = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
			float maximumSystemProductionStock = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
			float netSystemProduction = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
			// int.MaxValue means no change, which is the result when net production is exactly
			// zero.
			int result = int.MaxValue;
			if (netSystemProduction > 0f)
			{
				// Turns needed to fill the stock, at least one. A stock of 40 out of 100 with a
				// net of 15 gives ceil(60 / 15) = 4.
				result = (int)Math.Max(1.0, Math.Ceiling((double)((maximumSystemProductionStock - systemProductionStock) / netSystemProduction)));
			}
			else if (netSystemProduction < 0f)
			{
				// Turns needed to drain the stock, at least one. A stock of 40 with a net of -15
				// gives ceil(2.67) = 3.
				result = (int)Math.Max(1.0, Math.Ceiling((double)(systemProductionStock / -netSystemProduction)));
			}
			return result;
		}
	}

	public Population NextChangingPopulation
	{
		get
		{
			PopulationChange nextChange = this.NextChange;
			// A gain picks the population added first, a loss picks the one removed first, and any
			// other change gives null.
			if (nextChange != PopulationChange.Gain)
			{
				if (nextChange != PopulationChange.Loss)
				{
					return null;
				}
				return this.ColonizedStarSystem.GetPopulationToRemoveFirst();
			}
			else
			{
				return this.ColonizedStarSystem.GetPopulationToAddFirst();
			}
		}
	}

	public PopulationChange NextChange
	{
		get
		{
			return this.ColonizedStarSystem.GetNextPopulationChange();
		}
	}
}
