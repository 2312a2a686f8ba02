/*
 * Defines a ship action, loaded from XML, that lasts over turns and locks a Ship into a Garrison.
 * It builds an EntityActionContext_Garrison from a Garrison or its GUID and builds a
 * LockInGarrisonShipAction. The XML also supplies a requested turn count, a silent-recovery switch
 * and a list of ending prerequisites.
 */
#region Usings
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
#endregion

[XmlRoot("LockInGarrisonShipAction")]
[XmlType("LockInGarrisonShipAction")]
public class LockInGarrisonShipActionDefinition : ShipActionDefinition
{
    #region Constructors
    public LockInGarrisonShipActionDefinition()
        : base()
    { }
    #endregion

    #region Xml Serialization
    /// <summary>
    /// Read from an attribute; left at 0 when the attribute is absent.
    /// </summary>
    [XmlAttribute("RequestedTurnsCount")]
    public int RequestedTurnsCount { get; private set; }

    /// <summary>
    /// With DefaultValue(false) the attribute is left out of XML when false and reads as false when
    /// missing.
    /// </summary>
    [XmlAttribute("SilentRecovery")]
    [DefaultValue(false)]
    public bool SilentRecovery { get; private set; }

    /// <summary>
    /// Items sit inside an EndingPrerequisites wrapper element, and each of the three element names
    /// maps to its prerequisite type; the array stays null when the wrapper is absent.
    /// </summary>
    [XmlArray("EndingPrerequisites")]
    [XmlArrayItem(typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlArrayItem(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlArrayItem(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] EndingPrerequisites { get; protected set; }
    #endregion

    #region Overrides to EntityActionDefinition
    public override bool ActionOverTime
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    /// <summary>
    /// Checks the context type before the initiator, so a wrong context is reported first even when
    /// the initiator is also wrong.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Garrison garrisonContext = context as EntityActionContext_Garrison;
        if (garrisonContext == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison");
            return null;
        }

        if ((initiator is Ship) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Ship");
            return null;
        }

        LockInGarrisonShipAction entityAction = new LockInGarrisonShipAction(entityActionID, this, initiator as Ship, garrisonContext);

        return entityAction;
    }

    /// <summary>
    /// Only parameters[0] is examined. A Garrison is wrapped directly, and a boxed ulong is
    /// resolved as a GUID through the entity repository. An unknown GUID, any other type or an
    /// empty array logs a warning and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            // Special case one.
            if (parameters[0] is Garrison)
            {
                return new EntityActionContext_Garrison(parameters[0] as Garrison);
            }

            // Special case two.
            if (parameters[0] is ulong)
            {
                GameEntityGUID myTarget = (GameEntityGUID)(ulong)parameters[0];

                Garrison orbitingBase;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(myTarget, out orbitingBase))
                {
                    return new EntityActionContext_Garrison(orbitingBase);
                }
            }
        }
    
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }
    #endregion
}
