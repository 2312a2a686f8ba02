/*
 * Wraps one skill in the skill tree editor. Its current, next and total levels come from the
 * parent SkillTreeEditionPanel rather than from the hero directly, and pending levels are found by
 * comparing that total with the hero's own level. A starting-skill flag swaps the title,
 * description and image for a generic starting-skill presentation built from the skill's first
 * mastery. GetDescriptorSet turns a level's descriptor arrays into titled effect sets for the
 * hero, senate, ship and system.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiHeroSkill : GuiWrapper, ISkillTreeNameProvider, IDescriptorEffectSetProvider, ISkillLevelProvider
{
    /// <summary>
    /// When true, Title, Description and GetImage ignore the skill's own texts and image.
    /// </summary>
    private bool isStartingSkill = false;

    #region Constructors (1)

    /// <summary>
    /// The parent panel is required, because CurrentSkillLevel, NextSkillLevel, Level and
    /// HasPendingLevels all call into it.
    /// </summary>
    public GuiHeroSkill(HeroSkillDefinition definition, string skillTreeName, SkillTreeEditionPanel uglyParentWindow, bool isStartingSkill = false) : base(definition.Name)
    {
        this.HeroSkillDefinition = definition;
        this.SkillTreeName = skillTreeName;
        this.UglyParentWindow = uglyParentWindow;
        this.isStartingSkill = isStartingSkill;
    }

    #endregion Constructors

    #region Properties (7)

    public SkillTreeEditionPanel UglyParentWindow
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the hero skill definition; may be null.
    /// </summary>
    public HeroSkillDefinition HeroSkillDefinition
    {
        get;
        private set;
    }
    public HeroSkillDefinition.HeroSkillLevelDefinition CurrentSkillLevel
    {
        get
        {
            return UglyParentWindow.GetCurrentSkillLevelFromDefinition(HeroSkillDefinition);
        }
    }
    public HeroSkillDefinition.HeroSkillLevelDefinition NextSkillLevel
    {
        get
        {
            return UglyParentWindow.GetNextSkillLevelFromDefinition(HeroSkillDefinition);
        }
    }

    public override string Category
    {
        get
        {
            // The category is "Category" followed by the tree name, so a tree named X gives
            // CategoryX.
            return "Category" + this.SkillTreeName;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "HeroSkill";
        }
    }

    public override string Title
    {
        get
        {
            if (this.isStartingSkill)
            {
                return Gui.Localize("%HeroSkillStartingSkillTitle");
            }
            else
            {
                return base.Title;
            }
        }
    }

    public override string Description
    {
        get
        {
            if (this.isStartingSkill)
            {
                // Starting skills show the generic localized title and no description.
                return string.Empty;
            }
            else
            {
                return base.Description;
            }
        }
    }

    public int Level
    {
        get
        {
            return UglyParentWindow.GetTotalSkillLevel(this.HeroSkillDefinition);
        }
    }

    public bool HasPendingLevels
    {
        get
        {
            // True when the panel's total level exceeds the hero's own level for this skill. For
            // example, a hero at level 1 with a panel total of 2 has a pending level; with no live
            // hero GuiHero returns -1, so a total of 0 already counts.
            return UglyParentWindow.GuiHero.GetHeroSkillLevel(HeroSkillDefinition) < UglyParentWindow.GetTotalSkillLevel(this.HeroSkillDefinition);
        }
    }

    public StaticString SkillTreeName
    {
        get;
        private set;
    }

    #endregion Properties

    #region Methods (2)

    // Public Methods (2)

    /// <summary>
    /// Gets the descriptor set.
    /// </summary>
    /// <param name="demandedSet">The <see cref="PanelFeatureEffectsSets.EffectSet">demanded set</see>.</param>
    /// <returns>Returns the instance as a <see cref="IEnumerable{DescriptorEffectSet}">IEnumerable&lt;DescriptorEffectSet&gt;</see>.</returns>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        HeroSkillDefinition.HeroSkillLevelDefinition heroSkillLevelDefinition = null;
        // Only the current-level and next-level sets are supported; any other request logs an
        // error and returns null.
        switch (demandedSet)
        {
            case PanelFeatureEffectsSets.EffectSet.SkillCurrentLevel:
                heroSkillLevelDefinition = this.CurrentSkillLevel;
                break;

            case PanelFeatureEffectsSets.EffectSet.SkillNextLevel:
                heroSkillLevelDefinition = this.NextSkillLevel;
                break;

            default:
                Gui.LogError("HeroSkillTreeSkillItems can not provide '{0}' descriptor sets.", demandedSet);
                return null;
        }

        // A missing level definition gives null rather than an empty list.
        if (heroSkillLevelDefinition != null)
        {
            // Sets are added in a fixed order (hero, senate, ship, system), each only when its
            // array is non-null and non-empty, so the result can be an empty list.
            List<DescriptorEffectSet> result = new List<DescriptorEffectSet>();

            if (heroSkillLevelDefinition.HeroDescriptors != null && heroSkillLevelDefinition.HeroDescriptors.Length > 0)
            {
                result.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroSkillLevelDefinition.HeroDescriptors));
            }

            if (heroSkillLevelDefinition.SenateDescriptors != null && heroSkillLevelDefinition.SenateDescriptors.Length > 0)
            {
                result.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", heroSkillLevelDefinition.SenateDescriptors));
            }

            if (heroSkillLevelDefinition.ShipDescriptors != null && heroSkillLevelDefinition.ShipDescriptors.Length > 0)
            {
                result.Add(new DescriptorEffectSet("%OnShip", "ClassShip", heroSkillLevelDefinition.ShipDescriptors));
            }

            if (heroSkillLevelDefinition.SystemDescriptors != null && heroSkillLevelDefinition.SystemDescriptors.Length > 0)
            {
                result.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", heroSkillLevelDefinition.SystemDescriptors));
            }

            return result;
        }

        return null;
    }

    public override Texture2D GetImage(StaticString size)
    {
        if (this.isStartingSkill)
        {
            // The starting-skill icon uses the first mastery of the current level, or of the
            // definition's first level when there is no current level; both paths expect non-empty
            // arrays.
            StaticString masteryName;
            if (CurrentSkillLevel != null)
            {
                masteryName = CurrentSkillLevel.MasteryLevels[0].MasteryName;
            }
            else
            {
                masteryName = HeroSkillDefinition.SkillLevels[0].MasteryLevels[0].MasteryName;
            }

            return Gui.GetTexture(masteryName, size, null);
        }

        return base.GetImage(size);
    }

    #endregion Methods
}
