using Cyrotor;
using UnityEngine;

/// <summary>
/// Wraps a diplomatic term of a contract for the term lines. Such terms carry no amount; their cost
/// is what the proposing empire pays under the term's diplomatic costs.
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

	public bool IsQuantified
	{
		get
		{
			return false;
		}
	}

	public float Amount
	{
		get
		{
			return 0f;
		}
	}

	public float ResourceStockValue
	{
		get
		{
			return 0f;
		}
	}

	public float OtherEmpireResourceStockValue
	{
		get
		{
			return 0f;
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
