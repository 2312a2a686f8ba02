using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


    /// <summary>
    /// The abstract entity action definition base class.
    /// </summary>
    public abstract class EntityActionDefinition : UnlockDatatableElement, ICostProvider, IPrerequisiteProvider
    {
        /// <summary>
        /// A single static context is shared by all definitions and reset in
        /// SetupPrerequisiteContext; callers lock it while they use it.
        /// </summary>
        protected static PrerequisiteContext PrerequisiteContext = null;

        private static readonly char[] FlagSeparators = new char[] { ' ', ',', ';', '\t', '\r', '\n' };

        //
        // Summary:
        //     The EntityActionDefinition class provides information about an action
        //     that can be issued by entities (empires, agendas, etc) on the game.Entity action
        //     provides all the informations need to control that an initiator is able to send
        //     a given action to the entity repository service.They also provides the function
        //     need to create a context for the Entity action to execute. When an action is executed,
        //     you can be sure that the initiator as enough resources to executed it and is
        //     able to create a valid context for it.
        //
        // Returns:
        //      True if the initiator needs one context otherwise false.
        [XmlIgnore]
        public abstract bool IsContextNeeded { get; }
        //
        // Returns:
        //      True if valid contexts can be found automatically for the initiators otherwise false.
        [XmlIgnore]
        public abstract bool IsAbleToFindAvailableContexts { get; }
        //
        // Returns:
        //      True if the action is over time otherwise false.
        [XmlIgnore]
        public abstract bool ActionOverTime { get; }

        //
        // Summary:
        //     Creates and returns a context that matches the action needs.
        //
        // Parameters:
        //   parameters:
        //     Arguments to be checked by the context.
        public abstract EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters);
        //
        // Summary:
        //     Creates the entity action for the given initiator and context.
        public abstract EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context);
        //
        // Summary:
        //     Initializes a new instance of the EntityActionDefinition class.
        protected EntityActionDefinition()
        {
        }

        //
        // Summary:
        //     Retrives an EntityActionDefinition by the given name.
        //
        // Parameters:
        //   actionDefinitionName:
        //     Name of the EntityActionDefinition to retrieve.
        public static EntityActionDefinition GetEntityActionDefinition(StaticString actionDefinitionName)
        {
            // Logs an error and returns null when no definition has this name, so callers must
            // handle a null result.
            IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
            Game.AssertNotNull(database);
            if (!database.TryGetValue(actionDefinitionName, out EntityActionDefinition result))
            {
                Game.LogError("Could not retrieve EntityAction '{0}'", new object[]
                {
                actionDefinitionName
                });
                return null;
            }

            return result;
        }

        //
        // Summary:
        //     Retrives an EntityActionDefinition by the given lambda expression.
        //
        // Parameters:
        //   predicate:
        //     Lambda expression representing the requested EntityActionDefinition.
        public static T GetEntityActionDefinition<T>(Predicate<EntityActionDefinition> predicate) where T : EntityActionDefinition
        {
            // Returns the first definition of type T that matches the predicate, in database
            // enumeration order, or null when none matches.
            IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
            Game.AssertNotNull(database);
            foreach (EntityActionDefinition current in database)
            {
                if (!(current is T))
                {
                    continue;
                }
                if (predicate.Invoke(current))
                {
                    return current as T;
                }
            }

            return null;
        }

        //
        // Summary:
        //     Determines whether the Entity Action can be executed or not.
        //
        // Parameters:
        //   actionDefinitionName:
        //     Name of the EntityActionDefinition to execute.
        //
        //   initiator:
        //     The entity that would execute the Entity Action.
        public static bool CanEntityActionBeExecuted(StaticString actionDefinitionName, IEntityActionInitiator initiator)
        {
            // An unknown name makes GetEntityActionDefinition return null, and the call on it
            // below would then throw.
            EntityActionDefinition entityActionDefinition = GetEntityActionDefinition(actionDefinitionName);
            Game.AssertNotNull(entityActionDefinition);
            return entityActionDefinition.CanBeExecuted(initiator, (List<FailureInfo>)null);
        }

        //
        // Returns:
        //     Buyout cost of the Entity Action.
        [XmlIgnore]
        public float BuyoutCostModifier => float.PositiveInfinity;
        //
        // Returns:
        //     Reductions on the Entity Action costs.
        [XmlIgnore]
        public CostReduction[] CostReductions => null;
        //
        // Returns:
        //     Costs of the Entity Action.
        [XmlIgnore]
        public virtual ICost[] Costs => this.XmlSerializableCosts;
        //
        // Returns:
        //     Current stocks available to support total costs cumulatively.
        [XmlIgnore]
        public IStock[] CurrentStocks => null;
        //
        // Returns:
        //     Flags associated with this Entity Action.
        [XmlIgnore]
        public Cyrotor.StaticString[] Flags { get; set; }
        [XmlIgnore]
        public virtual bool ConsiderForIdleFleets => false;

        //
        // Returns:
        //     Represent the modifiers that will be checked on Entities.
        [XmlElement(Type = typeof(EntityFilterDefinition), ElementName = "EntityModifiers")]
        [XmlElement(Type = typeof(EntityFilterDefinition), ElementName = "EntityPrerequisites")]
        public EntityFilterDefinition[] EntityFilters { get; protected set; }
        //
        // Returns:
        //     Represent the costs of the action.
        [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
        [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
        public ICost[] XmlSerializableCosts { get; protected set; }
        //
        // Returns:
        //     Represent the flags associated with this Entity Action.
        [XmlAttribute("Flags")]
        public string XmlSerializableFlags
        {
            // Serializes the flags joined by the first separator; null or no flags become an empty
            // string.
            get
            {
                if (Flags == null || Flags.Length == 0)
                    return string.Empty;

                if (Flags.Length == 1)
                    return Flags[0];

                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < Flags.Length; i++)
                {
                    stringBuilder.Append(Flags[i]);

                    if (i < Flags.Length - 1)
                        stringBuilder.Append(EntityActionDefinition.FlagSeparators[0]);
                }
                return stringBuilder.ToString();
            }
            set
            {
                // A null or empty attribute gives an empty flag array rather than null.
                string[] flagNames = (string.IsNullOrEmpty(value) ? new string[0] : value.Split(EntityActionDefinition.FlagSeparators));
                Flags = new StaticString[flagNames.Length];
                for (int i = 0; i < flagNames.Length; i++)
                {
                    Flags[i] = flagNames[i];
                }
            }
        }

        //
        // Returns:
        //     Represent the prerequisites you need to met before executing the Entity Action.
        [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
        [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
        [XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
        [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
        [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
        [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
        public Prerequisite[] Prerequisites { get; protected set; }
        [XmlElement(Type = typeof(EntityActionCancelFlag), ElementName = "CancelActions")]
        public EntityActionCancelFlag[] CancelFlags { get; protected set; }

        //
        // Summary:
        //     Returns the available context given an empire. If the construction cannot be
        //     sent, it returns the failure info associated to the problem.
        //
        // Parameters:
        //   empire:
        //     Represents the empire.
        //
        //   failureInfos:
        //     Place holder for failures.
        public virtual EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
        {
            // Only definitions that report IsAbleToFindAvailableContexts are expected to override
            // this; CanBeExecuted calls it only in that case.
            throw new NotImplementedException(string.Format("{0}.GetAvailableContext", base.GetType()));
        }

        //
        // Summary:
        //     Returns true if the initiator can execute and the failure info associated to the
        //     problem,otherwise false.
        //
        // Parameters:
        //   initiator:
        //     The initiator of the action.
        //
        //   failureInfos:
        //     Place holder for failures.
        public bool CanBeExecuted(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            return this.CanBeExecuted(initiator, null, failureInfos, flag);
        }

        //
        // Summary:
        //     Tells you if the given initiator can execute the action or not given the context.
        //     It also returns error information.
        //
        // Parameters:
        //   initiator:
        //     The initiator of the action.
        //
        //   failureInfos:
        //     Place holder for failures.
        //
        //   context:
        //     The context of the action execution.
        public virtual bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            // The checks run in a fixed order: prerequisites, then initiator filters, then
            // context, then costs; the first failure stops the rest.
            Empire empire = initiator.GetEmpire();
            // Prerequisites are evaluated against the empire, so an initiator without an empire
            // fails whenever prerequisites exist.
            if (this.Prerequisites != null && empire == null)
                return false;

            if (this.CheckPrerequisites(empire, failureInfos, flag) == false)
                return false;

            if (this.CheckInitiator(initiator, failureInfos, flag) == false)
                return false;

            ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
            if (context != null)
            {
                if (this.CheckContext(initiator, context, failureInfos) == false)
                    return false;
            }
            else if (this.IsContextNeeded && this.IsAbleToFindAvailableContexts)
            {
                // When no context is given but one is needed and can be searched for, the search
                // result must also pass CheckContext.
                context = this.GetAvailableContext(initiator, failureInfos);
                if (context == null || this.CheckContext(initiator, context, failureInfos) == false)
                    return false;

                // A context was found, so failures recorded from rejected candidates during the
                // search are discarded.
                FailureInfo.Clear(failureInfos);
            }

            KeyValuePair<StaticString, object>[] interpreterVariables = BuildCostInterpreterVariables(initiator, context);
            if (this.CheckCosts(this.Costs, costResolutionContext, context, interpreterVariables) == false)
            {
                FailureInfo.Add(FailureFlags.CannotAfford, this.Costs, costResolutionContext, failureInfos);
                return false;
            }

            return true;
        }

        public override void PostDeserialization()
        {
            base.PostDeserialization();
            // Guarantees that Costs is never null after loading.
            if (this.XmlSerializableCosts == null)
                this.XmlSerializableCosts = new ICost[0];
        }

        //
        // Summary:
        //     Builds a set of cost formula variable that will be added to the interpreter context
        //     of empires to compute entity action costs.
        public virtual KeyValuePair<StaticString, object>[] BuildCostInterpreterVariables(IEntityActionInitiator initiator, EntityActionContext context)
        {
            return null;
        }

        //
        // Summary:
        //     Determines whether the Entity Action initiator satisfies initiator filters or not
        protected virtual bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            if (this.EntityFilters != null)
            {
                for (int i = 0; i < this.EntityFilters.Length; i++)
                {
                    EntityFilterDefinition entityFilterDefinition = this.EntityFilters[i];
                    Game.AssertNotNull(entityFilterDefinition);
                    if (entityFilterDefinition.Prerequisites != null && entityFilterDefinition.Prerequisites.Length > 0)
                    {
                        // Every entity picked by the filter must satisfy every prerequisite; the
                        // first failure records that prerequisite and rejects the initiator.
                        foreach (IGameEntity current in this.GetEntitiesFromFilter(initiator, entityFilterDefinition))
                        {
                            SimulationObjectWrapper simulationObjectWrapper = current as SimulationObjectWrapper;
                            SimulationObject simulationObject = null;
                            if (simulationObjectWrapper != null)
                            {
                                simulationObject = simulationObjectWrapper.SimulationObject;
                            }
                            else if (current is StarSystemNode)
                            {
                                simulationObject = (current as StarSystemNode).SimulationObject;
                            }
                            // A fresh context per entity, with the entity's simulation object
                            // registered as the interpreter context object, which may be null for
                            // other entity types.
                            PrerequisiteContext prerequisiteContext = new PrerequisiteContext(simulationObject);
                            prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, simulationObject);
                            for (int j = 0; j < entityFilterDefinition.Prerequisites.Length; j++)
                            {
                                Prerequisite prerequisite = entityFilterDefinition.Prerequisites[j];
                                if (PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite, flag) == false)
                                {
                                    FailureInfo.Add(prerequisite, failureInfos);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        //
        // Summary:
        //     Determines whether the Entity Action context satisfies context filters or not
        protected virtual bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
        {
            if (this.IsContextNeeded && context == null)
            {
                FailureInfo.Add(FailureFlags.ErrorMissingContext, failureInfos);
                return false;
            }
            return true;
        }

        //
        // Summary:
        //     Determines whether the Entity Action prerequisite satisfies prerequisites or not
        protected virtual bool CheckPrerequisites(Empire empire, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            if (empire != null && this.Prerequisites != null)
            {
                bool result = false;
                PrerequisiteContext prerequisiteContext = this.SetupPrerequisiteContext(empire);
                // The lock covers the setup and the whole check, because the context returned is
                // the shared static one that other callers reset.
                lock (prerequisiteContext)
                {
                    prerequisiteContext = this.SetupPrerequisiteContext(empire);
                    result = this.CheckPrerequisites(prerequisiteContext, this.Prerequisites, failureInfos, flag);
                }
                return result;
            }
            return true;
        }

        protected bool CheckPrerequisites(PrerequisiteContext context, Prerequisite[] prerequisites, List<FailureInfo> failureInfos = null, StaticString flag = null)
        {
            for (int i = 0; i < prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisites[i];
                if (!PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flag))
                {
                    FailureInfo.Add(prerequisite, failureInfos);
                    return false;
                }
            }
            return true;
        }

        //
        // Summary:
        //     Determines whether the Entity Action satisfies cost requirements or not
        protected virtual bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, EntityActionContext entityActionContext = null, KeyValuePair<StaticString, object>[] interpreterVariables = null)
        {
            // Without a cost resolution context, or without costs, the action is treated as
            // affordable.
            if (costResolutionContext == null || costs == null)
            {
                return true;
            }
            for (int i = 0; i < costs.Length; i++)
            {
                ICost cost = costs[i];
                if (!DepartmentOfTheTreasury.CanAffordCost(costResolutionContext, this, cost, interpreterVariables))
                {
                    return false;
                }
            }
            return true;
        }

        //
        // Summary:
        //     Setups the prerequisite context.
        protected PrerequisiteContext SetupPrerequisiteContext(SimulationObjectWrapper simulationObjectWrapper)
        {
            // The shared context is created lazily on first use; the check itself sits outside the
            // lock.
            if (PrerequisiteContext == null)
            {
                PrerequisiteContext = new PrerequisiteContext();
            }
            lock (PrerequisiteContext)
            {
                PrerequisiteContext.SimulationObject = simulationObjectWrapper.SimulationObject;
                PrerequisiteContext.InterpreterContext.Clear();
                PrerequisiteContext.Register(InterpreterContext.ContextName, simulationObjectWrapper.SimulationObject);
            }
            return PrerequisiteContext;
        }


        private IEnumerable<IGameEntity> GetEntitiesFromFilter(IEntityActionInitiator initiator, EntityFilterDefinition filterDefinition)
        {
            if (filterDefinition == null)
                throw new ArgumentNullException("filterDefinition");

            foreach (IGameEntity gameEntity in GetAllEntitiesFromFilter(initiator, filterDefinition))
            {
                if (filterDefinition.IsEntityValid(initiator, gameEntity))
                    yield return gameEntity;
            }
            yield break;
        }

        private IEnumerable<IGameEntity> GetAllEntitiesFromFilter(IEntityActionInitiator initiator, EntityFilterDefinition filterDefinition)
        {
            if (filterDefinition == null)
                throw new ArgumentNullException("filterDefinition");

            // Self yields only the initiator; orbit and docked locations yield nothing when the
            // initiator does not provide them; any other location yields nothing.
            switch (filterDefinition.Location)
            {
                case EntityLocationType.Self:
                    {
                        yield return initiator;
                        yield break;
                    }
                case EntityLocationType.OrbitEntities:
                    {
                        IEntityActionContextProvider_OrbitEntities entityProvider = initiator as IEntityActionContextProvider_OrbitEntities;
                        if (entityProvider != null)
                        {
                            var orbitEntities = entityProvider.GetOrbitEntities();
                            if (orbitEntities != null)
                            {
                                foreach (IGameEntity entity in orbitEntities)
                                    yield return entity;
                            }
                        }
                        yield break;
                    }
                case EntityLocationType.DockedEntities:
                    {
                        IEntityActionContextProvider_DockedEntities entityProvider = initiator as IEntityActionContextProvider_DockedEntities;
                        if (entityProvider != null)
                        {
                            var dockedEntities = entityProvider.GetDockedEntities();
                            if (dockedEntities != null)
                            {
                                foreach (IGameEntity entity in dockedEntities)
                                    yield return entity;
                            }
                        }
                        yield break;
                    }
                default:
                    {
                        yield break;
                    }
            }
        }
    }
