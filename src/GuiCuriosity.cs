/*
 * Wraps a curiosity for display, keyed by its definition's displayed type, so curiosities sharing
 * a displayed type share a GUI element and category. The construction cost is a plain string that
 * starts empty until a caller sets it. Only guardian curiosities expose a population definition,
 * which is the guardian affinity's.
 */
using Cyrotor.Unity.Gui;

public class GuiCuriosity : GuiWrapper, ICuriosityProvider, IPopulationDefinitionProvider
{
	private string constructionCost;

	public GuiCuriosity(Curiosity curiosity) : base(curiosity.CuriosityDefinition.DisplayedType)
	{
		this.Curiosity = curiosity;
		this.constructionCost = string.Empty;
	}

	public Curiosity Curiosity { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return CuriosityDefinition.ReadOnlyCategory;
		}
	}

	public override string Category
	{
		get
		{
			return "Category" + this.Curiosity.CuriosityDefinition.DisplayedType;
		}
	}

	public string ConstructionCost
	{
		get
		{
			return this.constructionCost;
		}
		set
		{
			this.constructionCost = value;
		}
	}

	GuiPopulationDefinition IPopulationDefinitionProvider.GuiPopulationDefinition
	{
		get
		{
			if (this.Curiosity.CuriosityDefinition.DisplayedType == CuriosityDefinition.DisplayedTypeGuardian)
			{
				return Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(GuardiansManager.GuardianAffinityName);
			}
			return null;
		}
	}
}
