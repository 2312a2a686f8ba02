/*
 * Defines a timed diplomatic action, loaded from XML, that names a diplomatic ability and a
 * duration and builds an EmpireDiplomaticAbilityAction. After the inherited checks pass, execution
 * also needs an existing diplomatic relation between the minor and major empires. It also needs no
 * running ability action from the same initiator on the same target entity. PostDeserialization
 * reports a definition loaded without an ability reference.
 */
#region Usings
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
#endregion

[XmlRoot("EmpireDiplomaticAbilityAction")]
[XmlType("EmpireDiplomaticAbilityAction")]
public class EmpireDiplomaticAbilityActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public EmpireDiplomaticAbilityActionDefinition()
        : base()
    { }
    #endregion

    #region Xml Serialization
    /// <summary>
    /// Marked XmlIgnore so the fixed value true is never read from or written to XML.
    /// </summary>
    [XmlIgnore]
    public override bool ActionOverTime { get { return true; } }

    /// <summary>
    /// Must be non-empty; PostDeserialization logs an error otherwise but keeps the definition.
    /// </summary>
    [XmlAttribute("DiplomaticAbilityReference")]
    public string DiplomaticAbilityReference { get; set; }

    /// <summary>
    /// Read from an attribute; left at 0 when the attribute is absent.
    /// </summary>
    [XmlAttribute("Duration")]
    public int Duration { get; set; }
    #endregion

    #region Overrides of EmpireDiplomaticActionDefinition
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

        EmpireDiplomaticAbilityAction entityAction = new EmpireDiplomaticAbilityAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return entityAction;
    }
	
    /// <summary>
    /// Runs the inherited checks first, then looks up the relation and scans the major empire's
    /// queued actions for a duplicate.
    /// </summary>
    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (base.CanBeExecuted(initiator, context, failureInfos, flag) == false)
        {
            return false;
        }
    
        // Check if the Ability is already in progress or already owned by the TargetEmpire
        EntityActionContext_EmpireWithRelation entityActionContext = context as EntityActionContext_EmpireWithRelation;
        DepartmentOfForeignAffairs doofa = entityActionContext.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        DiplomaticRelation diplomaticRelation = doofa.GetDiplomaticRelation((Empire)entityActionContext.MajorEmpire);
        // No relation from the minor empire's side toward the major empire refuses the action
        // without adding a failure flag.
        if (diplomaticRelation == null)
        {
            return false;
        }

		// Also check if the action is in the action queue and active
		DepartmentOfLabour doel = entityActionContext.MajorEmpire.GetAgency<DepartmentOfLabour>();
        // The match is by type, initiator, remaining turns and target entity, not by definition.
        // Any running EmpireDiplomaticAbilityAction on the same entity therefore blocks this one,
        // even one for another ability. Actions with 0 remaining turns are ignored.
        foreach (EntityAction entityAction in doel.EntityActions)
        {
            EmpireDiplomaticAbilityAction otherEmpireDiplomaticAbilityAction = entityAction as EmpireDiplomaticAbilityAction;
            if (otherEmpireDiplomaticAbilityAction != null)
            {
                if (otherEmpireDiplomaticAbilityAction.Initiator == initiator && otherEmpireDiplomaticAbilityAction.RemainingTurns > 0)
                {
                    EntityActionContext_EmpireWithRelation otherEntityActionContext = entityAction.Context as EntityActionContext_EmpireWithRelation;
                    if (otherEntityActionContext != null)
                    {
                        if (otherEntityActionContext.IGameEntity == entityActionContext.IGameEntity)
                        {
                            if (failureInfos != null)
                            {
                                // The remaining turns go with the flag so the player sees how long
                                // the running action has left, for example 3.
                                FailureInfo.Add(FailureFlags.ActionAlreadyInProgress, otherEmpireDiplomaticAbilityAction.RemainingTurns, failureInfos);
                            }
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Logs the error instead of throwing, so a definition missing its reference still loads.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

		if (string.IsNullOrEmpty(DiplomaticAbilityReference))
		{
			Cyrotor.Diagnostics.LogError("EmpireDiplomaticAbilityActionDefinition '{0}' DiplomaticAbilityName is null", Name);
		}
	}
    #endregion
}
