/// <summary>
/// Star system cursor target for special nodes. It uses its own mouse key, does not forward
/// highlight or selection to the galaxy entity, and counts as visible once the active empire's
/// exploration state reaches Localized rather than Identified.
/// </summary>
public class GalaxySpecialNodeCursorTarget : GalaxyStarSystemCursorTarget
{
	public GalaxySpecialNode GalaxySpecialNode { get; private set; }

	protected override Cyrotor.StaticString MouseKeyClassName
	{
		get
		{
			return new Cyrotor.StaticString("GalaxySpecialNodeCursorTarget");
		}
	}

	protected override bool NotifyGalaxyEntity
	{
		get
		{
			return false;
		}
	}

	public override bool ValidateHighlight()
	{
		return base.ValidateHighlight() && this.VisibleByCurrentEmpire();
	}

	protected override void Awake()
	{
		base.Awake();
		this.GalaxySpecialNode = (base.Entity as GalaxySpecialNode);
	}

	protected override bool VisibleByCurrentEmpire()
	{
		MajorEmpire majorEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
		EntityExploration.State state = this.GalaxySpecialNode.Node.Exploration.GetState(majorEmpire);
		return state >= EntityExploration.State.Localized;
	}
}
