/// <summary>
/// Event data pairing an academy with its new owning empire, both fixed at construction.
/// </summary>
public class AcademyOwnerChangedEventArgs : System.EventArgs
{
    public AcademyOwnerChangedEventArgs(Academy academy, Empire newOwner)
    {
        this.Academy = academy;
        NewOwner = newOwner;
    }

    public Academy Academy { get; private set; }

    public Empire NewOwner { get; private set; }
}
