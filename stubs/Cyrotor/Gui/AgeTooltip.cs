// Stand-in for the framework's GUI: a tooltip keeps its content, class, target, context and anchor; it is never drawn.
using UnityEngine;

public class AgeTooltip : MonoBehaviour
{
	public const string DefaultTooltipClass = "Simple";

	public string Content { get; set; }

	public string Class { get; set; }

	public object Target { get; set; }

	public object Context { get; set; }

	public AgeTransform Anchor { get; set; }

	public AgeTooltipAnchorMode AnchorMode { get; set; }

	public AgeTransform AgeTransform
	{
		get
		{
			return this.GetComponent<AgeTransform>();
		}
	}

	public void Copy(AgeTooltip other)
	{
		if (other == null)
		{
			this.ReleaseData();
			return;
		}

		this.Content = other.Content;
		this.Class = other.Class;
		this.Target = other.Target;
		this.Context = other.Context;
		this.Anchor = other.Anchor;
		this.AnchorMode = other.AnchorMode;
	}

	public void ReleaseData()
	{
		this.Content = null;
		this.Class = null;
		this.Target = null;
		this.Context = null;
	}

	public bool DirtyTarget { get; set; }
}
