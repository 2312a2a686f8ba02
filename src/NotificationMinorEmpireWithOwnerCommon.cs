/*
 * Extends the minor-empire notification with an owning major empire. The owner is stored as an
 * index so it survives serialization, and it is resolved to the live MajorEmpire only when first
 * read. OwnerEmpire looks the index up in the current game's empire list on demand. GuiOwnerEmpire
 * wraps that result once and caches the wrapper. Subclasses set the owner through either
 * InitializeOwnerEmpire overload, and the object overload copies the index back from the empire.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class NotificationMinorEmpireWithOwnerCommon : NotificationMinorEmpireCommon
{
    private int ownerEmpireIdx;
    private MajorEmpire ownerEmpire;
    private GuiEmpire guiOwnerEmpire;

    public NotificationMinorEmpireWithOwnerCommon()
    {
    }

    public int OwnerEmpireIdx
    {
        get
        {
            return ownerEmpireIdx;
        }
    }

    public MajorEmpire OwnerEmpire
    {
        get
        {
            // A freshly deserialized instance has only the index, so the empire object is rebuilt
            // here on first access.
            if (ownerEmpire == null)
            {
                InitializeOwnerEmpire(OwnerEmpireIdx);
            }
            return ownerEmpire;
        }
    }

    public GuiEmpire GuiOwnerEmpire
    {
        get
        {
            if (guiOwnerEmpire == null)
            {
                guiOwnerEmpire = new GuiEmpire(OwnerEmpire);
            }
            return guiOwnerEmpire;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        ownerEmpireIdx = serializer.SerializeElement<int>("OwnerEmpireIdx", ownerEmpireIdx);
    }

    protected void InitializeOwnerEmpire(int ownerEmpireIdx)
    {
        this.ownerEmpireIdx = ownerEmpireIdx;
        IGameService service = Services.GetService<IGameService>();
        Game asGame = service.Game as Game;
        // The index is a position in Game.Empires; an entry that is not a MajorEmpire gives null
        // here and fails the null assertion in the other overload.
        MajorEmpire ownerEmpire = asGame.Empires[this.ownerEmpireIdx] as MajorEmpire;
        InitializeOwnerEmpire(ownerEmpire);
    }

    protected void InitializeOwnerEmpire(MajorEmpire ownerEmpire)
    {
        this.ownerEmpire = ownerEmpire;
        Game.AssertNotNull(this.ownerEmpire);
        ownerEmpireIdx = this.ownerEmpire.Index;
    }
}
