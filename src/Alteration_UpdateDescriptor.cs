/// <summary>
/// The alteration for the entity's descriptors shown on its model.
/// </summary>
public class Alteration_UpdateDescriptor : Alteration
{
}
