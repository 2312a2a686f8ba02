/// <summary>
/// One row of the consequences table under a treaty term: the consequence's title and description.
/// </summary>
public class DiplomaticConsequencesItem : GuiBehaviour
{
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Description;

	public GuiDiplomaticConsequences GuiDiplomaticConsequences { get; private set; }

	public void Refresh(GuiDiplomaticConsequences guiDiplomaticConsequences)
	{
		this.GuiDiplomaticConsequences = guiDiplomaticConsequences;
		if (this.Title != null)
		{
			this.Title.Text = guiDiplomaticConsequences.Title;
		}

		if (this.Description != null)
		{
			this.Description.Text = guiDiplomaticConsequences.Description;
		}
	}
}
