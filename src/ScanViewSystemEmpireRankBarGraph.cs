/*
 * Builds a bar graph that ranks one colonized system against the player's other systems, with one
 * bar for each configured ranking property. Load creates the RankHelper array and the bar
 * children. Bind computes a rank for each property and passes it, together with the number of
 * other player systems, to each bar and to the ordinate axis. Unbind resets ranks and bars, and
 * Unload destroys the children.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ScanViewSystemEmpireRankBarGraph : GuiBehaviour
{
	public AgeTransform BarGraphTable;
	public UnityEngine.Transform BarPrefab;
	public GuiGraphAxis OrdinateAxis;
	public AgePrimitiveImage BarOrdinateLegendIcon;

	/// <summary>
	/// This array is parallel to barItems: entry i describes the property drawn by bar i.
	/// </summary>
	private RankHelper[] rankHelpers;
	private ScanViewSystemEmpireRankBar[] barItems;

	public ScanViewCaptionGroupGuiElement BarGraphCaptionGroup { get; private set; }

	public void Load(ScanViewCaptionGroupGuiElement captionGroup, StarSystemOverviewScanViewGuiElement.EmpireRankingProperty[] rankingProperties)
	{
		this.BarGraphCaptionGroup = captionGroup;
		int numberOfProperty = rankingProperties.Length;
		this.rankHelpers = new RankHelper[numberOfProperty];

		for (int i = 0; i < numberOfProperty; i++)
		{
			this.rankHelpers[i] = new RankHelper(rankingProperties[i].Name, rankingProperties[i].PropertyName);
		}

		this.barItems = new ScanViewSystemEmpireRankBar[numberOfProperty];
		// The children must be reserved before RefreshChildrenArray runs. BindBar fills barItems,
		// so the array has to be allocated first.
		this.BarGraphTable.ReserveChildren(numberOfProperty, this.BarPrefab, "SystemOverviewScanView_BarItem");
		this.BarGraphTable.RefreshChildrenArray(this.rankHelpers, this.BindBar);
	}

	public void Unload()
	{
		this.BarGraphTable.DestroyAllChildren();
		this.OrdinateAxis.Reset();
		this.barItems = null;
		this.rankHelpers = null;
	}

	public void Bind(IColonizedStarSystemRepositoryService colonizedStarSystemRepository, ColonizedStarSystem colonizedStarSystem)
	{
		for (int i = 0; i < this.rankHelpers.Length; i++)
		{
			// Each rank starts at 0 and is increased by one for each other system that beats this
			// one.
			this.rankHelpers[i].Value = colonizedStarSystem.GetPropertyValue(this.rankHelpers[i].Property);
			this.rankHelpers[i].Rank = 0;
		}

		int otherSystemCount = 0;
		foreach (ColonizedStarSystem other in colonizedStarSystemRepository.GetValues())
		{
			// Only the player's own systems are compared, and the system being ranked is skipped.
			if (other.Empire != Gui.PlayerEmpire)
			{
				continue;
			}

			if (other == colonizedStarSystem)
			{
				continue;
			}

			otherSystemCount++;
			for (int i = 0; i < this.rankHelpers.Length; i++)
			{
				// A strictly greater value is needed, so ties do not raise the rank. For example,
				// with a value of 8 against others at 5, 10 and 10, the rank is 2 and the count is
				// 3.
				if (other.GetPropertyValue(this.rankHelpers[i].Property) > this.rankHelpers[i].Value)
				{
					this.rankHelpers[i].Rank++;
				}
			}
		}

		for (int i = 0; i < this.barItems.Length; i++)
		{
			this.barItems[i].Refresh(this.rankHelpers[i].Rank, otherSystemCount);
		}

		// The graph is only visible if the axis accepts the range from 0 to otherSystemCount.
		this.AgeTransform.Visible = this.OrdinateAxis.Setup(0f, otherSystemCount);
	}

	public void Unbind()
	{
		this.AgeTransform.Visible = false;

		// Ranks and values go back to their constructor defaults.
		for (int i = 0; i < this.rankHelpers.Length; i++)
		{
			this.rankHelpers[i].Rank = 0;
			this.rankHelpers[i].Value = float.MaxValue;
		}

		for (int i = 0; i < this.barItems.Length; i++)
		{
			this.barItems[i].Reset();
		}
	}

	/// <summary>
	/// Pairs a bar child with the caption element of the same name. Without a match, the child is
	/// hidden and a warning is logged, but the bar is still stored, so Refresh and Reset still
	/// reach it.
	/// </summary>
	private void BindBar(AgeTransform child, RankHelper property, int i)
	{
		ScanViewSystemEmpireRankBar bar = child.GetComponent<ScanViewSystemEmpireRankBar>();
		Gui.AssertNotNull(bar);

		ScanViewCaptionItemGuiElement topBar = null;
		for (int j = 0; j < this.BarGraphCaptionGroup.ScanViewCaptionItemGuiElements.Length; j++)
		{
			ScanViewCaptionItemGuiElement current = this.BarGraphCaptionGroup.ScanViewCaptionItemGuiElements[j];
			if (property.Name == current.Name)
			{
				topBar = current;
				break;
			}
		}

		child.Visible = (topBar != null);
		if (child.Visible)
		{
			bar.Bind(topBar);
		}
		else
		{
			Gui.LogWarning("[ScanView_SystemOverview] {0} is not described in the ScanViewCaptionGroupGuiElement {1}", property.Name, this.BarGraphCaptionGroup.Name);
		}

		this.barItems[i] = bar;
	}

	/// <summary>
	/// RankHelper is a struct kept in an array, so indexed writes such as rankHelpers[i].Rank++
	/// change the stored element in place.
	/// </summary>
	private struct RankHelper
	{
		public StaticString Name;
		public StaticString Property;
		public float Value;
		public int Rank;

		public RankHelper(StaticString name, StaticString property)
		{
			this.Name = name;
			this.Property = property;
			this.Value = float.MaxValue;
			this.Rank = 0;
		}
	}
}
