/*
 * Picks the battle entities an effect applies to, given the action's owner and the triggering
 * event. Each GetFilteredTargets overload tests the owner, the event initiator and the event
 * target against EntityFilter in that order, and keeps the last one that passes. It can then swap
 * that entity for a filtered parent through ParentEntityFilter, and finally returns it alone or
 * expands it through the nested SubEntityFilterDefinition. The IEnumerable overloads yield lazily,
 * while the List overloads append into a list the caller owns, which SubEntityFilterDefinition
 * then narrows in place according to SelectionMethod.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using System.ComponentModel;

public class BattleEffectTargetFilterDefinition
{
    public BattleEffectTargetFilterDefinition ()
    {
    }

    /// <summary>
    /// Required for any result: when it is null, both overloads return nothing, whatever the other
    /// two filters hold.
    /// </summary>
    [XmlElement("EntityFilter", Type = typeof(EncounterEntityFilterDefinition_BattleActionRole))]
    public EncounterEntityFilterDefinition_BattleActionRole EntityFilter
    {
        get;
        private set;
    }

    [XmlElement("ParentEntityFilter", Type = typeof(EncounterEntityFilterDefinition))]
    [DefaultValue(null)]
    public EncounterEntityFilterDefinition ParentEntityFilter
    {
        get;
        set;
    }

    [XmlElement("SubEntityFilter", Type = typeof(SubEntityFilterDefinition))]
    [DefaultValue(null)]
    public SubEntityFilterDefinition SubEntityFilter
    {
        get;
        private set;
    }

    /// <summary>
    /// Iterator: nothing runs until it is enumerated, and every enumeration re-runs all the checks,
    /// so a Random sub-entity pick can differ between passes. Later roles override earlier ones: if
    /// the owner and the initiator both pass, the initiator is chosen, and if the event target also
    /// passes, it wins over both.
    /// </summary>
    public IEnumerable<IBattleSimulationEntity> GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext)
    {
        if (this.EntityFilter == null)
        {
            yield break;
        }

        var target = (IBattleSimulationEntity)null;

        var potentialTargetType = actionOwner.Type;
        var potentialTargetTags = EncounterEntity.GetEntityTags(actionOwner, actionOwner);
        if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Owner, potentialTargetType, potentialTargetTags, actionOwner.PrerequisiteContext))
        {
            target = actionOwner;
        }

        // Initiator and Target may each be null on the event; a null one is skipped, and any
        // earlier match stays in place.
        if (activationContext.Initiator != null)
        {
            potentialTargetType = activationContext.Initiator.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Initiator, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Initiator, potentialTargetType, potentialTargetTags, activationContext.Initiator.PrerequisiteContext))
            {
                target = activationContext.Initiator;
            }
        }

        if (activationContext.Target != null)
        {
            potentialTargetType = activationContext.Target.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Target, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.InitiatorTarget, potentialTargetType, potentialTargetTags, activationContext.Target.PrerequisiteContext))
            {
                target = activationContext.Target;
            }
        }

        if (target != null)
        {
            if (this.ParentEntityFilter != null)
            {
                // The as-cast turns a parent that is not an IBattleSimulationEntity into null,
                // which the next check treats as no target at all.
                target = target.GetFilteredParent(this.ParentEntityFilter, actionOwner) as IBattleSimulationEntity;
            }

            if (target != null)
            {
                if (this.SubEntityFilter != null)
                {
                    var subEntityEnumerable = this.SubEntityFilter.GetFilteredSubEntities(target, actionOwner);
                    foreach (var subEntity in subEntityEnumerable)
                    {
                        // Each sub-entity is cast directly, so one that does not implement
                        // IBattleSimulationEntity throws InvalidCastException during enumeration.
                        yield return (IBattleSimulationEntity)subEntity;
                    }
                }
                else
                {
                    yield return target;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Same selection as the iterator overload but eager: matches are appended to result, and
    /// nothing is cleared first. The direct Add path needs a non-null list.
    /// </summary>
    public void GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext, ref List<IEncounterEntity> result)
    {
        if (this.EntityFilter == null)
        {
            return;
        }

        var target = (IBattleSimulationEntity)null;

        var potentialTargetType = actionOwner.Type;
        var potentialTargetTags = EncounterEntity.GetEntityTags(actionOwner, actionOwner);
        if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Owner, potentialTargetType, potentialTargetTags, actionOwner.PrerequisiteContext))
        {
            target = actionOwner;
        }

        if (activationContext.Initiator != null)
        {
            potentialTargetType = activationContext.Initiator.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Initiator, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Initiator, potentialTargetType, potentialTargetTags, activationContext.Initiator.PrerequisiteContext))
            {
                target = activationContext.Initiator;
            }
        }

        if (activationContext.Target != null)
        {
            potentialTargetType = activationContext.Target.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Target, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.InitiatorTarget, potentialTargetType, potentialTargetTags, activationContext.Target.PrerequisiteContext))
            {
                target = activationContext.Target;
            }
        }

        if (target != null)
        {
            if (this.ParentEntityFilter != null)
            {
                target = target.GetFilteredParent(this.ParentEntityFilter, actionOwner) as IBattleSimulationEntity;
            }

            if (target != null)
            {
                if (this.SubEntityFilter != null)
                {
                    // Appends the matching sub-entities into the same list and then trims it by
                    // SelectionMethod; the trim acts on the whole list, including any entries
                    // present before this call.
                    this.SubEntityFilter.GetFilteredSubEntities(target, actionOwner, ref result);
                }
                else
                {
                    result.Add(target);
                }
            }
        }
    }

    /// <summary>
    /// Narrows a chosen entity to some of its own sub-entities: EntityFilter filters them, then
    /// SelectionMethod keeps the first one, one picked at random, or all of them.
    /// </summary>
    public class SubEntityFilterDefinition
    {
        #region Constructors

        public SubEntityFilterDefinition ()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// When the attribute is missing from the XML, the property keeps the enum default, First.
        /// </summary>
        [XmlAttribute(AttributeName = "SelectionMethod")]
        public SubEntitySelectionMethod SelectionMethod { get; private set; }

        [XmlElement("EntityFilter", Type = typeof(EncounterEntityFilterDefinition))]
        public EncounterEntityFilterDefinition EntityFilter { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Random counts the filtered sequence in one pass and then walks it again to the picked
        /// index, so subEntities must give the same order on both passes. Example: with 3 matches,
        /// UnityEngine.Random.Range(0, 3) returns 0, 1 or 2, because the int overload excludes the
        /// maximum; if it returns 1, the second pass skips one entry and yields the next.
        /// </summary>
        public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEncounterEntity parent, IEncounterEntity referenceEntity)
        {
            var subEntities = parent.GetFilteredSubEntities(parent.SubEntities, this.EntityFilter, referenceEntity);
            // A null sequence yields nothing, whatever the SelectionMethod.
            if (subEntities != null)
            {
                switch (this.SelectionMethod)
                {
                    case SubEntitySelectionMethod.First:
                    {
                        var enumerator = subEntities.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            yield return enumerator.Current;
                        }
                        yield break;
                    }
                    case SubEntitySelectionMethod.Random:
                    {
                        var enumerator = subEntities.GetEnumerator();
                        var subEntitiesCount = 0;
                        while (enumerator.MoveNext())
                        {
                            subEntitiesCount++;
                        }

                        if (subEntitiesCount > 0)
                        {
                            var subEntityToSelect = UnityEngine.Random.Range(0, subEntitiesCount);
                            enumerator = subEntities.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                if (subEntityToSelect == 0)
                                {
                                    yield return enumerator.Current;
                                    break;
                                }
                                subEntityToSelect--;
                            }
                        }

                        yield break;
                    }
                }

                // Reached only for All, or for a value with no case, since First and Random both
                // end with yield break.
                foreach (var entity in subEntities)
                {
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Eager variant that reads parent.SubEntitiesList and trims result in place instead of
        /// yielding.
        /// </summary>
        public void GetFilteredSubEntities(IEncounterEntity parent, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
        {
            parent.GetFilteredSubEntities(parent.SubEntitiesList, this.EntityFilter, referenceEntity, ref result);
            if (result != null && result.Count > 0)
            {
                switch (this.SelectionMethod)
                {
                    case SubEntitySelectionMethod.First:
                        // Keeps index 0 only; with a single entry, RemoveRange(1, 0) removes
                        // nothing.
                        result.RemoveRange(1, result.Count - 1);
                        break;

                    case SubEntitySelectionMethod.Random:
                        // Keeps one random entry by cutting the entries before it and after it.
                        // Example: with 4 entries and i = 2, RemoveRange(0, 2) leaves old items 2
                        // and 3, then RemoveRange(1, 1) leaves old item 2. All has no case and
                        // leaves the list untouched.
                        var i = UnityEngine.Random.Range(0, result.Count);
                        result.RemoveRange(0, i);
                        result.RemoveRange(1, result.Count - 1);
                        break;
                }
            }
        }

        #endregion

        public enum SubEntitySelectionMethod
        {
            First,
            Random,
            All
        }
    }
}
