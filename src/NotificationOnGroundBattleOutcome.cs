/*
 * Abstract base for notifications about how a ground battle on a node ended. Bind keeps only the
 * GUIDs of the ground battle and the empire, and these are serialized as attributes. The
 * GroundBattle and Empire getters resolve them lazily from their repository services and cache
 * whatever they find.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public abstract class NotificationOnGroundBattleOutcome : NotificationOnGameNode
{
    private GroundBattle groundBattle;
    private GameEntityGUID groundBattleGUID;
    private Empire empire;
    private GameEntityGUID empireGUID;

    public NotificationOnGroundBattleOutcome()
    {
    }

    public GroundBattle GroundBattle
    {
        get
        {
            // A missing service or an unknown GUID leaves the property null, and the lookup is
            // repeated on each later read until it succeeds.
            if (groundBattle == null)
            {
                IGroundBattleRepositoryService service = Services.GetService<IGroundBattleRepositoryService>();
                if (service != null)
                {
                    service.TryGetValue(groundBattleGUID, out groundBattle);
                }
            }
            return groundBattle;
        }
    }

    public Empire Empire
    {
        get
        {
            if (empire == null)
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                if (service != null)
                {
                    service.TryGetValue<Empire>(empireGUID, out empire);
                }
            }
            return empire;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventOnGroundBattleOutcome eventOnGroundBattleOutcome = gameEvent as EventOnGroundBattleOutcome;
        if (eventOnGroundBattleOutcome == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // Only GUIDs are kept; the battle object is fetched later from
        // IGroundBattleRepositoryService rather than from the general entity repository.
        groundBattleGUID = eventOnGroundBattleOutcome.GroundBattle.GUID;
        // The direct cast requires the event's empire to be an Empire; any other type throws an
        // InvalidCastException, unlike the as casts used elsewhere.
        empireGUID = ((Empire)eventOnGroundBattleOutcome.Empire).GUID;
        return true;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        groundBattleGUID = serializer.SerializeAttribute<GameEntityGUID>("GroundBattleGUID", groundBattleGUID);
        empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", empireGUID);
    }
}
