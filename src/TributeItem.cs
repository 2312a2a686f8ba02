/*
 * Shows a tribute indicator for one providing empire and one receiving empire, visible only while
 * tributes between that pair exist, and builds the tooltip text that lists them. Bind stores the
 * pair, attaches to the tribute service and computes visibility and content; hover on the button
 * is forwarded to the client behaviour by message. The service's collection-change event keeps
 * visibility and content current until Unbind detaches it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TributeItem : GuiBehaviour
{
	public Empire EmpireWhichProvides;

	public Empire EmpireWhichReceives;

	public AgeControlButton TributeButton;

	private IDiplomaticTributeService diplomaticTributeService;

	public GuiBehaviour Client { get; private set; }

	public GuiElement GuiElement { get; private set; }

	public string TributeContentString { get; private set; }

	/// <summary>
	/// Setting the service moves the change subscription: the old service loses the handler and a
	/// non-null new one gains it, so assigning null in Unbind detaches it.
	/// </summary>
	private IDiplomaticTributeService DiplomaticTributeService
	{
		get
		{
			return diplomaticTributeService;
		}
		set
		{
			if (diplomaticTributeService != null)
			{
				diplomaticTributeService.OnTributeCollectionChange -= DiplomaticTributeService_OnTributeCollectionChange;
			}
			diplomaticTributeService = value;
			if (diplomaticTributeService != null)
			{
				diplomaticTributeService.OnTributeCollectionChange += DiplomaticTributeService_OnTributeCollectionChange;
			}
		}
	}

	public void Bind(GuiBehaviour client, Empire empireWhichProvides, Empire empireWhichReceives, string guiElementName)
	{
		EmpireWhichProvides = empireWhichProvides;
		EmpireWhichReceives = empireWhichReceives;
		GuiElement = Gui.GetGuiElement(guiElementName);
		Client = client;
		DiplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		GetTributeInfos();
		// Mouse enter and leave are routed by method name to this object's OnMouseEnter and
		// OnMouseLeave.
		TributeButton.OnMouseEnterMethod = "OnMouseEnter";
		TributeButton.OnMouseEnterObject = base.gameObject;
		TributeButton.OnMouseLeaveMethod = "OnMouseLeave";
		TributeButton.OnMouseLeaveObject = base.gameObject;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		Client = null;
		DiplomaticTributeService = null;
	}

	private void GetTributeInfos()
	{
		SetVisibility();
		// Content is rebuilt only when the item is visible; a hidden item keeps its earlier
		// TributeContentString.
		if (base.AgeTransform.Visible)
		{
			TributeContentString = SetTributeContent();
		}
	}

	private void SetVisibility(bool tributeWillBeRemoved = false)
	{
		IEnumerable<DiplomaticTribute> enumerable = diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichProvides == EmpireWhichProvides && t.EmpireWhichReceives == EmpireWhichReceives);
		int count = 0;
		foreach (DiplomaticTribute tribute in enumerable)
		{
			count++;
		}
		// During a removal the tribute is still counted, so more than one match is needed to stay
		// visible: if the only matching tribute is being removed, the item hides.
		base.AgeTransform.Visible = (tributeWillBeRemoved ? (count > 1) : (count > 0));
	}

	private string SetTributeContent()
	{
		IEnumerable<DiplomaticTribute> enumerable = diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichProvides == EmpireWhichProvides && t.EmpireWhichReceives == EmpireWhichReceives);
		StringBuilder stringBuilder = new StringBuilder();
		Array values = Enum.GetValues(typeof(DiplomaticTribute.Source));
		// Tributes are grouped by source in enum order. Each source's title is written just before
		// its first tribute line, so a source with no live tribute gets no heading.
		foreach (DiplomaticTribute.Source source in values)
		{
			string sourceTitle = Gui.Localize(Gui.GetAltTitle(source.ToString()));
			int count = 0;
			foreach (DiplomaticTribute tribute in enumerable)
			{
				// Tributes with a zero per-turn amount or no remaining duration are skipped.
				if (tribute.ResourceAmountPerTurn == 0f || tribute.RemainingDuration <= 0 || tribute.TributeSource != source)
				{
					continue;
				}
				if (count == 0)
				{
					stringBuilder.AppendLine(sourceTitle);
				}
				count++;
				string resourceSymbol = Gui.GetSymbolString(tribute.ResourceName);
				string amount = tribute.ResourceAmountPerTurn.ToString(1, raw: false);
				int remainingDuration = tribute.RemainingDuration;
				// Positive amounts get a plus prefix and others the minus tag. Each line reads
				// prefix, amount, symbol, per turn, then the remaining turns.
				string signPrefix = ((tribute.ResourceAmountPerTurn > 0f) ? "  +" : "  [moins]");
				stringBuilder.AppendLine(string.Format("{0} {1} {2} {3}{4}{5}", signPrefix, amount, resourceSymbol, "/ [turn] (", remainingDuration, "[turn])"));
			}
		}
		// Trims the newline left by the final AppendLine.
		return stringBuilder.ToString().TrimEnd('\n', '\r');
	}

	private void OnMouseEnter(GameObject obj)
	{
		TributeItem hoveredItem = obj.GetComponent<TributeItem>();
		Gui.AssertNotNull(hoveredItem);
		if ((bool)hoveredItem)
		{
			Client.SendMessage("OnTributeItemEnter", hoveredItem);
		}
	}

	private void OnMouseLeave(GameObject obj)
	{
		Client.SendMessage("OnTributeItemLeave");
	}

	private void DiplomaticTributeService_OnTributeCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e != null && e.Action == CollectionChangeAction.Refresh)
		{
			DiplomaticTribute refreshedTribute = e.Element as DiplomaticTribute;
			Gui.AssertNotNull(refreshedTribute);
			// Only the providing empire is compared, so a change to any of that empire's tributes
			// triggers a recompute.
			if (refreshedTribute.EmpireWhichProvides == EmpireWhichProvides)
			{
				GetTributeInfos();
			}
		}
		if (e.Action != CollectionChangeAction.Remove)
		{
			return;
		}
		DiplomaticTribute removedTribute = e.Element as DiplomaticTribute;
		if (removedTribute.EmpireWhichProvides == EmpireWhichProvides)
		{
			SetVisibility(tributeWillBeRemoved: true);
		}
	}
}
