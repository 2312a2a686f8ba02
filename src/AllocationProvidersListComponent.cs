/*
 * Builds a prompt-window table of processing-power allocation provider rows from the list passed
 * as the window's parameter. Bind copies that list, sizes the table's children to its count, fills
 * each row through RefreshProcessingPowerAllocationProviderLine and then lays the rows out. Unbind
 * clears the copied list along with the base bindings.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllocationProvidersListComponent : ContextualPromptComponent
{
	public AgeTransform LinesTable;
	public Transform LinePrefab;
	private List<IProcessingPowerAllocationProvider> allocationProviders = new List<IProcessingPowerAllocationProvider>();
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public override void Bind(ContextualPromptWindow promptWindow, GameEntityGUID nodeGUID)
	{
		base.Bind(promptWindow, nodeGUID);
		// Clearing first means a parameter that is null or of another type gives an empty table
		// instead of rows left from an earlier bind.
		this.allocationProviders.Clear();

		// Check if we have an hacking service
		IHackingService service = Services.GetService<IHackingService>();
		Gui.AssertNotNull(service);

		// Use the allocation providers given in the parameter
		if (promptWindow.Parameter != null && promptWindow.Parameter is List<IProcessingPowerAllocationProvider>)
		{
			// The new list copies the parameter's entries, so the Clear calls in Bind and Unbind
			// never empty the caller's list.
			this.allocationProviders = new List<IProcessingPowerAllocationProvider>((List<IProcessingPowerAllocationProvider>)promptWindow.Parameter);
		}

		// Children are reserved for the provider count, then filled from the list, then arranged,
		// in that order.
		this.LinesTable.ReserveChildren(this.allocationProviders.Count, this.LinePrefab, "ProcessingPowerAllocationProviderLine");
		this.LinesTable.RefreshChildrenIList<IProcessingPowerAllocationProvider>(this.allocationProviders, RefreshProcessingPowerAllocationProviderLine);
		this.LinesTable.ArrangeChildren(false);
	}

	public override void Unbind()
	{
		base.Unbind();
		this.allocationProviders.Clear();
		this.failureInfos.Clear();
	}

	private void RefreshProcessingPowerAllocationProviderLine(AgeTransform tableItem, IProcessingPowerAllocationProvider provider, int index)
	{
		ProcessingPowerAllocationProviderLine component = tableItem.GetComponent<ProcessingPowerAllocationProviderLine>();
		// A table item without the line component is skipped without error.
		if (component != null)
		{
			component.Refresh(provider);
		}
	}
}
