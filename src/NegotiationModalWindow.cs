using Cyrotor;

/// <summary>
/// The window where two empires negotiate a diplomatic contract; a term may be picked beforehand.
/// </summary>
public class NegotiationModalWindow : GuiModalWindow
{
	public AgeTransform CustomTooltipAnchor;

	public AgeTooltipAnchorMode CustomTooltipAnchorMode;

	public GuiEmpire WatchingGuiEmpire { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	// The term to select once the window shows, with how it applies; empty for none.
	public StaticString AutoSelectedTermName { get; private set; }

	public DiplomaticTerm.ApplicationMethod AutoSelectedTermApplication { get; private set; }

	public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire)
	{
		this.WatchingGuiEmpire = watchingGuiEmpire;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.AutoSelectedTermName = StaticString.Empty;
		this.Dirty = true;
	}

	public void AutoSelectTerm(StaticString termName, DiplomaticTerm.ApplicationMethod application)
	{
		this.AutoSelectedTermName = termName;
		this.AutoSelectedTermApplication = application;
		this.Dirty = true;
	}
}
