/*
 * Removes the effect descriptions that a filter provider excludes, and answers whether a single
 * property name is excluded. A description is excluded when its target property matches any
 * property filter, or when its where, condition or on tag matches any path tag filter.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui.SimulationEffect;


public class PropertyFilteringHelpers
{
	public static void FilterOutEffectDescriptions(IPropertyFilterProvider filterProvider, List<EffectDescription> effectDescriptions)
	{
		if (effectDescriptions != null && filterProvider != null)
		{
			// Walking backwards lets RemoveAt drop the current item without shifting the items
			// still to be visited.
			for (int i = effectDescriptions.Count - 1; i >= 0; i--)
			{
				bool isFiltered = false;
				if (filterProvider.PropertyFilters != null)
				{
					for (int j = 0; j < filterProvider.PropertyFilters.Length; j++)
					{
						// Once a match is found, the remaining filters are still iterated but no
						// longer compared.
						if (!isFiltered)
						{
							if (effectDescriptions[i].TargetPropertyName == filterProvider.PropertyFilters[j])
							{
								isFiltered = true;
							}
						}
					}
				}
				if (filterProvider.PathTagFilters != null)
				{
					for (int k = 0; k < filterProvider.PathTagFilters.Length; k++)
					{
						if (!isFiltered)
						{
							if (effectDescriptions[i].WhereTag == filterProvider.PathTagFilters[k] || effectDescriptions[i].ConditionTag == filterProvider.PathTagFilters[k] || effectDescriptions[i].OnTag == filterProvider.PathTagFilters[k])
							{
								isFiltered = true;
							}
						}
					}
				}
				if (isFiltered)
				{
					Gui.Log("[PropertyFiltering] EffectDescription {0} was filtered by {1}", new object[]
					{
						effectDescriptions[i],
						filterProvider
					});
					effectDescriptions.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Only property filters are consulted here; path tag filters are ignored. A null provider or a
	/// null filter array means nothing is filtered.
	/// </summary>
	public static bool IsPropertyFilteredOut(IPropertyFilterProvider filterProvider, StaticString propertyName)
	{
		if (filterProvider == null || filterProvider.PropertyFilters == null)
		{
			return false;
		}
		foreach (StaticString staticString in filterProvider.PropertyFilters)
		{
			if (staticString == propertyName)
			{
				return true;
			}
		}
		return false;
	}
}
