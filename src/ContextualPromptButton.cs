/*
 * Fills one prompt button from a button element. It stores the index and element, sends the
 * button's activation to the client and sets the title, tooltip and small icon. It then widens the
 * button to fit its last visible child.
 */
using UnityEngine;

public class ContextualPromptButton : GuiBehaviour
{
	public AgeControlButton Button;
	public AgePrimitiveLabel Title;
	public AgePrimitiveImage Icon;
	public AgeTooltip Tooltip;

	public int Index { get; private set; }

	public ContextualPromptGuiElement.PromptButtonElement ButtonElement { get; private set; }

	public void Refresh(int index, GameObject client, ContextualPromptGuiElement.PromptButtonElement buttonElement, ContextualPromptGuiElement promptElement)
	{
		this.Index = index;
		this.ButtonElement = buttonElement;

		this.Button.OnActivateObject = client;
		this.Title.Text = buttonElement.Title;
		this.Tooltip.Content = buttonElement.Description;
		this.Icon.Image = Gui.GetTexture(buttonElement, Gui.ImageSize.Small, null);

		this.AgeTransform.FitToLastVisibleChildHorizontally();
	}
}
