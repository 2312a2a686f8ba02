/*
 * Defines a diplomatic action, loaded from XML, that builds an EmpireDiplomacyGiveResourcesAction.
 * It adds two XML-read settings, a population count and resource rewards, to the inherited
 * diplomatic checks.
 */
#region Usings
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
#endregion

[XmlRoot("EmpireDiplomacyGiveResourcesAction")]
[XmlType("EmpireDiplomacyGiveResourcesAction")]
public class EmpireDiplomacyGiveResourcesActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public EmpireDiplomacyGiveResourcesActionDefinition()
        : base()
    { }
    #endregion

    #region Xml Serialization
    /// <summary>
    /// Read from an attribute; when the attribute is absent the value stays at the int default of
    /// 0.
    /// </summary>
    [XmlAttribute("PopulationToDestroyCount")]
    public int PopulationToDestroyCount { get; set; }

    /// <summary>
    /// Each ResourceReward element is deserialized as a CustomConstructionCost into this array; the
    /// array stays null when no such element is present.
    /// </summary>
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "ResourceReward")]
    public ICost[] ResourceRewards { get; protected set; }
    #endregion

    #region Overrides to EmpireDiplomaticActionDefinition
    /// <summary>
    /// Same guards as the base definition: a non-Empire initiator or another context type logs a
    /// warning and yields null.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if ((initiator is Empire) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        if ((context is EntityActionContext_EmpireWithRelation) == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        EmpireDiplomacyGiveResourcesAction entityAction = new EmpireDiplomacyGiveResourcesAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return entityAction;
    }
    #endregion
}
