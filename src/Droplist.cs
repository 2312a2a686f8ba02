/*
 * Describes a list of rewards read from XML and draws one reward from it for an empire, either by
 * weight or by turn limit. GetReward calls Pick, which copies the Droppables and selects one. It
 * then checks that entry's constraint, descends into referenced sublists and, when allowed,
 * retries with the remaining entries. When nothing is picked it moves on to the list named by
 * Fallback, which GetFallback finds in the Droplist database. PostDeserialization runs after
 * loading: it passes the list name to each droppable and logs missing droppables, a bad pick count
 * and a fallback chain that returns to the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

using UnityEngine;

/// <summary>
/// Category and SubCategory have protected setters, so outside subclasses Category can only be set
/// from XML through XmlSerializableCategory.
/// </summary>
public class Droplist : DatatableElement, ICategoryProvider
{
    #region Constructors and Destructors

    public Droplist()
    {
        // The XML serializer does not assign DefaultValue values, so the constructor sets Selector
        // and Picks to the same defaults the attributes declare; a list whose XML omits them reads
        // with the Default selector and Picks of 1.
        this.DroplistSelector = DroplistSelector.Default;
        this.Picks = 1;
    }

    #endregion

    #region Public Properties

    [XmlIgnore]
    public StaticString Category { get; protected set; }

    [XmlIgnore]
    public StaticString SubCategory { get; protected set; }

    /// <summary>
    /// The XML element name decides which droppable class is created for each entry, so a 'Fleet'
    /// element becomes a DroppableFleet; entries keep their XML order, which TurnProgression
    /// depends on.
    /// </summary>
    [XmlElement("List", typeof(DroppableReferenceList))]
    [XmlElement("String", typeof(DroppableString))]
    [XmlElement("Integer", typeof(DroppableInteger))]
    [XmlElement("Resource", typeof(DroppableResource))]
    [XmlElement("Technology", typeof(DroppableReferenceTechnology))]
    [XmlElement("Fleet", typeof(DroppableFleet))]
    [XmlElement("Blueprint", typeof(DroppableBlueprint))]
    [XmlElement("Module", typeof(DroppableModule))]
    [XmlElement("Law", typeof(DroppableReferenceLaw))]
    [XmlElement("Hero", typeof(DroppableReferenceHero))]
    [XmlElement("Unlock", typeof(DroppableReferenceUnlock))]
    [XmlElement("Play", typeof(DroppableReferencePlay))]
    [XmlElement("Faction", typeof(DroppableFaction))]
    [XmlElement("Population", typeof(DroppablePopulation))]
    public IDroppable[] Droppables { get; set; }

    [XmlIgnore]
    public StaticString Fallback { get; protected set; }

    [XmlAttribute("Picks"), DefaultValue(1)]
    public int Picks { get; set; }

    [XmlAttribute("Selector"), DefaultValue(DroplistSelector.Default)]
    public DroplistSelector DroplistSelector { get; set; }

    /// <summary>
    /// When true, Pick keeps drawing from the remaining entries after a pick fails its constraint
    /// or leads to an empty sublist; when false, one failed attempt goes straight to the fallback.
    /// </summary>
    [XmlAttribute("RetryOnFailure"), DefaultValue(false)]
    public bool RetryOnFailure { get; set; }

    [XmlIgnore]
    public StaticString TooltipClass { get; protected set; }

    /// <summary>
    /// Category is a StaticString marked XmlIgnore, so XML reads and writes it through this string
    /// attribute, relying on StaticString converting to and from string.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }

        set
        {
            this.Category = value;
        }
    }

    /// <summary>
    /// Same string bridge as XmlSerializableCategory, for the name of the droplist that GetFallback
    /// looks up.
    /// </summary>
    [XmlAttribute("Fallback")]
    public string XmlSerializableFallback
    {
        get
        {
            return this.Fallback;
        }

        set
        {
            this.Fallback = value;
        }
    }

    #endregion

    /// <summary>
    /// Draws a reward for the empire starting from the given list, which must not be null. Pick
    /// already tries its own fallback when it finds nothing, so this loop only moves on when Pick
    /// returns no reward together with a further list, and returns null once none remains.
    /// </summary>
    public static IDroppable GetReward(Empire empire, Droplist droplist)
    {
        IDroppable reward = null;
        Droplist fallback = null;

        do
        {
            reward = droplist.Pick(empire, out fallback);

            // Pick also returns a fallback after a successful pick, so the chain is only drawn
            // further while nothing was picked. PostDeserialization only reports a cycle in the
            // chain.
            if (fallback != null)
            {
                droplist = fallback;
            }
        }
        while (reward == null && fallback != null);

        return reward;
    }

    /// <summary>
    /// Resolves Fallback by name in the Droplist database; returns null when no name is set, the
    /// database is not available, or no list has that name.
    /// </summary>
    public Droplist GetFallback()
    {
        if (!StaticString.IsNullOrEmpty(this.Fallback))
        {
            IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);

            Droplist fallback;

            if (database != null && database.TryGetValue(this.Fallback, out fallback))
            {
                return fallback;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns one droppable for the empire or null, and reports through fallback the list to use
    /// next. The extra parameters are passed on to constraint checks and sublists, and an int first
    /// parameter seeds the weighted draw.
    /// </summary>
    public IDroppable Pick(Empire empire, out Droplist fallback, params object[] parameters)
    {
        fallback = null;

        IDroppable pick = null;
        // Works on a copy so that picked and rejected entries can be removed during retries
        // without changing Droppables.
        List<IDroppable> droplist = new List<IDroppable>();

        // Copies the actual droppables in the new droplist.
        if (this.Droppables != null && this.Droppables.Length > 0)
        {
            droplist.AddRange(this.Droppables);

            // Removes empty droppables if a random selection occurs.
            if (this.DroplistSelector == DroplistSelector.Default)
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (int i = droplist.Count - 1; i >= 0; i--)
                {
                    if (droplist[i].Weight <= 0)
                    {
                        droplist.RemoveAt(i);
                    }
                }
            }
        }

        // Each pass selects one entry, removes it from the copy and rejects it if its constraint
        // or sublist fails; pick is null at the start of any repeated pass because the loop only
        // repeats on failure.
        do
        {
            if (droplist.Count > 0)
            {
                switch (this.DroplistSelector)
                {
                    // Entries are tried in XML order and the first eligible one wins; if none is
                    // eligible, pick stays null and the loop ends.
                    case global::DroplistSelector.TurnProgression:
                        // Evaluates the actual turn.
                        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
                        IGameService gameService = Services.GetService<IGameService>();
                        Game game = gameService.Game as Game;

                        // We search the first droppable passing the MaxTurn constraint.
                        for (int i = 0; i < droplist.Count; i++)
                        {
                            IDroppable droppable = droplist[i];

                            // Zero MaxTurn means no constraint.
                            if (droppable.MaxTurn <= 0)
                            {
                                pick = droppable;
                                break;
                            }

                            // The limit scales with the game speed multiplier of the first empire
                            // and rounds up: MaxTurn 10 with multiplier 1.5 gives 15, so the entry
                            // stays eligible through turn 15.
                            int warpedTurn = (int)Math.Ceiling(droppable.MaxTurn * game.Empires[0].GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                            if (warpedTurn >= endTurnService.Turn)
                            {
                                pick = droppable;
                                break;
                            }
                        }

                        break;

                    case global::DroplistSelector.Default:
                    default:
                        // Handles the pseudo random value.
                        Cyrotor.Utilities.Random random;
                        // The generator is rebuilt on every pass of the retry loop, so with an int
                        // seed each pass starts again from that same seed.
                        if (parameters.Length >= 1 && parameters[0] is int)
                        {
                            random = new Cyrotor.Utilities.Random((int)parameters[0]);
                        }
                        else
                        {
                            random = new Cyrotor.Utilities.Random();
                        }

                        // Sums all the weights.
                        int weights = 0;
                        for (int i = 0; i < droplist.Count; i++)
                        {
                            weights += droplist[i].Weight;
                        }

                        // Guesses a int from the weights sum.
                        int pseudoRandom = random.Next(0, weights);

                        // Selects the droppable by going through the droplist.
                        for (int i = 0; i < droplist.Count; i++)
                        {
                            // Cumulative walk: with weights 3, 1 and 2 the sum is 6, and a drawn 4
                            // skips the first (4 - 3 = 1), skips the second (1 - 1 = 0) and lands
                            // on the third because 0 < 2.
                            if (pseudoRandom < droplist[i].Weight)
                            {
                                pick = droplist[i];
                                break;
                            }

                            pseudoRandom -= droplist[i].Weight;
                        }

                        break;
                }
            }

            // Nothing can be selected anymore.
            if (pick == null)
            {
                break;
            }

            // Removes the picked droppable from the droplist.
            droplist.Remove(pick);

            // Verifies the constraints on a droppable.
            if (pick is IDroppableWithConstraint && (pick as IDroppableWithConstraint).Constrained)
            {
                // A constrained entry is dropped when CanBePicked rejects it for this empire; it
                // was already removed from the copy, so a retry cannot draw it again.
                bool pickConstraint = (pick as IDroppableWithConstraint).CanBePicked(empire, parameters);

                if (!pickConstraint)
                {
                    pick = null;
                }
            }

            // Searches for a sublist.
            if (pick != null && pick is DroppableReferenceList)
            {
                // A reference entry is never returned itself; it is replaced by a pick from the
                // referenced list, or by null if the reference does not resolve. When the sublist
                // returns a reward along with a fallback, that fallback is what the caller
                // receives.
                Droplist sublist = (pick as DroppableReferenceList).FindReference();

                pick = null;

                if (sublist != null)
                {
                    pick = sublist.Pick(empire, out fallback, parameters);
                }
            }

        }
        while (this.RetryOnFailure && pick == null && droplist.Count > 0);

        // Try to retrieve the fallback droplist if no droppable was picked.
        if (pick == null)
        {
            // On failure the fallback list is picked from directly, so a chain can be walked
            // through recursion here; fallback then holds whatever that inner call reported.
            fallback = this.GetFallback();
            if (fallback != null)
            {
                pick = fallback.Pick(empire, out fallback, parameters);
            }
        }

        if (pick != null && fallback == null)
        {
            // When the reward came from the fallback list and that list reported no fallback of
            // its own, this reports the fallback list itself.
            fallback = this.GetFallback();
        }

        return pick;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Verifies if the droplist has valid droppables.
        if (this.Droppables == null)
        {
            // Logs rather than throws, so a list without droppables still loads; Pick then finds
            // it empty and goes to its fallback.
            Data.LogError("Droplist '{0}' has invalid droppables", this.Name);
        }
        else
        {
            for (int i = 0; i < this.Droppables.Length; i++)
            {
                // Each droppable receives this list's name as its parent for its own checks.
                this.Droppables[i].PostDeserialization(this.Name);
            }
        }

        // Verifies if the droplist has a valid number of picks.
        if (this.Picks < 1)
        {
            Data.LogError("Droplist '{0}' has an invalid number of picks", this.Name);
        }

        // Verifies if the fallback chain has no cyclic.
        Droplist fallback = this.GetFallback();
        // The check only reports a chain that loops back to this list. A loop between other lists
        // further down the chain stops the walk without a report here.
        HashSet<Droplist> visited = new HashSet<Droplist>();
        while (fallback != null && visited.Add(fallback))
        {
            // Reference comparison: the chain is reported only when it resolves back to this very
            // instance.
            if (fallback == this)
            {
                Data.LogError("Droplist '{0}' references to itself in the fallback chain.", this.Name);
                break;
            }

            fallback = fallback.GetFallback();
        }
    }
}
