using Cyrotor;

/// <summary>
/// The window where the player deals with a minor empire, opened on one of its nodes.
/// </summary>
public class MinorFactionDiplomacyModalWindow : GuiModalWindow
{
	public const string ColorNegativeRed = "ColorNegativeRed";

	public const string ColorPositiveGreen = "ColorPositiveGreen";

	// The temporary effect a minor empire shows while it praises a major empire.
	public static readonly StaticString MinorRelationWithMajorPraise = "MinorRelationWithMajorPraise";

	public MinorEmpire MinorEmpire { get; private set; }

	public GameNode GameNode { get; private set; }

	public void Bind(MinorEmpire minorEmpire, GameNode gameNode)
	{
		this.MinorEmpire = minorEmpire;
		this.GameNode = gameNode;
		this.Dirty = true;
	}

	/// <summary>
	/// Another modal window takes this one's place: it goes away at once.
	/// </summary>
	public void RemoveFromModalWindowsStack()
	{
		if (this.Shown || this.Showing)
		{
			this.Hide(true);
		}
	}
}
