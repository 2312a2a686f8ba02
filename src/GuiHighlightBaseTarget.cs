using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// A tutorial highlight target: registers its key so a tutorial step can find the element to
/// highlight, optionally around another frame than its own.
/// </summary>
public class GuiHighlightBaseTarget : GuiBaseTarget
{
	private static readonly Dictionary<StaticString, GuiHighlightBaseTarget> TargetsByKey = new Dictionary<StaticString, GuiHighlightBaseTarget>();

	public string BaseName;

	public bool RegisterOnStart;

	public AgeTransform FrameOverride { get; set; }

	public override string TargetBaseName
	{
		get
		{
			return this.BaseName;
		}
	}

	public override bool AutoRegisterOnStart
	{
		get
		{
			return this.RegisterOnStart;
		}
	}

	protected override bool DoRegister(StaticString actualKey)
	{
		GuiHighlightBaseTarget holder;
		if (GuiHighlightBaseTarget.TargetsByKey.TryGetValue(actualKey, out holder) && holder != this)
		{
			return false;
		}

		GuiHighlightBaseTarget.TargetsByKey[actualKey] = this;
		return true;
	}

	protected override bool DoUnregister(StaticString actualKey)
	{
		GuiHighlightBaseTarget holder;
		if (GuiHighlightBaseTarget.TargetsByKey.TryGetValue(actualKey, out holder) && holder == this)
		{
			GuiHighlightBaseTarget.TargetsByKey.Remove(actualKey);
		}

		return true;
	}
}
