/*
 * Shows one simulation property of a SimulationObject context: its title, its formatted value with
 * an optional stock bonus, an optional stock line, and a flag for reaching the maximum. It also
 * lists the modifiers of the linked resource properties. The target must be a
 * GuiSimulationProperty and the context a SimulationObject, or the panel fails and hides. After
 * the effect lines are loaded, the stock group and the maximum label are placed below them, and
 * the panel is either hidden or fitted to its content.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureSimulationProperty : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel ValueLabel;

	public GuiEffectMapper EffectMapper;

	public AgeTransform StockGroup;

	public AgePrimitiveLabel StockLabel;

	public AgePrimitiveLabel MaximumValueReachedLabel;

	public float MinimalStockValue = 1000f;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		GuiSimulationProperty guiSimulationProperty = this.target as GuiSimulationProperty;
		if (guiSimulationProperty == null)
		{
			base.FailAndHide("Target '{0}' is not a GuiSimulationProperty.", new object[]
			{
				this.target
			});
			return;
		}
		SimulationObject simulationObject = context as SimulationObject;
		if (simulationObject == null)
		{
			base.FailAndHide("Context '{0}' is not a SimulationObject.", new object[]
			{
				this.context
			});
			return;
		}
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// Standard .NET custom format: 12.34 shows as 12.3. The percent variant below multiplies
		// by 100, so 0.25 shows as 25%.
		string format = "#####0.#";
		// The header rows are filled only when the name exists and the object holds that property.
		// Otherwise the labels, the stock group and the maximum flag keep whatever an earlier Bind
		// left.
		if (StaticString.Exists(guiSimulationProperty.Name) && simulationObject.ContainsProperty(guiSimulationProperty.Name))
		{
			string text;
			ExtendedGuiElement extendedGuiElement = Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(guiSimulationProperty.Name);
			if (extendedGuiElement != null)
			{
				this.TitleLabel.Text = extendedGuiElement.Title;
				text = extendedGuiElement.SymbolString;
				if (extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Percent)
				{
					format = "#####0%";
				}
			}
			else
			{
				// Without an extended element, the title falls back to a localization key built
				// from the property name, and no symbol is appended.
				this.TitleLabel.Text = "%" + guiSimulationProperty.Name + "Title";
				text = string.Empty;
			}
			float propertyValue = simulationObject.GetPropertyValue(guiSimulationProperty.Name);
			this.ValueLabel.Text = propertyValue.ToString(format) + ' ' + text;
			float stockBonus = guiSimulationProperty.StockBonus;
			// A nonzero stock bonus is appended in parentheses inside inline color tags.
			if (stockBonus != 0f)
			{
				AgePrimitiveLabel valueLabel = this.ValueLabel;
				valueLabel.Text += string.Concat(new object[]
				{
					"#12CA00#(",
					(stockBonus > 0f) ? "+" : "-",
					stockBonus,
					")#REVERT#"
				});
			}
			// Hidden first, so it stays hidden unless a stock property exists and exceeds
			// MinimalStockValue.
			this.StockGroup.Visible = false;
			if (guiSimulationProperty.StockProperty != null)
			{
				float propertyValue2 = simulationObject.GetPropertyValue(guiSimulationProperty.StockProperty);
				if (propertyValue2 > this.MinimalStockValue)
				{
					this.StockLabel.Text = Gui.GetSymbolString(guiSimulationProperty.StockProperty, true, false) + propertyValue2.ToString(0, false, false);
					this.StockGroup.Visible = true;
				}
			}
			float maxValue = simulationObject.GetProperty(guiSimulationProperty.Name).PropertyDescriptor.MaxValue;
			// The flag compares the current value to the descriptor's MaxValue; reaching it
			// exactly counts as reached.
			this.MaximumValueReachedLabel.Visible = (propertyValue >= maxValue);
		}
		// Modifiers of every linked property that the player empire does not filter out are
		// collected into one list.
		for (int i = 0; i < guiSimulationProperty.Properties.Length; i++)
		{
			GuiResourcePropertySetItem guiResourcePropertySetItem = guiSimulationProperty.Properties[i];
			if (!PropertyFilteringHelpers.IsPropertyFilteredOut(Gui.PlayerGuiEmpire, guiResourcePropertySetItem.Name))
			{
				simulationEffectParser.ParseSimulationPropertyModifiers(simulationObject, guiResourcePropertySetItem.Name, list, guiResourcePropertySetItem.Inverted);
			}
		}
		// The list is filtered twice, by this panel and by the inspected property filter provider,
		// before it is shown.
		PropertyFilteringHelpers.FilterOutEffectDescriptions(this, list);
		PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, list);
		this.EffectMapper.LoadEffects(list, true, false, true);
		this.EffectMapper.EffectLinesTable.ArrangeChildren(false);
		// The stock group sits directly under the effect table. The maximum label sits under it,
		// or under the table when the group is hidden, with a 2-pixel gap scaled by the upscale
		// factor.
		this.StockGroup.Y = this.EffectMapper.EffectLinesTable.Y + this.EffectMapper.EffectLinesTable.Height;
		this.MaximumValueReachedLabel.AgeTransform.Y = this.StockGroup.Y + ((!this.StockGroup.Visible) ? 0f : this.StockGroup.Height) + 2f * AgeUtils.CurrentUpscaleFactor();
		// The panel is hidden only when both labels are hidden and no effect line takes height.
		// Otherwise it fits its content but keeps at least minimumHeight.
		if (!this.TitleLabel.Visible && !this.ValueLabel.Visible && this.EffectMapper.EffectLinesTable.Height == 0f)
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			base.AgeTransform.FitToLastVisibleChildVertically();
			if (base.AgeTransform.Height < this.minimumHeight)
			{
				base.AgeTransform.Height = this.minimumHeight;
			}
		}
	}
}
