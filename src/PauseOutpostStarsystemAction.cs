/*
 * Marks a colonized star system as paused while this action runs. Client initialization stores
 * this action's ID in PauseColonizationActionID, and client finalization resets it to zero. The
 * assertions require that no other pause action holds the slot at start and that this action still
 * owns it at the end.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class PauseOutpostStarsystemAction : StarSystemAction
{
    /// <summary>
    /// No context is passed to the base action; only the definition and the colonized system are
    /// used.
    /// </summary>
    public PauseOutpostStarsystemAction(ulong entityActionID, PauseOutpostStarSystemActionDefinition definition, ColonizedStarSystem initiator)
        : base(entityActionID, definition, initiator, null)
    {
    }

    protected PauseOutpostStarsystemAction()
    {
    }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public static readonly StaticString ActionDefinitionReference = "PauseOutpostStarSystemAction";

    public PauseOutpostStarSystemActionDefinition PauseOutpostStarSystemActionDefinition
    {
        get
        {
            return this.Definition as PauseOutpostStarSystemActionDefinition;
        }
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        Game.Assert(this.ColonizedStarSystem.PauseColonizationActionID == 0UL);

        this.ColonizedStarSystem.PauseColonizationActionID = this.Id;
    }

    protected override void ClientFinalize()
    {
        Game.Assert(this.ColonizedStarSystem.PauseColonizationActionID == this.Id);

        this.ColonizedStarSystem.PauseColonizationActionID = 0UL;

        base.ClientFinalize();
    }
}
