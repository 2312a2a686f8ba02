/*
 * Shows the population details and the growth gauge of a ghost colonized star system. Both
 * property setters move the Refreshed subscription from the old object to the new one, and the
 * colonized system also reports spawn point status changes. Each of these events only marks the
 * panel dirty, so the next Refresh rebinds the growth gauge and refreshes the details.
 */
using Cyrotor.Unity.Simulation;

public class GhostPopulationSidePanel : SidePanel
{
	public StarSystemPopulationDetails StarSystemPopulationDetails;

	public GrowthCircularGaugeItem GrowthGaugeItem;

	private StarSystemNode starSystemNode;

	private ColonizedStarSystem colonizedStarSystem;

	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.starSystemNode;
		}
		private set
		{
			if (this.starSystemNode != null)
			{
				this.starSystemNode.Refreshed -= this.System_Refreshed;
			}
			this.starSystemNode = value;
			if (this.starSystemNode != null)
			{
				this.starSystemNode.Refreshed += this.System_Refreshed;
			}
		}
	}

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.colonizedStarSystem;
		}
		private set
		{
			if (this.colonizedStarSystem != null)
			{
				this.colonizedStarSystem.Refreshed -= this.System_Refreshed;
				this.colonizedStarSystem.PopulationsSpawnPointStatusChanged -= this.ColonizedStarSystem_PopulationsSpawnPointStatusChanged;
			}
			this.colonizedStarSystem = value;
			if (this.colonizedStarSystem != null)
			{
				this.colonizedStarSystem.Refreshed += this.System_Refreshed;
				this.colonizedStarSystem.PopulationsSpawnPointStatusChanged += this.ColonizedStarSystem_PopulationsSpawnPointStatusChanged;
			}
		}
	}

	public void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
	{
		Gui.AssertNotNull(starSystemNode);
		this.StarSystemNode = starSystemNode;
		// ColonizedStarSystem is set before the details are bound, because they receive it.
		this.ColonizedStarSystem = colonizedStarSystem;
		this.StarSystemPopulationDetails.Bind(this.ColonizedStarSystem, this.StarSystemPopulationDetails.AgeTransform);
	}

	public void Unbind()
	{
		this.ColonizedStarSystem = null;
		this.StarSystemNode = null;
		this.StarSystemPopulationDetails.Unbind();
		this.GrowthGaugeItem.Unbind();
	}

	protected override void Refresh()
	{
		base.Refresh();
		Gui.AssertNotNull(this.StarSystemNode);
		Gui.AssertNotNull(this.ColonizedStarSystem);
		this.StarSystemPopulationDetails.Refresh();
		// The gauge is rebound on each refresh rather than in Bind, and only Unbind releases it.
		this.GrowthGaugeItem.Bind(this.ColonizedStarSystem);
		this.ContentGroup.ArrangeChildren(false);
		// The height adds one vertical spacing of the content group, scaled by the upscale factor,
		// below the arranged content.
		base.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();
	}

	private void System_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystem_PopulationsSpawnPointStatusChanged()
	{
		this.Dirty = true;
	}
}
