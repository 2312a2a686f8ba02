/*
 * Shows the player's time bubbles as a table of slots, with active bubbles first, then stocked
 * bubbles repeated by their count, then empty slots up to the empire's maximum. Bind sets the
 * empire, whose setter looks up its DepartmentOfTheInterior agency and subscribes to that
 * department's stock-or-collection change event. Both that event and showing the panel only set
 * Dirty, and Refresh rebuilds the whole list. Unbind releases every row item and then drops the
 * department subscription.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;

public class TimeBubbleStockPanel : GuiPanel
{
	public TimeBubbleStockPanel()
	{
	}

	public Empire PlayerEmpire
	{
		get
		{
			return this.playerEmpire;
		}
		// The department is cleared before the empire is replaced, which unsubscribes the old
		// empire's handler so a rebind never leaves a stale subscription behind.
		private set
		{
			if (this.playerEmpire != null)
			{
				this.DepartmentOfTheInterior = null;
			}

			this.playerEmpire = value;

			if (this.playerEmpire != null)
			{
				this.DepartmentOfTheInterior = this.playerEmpire.GetAgency<DepartmentOfTheInterior>();
			}
		}
	}

	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.departmentOfTheInterior;
		}
		// The handler is removed from the old department before it is attached to the new one, so
		// this property keeps at most one subscription.
		set
		{
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.OnTimeBubbleStockOrCollectionChanged -= this.DepartmentOfTheInterior_OnTimeBubbleStockChanged;
			}

			this.departmentOfTheInterior = value;

			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.OnTimeBubbleStockOrCollectionChanged += this.DepartmentOfTheInterior_OnTimeBubbleStockChanged;
			}
		}
	}

	/// <summary>
	/// A null empire goes through Unbind rather than the setter, so the row items are released as
	/// well.
	/// </summary>
	public void Bind(Empire playerEmpire)
	{
		if (playerEmpire != null)
		{
			this.PlayerEmpire = playerEmpire;
		}
		else
		{
			this.Unbind();
		}
	}

	public void Unbind()
	{
		for (int i = 0; i < this.TimeBubbleTable.Children.Count; i++)
		{
			this.TimeBubbleTable.Children[i].GetComponent<TimeBubbleItem>().Unbind();
		}

		this.DepartmentOfTheInterior = null;
		this.PlayerEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Refresh dereferences the department without a check, so Bind must have run with a
		// non-null empire. For example, a maximum of 5, one active bubble and a stock of {A: 2}
		// give [active, A, A, null, null]. If active plus stocked bubbles exceed the maximum, the
		// list grows past it and is not trimmed.
		int maximumTimeBubblesCount = this.DepartmentOfTheInterior.MaximumTimeBubblesCount;

		List<GuiTimeBubble> timeBubbles = new List<GuiTimeBubble>(maximumTimeBubblesCount);

		// add in the current time bubbles
		for (int i = 0; i < this.DepartmentOfTheInterior.TimeBubbles.Count; i++)
		{
			timeBubbles.Add(new GuiTimeBubble(this.DepartmentOfTheInterior.TimeBubbles[i]));
		}

		//add in the stock
		foreach (KeyValuePair<TimeBubbleDefinition, int> stockPair in this.DepartmentOfTheInterior.TimeBubblesStock)
		{
			for (int i = 0; i < stockPair.Value; i++)
			{
				timeBubbles.Add(new GuiTimeBubble(stockPair.Key));
			}
		}

		// Each null padding entry becomes an empty slot in RefreshTableItem.
		while (timeBubbles.Count < maximumTimeBubblesCount)
		{
			timeBubbles.Add(null);
		}

		this.TimeBubbleTable.ReserveChildren(timeBubbles.Count, this.TimeBubbleItemPrefab, "TimeBubbleItem");
		this.TimeBubbleTable.RefreshChildrenIList(timeBubbles, this.RefreshTableItem);
	}

	private void RefreshTableItem(AgeTransform tableItem, GuiTimeBubble guiTimeBubble, int index)
	{
		TimeBubbleItem timeBubbleItem = tableItem.GetComponent<TimeBubbleItem>();

		if (guiTimeBubble != null)
		{
			timeBubbleItem.Bind(guiTimeBubble, this.gameObject);
		}
		else
		{
			// Null entries are the padding slots added in Refresh.
			timeBubbleItem.BindAsEmpty(false, this.gameObject);
		}
	}

	private void DepartmentOfTheInterior_OnTimeBubbleStockChanged()
	{
		this.Dirty = true;
	}

	/// <summary>
	/// God-mode debug handler. It sets the player's MaximumTimeBubblesCount base value to 99 and
	/// posts one add-stock order of quantity 1 for each time bubble definition. It acts on
	/// Gui.PlayerEmpire, not on the bound empire, and does nothing outside god mode.
	/// </summary>
	private void OnGodClickPlaceBubbleCb(object sender = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			// boost maximum stock
			Gui.PlayerEmpire.SetPropertyBaseValue(SimulationProperties.Empire.MaximumTimeBubblesCount, 99f);

			// add one item of each type 
			IDatabase<TimeBubbleDefinition> serviceDef = Databases.GetDatabase<TimeBubbleDefinition>(false);

			foreach (TimeBubbleDefinition timeBubbleDef in serviceDef.GetValues())
			{
				var order = new OrderAddTimeBubbleStock(Gui.PlayerEmpire.Index, timeBubbleDef.Name, 1);
				Gui.GetActivePlayerController().PostOrder(order);
			}
		}
	}

	public AgeTransform TimeBubbleTable;
	public UnityEngine.Transform TimeBubbleItemPrefab;

	private Empire playerEmpire;

	private DepartmentOfTheInterior departmentOfTheInterior;
}
