/*
 * Wraps a contextual diplomatic term definition for the diplomacy term lists, together with the
 * GUID of its context entity and the two empires it concerns. The quantity and cost members return
 * fixed neutral values because this term carries no amount. Title and description come from the
 * term's own GUI element when the base element is of that kind. Cooldown and the "new" flag are
 * read from the contextual diplomacy service each time they are accessed, and the "new" flag
 * drives both the red color and the extended small image.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiContextualDiplomaticTerm : GuiWrapper, IGuiDiplomaticTerm
{
	public static readonly string TermCategoryContextualTerm = "CategoryContextualTerm";

	private ContextualDiplomaticTermGuiElement contextualDiplomaticTermGuiElement;

	public GuiContextualDiplomaticTerm(ContextualDiplomaticTermDefinition contextualTermDefinition, GameEntityGUID contextGUID, Empire firstEmpire, Empire secondEmpire, List<FailureInfo> failureInfos = null) : base((string)contextualTermDefinition.Name)
	{
		this.ContextualTermDefinition = contextualTermDefinition;
		this.ContextGUID = contextGUID;
		this.FirstEmpire = firstEmpire;
		this.SecondEmpire = secondEmpire;
		// Failure infos are formatted into one string here, at construction, and the string is
		// what is kept.
		this.FailureInfos = Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
		this.Type = GuiDiplomaticTermType.ContextualExchange;
		// The `as` cast gives null when the element is not a ContextualDiplomaticTermGuiElement,
		// and Title and Description then fall back to the base text.
		this.contextualDiplomaticTermGuiElement = (this.guiElement as ContextualDiplomaticTermGuiElement);
	}

	public ContextualDiplomaticTermDefinition ContextualTermDefinition { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public Empire FirstEmpire { get; private set; }

	public Empire SecondEmpire { get; private set; }

	public GuiDiplomaticTermType Type { get; private set; }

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

	public DiplomaticTerm.ApplicationMethod ApplicationMethod
	{
		get
		{
			return DiplomaticTerm.ApplicationMethod.Symmetrical;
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
			// float.MaxValue sets no upper bound on the other empire's resource.
			return 3.40282347E+38f;
		}
	}

	public override string Title
	{
		get
		{
			if (this.contextualDiplomaticTermGuiElement != null)
			{
				return Gui.Localize(this.contextualDiplomaticTermGuiElement.TermTitle, new object[0]);
			}
			return base.Title;
		}
	}

	public override string Description
	{
		get
		{
			if (this.contextualDiplomaticTermGuiElement != null)
			{
				return Gui.Localize(this.contextualDiplomaticTermGuiElement.TermDescription, new object[0]);
			}
			return base.Description;
		}
	}

	public override string Category
	{
		get
		{
			return GuiContextualDiplomaticTerm.TermCategoryContextualTerm;
		}
	}

	public override Color Color
	{
		get
		{
			// The service is queried through IsNew on every read, so the color follows the current
			// availability.
			if (this.IsNew)
			{
				return Gui.GetColor("ColorContextualAlertRed", false);
			}
			return Color.white;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Advanced";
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
			return 0f;
		}
	}

	public int Cooldown
	{
		get
		{
			// While the context is active, the definition's full cooldown is reported. Otherwise
			// the service's per-context cooldown is reported. When no service is registered, -1 is
			// returned.
			IContextualDiplomacyService service = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
			if (service != null)
			{
				if (service.IsContextActive(this.ContextualTermDefinition, this.FirstEmpire, this.SecondEmpire, this.ContextGUID))
				{
					return this.ContextualTermDefinition.Cooldown;
				}
				return service.GetTermCooldown(this.ContextualTermDefinition, this.FirstEmpire, this.SecondEmpire, this.ContextGUID);
			}
			return -1;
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

	public bool IsNew
	{
		get
		{
			IContextualDiplomacyService service = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
			// Returns false when the service is missing. The lookup uses the definition's name
			// rather than the definition object.
			return service != null && service.IsTermNewlyAvailable(this.ContextualTermDefinition.Name, this.FirstEmpire, this.SecondEmpire, this.ContextGUID);
		}
	}

	public int Priority
	{
		get
		{
			return 0;
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Only the Small size is swapped for SmallExtended, and only while the term is new. Other
		// sizes pass through unchanged.
		if (size == Gui.ImageSize.Small && this.IsNew)
		{
			return base.GetImage(Gui.ImageSize.SmallExtended);
		}
		return base.GetImage(size);
	}
}
