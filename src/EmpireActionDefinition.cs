using System.Collections.Generic;
using Cyrotor;

    /// <summary>
    /// Abstract empire action definition base class defining the empire as initiator.
    /// </summary>
    public abstract class EmpireActionDefinition : EntityActionDefinition
    {
        protected EmpireActionDefinition()
        { }

        /// <summary>
        /// Returns true if the intiator is of type Empire and also the base class implementation returns true.
        /// </summary>
        protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            if ((initiator as Empire) == null)
                return false;

            if (base.CheckInitiator(initiator, failureInfos, flag) == false)
                return false;

            return true;
        }
    }
