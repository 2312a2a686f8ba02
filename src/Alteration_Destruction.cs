/// <summary>
/// The alteration for the entity's destruction.
/// </summary>
public class Alteration_Destruction : Alteration
{
}
