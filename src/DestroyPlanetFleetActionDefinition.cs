/*
 * Defines the instant fleet action that destroys a planet in the star system the fleet orbits,
 * plus the descriptor sets that reshape a planet. A context is one planet, either passed in,
 * looked up by GUID, or found by GetAvailableContext trying each planet against CheckContext.
 * CheckContext combines the fleet's destruction ability and weapon charge with
 * CheckIfEmpireCanDestroyPlanet, which weighs ownership, influence and diplomatic abilities
 * through CheckIfCanAttackPlanetSystemOwner. Each SimulationDescriptorSet is checked after XML
 * loading and, when its prerequisites hold, replaces a planet's type descriptors with its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

[XmlRoot("DestroyPlanetFleetAction"), XmlType("DestroyPlanetFleetAction")]
public class DestroyPlanetFleetActionDefinition : FleetActionDefinition
{
    /// <summary>
    /// Public name constants; none of them is read within this class.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = new StaticString("DestroyPlanetFleetAction");

    public static readonly StaticString TargetedForDestructionDescriptorName = new StaticString("TargetedForDestruction");

    public static readonly StaticString TargetingPlanetForDestructionDescriptorName = new StaticString("TargetingPlanetForDestruction");

    /// <summary>
    /// Loaded from repeated DescriptorSet XML elements. PostDeserialization logs an error if none
    /// were given.
    /// </summary>
    [XmlElement("DescriptorSet")]
    public DestroyPlanetFleetActionDefinition.SimulationDescriptorSet[] DescriptorSets
    {
        get;
        private set;
    }

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return true; }
    }

    public override bool ConsiderForIdleFleets
    {
        get { return true; }
    }

    public override bool ActionOverTime
    {
        get { return false; }
    }

    /// <summary>
    /// Runs after XML loading. A missing array is reported once; otherwise each set checks its own
    /// descriptor references.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (this.DescriptorSets == null)
        {
            Data.LogError("{0} '{1}' has no DescriptorSets.", new object[] { this.GetType(), this.Name });
        }
        else
        {
            for (int i = 0; i < this.DescriptorSets.Length; i++)
            {
                this.DescriptorSets[i].PostDeserialization(this);
            }
        }
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Accepts a Planet or a ulong GUID as the first parameter. Anything else, or a GUID the
        // repository cannot resolve, logs a warning and returns null.
        if (parameters.Length > 0)
        {
            if (parameters[0] is Planet)
            {
                EntityActionContext_Planet planet = new EntityActionContext_Planet((Planet)parameters[0]);
                return planet;
            }
            else if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                IGameEntity planetFromGUID;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out planetFromGUID))
                {
                    EntityActionContext_Planet planet = new EntityActionContext_Planet((Planet)planetFromGUID);
                    return planet;
                }
            }
        }
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Both the context type and the initiator type are checked, so a mismatch logs an error
        // and returns null.
        EntityActionContext_Planet context_Planet = context as EntityActionContext_Planet;
        if (context_Planet == null)
        {
            Game.LogError("The context is not of type EntityActionContext_Planet.");
            return null;
        }
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }
        return new DestroyPlanetFleetAction(entityActionID, this, fleet, context_Planet);
    }

    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }
        // Visibility is checked per empire Index, so a system whose planets this empire cannot see
        // is reported as NodeIsNotStarSystem.
        StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
        if (starSystemNode == null || starSystemNode.Planets.Count == 0 || !starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return null;
        }
        Planet planetToDestroy = null;
        // Returns the first planet, in list order, that passes CheckContext. Failure flags from
        // every rejected planet accumulate in failureInfos.
        for (int i = 0; i < starSystemNode.Planets.Count && planetToDestroy == null; i++)
        {
            var context = new EntityActionContext_Planet(starSystemNode.Planets[i]);
            if (this.CheckContext(initiator, context, failureInfos))
            {
                return context;
            }
        }

        // Once no planet has qualified, the final flag depends on the weapon. A charged weapon
        // means the planets were unsuitable (NoSuitablePlanetFound); otherwise
        // DestructionWeaponCharging is reported.
        if (fleet.HasAChargedDestructionWeapon())
        {
            FailureInfo.Add(FailureFlags.NoSuitablePlanetFound, failureInfos);
        }
        else
        {
            FailureInfo.Add(FailureFlags.DestructionWeaponCharging, failureInfos);
        }
        return null;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
        if (entityActionContext_Planet == null)
        {
            throw new Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[] { context.GetType() });
        }

        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }
        Planet planet = entityActionContext_Planet.Planet;
        Game.AssertNotNull(planet);

        // Uses the fleet's DisplayedEmpire, not Empire, for all of the ownership and diplomacy
        // checks that follow.
        Empire empire = fleet.DisplayedEmpire;
        if (!this.CheckIfEmpireCanDestroyPlanet(empire, planet, failureInfos))
        {
            return false;
        }

        // A fleet that cannot destroy planets fails here without adding a flag.
        if (!fleet.CanDestroyPlanets())
        {
            return false;
        }
        // Checked last, so DestructionWeaponCharging is reported only for a planet that passed
        // every other check.
        if (fleet.HasAChargedDestructionWeapon())
        {
            return true;
        }
        FailureInfo.Add(FailureFlags.DestructionWeaponCharging, failureInfos);
        return false;
    }

    /// <summary>
    /// Checks run in a fixed order: already destroyed, hidden from the empire, protected by the
    /// planet or a system tag, colonized by the empire, in a system the empire holds, then owner
    /// and influence rules. The first failing check decides the result.
    /// </summary>
    private bool CheckIfEmpireCanDestroyPlanet(Empire empire, Planet planet, List<FailureInfo> failureInfos = null)
    {
        if (planet.IsDestroyed)
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyDestroyed, failureInfos);
            return false;
        }
        // A planet hidden from this empire fails silently, with no flag added.
        if (!planet.StarSystemNode.PlanetsVisibility[empire.Index])
        {
            return false;
        }
        if (planet.CannotBeDestroyed || planet.StarSystemNode.SimulationObject.Tags.Contains(new StaticString("SystemCannotBeDestroyed")))
        {
            // A protected planet in a system tagged as a quest node gets
            // QuestPlanetCannotBeDestroyed. Any other protected planet gets
            // PlanetCannotBeDestroyed.
            if (planet.StarSystemNode.SimulationObject.Tags.Contains(StarSystemNode.QuestNodeTag))
            {
                FailureInfo.Add(FailureFlags.QuestPlanetCannotBeDestroyed, failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.PlanetCannotBeDestroyed, failureInfos);
            }
            return false;
        }
        if (planet.GetColonizedPlanet(empire, false, null) != null)
        {
            FailureInfo.Add(FailureFlags.CannotDestroyYourOwnPlanet, failureInfos);
            return false;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        // Any non-Lost system record at this node that belongs to the empire blocks destruction,
        // whatever its other state.
        foreach (ColonizedStarSystem value in colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition))
        {
            if (value.State != StarSystemState.Lost && value.Empire == empire)
            {
                FailureInfo.Add(FailureFlags.CannotDestroyYourOwnSystem, failureInfos);
                return false;
            }
        }
        StarSystemNode starSystemNode = planet.StarSystemNode;
        Empire influencingEmpire = null;
        bool isInfluenceRestricted = false;
        // Influence counts as restricted only when another empire's system influences the node and
        // the empire's relation with it exists but lacks CanDestroyInfluencedPlanets. Missing
        // influence, own influence, a missing agency or a missing relation leaves it unrestricted.
        if (starSystemNode.SystemWhichInfluences != null)
        {
            influencingEmpire = starSystemNode.SystemWhichInfluences.Empire;
            if (influencingEmpire != empire)
            {
                DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
                if (agency != null)
                {
                    DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(influencingEmpire);
                    isInfluenceRestricted = (diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanDestroyInfluencedPlanets));
                }
            }
        }
        Empire systemOwner;
        // Under restricted influence the planet also needs an owner that may be attacked. For
        // example, an unowned planet gives owner null and fails with
        // CannotDestroyInfluencedPlanets. Without restriction, only a refused attack on an
        // existing owner fails, with CannotDestroyOwnedPlanets.
        if (isInfluenceRestricted)
        {
            bool canAttackOwner = this.CheckIfCanAttackPlanetSystemOwner(empire, planet, out systemOwner, failureInfos);
            if (!canAttackOwner || systemOwner == null)
            {
                FailureInfo.Add(FailureFlags.CannotDestroyInfluencedPlanets, failureInfos);
                return false;
            }
        }
        else if (!this.CheckIfCanAttackPlanetSystemOwner(empire, planet, out systemOwner, failureInfos))
        {
            FailureInfo.Add(FailureFlags.CannotDestroyOwnedPlanets, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Finds the owner of the planet's system and whether the empire may attack it. It also returns
    /// true when there is no owner, with owner set to null.
    /// </summary>
    private bool CheckIfCanAttackPlanetSystemOwner(Empire empire, Planet planet, out Empire owner, List<FailureInfo> failureInfos = null)
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        ColonizedStarSystem colonizedStarSystem = null;
        // Keeps the last Colony-state record found at this node, but stops as soon as one belongs
        // to the empire. The empire's own colony therefore wins when several exist.
        foreach (ColonizedStarSystem value in colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition))
        {
            if (value.State == StarSystemState.Colony)
            {
                colonizedStarSystem = value;
                if (colonizedStarSystem.Empire == empire)
                {
                    break;
                }
            }
        }
        owner = null;
        if (colonizedStarSystem != null)
        {
            owner = colonizedStarSystem.Empire;
        }
        else
        {
            // With no colony record, falls back to the planet's colonized-planet lookup, passing
            // Gui.PlayerEmpire. The result is ignored if its star system is Lost.
            ColonizedPlanet colonizedPlanet = planet.GetColonizedPlanet(empire, true, Gui.PlayerEmpire);
            if (colonizedPlanet != null && colonizedPlanet.ColonizedStarSystem.State != StarSystemState.Lost)
            {
                owner = colonizedPlanet.Empire;
            }
        }
        if (owner != null)
        {
            if (owner == empire)
            {
                FailureInfo.Add(FailureFlags.CannotDestroyYourOwnSystem, failureInfos);
                return false;
            }
            DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
            if (agency != null)
            {
                DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(owner);
                // A missing agency or relation lets the attack through. Only an existing relation
                // that lacks CanDestroyOwnedPlanets refuses it.
                if (diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanDestroyOwnedPlanets))
                {
                    FailureInfo.Add(FailureFlags.CannotDestroyOwnedPlanets, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// One XML-defined outcome for a destroyed planet. Its prerequisites decide whether it applies,
    /// and its descriptor references give the descriptors to add.
    /// </summary>
    public class SimulationDescriptorSet : IPrerequisiteProvider
    {
        /// <summary>
        /// Defaults to false when the attribute is absent; it is not read within this class.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool IgnorePlanetDestruction { get; private set; }

        [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"), XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        public Prerequisite[] Prerequisites { get; protected set; }

        [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
        public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

        [XmlIgnore]
        public SimulationDescriptor[] SimulationDescriptors
        {
            get
            {
                // Resolved lazily. While the private field is null, the helper is called with that
                // field passed by ref; once the field is non-null, it is returned directly.
                return this.simulationDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
            }
        }

        public bool ApplyEffects(Planet planet)
        {
            // Returns false and leaves the planet untouched when the planet fails this set's
            // prerequisites.
            if (!PrerequisiteHelper.CheckPrerequisites((SimulationObject)(SimulationObjectWrapper)planet, this))
            {
                return false;
            }
            // The planet's content and its PlanetType and PlanetGameplayType descriptors are
            // removed first, then this set's descriptors are added, so the new ones take the old
            // ones' place.
            planet.RemoveContent(false, false);
            planet.RemoveDescriptorByType(new StaticString("PlanetType"));
            planet.RemoveDescriptorByType(new StaticString("PlanetGameplayType"));
            for (int i = 0; i < this.SimulationDescriptors.Length; i++)
            {
                planet.AddDescriptor(this.SimulationDescriptors[i], false);
            }
            return true;
        }

        public void PostDeserialization(DestroyPlanetFleetActionDefinition parent)
        {
            // Only logs the problem; a set without references stays in the array.
            if (this.SimulationDescriptorReferences == null)
            {
                Data.LogError("In {0} {1}, a DescriptorSet has no Descriptors!", new object[] { parent.GetType(), parent.Name });
            }
        }

        private SimulationDescriptor[] simulationDescriptors;
    }
}
