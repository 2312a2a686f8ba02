using Cyrotor;
using UnityEngine;

/// <summary>
/// Wraps a diplomatic term of a contract for the term lines. A resource exchange carries its amount, out
/// of the giving empire's stock; the cost is what the proposing empire pays under the term's diplomatic costs.
/// </summary>
public class GuiDiplomaticTerm : GuiWrapper, IGuiDiplomaticTerm
{
	public static readonly string TermCategoryResource = "CategoryResource";

	public GuiDiplomaticTerm(DiplomaticTerm term, string failureInfos = null) : base((term.Definition != null) ? (string)term.Definition.Name : string.Empty)
	{
		this.Term = term;
		this.FailureInfos = failureInfos ?? string.Empty;
	}

	public DiplomaticTerm Term { get; private set; }

	public GuiDiplomaticTermType Type
	{
		get
		{
			return GuiDiplomaticTermType.Diplomatic;
		}
	}

	public DiplomaticTerm.ApplicationMethod ApplicationMethod
	{
		get
		{
			return this.Term.Application;
		}
	}

	public override string Category
	{
		get
		{
			return this.IsQuantified ? GuiDiplomaticTerm.TermCategoryResource : base.Category;
		}
	}

	public bool IsQuantified
	{
		get
		{
			return this.Term is DiplomaticTermResourceExchangeDemand;
		}
	}

	public float Amount
	{
		get
		{
			return this.IsQuantified ? ((DiplomaticTermResourceExchangeDemand)this.Term).Amount : 0f;
		}
	}

	public float ResourceStockValue
	{
		get
		{
			return this.IsQuantified ? this.Giver.GetPropertyValue(((DiplomaticTermResourceExchangeDemand)this.Term).ResourceName) : 0f;
		}
	}

	public float OtherEmpireResourceStockValue
	{
		get
		{
			Empire taker = (this.Giver == this.Term.EmpireWhichProposes) ? this.Term.EmpireWhichReceives : this.Term.EmpireWhichProposes;
			return this.IsQuantified ? taker.GetPropertyValue(((DiplomaticTermResourceExchangeDemand)this.Term).ResourceName) : 0f;
		}
	}

	// The empire that gives the resource: the receiving one when the term asks for it.
	private Empire Giver
	{
		get
		{
			return (this.Term.Application == DiplomaticTerm.ApplicationMethod.ReceiverOnly) ? this.Term.EmpireWhichReceives : this.Term.EmpireWhichProposes;
		}
	}

	public float OtherEmpireResourceMaxValue
	{
		get
		{
			return float.MaxValue;
		}
	}

	public object TooltipTarget
	{
		get
		{
			return this;
		}
	}

	public object TooltipContext
	{
		get
		{
			return null;
		}
	}

	public float EmpirePointCost
	{
		get
		{
			float cost = 0f;
			if (this.Term.DiplomaticCosts != null)
			{
				for (int i = 0; i < this.Term.DiplomaticCosts.Length; i++)
				{
					cost += this.Term.DiplomaticCosts[i].GetValueFor(this.Term.EmpireWhichProposes, this.Term);
				}
			}
			return cost;
		}
	}

	public int Cooldown
	{
		get
		{
			return 0;
		}
	}

	public float AIPreviewFeedbackValue
	{
		get
		{
			return 0f;
		}
	}

	public bool Hidden
	{
		get
		{
			return false;
		}
	}

	public string FailureInfos { get; private set; }

	public int Priority
	{
		get
		{
			return 0;
		}
	}
}
