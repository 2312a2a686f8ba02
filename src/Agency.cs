using Cyrotor.Unity.Game;
using Cyrotor.Unity.UI;

/// <summary>
/// Keeps the owner typed as this game's Empire for subclasses.
/// </summary>
public class Agency : Cyrotor.Unity.Game.Agency
{
    #region Constructors
    public Agency(Empire owner)
        : base(owner)
    {
        this.empire = owner;
    }
    #endregion

    #region Fields
    protected Empire empire;
    #endregion
}
