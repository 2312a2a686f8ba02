/*
 * Shows a planet gameplay type's icon, title and description from the extended GUI element of that
 * name, and fills an optional header with the type's own title or a generic one.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PlanetGameplayTypeItem : GuiIconAndTitle
{
    public AgePrimitiveLabel Header;

    public void Bind(string planetGameplayTypeName, GuiValueController valueController = null)
    {
        this.Bind(valueController);

        ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(planetGameplayTypeName);

        // An unknown name leaves icon, title and tooltip as they were.
        if (guiElement != null)
        {
            if (this.Icon != null)
            {
                Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
            }

            Title.Text = guiElement.Title;
            Tooltip.Content = guiElement.Description;
        }

        if (this.Header != null)
        {
            // The header reads the plain GUI element as a PlanetGameplayTypeGuiElement and falls
            // back to the generic title when it is not one or has no TypeTitle.
            PlanetGameplayTypeGuiElement planetGameplayTypeGuiElement = Gui.GetGuiElement(planetGameplayTypeName) as PlanetGameplayTypeGuiElement;

            if (planetGameplayTypeGuiElement != null && !string.IsNullOrEmpty(planetGameplayTypeGuiElement.TypeTitle))
            {
                this.Header.Text = Gui.Localize(planetGameplayTypeGuiElement.TypeTitle);
            }
            else
            {
                this.Header.Text = Gui.Localize("%PlanetScreenPlanetGameplayTypeTitle");
            }
        }
    }

    public override void Unbind()
    {
        this.Tooltip.ReleaseData();
        base.Unbind();
    }
}
