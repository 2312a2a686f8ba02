/// <summary>
/// A line showing an improvement a ground battle destroyed.
/// </summary>
public class DestroyedImprovementItem : GuiBehaviour
{
	public IGuiConstructible GuiConstructible { get; private set; }

	public void Bind(IGuiConstructible guiConstructible)
	{
		this.GuiConstructible = guiConstructible;
	}
}
