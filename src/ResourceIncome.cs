/*
 * Keeps a list of per-resource amounts. Add merges an amount into the item with the same name or
 * appends a new one, while AddItem appends as given, so a name can appear twice and Find then uses
 * the first. Set, Multiply and Clean rescale or prune the list, ToColorizedString formats it, and
 * only the item list is serialized.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;

/// <summary>
/// An income of several resources per turn, one item per resource.
/// </summary>
public class ResourceIncome : ISerializable
{
	public static float NeighbourModifier = 1f;

	public static float TradingCompanyHeadquartersModifier = 1f;

	public static float TradingCompanySubsidiaryModifier = 1f;

	private List<ResourceIncomeItem> items = new List<ResourceIncomeItem>();

	/// <summary>
	/// Returns the live list, not a copy, so changes made through it change this income.
	/// </summary>
	public List<ResourceIncomeItem> Items
	{
		get
		{
			return this.items;
		}
	}

	public int Count
	{
		get
		{
			return this.items.Count;
		}
	}

	public bool ContainsItem(StaticString resourceName)
	{
		return this.Find(resourceName) != null;
	}

	public void AddItem(ResourceIncomeItem item)
	{
		this.items.Add(item);
	}

	public void Add(StaticString resourceName, float amount)
	{
		ResourceIncomeItem item = this.Find(resourceName);
		// Add(X, 3) then Add(X, -1) leaves one X item of 2.
		if (item == null)
		{
			this.items.Add(new ResourceIncomeItem(resourceName, amount));
		}
		else
		{
			item.Amount += amount;
		}
	}

	public void Add(ResourceIncome other)
	{
		if (other == null)
		{
			return;
		}
		// If other is this income, each item finds itself, so amounts double and the count never
		// grows.
		for (int index = 0; index < other.items.Count; index++)
		{
			this.Add(other.items[index].ResourceDefinitionName, other.items[index].Amount);
		}
	}

	// Becomes the other income scaled by the ratio.
	public void Set(ResourceIncome other, float ratio)
	{
		// Clear, add, then scale: Set(other, 0.5) with X at 4 gives X at 2. If other is this
		// income, clearing empties both and the result is empty.
		this.items.Clear();
		this.Add(other);
		this.Multiply(ratio);
	}

	public void Multiply(float factor)
	{
		for (int index = 0; index < this.items.Count; index++)
		{
			this.items[index].Amount *= factor;
		}
	}

	public void Multiply(StaticString resourceName, float factor)
	{
		ResourceIncomeItem item = this.Find(resourceName);
		if (item != null)
		{
			item.Amount *= factor;
		}
	}

	public void ClearItems()
	{
		this.items.Clear();
	}

	// Drops the resources that bring nothing.
	public void Clean()
	{
		// Removes exact zeros only; a remainder such as 0.0001 stays.
		this.items.RemoveAll(item => item.Amount == 0f);
	}

	/// <summary>
	/// Each resource as a signed amount with its symbol, gains in green and losses in red.
	/// </summary>
	public string ToColorizedString()
	{
		List<string> parts = new List<string>();
		for (int index = 0; index < this.items.Count; index++)
		{
			ResourceIncomeItem item = this.items[index];
			string text = item.Amount.ToString(0, false, true) + " " + Gui.GetSymbolString(item.ResourceDefinitionName, true);
			// Zero is not negative, so it takes the second color code.
			parts.Add(Gui.ColorizeText(text, (item.Amount < 0f) ? "#E73C3C#" : "#6CCB3C#"));
		}
		return string.Join(" ", parts.ToArray());
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The serializer's return value replaces the list, which is how loaded items come in.
		this.items = serializer.SerializeElement<ResourceIncomeItem>("Items", this.items);
	}

	private ResourceIncomeItem Find(StaticString resourceName)
	{
		for (int index = 0; index < this.items.Count; index++)
		{
			// Compares by StaticString equality and returns the first match.
			if (this.items[index].ResourceDefinitionName == resourceName)
			{
				return this.items[index];
			}
		}
		return null;
	}
}
