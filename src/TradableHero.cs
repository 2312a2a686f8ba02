/*
 * Market item that wraps a single Hero for sale. While the item is listed, the hero and its ship
 * are attached as children of the tradable, and the price comes from the hero definition's
 * formula. On purchase the hero is handed to the buying empire's education department. Only the
 * Hero element is serialized, so Load re-attaches both children after a save is read.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;


public class TradableHero : Tradable
{
    #region Constructor

    public TradableHero(ulong uid, TradableHeroDefinition tradableDefinition, Hero hero)
        : base(uid, 1, tradableDefinition)
    {
        this.Hero = hero;
        this.AddChild(hero);
        this.AddChild(hero.Ship);
    }

    protected TradableHero()
    { }

    #endregion

    #region ISerializable

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Hero = serializer.SerializeElement<Hero>("Hero", this.Hero);
    }

    #endregion

    #region Properties

    public Hero Hero { get; private set; }

    #endregion

    #region Methods

    public override void InitializeValue()
    {
        var value = this.Definition.GetTradableBaseValue(this.Hero);
        this.BaseValue = value;

        // On first initialization this seeds last turn's value, so a fresh item starts with a
        // baseline equal to its base value; a positive value already stored, as from a loaded
        // save, is kept.
        if (this.ValueLastTurn <= 0)
            this.ValueLastTurn = value;

        this.Refresh(false);
    }


    public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
    {
        var departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();

        if (departmentOfEducation != null)
        {
            // The hero and its ship are detached before recruitment so they are no longer children
            // of this tradable once they belong to the empire.
            this.RemoveChild(this.Hero);
            this.RemoveChild(this.Hero.Ship);

            departmentOfEducation.RecruitHero(this.Hero);

            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventHeroRecruited(empire, this.Hero));

            // Hero is cleared on both paths, which also keeps Dispose from disposing a hero the
            // empire now owns.
            this.Hero = null;

            return true;
        }

        this.Hero = null;
        return false;
    }

    public override string GetReferenceName()
    {
        return this.Hero.LocalizedName;
    }

    public override bool Load(Game game)
    {
        if (!base.Load(game))
            return false;

        this.Hero.Load();
        // The children are re-added here because the constructor that attached them does not run
        // for a deserialized tradable.
        this.AddChild(this.Hero);
        this.AddChild(this.Hero.Ship);

        return true;
    }

    #endregion

    #region Disposable

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            if (this.Hero != null)
            {
                this.Hero.Dispose();
                this.Hero = null;
            }
        }
    }

    #endregion
}
