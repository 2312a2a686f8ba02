/*
 * Defines an XML-loaded star system action aimed at a game node, built by a colonized star system.
 * A context comes from a GameNode, or from a GUID that the entity repository resolves to one.
 * Assigning the destruction formula tokenizes it into reverse Polish notation, which
 * GetDestructionPercentage later evaluates against empire and beacon charge values.
 * GetDisplacementEffectDuration passes system level and population counts to the referenced effect
 * definition. Both methods reuse one interpreter context and lock it while they use it.
 * CheckContext accepts a visible special node that holds the empire's hacking beacon, once per
 * turn, unless the empire can see planets there.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;


    [XmlRoot("DisplacementSystemAction")]
    [XmlType("DisplacementSystemAction")]
    public class DisplacementSystemActionDefinition : StarSystemActionDefinition
    {
        /// <summary>
        /// Starts empty, so the getter never returns null before a formula is assigned. The token
        /// array stays null until the setter runs.
        /// </summary>
        private string privateDestructionPercentageFormula = string.Empty;
        /// <summary>
        /// Cache filled on first read of DisplacementEffectDefinition from
        /// DisplacementEffectDefinitionReference.
        /// </summary>
        private DisplacementEffectDefinition privateDisplacementEffectDefinition;
        /// <summary>
        /// One context per definition, cleared and refilled by both evaluation methods. The lock
        /// around each use stops two callers from mixing their registered variables.
        /// </summary>
        private InterpreterContext interpreterContext = new InterpreterContext();

        //
        // Summary:
        //     Initializes a new instance of the DisplacementSystemActionDefinition class.
        public DisplacementSystemActionDefinition()
        {
        }

        /// <summary>
        /// A context is required but cannot be discovered, so the base CanBeExecuted never calls
        /// GetAvailableContext for this action. Callers must build the context through
        /// BuildEntityActionContext and pass it in.
        /// </summary>
        public override bool IsContextNeeded => true;
        public override bool IsAbleToFindAvailableContexts => false;
        public override bool ActionOverTime => false;
        [XmlIgnore]
        public object[] DestructionPercentageFormulaTokens { get; private set; }
        public DisplacementEffectDefinition DisplacementEffectDefinition
        {
            get
            {
                // Resolution is retried on every read while the cache is still null.
                if (this.privateDisplacementEffectDefinition == null)
                {
                    this.privateDisplacementEffectDefinition = XmlNamedReference.GetInstanceFromXmlReference<DisplacementEffectDefinition>(this.DisplacementEffectDefinitionReference, ref this.privateDisplacementEffectDefinition);
                }
                return this.privateDisplacementEffectDefinition;
            }
        }
        [XmlElement(ElementName = "DestructionPercentageFormula", Type = typeof(string))]
        public string DestructionPercentageFormula
        {
            get
            {
                return this.privateDestructionPercentageFormula;
            }
            private set
            {
                this.privateDestructionPercentageFormula = value;
                // Each assignment rebuilds the tokens, so evaluation never parses the formula text
                // again.
                this.DestructionPercentageFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
        }

        [XmlElement(ElementName = "DisplacementEffectDefinitionReference", Type = typeof(XmlNamedReference))]
        public XmlNamedReference DisplacementEffectDefinitionReference { get; private set; }

        /// <summary>
        /// The initiator is checked before the context; either wrong type logs a warning and yields
        /// null instead of an action.
        /// </summary>
        public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
        {
            if (!(initiator is ColonizedStarSystem))
            {
                Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
                return null;
            }
            if (!(context is EntityActionContext_GameNode))
            {
                Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_ConstructionInQueue");
                return null;
            }

            EntityAction actionXYZ = new DisplacementSystemAction(entityActionID, this, (ColonizedStarSystem)initiator, (EntityActionContext_GameNode)context);
            return actionXYZ;
        }
        /// <summary>
        /// Only parameters[0] is examined. A GUID is accepted only if the repository holds an
        /// entity for it and that entity is a GameNode. Empty parameters and every other case log a
        /// warning and return null.
        /// </summary>
        public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
        {
            if (parameters.Length > 0)
            {
                if (parameters[0] is GameNode)
                {
                    return new EntityActionContext_GameNode(parameters[0] as GameNode);
                }
                if (parameters[0] is ulong)
                {
                    GameEntityGUID gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
                    IGameEntityRepositoryService gameEntityRepositoryServce = Services.GetService<IGameEntityRepositoryService>();
                    IGameEntity gameEntity;
                    if (gameEntityRepositoryServce.TryGetValue(gameEntityGUID, out gameEntity))
                    {
                        if (gameEntity is GameNode gameNode)
                        {
                            return new EntityActionContext_GameNode(gameNode);
                        }
                    }
                }
            }
            Game.LogWarning("The given parameters did not allow the function to build the requested context.");
            return null;
        }

        /// <summary>
        /// The result is clamped to the 0..1 range: a formula giving 1.4 returns 1, and one giving
        /// -0.2 returns 0. Any exception in evaluation or conversion is logged and produces 0.
        /// </summary>
        public float GetDestructionPercentage(Empire empire, HackingBeacon beacon)
        {
            Game.AssertNotNull(empire);
            Game.AssertNotNull(beacon);
            lock (this.interpreterContext)
            {
                // Clearing first drops variables left by the previous call, such as SystemLevel
                // from GetDisplacementEffectDuration.
                this.interpreterContext.Clear();
                this.interpreterContext.Register(InterpreterContext.ContextName, empire);
                this.interpreterContext.Register("BeaconMaxChargeTime", beacon.MaxChargeTime);
                this.interpreterContext.Register("BeaconCurrentChargeTime", beacon.GetCurrentChargeTime());
                try
                {
                    var result = Interpreter.Execute(DestructionPercentageFormulaTokens, interpreterContext);
                    // ChangeType accepts any convertible numeric result, for example an int or a
                    // double, not just a float.
                    float value = (float)Convert.ChangeType(result, typeof(float));
                    return Mathf.Clamp01(value);
                }
                catch
                {
                    Game.LogError("Formula does not evaluate to a float value (formula: '{0}').", new object[]
                    {
                     this.DestructionPercentageFormula
                    });
                    return 0f;
                }
            }
        }
        /// <summary>
        /// Populations are summed in two groups by their super-population flag. The effect's
        /// duration is then scaled by the empire's game speed multiplier and rounded up. For
        /// example, a duration of 4.2 at multiplier 1.5 gives 6.3, which returns 7, so any fraction
        /// counts as a whole turn.
        /// </summary>
        public int GetDisplacementEffectDuration(ColonizedStarSystem colonizedStarSystem)
        {
            lock (this.interpreterContext)
            {
                int regularPopulationCount = 0;
                int superPopulationCount = 0;
                foreach (Population population in colonizedStarSystem.PopulationsByAffinity.Values)
                {
                    if (population.PopulationDefinition.IsSuperPopulation)
                    {
                        superPopulationCount += population.Count;
                    }
                    else
                    {
                        regularPopulationCount += population.Count;
                    }
                }
                interpreterContext.Clear();
                interpreterContext.Register("SystemLevel", colonizedStarSystem.Level);
                interpreterContext.Register("PopulationCount", regularPopulationCount);
                interpreterContext.Register("SuperPopulationCount", superPopulationCount);
                float duration = DisplacementEffectDefinition.GetDuration(interpreterContext);
                return (int)Math.Ceiling(duration * colonizedStarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
            }
        }
        /// <summary>
        /// Checks run from cheapest to most specific. Only the beacon, once-per-turn and
        /// empty-system checks record a FailureInfo; the earlier checks fail silently.
        /// </summary>
        protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
        {
            if (!base.CheckContext(initiator, context, failureInfos))
            {
                return false;
            }
            Empire empire = initiator.GetEmpire();
            if (empire == null)
            {
                return false;
            }
            var departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior == null)
            {
                return false;
            }

            EntityActionContext_GameNode entityActionContext = context as EntityActionContext_GameNode;
            if (entityActionContext == null)
            {
                return false;
            }
            SpecialNode specialNode = entityActionContext.GameNode as SpecialNode;
            if ((object)specialNode == null)
            {
                return false;
            }
            // The node's visibility for this empire must be at least level 1 as a byte.
            if ((byte)specialNode.Visibility[empire] < 1)
            {
                return false;
            }
            HackingBeacon hackingBeacon = specialNode.GetHackingBeacon(empire);
            if (null == hackingBeacon)
            {
                FailureInfo.Add(FailureFlags.MustDisplaceOnSystemWithBeacon, failureInfos);
                return false;
            }
            IEndTurnService service = Services.GetService<IEndTurnService>();
            Game.AssertNotNull(service);
            // Displacement is refused when the department's last displacement turn is not earlier
            // than the current turn. With last turn 12, turn 12 is refused and turn 13 is allowed.
            if (departmentOfTheInterior.LastDisplacementTurn >= service.Turn)
            {
                FailureInfo.Add(FailureFlags.CanOnlyDisplaceOncePerTurn, failureInfos);
                return false;
            }
            // A node with planets passes only while those planets are not visible to this empire.
            if (specialNode.Planets.Count > 0 && specialNode.PlanetsVisibility[empire.Index])
            {
                FailureInfo.Add(FailureFlags.MustDisplaceOnEmptySystem, failureInfos);
                return false;
            }
            return true;
        }
    }
