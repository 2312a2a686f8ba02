/*
 * Defines a diplomatic action, loaded from XML, that runs over several turns and builds an
 * AssimilateEmpireAction for an Empire acting through an EntityActionContext_EmpireWithRelation.
 * Execution is allowed only after the base diplomatic checks pass. The minor empire's home system
 * must then exist and not be under siege, and the siege case adds a SiegeInProgress failure flag.
 */
#region Usings
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
#endregion

[XmlRoot("AssimilateEmpireAction")]
[XmlType("AssimilateEmpireAction")]
public class AssimilateEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public AssimilateEmpireActionDefinition()
        : base()
    { }
    #endregion

    #region Overrides to EmpireDiplomaticActionDefinition
    /// <summary>
    /// Overrides the base diplomatic default of false, so this action is treated as lasting over
    /// turns.
    /// </summary>
    public override bool ActionOverTime
    {
        get { return true; }
    }

    /// <summary>
    /// Returns null with a logged warning unless the initiator is an Empire and the context is an
    /// EntityActionContext_EmpireWithRelation.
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

        AssimilateEmpireAction entityAction = new AssimilateEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return entityAction;
    }

	/// <summary>
	/// Base checks run first and short-circuit, so the home-system checks only add flags once
	/// everything inherited has passed.
	/// </summary>
	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (base.CanBeExecuted(initiator, context, failureInfos, flag) == false)
		{
			return false;
		}

		// A null context passes straight through to true here, because the home-system checks only
		// run for a relation context.
		EntityActionContext_EmpireWithRelation entityActionContext = context as EntityActionContext_EmpireWithRelation;
		if (entityActionContext != null)
		{
			MinorEmpire minorEmpire = entityActionContext.MinorEmpire;

            DepartmentOfTheInterior doti = minorEmpire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(doti);
            // A minor empire without a home system is refused without adding any failure flag.
            if (doti.HomeSystem == null)
            {
                return false;
            }
			if (doti.HomeSystem.IsUnderSiege)
			{
				FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
				return false;
			}
		}

		return true;
	}
    #endregion
}
