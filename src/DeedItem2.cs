/// <summary>
/// The deed marker on a technology stage sector: placed at the sector's centre and bound to the
/// stage whose deed it shows.
/// </summary>
public class DeedItem2 : GuiBehaviour
{
	public GuiTechnologyStage GuiTechnologyStage { get; private set; }

	public GuiValueController GuiValueController { get; private set; }

	public Empire Empire { get; private set; }

	public void Bind(GuiTechnologyStage guiTechnologyStage, GuiValueController guiValueController, Empire empire)
	{
		this.GuiTechnologyStage = guiTechnologyStage;
		this.GuiValueController = guiValueController;
		this.Empire = empire;
		this.Refresh();
	}

	public void Unbind()
	{
		this.GuiTechnologyStage = null;
		this.GuiValueController = null;
		this.Empire = null;
	}

	public void SetPosition(float x, float y)
	{
		this.AgeTransform.X = x - this.AgeTransform.Width * 0.5f;
		this.AgeTransform.Y = y - this.AgeTransform.Height * 0.5f;
	}

	public void Refresh()
	{
		this.AgeTransform.Enable = this.GuiTechnologyStage != null;
	}
}
