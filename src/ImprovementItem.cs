using UnityEngine;

/// <summary>
/// One improvement of a star system in the improvements management list, with a selection toggle.
/// </summary>
public class ImprovementItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel TitleLabel;

	public Improvement Improvement { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public GameObject Client { get; private set; }

	public void Bind(Improvement improvement, ColonizedStarSystem colonizedStarSystem, GameObject client)
	{
		this.Improvement = improvement;
		this.ColonizedStarSystem = colonizedStarSystem;
		this.Client = client;
		if (this.TitleLabel != null && improvement != null)
		{
			this.TitleLabel.Text = Gui.GetTitle(improvement.Name);
		}
	}

	public void Unbind()
	{
		this.Improvement = null;
		this.ColonizedStarSystem = null;
		this.Client = null;
	}
}
