/// <summary>
/// One competitor on the end-turn ring: the player's empire colour and name, and an icon while
/// that player has not finished the turn.
/// </summary>
public class CompetitorOrbitalSlot : GuiBehaviour
{
	public AgePrimitiveImage EmpireColor;

	public AgePrimitiveLabel NameLabel;

	public AgeTransform UnreadyIcon;

	public AgeModifierSet BlinkingModifierSet;

	public Player Player { get; private set; }

	public AgeTransform CircularTable { get; private set; }

	public void Bind(Player player, AgeTransform circularTable)
	{
		this.Player = player;
		this.CircularTable = circularTable;
		this.Refresh();
	}

	public void Unbind()
	{
		this.Player = null;
		this.CircularTable = null;
		if (this.BlinkingModifierSet != null && this.BlinkingModifierSet.ModifiersRunning)
		{
			this.BlinkingModifierSet.ResetModifiers(true, true);
		}
	}

	public void Refresh()
	{
		if (this.Player == null)
		{
			this.UnreadyIcon.Visible = false;
			return;
		}
		if (this.EmpireColor != null && this.Player.Empire != null)
		{
			this.EmpireColor.TintColor = this.Player.Empire.Color;
		}
		if (this.NameLabel != null)
		{
			this.NameLabel.Text = this.Player.LocalizedName;
		}
		this.UnreadyIcon.Visible = this.Player.GameClientState == typeof(GameClientState_Turn_Main).FullName;
	}
}
