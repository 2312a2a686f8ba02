/*
 * Abstract base for empire actions that need a caller-supplied context, cannot find one on their
 * own and run over time. It also carries fleet alteration lists read from repeated
 * "FleetAlterations" XML elements.
 */
using System.Xml.Serialization;


    /// <summary>
    /// Abstract empire local action definition base class
    /// </summary>
    public abstract class EmpireLocalActionDefinition : EmpireActionDefinition
    {
        protected EmpireLocalActionDefinition()
        {
        }

        public override bool IsContextNeeded
        {
            get
            {
                return true;
            }
        }

        public override bool IsAbleToFindAvailableContexts
        {
            get
            {
                return false;
            }
        }

        public override bool ActionOverTime
        {
            get
            {
                return true;
            }
        }

        [XmlElement(Type = typeof(EntityAlterationListDefinition), ElementName = "FleetAlterations")]
        public EntityAlterationListDefinition[] FleetEntityAlterations { get; protected set; }
    }
