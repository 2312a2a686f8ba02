/*
 * Wraps a hero for the GUI, either around a live Hero or, for a hero not yet created, around a
 * HeroDefinition found by name in the definition database. Most getters ask the live Hero first
 * and otherwise fall back to values from the definition or to fixed defaults such as 0, "-" or a
 * "none" assignment. Simulation values go through GetPropertyValue, which reads the hero first and
 * then its ship. The definition-only constructors also read the academy level from the running
 * game, and Level shows it when there is no hero and no explicit level.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiHero : GuiWrapper, IImageProvider, IDescriptorEffectSetProvider, IPropertiesProvider, IHeroShipProvider
{
    /// <summary>
    /// Name of the GUI element that AssignmentGuiElement shows when the hero has no role or no
    /// assignation.
    /// </summary>
    private static readonly StaticString HeroAssignmentNoneGuiElementName = "HeroAssignmentNone";

    #region Fields (2)

    /// <summary>
    /// Explicit level from the two-argument constructor; Level uses it only when it is above zero
    /// and no live hero exists.
    /// </summary>
    private int level;
    /// <summary>
    /// Academy level captured once at construction from the current game; it stays 0 when wrapping
    /// a live Hero, and Level never reads it in that case.
    /// </summary>
    private int academyLevel;

    #endregion Fields

    #region Constructors (3)

    /// <summary>
    /// Wraps an existing hero; the wrapper is named after the definition, and the academy level is
    /// not read.
    /// </summary>
    public GuiHero(Hero hero) : base(hero.Definition.Name)
    {
        this.Hero = hero;
        this.HeroDefinition = hero.Definition;
    }

    public GuiHero(StaticString heroDefinitionName) : base(heroDefinitionName)
    {
        // A failed lookup only logs an error, so construction carries on and HeroDefinition holds
        // whatever TryGetValue produced.
        IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(true);
        Game.AssertNotNull(database);
        HeroDefinition heroDefinition;
        if (!database.TryGetValue(heroDefinitionName, out heroDefinition))
        {
            Gui.LogError("Could not find Hero definition '{0}'", heroDefinitionName);
        }

        this.HeroDefinition = heroDefinition;

        {
            // The academy level is copied at this moment, so later academy changes do not reach
            // this wrapper.
            IGameService igs = Services.GetService<IGameService>();
            Gui.Assert(igs != null);
            Game game = igs.Game as Game;
            Gui.Assert(game != null);
            Academy academy = game.Academy;
            Gui.Assert(academy != null);
            this.academyLevel = academy.Level;
        }
    }

    /// <summary>
    /// Chains to the name constructor first, so the definition lookup and the academy level read
    /// both happen before the explicit level is stored.
    /// </summary>
    public GuiHero(StaticString heroDefinitionName, int level) : this(heroDefinitionName)
    {
        this.level = level;
    }

    #endregion Constructors

    #region Properties (23)

    /// <summary>
    /// Gets the hero associated to this GUI hero. Returns null if the hero was not created.
    /// </summary>
    /// <returns>The hero reference; may be null.</returns>
    public Hero Hero
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the hero definition; may be null.
    /// </summary>
    public HeroDefinition HeroDefinition
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the associated ship for this hero; may be null
    /// </summary>
    /// <returns>The ship reference; may be null.</returns>
    public Ship Ship
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.HeroShip;
            }

            return null;
        }
    }

    /// <summary>
    /// Gets the associated ship design for this hero; may be null
    /// </summary>
    /// <returns>The ship design; may be null.</returns>
    public ShipDesign ShipDesign
    {
        // Prefers the design of the live hero's Ship; otherwise looks up the definition's
        // ShipDesignReference in the ship design repository, and returns null if both are missing
        // or the lookup fails.
        get
        {
            if (this.Hero != null && this.Hero.Ship != null)
            {
                return this.Hero.Ship.ShipDesign;
            }

            if (this.HeroDefinition != null)
            {
                IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
                ShipDesign shipDesign = null;
                if (service.TryGetValue(this.HeroDefinition.ShipDesignReference, out shipDesign))
                {
                    return shipDesign;
                }
            }

            return null;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Hero";
        }
    }

    /// <summary>
    /// Gets the Category of the underlying game item.
    /// </summary>
    /// <returns>A constant string value.</returns>
    public override string Category
    {
        get
        {
            return "CategoryHero";
        }
    }

    public string ShipTitle
    {
        get
        {
            return this.ShipDesign.LocalizedName;
        }
    }

    public float Experience
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Experience;
            }
            else if (this.HeroDefinition != null)
            {
                // A hero that exists only as a definition shows no experience.
                return 0f;
            }
            return 0;
        }
    }

    public float NextLevelRequestedExperience
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.NextLevelRequestedExperience;
            }
            else if (this.HeroDefinition != null)
            {
                // Fixed requirement for a hero not yet created; with Experience at 0, a progress
                // ratio comes out as 0/100.
                return 100f;
            }
            return 0;
        }
    }

    public int Level
    {
        get
        {
            // Fallback order is the live hero's level, then the explicit level if above zero, then
            // the academy level when a definition is known, else 0. For example, GuiHero(name, 0)
            // skips the explicit level and shows the academy level.
            if (this.Hero != null)
            {
                return this.Hero.Level;
            }
            else if (this.level > 0)
            {
                return this.level;
            }
            else if (this.HeroDefinition != null)
            {
                return this.academyLevel;
            }
            return 0;
        }
    }

    /// <summary>
    /// Gets the title of this if it's set, otherwise returns the localized name.
    /// </summary>
    public override string Title
    {
        get
        {
            if (this.Hero != null)
            {
                // A live hero's own localized name replaces the base title taken from the
                // definition name.
                return this.Hero.LocalizedName;
            }

            return base.Title;
        }
    }

    public override string Description
    {
        get
        {
            return base.Description;
        }
    }

    public string HeroOwner
    {
        get
        {
            // Owner text is "None" when the hero has no empire; otherwise it is the empire's
            // leader and faction as seen from the player's empire.
            string ownerTag = "None";
            if (this.Hero.Empire != null)
            {
                GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Hero.Empire);
                ownerTag = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true);
            }

            return ownerTag;
        }
    }

    // Properties (affinity)
    public GuiHeroProperty HeroAffinity
    {
        get
        {
            // Each read builds a new property wrapper with the affinity category, which
            // GuiHeroProperty reports as its tooltip Category.
            return new GuiHeroProperty(this.HeroDefinition.AffinityReference, GuiHeroProperty.CategoryHeroAffinity);
        }
    }

    public GuiPolitics HeroPolitics
    {
        get
        {
            return Gui.GuiWrapperProviderService.GetGuiPolitics(this.HeroDefinition.Politics);
        }
    }

    public GuiHeroProperty HeroClass
    {
        get
        {
            return new GuiHeroProperty(this.HeroDefinition.ClassReference, GuiHeroProperty.CategoryHeroClass);
        }
    }

    // Properties (generic)
    public string LocationName
    {
        get
        {
            if (this.Hero != null)
            {
                // Shows the localized name of the hero's next valid node; "-" when there is no
                // hero, no valid position or no game node at that position.
                NodePosition nodePosition = this.Hero.GetNextValidNodePosition();
                if (nodePosition != NodePosition.Invalid)
                {
                    IPositioningService pss = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
                    GameNode gameNode = pss.GetGameNode(nodePosition);
                    if (gameNode != null)
                    {
                        return Gui.Localize(gameNode.Name);
                    }
                }
            }

            return "-";
        }
    }

    public float HeroHealth
    {
        get
        {
            // Goes through GetPropertyValue, so the health property is read from the hero and only
            // from the ship if the hero lacks it.
            return this.GetPropertyValue(SimulationProperties.Hero.Health);
        }
    }

    public int HeroRecoveryTurns
    {
        get
        {
            if (this.IsInjured)
            {
                // Turns needed to regain the missing health, rounded up to a whole turn on a 0 to
                // 100 health scale. With health 70 and 10 per turn, 30/10 = 3 turns exactly; with
                // 8 per turn, 30/8 = 3.75 and the result is 1 + 3 = 4.
                float missingHealth = 100f - this.HeroHealth;
                float healthPerTurn = this.Hero.GetPropertyValue(SimulationProperties.Hero.HealthPerTurn);
                float turnCount = missingHealth / healthPerTurn;
                return (turnCount == Mathf.Round(turnCount) ? (int)turnCount : 1 + Mathf.FloorToInt(turnCount));
            }

            return 0;
        }
    }

    public float Health
    {
        get
        {
            // Health and MaximumHealth resolve ship properties through GetPropertyValue, so a hero
            // property of the same name takes precedence and a missing ship gives 0; ShipHealth
            // and ShipMaximumHealth read the Ship directly.
            return this.GetPropertyValue(SimulationProperties.Ship.Health);
        }
    }

    public float MaximumHealth
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
        }
    }

    public float ShipHealth
    {
        get
        {
            return this.Ship.GetPropertyValue(SimulationProperties.Ship.Health);
        }
    }

    public float ShipMaximumHealth
    {
        get
        {
            return this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
        }
    }

    public bool IsInjured
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.IsInjured();
            }

            return false;
        }
    }

    public float Upkeep
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Upkeep;
            }

            return 0f;
        }
    }

    public string AssignmentName
    {
        get
        {
            // A name needs both a role and an assignation; otherwise the unlocalized "none" key is
            // returned.
            if (this.Hero != null && this.Hero.Role != null && this.Hero.Role.Assignation != null)
            {
                return this.Hero.Role.Assignation.AssignmentName;
            }

            return "%HeroAssignmentNoneTitle";
        }
    }

    public GuiElement AssignmentGuiElement
    {
        get
        {
            GuiElement guiElement;
            // Same null chain as AssignmentName; unassigned heroes get the HeroAssignmentNone
            // element.
            if (this.Hero != null && this.Hero.Role != null && this.Hero.Role.Assignation != null)
            {
                guiElement = Gui.GetGuiElement(this.Hero.Role.Assignation.AssignmentGuiElementName);
            }
            else
            {
                guiElement = Gui.GetGuiElement(GuiHero.HeroAssignmentNoneGuiElementName);
            }

            return guiElement;
        }
    }

    public int AssignmentCooldown
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.GetAssignmentCooldownTurnsRemaining();
            }

            return 0;
        }
    }

    public bool IsAssigned
    {
        get
        {
            if (this.Hero != null)
            {
                // A hero counts as assigned once a role exists, even when that role has no
                // assignation and AssignmentName still shows "none".
                return this.Hero.Role != null;
            }

            return false;
        }
    }

    public int AvailableSkillPoints
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.AvailableSkillPoints;
            }

            return 0;
        }
    }

    public int SpentSkillPoints
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.SpentSkillPoints;
            }

            return 0;
        }
    }

    #endregion Properties

    #region Methods (7)

    // Public Methods (7) 

    /// <summary>
    /// Validates an hero name.
    /// </summary>
    /// <param name="name">The hero name.</param>
    /// <param name="localizedError">The error</param>
    public static bool IsHeroNameValid(HeroDefinition heroDefinition, string name, ref string localizedError)
    {
        // A name is valid whenever it is neither null nor empty.
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        return true;
    }

    public Texture2D GetShipImage(string size)
    {
        // The texture comes from the hull GUI element of ShipDesign, so it follows the live ship's
        // design when there is one.
        return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size);
    }

    /// <summary>
    /// Gets the mastery level of the specified mastery.
    /// </summary>
    /// <param name="masteryName"></param>
    /// <returns>The mastery level value; 0 if there is no such mastery.</returns>
    public int GetMasteryLevel(StaticString masteryName)
    {
        if (this.Hero != null)
        {
            return this.Hero.GetMasteryLevel(masteryName);
        }

        return 0;
    }

    /// <summary>
    /// Gets the maximum mastery level of the specified class.
    /// </summary>
    /// <param name="className"></param>
    /// <returns>The maximum mastery level value; 0 if there is no such class of mastery.</returns>
    public int GetMaximumMasteryLevel(StaticString className)
    {
        if (this.HeroDefinition != null)
        {
            // The maximum comes from the definition, so it works for heroes not yet created,
            // whereas GetMasteryLevel needs a live hero.
            return this.HeroDefinition.GetMaximumMasteryLevel(className);
        }

        return 0;
    }

    /// <summary>
    /// Retrieve the current level of the specified skill
    /// </summary>
    /// <param name="definition">Definition of the skill we want to know the level about</param>
    /// <returns>Current level of the specified hero skill (-1 if the hero does not exist)</returns>
    public int GetHeroSkillLevel(HeroSkillDefinition definition)
    {
        // -1 marks a missing hero. GuiHeroSkill.HasPendingLevels compares this value with the
        // panel's total level, so without a live hero any total of 0 or more counts as pending.
        if (this.Hero != null)
            return this.Hero.GetSkillLevel(definition);
        return -1;
    }

    public HeroSkillTreeDefinition[] GetSkillTrees()
    {
        // Uses the live hero's trees, or the definition's trees when no hero exists.
        return (this.Hero != null) ? this.Hero.SkillTrees : this.HeroDefinition.GetSkillTrees();
    }

    /// <summary>
    /// Retrieve the skills that need to be shown on the Senate
    /// </summary>
    /// <returns>The list of the skills to show on the Senate</returns>
    public IEnumerable<GuiSkill> GetSenateGuiSkills()
    {
        // Iterator that runs only when enumerated, so it reads the hero's UnlockedSkills at that
        // time; it yields a GuiSkill only for skills with at least one senate descriptor.
        for (int i = 0; i < this.Hero.UnlockedSkills.Count; i++)
        {
            HeroSkill skill = this.Hero.UnlockedSkills[i];
            if (skill.SenateDescriptors.Length > 0)
            {
                yield return new GuiSkill(skill,this.Hero);
            }
        }
    }

    /// <summary>
    /// Gets the descriptor set.
    /// </summary>
    /// <param name="demandedSet">The <see cref="PanelFeatureEffectsSets.EffectSet">demanded set</see>.</param>
    /// <returns>Returns the instance as a <see cref="IEnumerable{DescriptorEffectSet}">IEnumerable&lt;DescriptorEffectSet&gt;</see>.</returns>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        if (this.Hero != null)
        {
            return this.Hero.GetDescriptorSet(demandedSet);
        }

        return null;
    }

    /// <summary>
    /// Loads the underlying hero's ship model 3d model.
    /// </summary>
    /// <returns>A <see cref="GameObject">GameObject</see>; null if the GUI element is not a hero GUI element.</returns>
    public GameObject LoadModel()
    {
        // guiElement is the inherited GUI element; only a hero GUI element can load a model.
        HeroGuiElement heroGuiElement = guiElement as HeroGuiElement;

        return heroGuiElement != null ? heroGuiElement.LoadModel() : null;
    }

    public virtual float GetPropertyValue(StaticString propertyName)
    {
        // Lookup order is hero, then ship, then 0 when neither has the property. The method is
        // virtual, so subclasses can change how values are resolved.
        if (this.Hero != null && this.Hero.HasProperty(propertyName))
        {
            return this.Hero.GetPropertyValue(propertyName);
        }
        else if (this.Ship != null && this.Ship.HasProperty(propertyName))
        {
            return this.Ship.GetPropertyValue(propertyName);
        }

        return 0;
    }

    public void InitializeCopy(global::Hero copy)
    {
        // Copies the live hero into copy, or fills copy as a dummy from the definition when no
        // hero exists. global:: names the Hero type, because this class also has a property called
        // Hero.
        if (this.Hero != null)
        {
            global::Hero.InitializeCopy(this.Hero, copy);
        }
        else
        {
            global::Hero.InitializeDummy(this.HeroDefinition, copy);
        }
    }

    #endregion Methods
}
