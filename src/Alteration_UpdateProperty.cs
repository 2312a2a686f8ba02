/// <summary>
/// The alteration for the entity's properties shown on its model.
/// </summary>
public class Alteration_UpdateProperty : Alteration
{
}
