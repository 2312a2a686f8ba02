/*
 * Builds the localization keys of the discovery notification from the runtime type name. By
 * default the tooltip is simple and unanchored, and its content is the effect type title.
 */
using UnityEngine;

/// <summary>
/// What a discovered curiosity gave, as the discovery notification shows it.
/// </summary>
public abstract class CuriosityEffectInfo
{
	public virtual string CategoryTitle
	{
		get
		{
			// For CuriosityEffectInfo_Reveal this yields
			// "%CuriosityEffectCategoryCuriosityEffectInfo_RevealTitle", so each subclass needs
			// its own localized key.
			return "%CuriosityEffectCategory" + this.GetType().Name + "Title";
		}
	}

	public virtual string EffectTypeTitle
	{
		get
		{
			return "%CuriosityEffectType" + this.GetType().Name + "Title";
		}
	}

	public virtual Texture2D Image
	{
		get
		{
			return null;
		}
	}

	public virtual bool TooltipAnchored
	{
		get
		{
			return false;
		}
	}

	public virtual string TooltipClass
	{
		get
		{
			return "Simple";
		}
	}

	public virtual string TooltipContent
	{
		get
		{
			return this.EffectTypeTitle;
		}
	}

	public virtual object TooltipTarget
	{
		get
		{
			return null;
		}
	}

	public abstract string GetEffectRewardInfo();
}
