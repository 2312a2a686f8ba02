/*
 * Wraps one sub dynamic effect of a contextual diplomatic term for display, along with its
 * container effect, both empires, the effect context and the entity it acts on. The GUI element is
 * chosen by the effect's runtime type name rather than its name, so effects of the same class
 * share one element. Title substitutes a temporary effect's localized name into the element title.
 * Description fills the element's description with the effect's own localized title and appends
 * the first failure info when there is one.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiContextualDynamicTerm : GuiWrapper, IGuiDiplomaticTerm
{
	private readonly FailureInfo failureInfoCache;

	public GuiContextualDynamicTerm(ContextualDiplomaticTermSubDynamicEffect dynamicEffect, ContextualDiplomaticTermDynamicEffect effectContainer, Empire myEmpire, Empire hisEmpire, ContextualDiplomaticTermDynamicEffectContext effectContext, IGameEntity contextEntity, List<FailureInfo> failureInfos = null) : base((string)dynamicEffect.Name)
	{
		this.DynamicEffect = dynamicEffect;
		this.EffectContainer = effectContainer;
		this.MyEmpire = myEmpire;
		this.HisEmpire = hisEmpire;
		this.EffectContext = effectContext;
		this.ContextEntity = contextEntity;
		this.Type = GuiDiplomaticTermType.ContextualDynamicEffect;
		// Only the first failure info is kept for Description, while the FailureInfos string
		// covers the whole list.
		this.failureInfoCache = ((failureInfos != null && failureInfos.Count > 0) ? failureInfos[0] : null);
		this.FailureInfos = Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
		// This overwrites the guiElement field. Type.ToString gives the full type name, namespace
		// included, and that name is the lookup key.
		this.guiElement = Gui.GetGuiElement(this.DynamicEffect.GetType().ToString());
	}

	public ContextualDiplomaticTermSubDynamicEffect DynamicEffect { get; private set; }

	public ContextualDiplomaticTermDynamicEffect EffectContainer { get; private set; }

	public Empire MyEmpire { get; private set; }

	public Empire HisEmpire { get; private set; }

	public ContextualDiplomaticTermDynamicEffectContext EffectContext { get; private set; }

	public IGameEntity ContextEntity { get; private set; }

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
			// The application method comes from the container effect, unlike the contextual term,
			// which always reports Symmetrical.
			return this.EffectContainer.ApplicationMethod;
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
			return 3.40282347E+38f;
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

	public override string TooltipClass
	{
		get
		{
			return "Advanced";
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
			// No cooldown is tracked for dynamic effects, so -1 is returned.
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

	public override string Title
	{
		get
		{
			// Only ApplyTemporaryEffect effects get a composed title. These effects also fall back
			// to the base title when the element or the temporary effect definition is missing.
			if (!(this.DynamicEffect is ContextualDiplomaticTermEffect_ApplyTemporaryEffect))
			{
				return base.Title;
			}
			ContextualDiplomaticTermEffect_ApplyTemporaryEffect contextualDiplomaticTermEffect_ApplyTemporaryEffect = (ContextualDiplomaticTermEffect_ApplyTemporaryEffect)this.DynamicEffect;
			if (this.guiElement != null && contextualDiplomaticTermEffect_ApplyTemporaryEffect.TemporaryEffectDefinition != null)
			{
				// The key "%TemporaryEffect" plus the definition name is localized first, and the
				// result becomes the single format argument of the element's title.
				return Gui.Localize(this.guiElement.Title, new object[]
				{
					Gui.Localize("%TemporaryEffect" + contextualDiplomaticTermEffect_ApplyTemporaryEffect.TemporaryEffectDefinition.Name, new object[0])
				});
			}
			return base.Title;
		}
	}

	public override string Description
	{
		get
		{
			// The effect's localized title is computed with HisEmpire passed before MyEmpire,
			// together with the context parameter and entity. It then becomes the description
			// template's argument.
			string text = Gui.Localize(this.guiElement.Description, new object[]
			{
				this.DynamicEffect.GetLocalizedTitle(this.HisEmpire, this.MyEmpire, this.EffectContext.Parameter, this.ContextEntity)
			});
			if (this.failureInfoCache != null)
			{
				// The cached first failure info is merged into the description text.
				return Gui.FormatFailureInfo(text, this.failureInfoCache, Gui.Rounding.None);
			}
			return text;
		}
	}

	public override string Category
	{
		get
		{
			return this.DynamicEffect.GuiCategory;
		}
	}

	public int Priority
	{
		get
		{
			return 0;
		}
	}
}
