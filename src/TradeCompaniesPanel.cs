/*
 * Shows an inspected empire's trading companies in three stacked tables: existing companies,
 * unused headquarter slots, and locked slots with progress toward the next unlock. When the empire
 * cannot have companies, it shows a label naming the required technology instead.
 * BindInspectedEmpire resolves the empire's DepartmentOfCommerce and subscribes to company
 * creation and income updates. The end-turn service is subscribed only between OnBeginShow and
 * OnEndHide. Each of these events sets Dirty, and Refresh recomputes all counts from empire
 * properties. Load looks up the enabling technology once and caches its name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class TradeCompaniesPanel : GuiPanel
{
	public TradeCompaniesPanel()
	{
	}

	public Empire InspectedEmpire { get; private set; }

	private DepartmentOfCommerce DepartmentOfCommerce
	{
		get
		{
			return this.departmentOfCommerce;
		}

		// Both handlers are detached from the old department before they are attached to the new
		// one, so swapping or clearing the department never leaves a double subscription.
		set
		{
			if (this.departmentOfCommerce != null)
			{
				this.departmentOfCommerce.TradingCompanyCreated -= this.DepartmentOfCommerce_TradingCompanyCreated;
				this.departmentOfCommerce.TradingCompanyIncomeUpdated -= this.DepartmentOfCommerce_TradingCompanyIncomeUpdated;
			}

			this.departmentOfCommerce = value;

			if (this.departmentOfCommerce != null)
			{
				this.departmentOfCommerce.TradingCompanyCreated += this.DepartmentOfCommerce_TradingCompanyCreated;
				this.departmentOfCommerce.TradingCompanyIncomeUpdated += this.DepartmentOfCommerce_TradingCompanyIncomeUpdated;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}

		// OnBeginShow sets this service and OnEndHide clears it, so client state changes while the
		// panel is hidden do not mark it dirty.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}

			this.privateEndTurnService = value;

			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	public override void Load()
	{
		base.Load();

		// The result is cached across loads. StaticString.Empty marks a failed lookup, and since
		// Empty is not null, the database is not searched again.
		if (this.technologyName == null)
		{
			IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(true);
			// Picks the first science element that has any descriptor named
			// DepartmentOfCommerce.TradingFeatureTechnologyReferenceName.
			ScienceConstructibleElement scienceConstructibleElement = database.FirstOrDefault((ScienceConstructibleElement element) => element.GetDescriptors().Any((SimulationDescriptor descriptor) => descriptor.Name == DepartmentOfCommerce.TradingFeatureTechnologyReferenceName));

			if (scienceConstructibleElement != null)
			{
				this.technologyName = scienceConstructibleElement.Name;
			}
			else
			{
				this.technologyName = StaticString.Empty;
			}
		}
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		// GetAgency is called on the argument without a check, so the empire must be non-null. The
		// assert then checks that a commerce department was found.
		this.DepartmentOfCommerce = this.InspectedEmpire.GetAgency<DepartmentOfCommerce>();

		Gui.AssertNotNull(this.departmentOfCommerce);
	}

	public void UnbindInspectedEmpire()
	{
		foreach (TradeCompanyLine empire in this.TradeCompanyLinesTable.GetChildren<TradeCompanyLine>(true))
		{
			empire.Unbind();
		}

		// Clearing the department before the empire detaches both commerce handlers.
		this.DepartmentOfCommerce = null;
		this.InspectedEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.EndTurnService = Services.GetService<IEndTurnService>();
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Refresh reads the inspected empire without a check, so BindInspectedEmpire must have run
		// first.
		if (this.InspectedEmpire.CanHaveTradingCompanies)
		{
			this.PreRefresh();

			int maximumNumberOfTradingCompanyHeadquarters = (int)this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
			ReadOnlyCollection<TradingCompany> tradingCompanies = this.DepartmentOfCommerce.TradingCompanies;

			// Example: a maximum of 4, 3 available headquarters and 1 existing company give 3 to
			// display, 1 locked entry and 2 unused entries. An available count above the maximum
			// is clamped, leaving 0 locked entries.
			int tradingCompaniesToDisplay = Mathf.Min((int)this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters), maximumNumberOfTradingCompanyHeadquarters);
			
			// compute the number of locked positions -> maximum number of trading company minus the number of available headquarters
			int numberOfLockedEntries = maximumNumberOfTradingCompanyHeadquarters - tradingCompaniesToDisplay;

			// compute the number of available headquarters -> max computed count minus the current count
			int numberOfAvailableEntries = tradingCompaniesToDisplay - tradingCompanies.Count;

			// These defaults are overridden below, each table by its own count. Only the hiding of
			// the label keeps the value set here.
			this.TradeCompanyLinesTable.Visible = true;
			this.UnusedTradeCompanyLinesTable.Visible = true;
			this.LockedTradeCompanyLinesTable.Visible = true;
			this.NoTradeCompaniesLabel.Visible = false;

			this.TradeCompanyLinesTable.Visible = tradingCompanies.Count > 0;

			// refresh the already existing trade companies
			this.TradeCompanyLinesTable.ReserveChildren(tradingCompanies.Count, this.TradeCompanyLinePrefab, "TradeCompanyLine");
			this.TradeCompanyLinesTable.RefreshChildrenIList(tradingCompanies, this.RefreshActiveTradeCompanyLine);
			this.TradeCompanyLinesTable.ArrangeChildren();

			// refresh available, not already implemented trade company entries based on income and global available headquarters
			this.UnusedTradeCompanyLinesTable.Visible = numberOfAvailableEntries > 0;
			// The loop below hides rows left over from an earlier, larger count instead of
			// removing them. A count of zero or less hides every row.
			this.UnusedTradeCompanyLinesTable.ReserveChildren(numberOfAvailableEntries, this.UnusedTradeCompanyLinePrefab, "AvailableTradeCompanyLine");

			for (int i = 0; i < this.UnusedTradeCompanyLinesTable.Children.Count; i++)
			{
				this.UnusedTradeCompanyLinesTable.Children[i].Visible = i < numberOfAvailableEntries;
			}

			this.UnusedTradeCompanyLinesTable.ArrangeChildren();

			// then add the rest, not available headquarters, with progress
			this.LockedTradeCompanyLinesTable.Visible = numberOfLockedEntries > 0;
			if (this.LockedTradeCompanyLinesTable.Visible)
			{
				// Only the first locked line gets progress. The others stay at 0, as does the
				// first when the current threshold is not positive. Example: a previous threshold
				// of 100, a current threshold of 300 and an accumulated income of 150 give (150 -
				// 100) / (300 - 100) = 0.25.
				float[] lockPercentages = new float[numberOfLockedEntries];
				float currentThreshold = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold);

				if (currentThreshold > 0)
				{
					float tradingRouteAccumulatedIncome = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);
					float previousThreshold = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomePreviousThreshold);
					lockPercentages[0] = (tradingRouteAccumulatedIncome - previousThreshold) / (currentThreshold - previousThreshold);
				}

				this.LockedTradeCompanyLinesTable.ReserveChildren(numberOfLockedEntries, this.LockedTradeCompanyLinePrefab, "LockedTradeCompanyLine");
				this.LockedTradeCompanyLinesTable.RefreshChildrenArray(lockPercentages, this.RefreshLockedTradeCompanyLine);
				this.LockedTradeCompanyLinesTable.ArrangeChildren();
			}

			this.TradeCompanyLinesTablesTable.ArrangeChildren();
			// The tables stay visible but are disabled while the client state is not ready.
			this.TradeCompanyLinesTablesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		}
		else
		{
			this.TradeCompanyLinesTable.Visible = false;
			this.UnusedTradeCompanyLinesTable.Visible = false;
			this.LockedTradeCompanyLinesTable.Visible = false;
			this.NoTradeCompaniesLabel.Visible = true;
			// The tooltip names the cached technology, which is StaticString.Empty if Load found
			// none.
			this.NoTradeCompaniesLabel.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%EconomyNoTradeCompaniesDescription", FailureFlags.MustHaveTechnology, this.technologyName);
		}

		// The panel's height shrinks or grows to end at whichever table or label is last visible.
		this.AgeTransform.FitToLastVisibleChildVertically();
	}

	private void RefreshActiveTradeCompanyLine(AgeTransform tableItem, TradingCompany company, int index)
	{
		TradeCompanyLine empireLine = tableItem.GetComponent<TradeCompanyLine>();
		if (empireLine != null)
		{
			empireLine.Bind(company, this.InspectedEmpire);
		}
	}

	private void RefreshLockedTradeCompanyLine(AgeTransform tableItem, float percentage, int index)
	{
		TradeCompanyLockedLine lockLine = tableItem.GetComponent<TradeCompanyLockedLine>();
		if (lockLine != null)
		{
			// The second argument is true only for the first locked line, the one that receives
			// the progress value.
			lockLine.Refresh(percentage, index == 0);
		}
	}

	/// <summary>
	/// Lines kept from the previous refresh are unbound, and locked lines are prepared for
	/// destruction, before the tables are reserved and refreshed again.
	/// </summary>
	private void PreRefresh()
	{
		foreach (AgeTransform activeTableItem in this.TradeCompanyLinesTable.Children)
		{
			TradeCompanyLine empireLine = activeTableItem.GetComponent<TradeCompanyLine>();
			if (empireLine != null)
			{
				empireLine.Unbind();
			}
		}

		foreach (AgeTransform lockedTableItem in this.LockedTradeCompanyLinesTable.Children)
		{
			TradeCompanyLockedLine lockLine = lockedTableItem.GetComponent<TradeCompanyLockedLine>();
			if (lockLine != null)
			{
				lockLine.PrepareDestruction();
			}
		}
	}

	/// <summary>
	/// God-mode debug handler. When the inspected empire cannot have trading companies, it posts an
	/// order unlocking the cached technology for Gui.PlayerEmpire, which may differ from the
	/// inspected empire.
	/// </summary>
	private void OnPanelCb(GameObject gameObject = null)
	{
		if (!this.InspectedEmpire.CanHaveTradingCompanies)
		{
			if (GodGalaxyCursor.IsGuiInGodMode())
			{
				OrderUnlockTechnology order = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, this.technologyName);
				Gui.GetActivePlayerController().PostOrder(order);
			}
		}
	}

	private void DepartmentOfCommerce_TradingCompanyCreated(object sender, TradingCompanyCreatedEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfCommerce_TradingCompanyIncomeUpdated(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only the finished-and-locked state and the main turn state mark the panel dirty. All
		// other client state changes are ignored.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}

	// Parent of the trading company line tables.
	public AgeTransform TradeCompanyLinesTablesTable;

	// Holds existing trading companies. One trading company per line.
	public AgeTransform TradeCompanyLinesTable;

	// Prefab of a trading company line.
	public Transform TradeCompanyLinePrefab;

	// Holds the unused headquarter slots.
	public AgeTransform UnusedTradeCompanyLinesTable;

	// Prefab of an unused headquarter slot line.
	public Transform UnusedTradeCompanyLinePrefab;

	// Holds not available headquarters and percentage
	public AgeTransform LockedTradeCompanyLinesTable;

	// Prefab of a locked headquarter line.
	public Transform LockedTradeCompanyLinePrefab;

	// If the empire cannot have trading companies, then we display this.
	public AgePrimitiveLabel NoTradeCompaniesLabel;

	private StaticString technologyName;

	private DepartmentOfCommerce departmentOfCommerce;

	private IEndTurnService privateEndTurnService;
}
