/*
 * Evaluates a tree of terms read from XML. Each Operation folds the values of its child items,
 * which may be constants, values, refined properties or nested operations, so GetValue recurses
 * down the tree. PostDeserialization walks the same tree to check each node after loading.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A term made of other terms, folded left to right with one operator: e.g. Divide over (a, b, c)
/// gives a / b / c. A division by zero gives zero.
/// </summary>
public class TechnologyHelperOperation : TechnologyHelperOperationItem
{
	public enum OperatorType
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Min,
		Max
	}

	[XmlAttribute]
	public TechnologyHelperOperation.OperatorType Operator { get; set; }

	[XmlElement(ElementName = "Operation", Type = typeof(TechnologyHelperOperation))]
	[XmlElement(ElementName = "Int", Type = typeof(TechnologyHelperOperationInt))]
	[XmlElement(ElementName = "Value", Type = typeof(TechnologyHelperOperationValue))]
	[XmlElement(ElementName = "RefinedProperty", Type = typeof(TechnologyHelperOperationRefinedProperty))]
	public TechnologyHelperOperationItem[] Items { get; set; }

	public override float GetValue(TechnologyHelperOperationContext context)
	{
		if (this.Items == null || this.Items.Length == 0)
		{
			return 0f;
		}

		// The first item seeds the result, so with one item the operator is never applied:
		// Subtract over (7) gives 7.
		float value = this.Items[0].GetValue(context);
		for (int i = 1; i < this.Items.Length; i++)
		{
			float operand = this.Items[i].GetValue(context);
			// An operator value outside these cases leaves the running value unchanged.
			switch (this.Operator)
			{
				case TechnologyHelperOperation.OperatorType.Add:
					value += operand;
					break;

				case TechnologyHelperOperation.OperatorType.Subtract:
					// Subtract over (10, 3, 2) gives 10 - 3 - 2 = 5.
					value -= operand;
					break;

				case TechnologyHelperOperation.OperatorType.Multiply:
					value *= operand;
					break;

				case TechnologyHelperOperation.OperatorType.Divide:
					value = (operand != 0f) ? value / operand : 0f;
					break;

				case TechnologyHelperOperation.OperatorType.Min:
					// Min over (4, 7, 2) keeps 4, then 2, and gives 2.
					value = System.Math.Min(value, operand);
					break;

				case TechnologyHelperOperation.OperatorType.Max:
					value = System.Math.Max(value, operand);
					break;
			}
		}

		return value;
	}

	public override void PostDeserialization(StaticString definitionName)
	{
		base.PostDeserialization(definitionName);
		// When the items are missing from the XML, the error is logged and the check stops;
		// GetValue then gives 0.
		if (this.Items == null)
		{
			Data.LogError("{0} of {1} has no items", this.GetType(), definitionName);
			return;
		}

		for (int i = 0; i < this.Items.Length; i++)
		{
			this.Items[i].PostDeserialization(definitionName);
		}
	}
}
