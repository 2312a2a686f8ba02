/*
 * Narrows the framework agency to this game's Empire and Game types. The owner is kept in a field
 * at construction, and Game is cast from the base value, so it is null if that value is another
 * type.
 */
using Cyrotor.Unity.Game;

public class Agency : Cyrotor.Unity.Game.Agency
{
    #region Constructors
    public Agency(Empire owner)
        : base(owner)
    {
        this.empire = owner;
    }
    #endregion

    #region Properties
    public new Empire Empire
    {
        get { return this.empire; }
    }

    public new Game Game
    {
        get { return base.Game as Game; }
        protected set { base.Game = value; }
    }
    #endregion

    #region Fields
    protected Empire empire;
    #endregion
}
