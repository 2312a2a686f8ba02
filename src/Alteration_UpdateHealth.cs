/// <summary>
/// The alteration for the entity's health shown on its model.
/// </summary>
public class Alteration_UpdateHealth : Alteration
{
}
