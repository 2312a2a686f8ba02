/*
 * Defines a diplomatic action, loaded from XML, that builds a CreateAllianceEmpireAction. It
 * inherits every availability and prerequisite check from EmpireDiplomaticActionDefinition
 * unchanged.
 */
#region Usings
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
#endregion

[XmlRoot("CreateAllianceEmpireAction")]
[XmlType("CreateAllianceEmpireAction")]
public class CreateAllianceEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public CreateAllianceEmpireActionDefinition()
        : base()
    { }
    #endregion

    #region Overrides to EmpireDiplomaticActionDefinition
    /// <summary>
    /// Returns null with a logged warning unless the initiator is an Empire and the context is an
    /// EntityActionContext_EmpireWithRelation, then hands this definition to the new action.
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

        CreateAllianceEmpireAction entityAction = new CreateAllianceEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return entityAction;
    }
    #endregion
}
