/*
 * Defines an immediate fleet action that launches the empire local action named by
 * EmpireLocalActionReference on a target entity. BuildEntityActionContext turns an entity or a
 * GUID number into an EntityActionContext_IGameEntity. CheckInitiator requires the fleet to orbit
 * a node that is unguarded or guarded by its own empire. CheckContext requires the target's node
 * to be free of citadel guards and of other empires' guards. Both guard checks are virtual so
 * derived actions can change them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// Immediate fleet action launching an empire local action on a game entity.
/// </summary>
[XmlRoot(ElementName = "InitiateEmpireActionFleetAction")]
[XmlType(TypeName = "InitiateEmpireActionFleetAction")]
public class InitiateEmpireActionFleetActionDefinition : FleetActionDefinition
{
    #region Constructors

    public InitiateEmpireActionFleetActionDefinition()
		: base()
	{
	}

    #endregion
    #region Properties

    [XmlIgnore]
    public StaticString EmpireLocalActionReference { get; private set; }

    /// <summary>
    /// Fills EmpireLocalActionReference from the EmpireLocalActionName XML element through the
    /// private setter.
    /// </summary>
    [XmlElement("EmpireLocalActionName")]
    public string XmlSerializableActionName
    {
        get
        {
            return this.EmpireLocalActionReference;
        }
        private set
        {
            this.EmpireLocalActionReference = value;
        }
    }

    public override bool IsContextNeeded { get { return true; } }

	public override bool IsAbleToFindAvailableContexts { get { return false; } }

	public override bool ActionOverTime { get { return false; } }

	#endregion
	#region Methods
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// The length guard lets an empty parameter list fall through to the warning and a null
		// context.
		if (parameters.Length > 0 && parameters[0] is IGameEntity)
		{
			return new EntityActionContext_IGameEntity((IGameEntity)parameters[0]);
		}
		else if (parameters.Length > 0 && parameters[0] is ulong)
		{
			var gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
			IGameEntity gameEntity;
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			// An unknown GUID also ends at the warning and returns null.
			if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
            {
                return new EntityActionContext_IGameEntity(gameEntity);
			}
		}
		Game.LogWarning("First parameter must be of type IGameEntity");
		return null;
	}

    /// <summary>
    /// Runs only the initiator checks (orbit and guarding) without collecting failure details. The
    /// target context is not checked.
    /// </summary>
    public bool CheckContender(Fleet fleet)
    {
        return this.CheckInitiator(fleet);
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		var fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.");
			return null;
		}

		var contextIGameEntity = context as EntityActionContext_IGameEntity;
		if (contextIGameEntity == null)
		{
			Game.LogError("The context is not of type EntityActionContext_IGameEntity.");
			return null;
		}

        return new InitiateEmpireActionFleetAction(entityActionID, this, fleet, contextIGameEntity);
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);

		// A fleet that is not in orbit of any node cannot start the action.
		GameNode node = fleet.Position.GetOrbit();
		if (node == null)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}

		if (!this.CheckInitiatorGuardingEmpire(fleet, node, failureInfos))
		{
			return false;
		}

		return true;
	}

	protected virtual bool CheckInitiatorGuardingEmpire(Fleet fleet, GameNode gameNode, List<FailureInfo> failureInfos = null)
	{
		// An index of -1 means unguarded. For example, with GuardingEmpireIndex 3 and the fleet's
		// empire index 3 the check passes, while 5 fails with NodeIsBeingGuarded.
		if (gameNode.GuardingEmpireIndex != -1 && gameNode.GuardingEmpireIndex != fleet.Empire.Index)
		{
			FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
			return false;
		}

		return true;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}

		if (!this.CheckFleetGuardingNode(initiator, context, failureInfos))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Finds the target's node: a GameNode is used directly, a Curiosity through GetNode, and a
	/// Planet through its StarSystemNode.
	/// </summary>
	protected virtual bool CheckFleetGuardingNode(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		var fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", context.GetType());
		}

		var contextIGameEntity = context as EntityActionContext_IGameEntity;
		if (contextIGameEntity == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_IGameEntity (type = {0})", context.GetType());
		}
		GameNode gameNode = null;
		if (contextIGameEntity.IGameEntity is GameNode)
		{
			gameNode = contextIGameEntity.IGameEntity as GameNode;
		}
		else if (contextIGameEntity.IGameEntity is Curiosity)
		{
			gameNode = (contextIGameEntity.IGameEntity as Curiosity).GetNode();
		}
		else if (contextIGameEntity.IGameEntity is Planet)
		{
			gameNode = (contextIGameEntity.IGameEntity as Planet).StarSystemNode;
		}

		if (gameNode.GuardingEmpireIndex != -1)
		{
            // A citadel guard blocks every empire, including the fleet's own. Other guards block
            // only foreign empires.
            if (gameNode.IsGuardedByCitadel)
            {
                FailureInfo.Add(FailureFlags.NodeIsBeingGuardedByCitadel, failureInfos);
                return false;
            }

            if(gameNode.GuardingEmpireIndex != fleet.Empire.Index)
            {
			    FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
			    return false;
            }
        }

		return true;
	}
	#endregion
}
